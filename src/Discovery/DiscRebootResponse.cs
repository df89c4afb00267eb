/*
 * Holds one reboot-response datagram. The constructor or SetRawMsg records the sender's address
 * and copies the bytes only when exactly nine arrive, setting goodMsg to say whether they did. The
 * getters then read single bytes from the stored buffer.
 */
using System;
using System.Net;

namespace DiscoveryGUI
{
    class DiscRebootResponse
    {
        public const int DISC_REBOOT_RESPONSE_SIZE = 9;
        private byte[] rawMsg = new byte[16];
        public bool goodMsg; //false if we detect a message formatting error.

        public DiscRebootResponse()
        {

        }

        public DiscRebootResponse(byte[] msg, IPAddress remoteIP)
        {
            SetRawMsg(msg, remoteIP);
        }

        public void Clear()
        {
            // Only the first nine bytes are zeroed, which is all SetRawMsg ever writes.
            Array.Clear(rawMsg, 0, DISC_REBOOT_RESPONSE_SIZE);
            goodMsg = false;
        }
        //The message must come in exactly the right size. 
        public void SetRawMsg(byte[] databytes, IPAddress remoteIP)
        {
            // The sender address is kept even when the length check rejects the message, and a
            // rejected message leaves the earlier buffer contents untouched.
            responderIP = remoteIP;

            if (databytes.Length != DISC_REBOOT_RESPONSE_SIZE)
            {
                goodMsg = false;
                return;
            }

            Array.Copy(databytes, rawMsg, DISC_REBOOT_RESPONSE_SIZE);
            goodMsg = true;
        }

        private IPAddress responderIP; //Remote IP of the responder
        public IPAddress GetIP()
        {
            return responderIP;
        }

        public byte GetMsgType()
        {
            return rawMsg[8];
        }

        public byte GetMsgQualifier()
        {
            return rawMsg[9];
        }
    }
}
