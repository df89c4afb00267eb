/*
 * Parses the fixed-size UDP replies of a discovery protocol into read-only views. Each of the
 * three classes copies a received datagram into its own buffer only when the length matches its
 * expected size, records the sender's address, and sets goodMsg to match. Its getters then decode
 * fixed byte offsets of that buffer into IPv4 addresses, little-endian integers, MAC strings and
 * text. Bytes 0-7 hold a message id and byte 8 the message type, the same layout the requests
 * built in Discovery.cs use. Getters read the buffer whatever goodMsg says, so after a rejected
 * datagram they return zeroed or previously copied bytes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DiscoveryGUI
{
    class DiscResponse
    {
        /// <summary>
        /// Wire values of the message-type byte at offset 8. Numbering runs on from DISC_NULL = 0,
        /// so DISC_REQ is 1, DISC_GET_CFG 5, DISC_SET_CFG 7 and DISC_SW_UPD 9; inserting or
        /// reordering members would change the bytes that requests send.
        /// </summary>
        public enum DISC_MSG_TYPE
        {
            DISC_NULL = 0,
            DISC_REQ,
            DISC_REQ_RESP,
            DISC_RESET,
            DISC_RESET_RESP,
            DISC_GET_CFG,
            DISC_GET_CFG_RESP,
            DISC_SET_CFG,
            DISC_SET_CFG_RESP,
            DISC_SW_UPD,
            DISC_SW_UPD_RESP,
            DISC_LAST
        }

        public bool goodMsg; //will only write to discMsg[] if packet size is correct.

        /// <summary>
        /// Exact length of a discovery reply; DiscoveryVM.DiscoveryCallback also uses it to tell
        /// this reply apart from the 1398- and 10-byte ones.
        /// </summary>
        public const int DISCOVERY_RESPONSE_SIZE = 128;

        IPAddress responderIP;
        /// <summary>
        /// Always 128 bytes, so every getter's fixed offset (127 at most) stays in range even
        /// before a valid message has been copied in.
        /// </summary>
        byte[] discMsg = new byte[DISCOVERY_RESPONSE_SIZE];

        /// <summary>
        /// Masks over the 32-bit value from GetNetStatusBitMask: bits 0-1 are the network port link
        /// code and bits 2-3 the port shown as Device Port. Bits 4-6 are flags for tunnel 0, telnet
        /// and tunnel 1. Bits 8-11 give software status and bits 12-15 the comm revision, which are
        /// the low and high nibble of byte 89.
        /// </summary>
        public const uint NET_PORT_STATUS_MASK      =  3;
        public const uint PRINTER_PORT_STATUS_MASK  =  (3 << 2);
        public const uint TUNNEL0_STATUS_MASK       =  (1 << 4);
        public const uint TELNET_STATUS_MASK        =  (1 << 5);
        public const uint TUNNEL1_STATUS_MASK       =  (1 << 6);
        public const uint SOFTWARE_STATUS_MASK      =  (0xf << 8);
        public const uint COMM_REVISION_MASK        =  (0xf << 12);

        /// <summary>
        /// DiscoveryVM compares GetCommRev against this value to decide whether to show the
        /// firmware version and whether to allow configuration requests.
        /// </summary>
        public const uint SOFTWARE_CFG_PROTOCOL_REV =  1;          //comm revision number telling which type of packets are supported.

        public DiscResponse()
        {

        }

        public DiscResponse(byte[] msg, IPAddress remoteIP)
        {
            SetRawMsg(msg, remoteIP);
        }

        /// <summary>
        /// The sender is stored first, so GetRespondersIP reflects the latest call even when the
        /// length check rejects the data; on a mismatch discMsg keeps whatever it held before.
        /// </summary>
        public void SetRawMsg(byte[] databytes, IPAddress remoteIP)
        {
            responderIP = remoteIP;
            if (databytes.Length != DISCOVERY_RESPONSE_SIZE)
            {
                goodMsg = false;
                return;
            }
            else
                goodMsg = true;

            Array.Copy(databytes, discMsg, DISCOVERY_RESPONSE_SIZE);
        }

        public IPAddress GetRespondersIP()
        {
            return responderIP;
        }

        /// <summary>
        /// Returns the internal buffer itself, so changes made by a caller alter what every getter
        /// reads.
        /// </summary>
        public byte[] GetRawMsg()
        {
            return discMsg;
        }

        /// <summary>
        /// Copies bytes 0-7, the message id, into a new array so callers cannot change the stored
        /// message.
        /// </summary>
        public byte[] GetMsgId()
        {
            Byte[] msgId = new byte[8];
            Array.Copy(discMsg, msgId, 8);
            return msgId;
        }

        public byte GetMsgType()
        {
            return discMsg[8];
        }

        public byte GetHwVersion()
        {
            return discMsg[9];
        }

        /// <summary>
        /// Copies bytes 10-13 into a separate four-byte array.
        /// </summary>
        public byte[] GetMagicNum()
        {
            Byte[] num = new byte[4];
            Array.Copy(discMsg, 10, num, 0, 4);
            return num;
        }

        /// <summary>
        /// Decodes the fixed 14 bytes at offsets 14-27 with no trimming, so any zero padding
        /// appears as NUL characters in the string.
        /// </summary>
        public string GetRFID()
        {
            return Encoding.UTF8.GetString(discMsg, 14, 14);
        }

        public string GetNetworkMacAddrStr()
        {
            // Formats bytes 29-34 as six upper-case hex pairs joined by colons; for example
            // 0x0A,0x1B,... gives "0A:1B:...".
            return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", discMsg[29], discMsg[30], discMsg[31], discMsg[32], discMsg[33], discMsg[34]);
        }

        /// <summary>
        /// Reads bytes 36-39 in network order, first byte as first octet: 192,168,1,20 gives
        /// 192.168.1.20.
        /// </summary>
        public IPAddress GetNetworkIPAddr()
        {
            Byte[] num = {discMsg[36], discMsg[37], discMsg[38], discMsg[39]};
            return new IPAddress(num);
        }

        public IPAddress GetNetMask()
        {
            Byte[] num = { discMsg[40], discMsg[41], discMsg[42], discMsg[43] };
            return new IPAddress(num);
        }

        public IPAddress GetGateway()
        {
            Byte[] num = { discMsg[44], discMsg[45], discMsg[46], discMsg[47] };
            return new IPAddress(num);
        }

        /// <summary>
        /// Counts the printable ASCII bytes (32-126) among the 40 at offsets 48-87, then decodes
        /// that many bytes starting at 48. A location of 10 printable characters followed by zeros
        /// gives len 10, so the zeros are dropped. The count includes printable bytes anywhere in
        /// the field, not just those before the first unprintable one.
        /// </summary>
        public string GetLocationStr()
        {
            int i, len = 0;
            for (i = 0; i < 40; i++)
            {
                if ((discMsg[48 + i] >= 32) && (discMsg[48 + i] <= 126))
                {
                    len++;
                }
            }
            return Encoding.UTF8.GetString(discMsg, 48, len);
        }

        /// <summary>
        /// Assembles bytes 88-91 little-endian, with byte 88 lowest. For example
        /// 0x0D,0x10,0x00,0x00 gives 0x100D: network port code 1, second port code 3, no tunnel or
        /// telnet flags, software status 0 and comm revision 1.
        /// </summary>
        public UInt32 GetNetStatusBitMask()
        {
            return (uint)discMsg[91] << 24 | (uint)discMsg[90] << 16 | (uint)discMsg[89] << 8 | discMsg[88];
        }
        /// <summary>
        /// Returns the low nibble of byte 89: the bits SOFTWARE_STATUS_MASK selects, shifted down
        /// to 0-15.
        /// </summary>
        public UInt32 GetNetStatusSoftware()
        {
            return (uint) (discMsg[89] & 0xf);
        }

        /// <summary>
        /// Returns the high nibble of byte 89 (0-15); byte 89 = 0x10 gives 1, which meets
        /// SOFTWARE_CFG_PROTOCOL_REV.
        /// </summary>
        public UInt32 GetCommRev()
        {
            return (uint)((discMsg[89] & 0xf0) >> 4);
        }

        public IPAddress GetTelnetIPSrc()
        {
            Byte[] num = { discMsg[92], discMsg[93], discMsg[94], discMsg[95] };
            return new IPAddress(num);
        }

        /// <summary>
        /// Builds a little-endian 16-bit port from bytes 96-97, with byte 96 as the low byte:
        /// 0x17,0x00 gives 23.
        /// </summary>
        public UInt16 GetTelnetPort()
        {
            return (ushort)(discMsg[97] << 8 | discMsg[96]);
        }

        public IPAddress GetTunnel0IPSrc()
        {
            Byte[] num = { discMsg[98], discMsg[99], discMsg[100], discMsg[101] };
            return new IPAddress(num);
        }

        /// <summary>
        /// Uses the same little-endian layout as GetTelnetPort, at bytes 102-103.
        /// </summary>
        public UInt16 GetTunnel0Port()
        {
            return (ushort)(discMsg[103] << 8 | discMsg[102]);
        }

        /// <summary>
        /// Formats the second MAC address from bytes 104-109, in the same way as
        /// GetNetworkMacAddrStr.
        /// </summary>
        public string GetDeviceMacAddrStr()
        {
            return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", discMsg[104], discMsg[105], discMsg[106], discMsg[107], discMsg[108], discMsg[109]);
        }

        public IPAddress GetDeviceIPAddr()
        {
            Byte[] num = { discMsg[110], discMsg[111], discMsg[112], discMsg[113] };
            return new IPAddress(num);
        }

        public IPAddress GetTunnel1IPSrc()
        {
            Byte[] num = { discMsg[114], discMsg[115], discMsg[116], discMsg[117] };
            return new IPAddress(num);
        }

        /// <summary>
        /// Uses the same little-endian layout, at bytes 118-119.
        /// </summary>
        public UInt16 GetTunnel1Port()
        {
            return (ushort)(discMsg[119] << 8 | discMsg[118]);
        }

        /// <summary>
        /// Applies the same printable-byte count as GetLocationStr to the 8 bytes at 120-127, the
        /// last bytes of the message.
        /// </summary>
        public string GetFwVersion()
        {
            int i, len = 0;
            for (i = 0; i < 8; i++)
            {
                if ((discMsg[120 + i] >= 32) && (discMsg[120 + i] <= 126))
                {
                    len++;
                }
            }
            return Encoding.UTF8.GetString(discMsg, 120, len);
        }

    }

    /// <summary>
    /// View of the 10-byte acknowledgement to a set-config or software-update request: bytes 0-7
    /// are the message id, byte 8 the message type and byte 9 a qualifier.
    /// </summary>
    class DiscSetCfgResponse
    {
        public enum ConfigState
        {
            CIC_CFG_NONE,
            CIC_CFG_IN_PROGRESS,
            CIC_CFG_SERVER_ERR,
            CIC_CFG_FILE_ERR,
            CIC_CFG_COMPLETE
        }

        public bool goodMsg;
        public const int DISC_SET_CFG_RESPONSE_SIZE = 10;

        IPAddress responderIP;
        /// <summary>
        /// Sixteen bytes are allocated, but only the first DISC_SET_CFG_RESPONSE_SIZE (10) are
        /// copied, cleared or read.
        /// </summary>
        byte[] msg = new byte[16];

        public DiscSetCfgResponse()
        {

        }

        public DiscSetCfgResponse(byte[] msg, IPAddress remoteIP)
        {
            SetRawMsg(msg, remoteIP);
        }

        /// <summary>
        /// Zeroes the ten message bytes and marks the object invalid; responderIP is left
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            Array.Clear(msg, 0, DISC_SET_CFG_RESPONSE_SIZE);
            goodMsg = false;
        }

        /// <summary>
        /// Unlike DiscResponse, goodMsg is set only after the copy; on a length mismatch the old
        /// bytes remain.
        /// </summary>
        public void SetRawMsg(byte[] databytes, IPAddress remoteIP)
        {
            responderIP = remoteIP;
            if (databytes.Length != DISC_SET_CFG_RESPONSE_SIZE)
            {
                goodMsg = false;
                return;
            }

            Array.Copy(databytes, this.msg, DISC_SET_CFG_RESPONSE_SIZE);
            goodMsg = true;
        }

        public IPAddress GetIP()
        {
            return responderIP;
        }


        public byte GetMsgType()
        {
            return msg[8];
        }

        public byte GetMsgQualifier()
        {
            return msg[9];
        }

    }

    /// <summary>
    /// View of the 1398-byte get-configuration reply. Offsets 10-34 hold network settings and 35-48
    /// serial and port settings. Two server blocks of the same shape follow at 50-723 and 724-1397:
    /// a 64-byte address text, a 204-byte URL, a 400-byte string, two 16-bit retry values and two
    /// beep bytes (50+64=114, 114+204=318, 318+400=718, 718+6=724).
    /// </summary>
    class DiscCfgResponse
    {
        public bool goodMsg;
        public const int DISC_GET_CFG_RESPONSE_SIZE = 1398;

        IPAddress responderIP;
        byte[] msg = new byte[DISC_GET_CFG_RESPONSE_SIZE];

        /// <summary>
        /// This is the only constructor and it takes a datagram, so every instance starts from
        /// received data.
        /// </summary>
        public DiscCfgResponse(byte[] msg, IPAddress remoteIP)
        {
            SetRawMsg(msg, remoteIP);
        }

        /// <summary>
        /// SendConfigurationRequest calls this before each request, so goodMsg reads false until a
        /// fresh reply replaces this object.
        /// </summary>
        public void Clear()
        {
            Array.Clear(msg, 0, DISC_GET_CFG_RESPONSE_SIZE);
            goodMsg = false;
        }

        public void SetRawMsg(byte[] databytes, IPAddress remoteIP)
        {
            responderIP = remoteIP;
            if (databytes.Length != DISC_GET_CFG_RESPONSE_SIZE)
            {
                goodMsg = false;
                return;
            }

            Array.Copy(databytes, this.msg, DISC_GET_CFG_RESPONSE_SIZE);
            goodMsg = true;
        }

        /// <summary>
        /// Reads four consecutive bytes as an IPv4 address in network order.
        /// </summary>
        private IPAddress GetAddr(int offset)
        {
            Byte[] num = { msg[offset], msg[offset + 1], msg[offset + 2], msg[offset + 3] };
            return new IPAddress(num);
        }

        /// <summary>
        /// Little-endian: the byte at offset is the low byte.
        /// </summary>
        private UInt16 GetUInt16(int offset)
        {
            return (ushort)(msg[offset + 1] << 8 | msg[offset]);
        }

        /// <summary>
        /// Reads at most size bytes, stopping at the first zero byte, and decodes them as ASCII.
        /// GetText(50, 64) over "abc" followed by a zero returns "abc"; a field with no zero yields
        /// all size characters.
        /// </summary>
        private string GetText(int offset, int size)
        {
            int len = 0;
            while (len < size && msg[offset + len] != 0)
            {
                len++;
            }
            return Encoding.ASCII.GetString(msg, offset, len);
        }

        public byte GetIpAddrMode()
        {
            return msg[10];
        }

        public IPAddress GetIPAddr()
        {
            return GetAddr(11);
        }

        public UInt16 GetTelnetPort()
        {
            return GetUInt16(15);
        }

        public IPAddress GetIPMaskAddr()
        {
            return GetAddr(17);
        }

        public IPAddress GetGatewayAddr()
        {
            return GetAddr(21);
        }

        public IPAddress GetDNS1Addr()
        {
            return GetAddr(25);
        }

        public IPAddress GetDNS2Addr()
        {
            return GetAddr(29);
        }

        public byte GetEth0Mode()
        {
            return msg[33];
        }

        public byte GetEth1Mode()
        {
            return msg[34];
        }

        /// <summary>
        /// Builds a little-endian 32-bit value from bytes 35-38: 0x00,0xC2,0x01,0x00 gives 0x1C200,
        /// which is 115200.
        /// </summary>
        public UInt32 GetBaudRate()
        {
            return (uint)msg[38] << 24 | (uint)msg[37] << 16 | (uint)msg[36] << 8 | msg[35];
        }

        public byte GetCommMode()
        {
            return msg[39];
        }

        public UInt16 GetTunnelPort0()
        {
            return GetUInt16(40);
        }

        public UInt16 GetTunnelPort1()
        {
            return GetUInt16(42);
        }

        public UInt16 GetWebServPort()
        {
            return GetUInt16(44);
        }

        public UInt16 GetSSLPort()
        {
            return GetUInt16(46);
        }

        /// <summary>
        /// Any nonzero byte at offset 48 counts as enabled.
        /// </summary>
        public bool GetSSLEnabled()
        {
            return msg[48] != 0;
        }

        public string GetInitServIP()
        {
            return GetText(50, 64);
        }

        public string GetInitServURL()
        {
            return GetText(114, 204);
        }

        public string GetInitStr()
        {
            return GetText(318, 400);
        }

        public UInt16 GetInitRetryCount()
        {
            return GetUInt16(718);
        }

        public UInt16 GetInitRetrySleep()
        {
            return GetUInt16(720);
        }

        public byte GetInitLongBeep()
        {
            return msg[722];
        }

        public byte GetInitShortBeep()
        {
            return msg[723];
        }

        public string GetDataServIP()
        {
            return GetText(724, 64);
        }

        public string GetDataServURL()
        {
            return GetText(788, 204);
        }

        public string GetDataStr()
        {
            return GetText(992, 400);
        }

        public UInt16 GetDataRetryCount()
        {
            return GetUInt16(1392);
        }

        public UInt16 GetDataRetrySleep()
        {
            return GetUInt16(1394);
        }

        public byte GetDataLongBeep()
        {
            return msg[1396];
        }

        public byte GetDataShortBeep()
        {
            return msg[1397];
        }
    }
}
