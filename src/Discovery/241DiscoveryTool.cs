using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DiscoveryGUI
{
    class DiscResponse
    {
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

        public const int DISCOVERY_RESPONSE_SIZE = 128;

        IPAddress responderIP;
        byte[] discMsg = new byte[DISCOVERY_RESPONSE_SIZE];

        public const uint NET_PORT_STATUS_MASK      =  3;
        public const uint PRINTER_PORT_STATUS_MASK  =  (3 << 2);
        public const uint TUNNEL0_STATUS_MASK       =  (1 << 4);
        public const uint TELNET_STATUS_MASK        =  (1 << 5);
        public const uint TUNNEL1_STATUS_MASK       =  (1 << 6);
        public const uint SOFTWARE_STATUS_MASK      =  (0xf << 8);
        public const uint COMM_REVISION_MASK        =  (0xf << 12);

        public const uint SOFTWARE_CFG_PROTOCOL_REV =  1;          //comm revision number telling which type of packets are supported.

        public DiscResponse()
        {

        }

        public DiscResponse(byte[] msg, IPAddress remoteIP)
        {
            SetRawMsg(msg, remoteIP);
        }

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

        public byte[] GetRawMsg()
        {
            return discMsg;
        }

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

        public byte[] GetMagicNum()
        {
            Byte[] num = new byte[4];
            Array.Copy(discMsg, 10, num, 0, 4);
            return num;
        }

        public string GetRFID()
        {
            return Encoding.UTF8.GetString(discMsg, 14, 14);
        }

        public string GetNetworkMacAddrStr()
        {
            string macaddr = ( String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", discMsg[29], discMsg[30], discMsg[31], discMsg[32], discMsg[33], discMsg[34]));
            return macaddr;
        }

        public IPAddress GetNetworkIPAddr()
        {
            Byte[] num = {discMsg[36], discMsg[37], discMsg[38], discMsg[39]};
            IPAddress ip = new IPAddress(num);
            return ip;
        }

        public IPAddress GetNetMask()
        {
            Byte[] num = { discMsg[40], discMsg[41], discMsg[42], discMsg[43] };
            IPAddress ip = new IPAddress(num);
            return ip;
        }

        public IPAddress GetGateway()
        {
            Byte[] num = { discMsg[44], discMsg[45], discMsg[46], discMsg[47] };
            IPAddress ip = new IPAddress(num);
            return ip;
        }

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

        public UInt32 GetNetStatusBitMask()
        {
            return (uint)discMsg[91] << 24 | (uint)discMsg[90] << 16 | (uint)discMsg[89] << 8 | discMsg[88];
        }
        public UInt32 GetNetStatusSoftware()
        {
            return (uint) (discMsg[89] & 0xf);
        }

        public UInt32 GetCommRev()
        {
            return (uint)((discMsg[89] & 0xf0) >> 4);
        }

        public IPAddress GetTelnetIPSrc()
        {
            Byte[] num = { discMsg[92], discMsg[93], discMsg[94], discMsg[95] };
            IPAddress ip = new IPAddress(num);
            return ip;
        }

        public UInt16 GetTelnetPort()
        {
            return (ushort)(discMsg[97] << 8 | discMsg[96]);
        }

        public IPAddress GetTunnel0IPSrc()
        {
            Byte[] num = { discMsg[98], discMsg[99], discMsg[100], discMsg[101] };
            IPAddress ip = new IPAddress(num);
            return ip;
        }

        public UInt16 GetTunnel0Port()
        {
            return (ushort)(discMsg[103] << 8 | discMsg[102]);
        }

        public string GetDeviceMacAddrStr()
        {
            string macaddr = (String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", discMsg[104], discMsg[105], discMsg[106], discMsg[107], discMsg[108], discMsg[109]));
            return macaddr;
        }

        public IPAddress GetDeviceIPAddr()
        {
            Byte[] num = { discMsg[110], discMsg[111], discMsg[112], discMsg[113] };
            IPAddress ip = new IPAddress(num);
            return ip;
        }

        public IPAddress GetTunnel1IPSrc()
        {
            Byte[] num = { discMsg[114], discMsg[115], discMsg[116], discMsg[117] };
            IPAddress ip = new IPAddress(num);
            return ip;
        }

        public UInt16 GetTunnel1Port()
        {
            return (ushort)(discMsg[119] << 8 | discMsg[118]);
        }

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
        byte[] msg = new byte[16];

        public DiscSetCfgResponse()
        {

        }

        public DiscSetCfgResponse(byte[] msg, IPAddress remoteIP)
        {
            SetRawMsg(msg, remoteIP);
        }

        public void Clear()
        {
            Array.Clear(msg, 0, DISC_SET_CFG_RESPONSE_SIZE);
            goodMsg = false;
        }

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
}
