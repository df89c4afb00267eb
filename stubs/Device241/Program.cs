// A stand-in for an Ethernet 241 device, for trying the 241 Discovery Tool on a PC without one.
// It answers the tool's RFIDDISC requests on UDP port 11000 as a device would: discovery,
// get configuration, and configuration file or firmware updates (it only downloads the file).
// Arguments, all optional ("" keeps the default): [own IP address] [location] [hardware version: 2 = 241C, 1 = 241B]
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Device241
{
    class Program
    {
        const byte DISC_REQ = 1, DISC_REQ_RESP = 2, DISC_GET_CFG = 5, DISC_GET_CFG_RESP = 6;
        const byte DISC_SET_CFG = 7, DISC_SET_CFG_RESP = 8, DISC_SW_UPD = 9, DISC_SW_UPD_RESP = 10;
        const byte CIC_CFG_SERVER_ERR = 2, CIC_CFG_FILE_ERR = 3, CIC_CFG_COMPLETE = 4;

        static Byte[] ipAddr;
        static Byte[] ipMask = { 255, 255, 255, 0 };
        static Byte[] gateway;
        static string location = "Stand-in 241";
        static byte hwVersion = 2;
        static UInt16 telnetPort = 23, tunnelPort0 = 10001, tunnelPort1 = 10002, webServPort = 80, sslPort = 443;
        static UInt32 baudRate = 9600;

        static void Main(string[] args)
        {
            ipAddr = (args.Length > 0 && args[0] != "" ? IPAddress.Parse(args[0]) : LocalIPAddress()).GetAddressBytes();
            if (args.Length > 1) location = args[1];
            if (args.Length > 2) hwVersion = Byte.Parse(args[2]);
            gateway = new Byte[] { ipAddr[0], ipAddr[1], ipAddr[2], 1 };

            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 11000));
            Console.WriteLine("241 stand-in " + new IPAddress(ipAddr) + " (hardware version " + hwVersion + ") listening on UDP port 11000");
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                Byte[] request = udp.Receive(ref sender);
                if (request.Length < 10 || Encoding.ASCII.GetString(request, 0, 8) != "RFIDDISC")
                {
                    Console.WriteLine(sender + ": not an RFIDDISC request, no answer");
                    continue;
                }

                Byte[] response = null;
                switch (request[8])
                {
                    case DISC_REQ:
                        Console.WriteLine(sender + ": discovery request");
                        response = GetDiscResponse();
                        break;
                    case DISC_GET_CFG:
                        Console.WriteLine(sender + ": configuration request");
                        response = GetCfgResponse();
                        break;
                    case DISC_SET_CFG:
                    case DISC_SW_UPD:
                        bool firmware = request[8] == DISC_SW_UPD;
                        string uri = GetText(request, 10, request.Length - 10);
                        Console.WriteLine(sender + (firmware ? ": firmware update from " : ": configuration update from ") + uri);
                        response = NewMsg(10, firmware ? DISC_SW_UPD_RESP : DISC_SET_CFG_RESP);
                        response[9] = Download(uri);
                        break;
                    default:
                        Console.WriteLine(sender + ": request type " + request[8] + " not handled, no answer");
                        break;
                }
                if (response != null)
                {
                    udp.Send(response, response.Length, sender);
                }
            }
        }

        static IPAddress LocalIPAddress()
        {
            IPAddress localIP = IPAddress.Any;
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    localIP = ip;
            }
            return localIP;
        }

        static Byte[] NewMsg(int size, byte msgType)
        {
            Byte[] msg = new Byte[size];
            Encoding.ASCII.GetBytes("RFIDDISC").CopyTo(msg, 0);
            msg[8] = msgType;
            return msg;
        }

        static void PutUInt16(Byte[] msg, int offset, UInt16 value)
        {
            msg[offset] = (byte)value;
            msg[offset + 1] = (byte)(value >> 8);
        }

        static string GetText(Byte[] msg, int offset, int size)
        {
            int len = 0;
            while (len < size && msg[offset + len] != 0)
                len++;
            return Encoding.ASCII.GetString(msg, offset, len);
        }

        static Byte[] GetDiscResponse()
        {
            Byte[] msg = NewMsg(128, DISC_REQ_RESP);
            msg[9] = hwVersion;
            Encoding.ASCII.GetBytes("Ethernet 241").CopyTo(msg, 14);
            new Byte[] { 0x02, 0x41, ipAddr[0], ipAddr[1], ipAddr[2], ipAddr[3] }.CopyTo(msg, 29);
            ipAddr.CopyTo(msg, 36);
            ipMask.CopyTo(msg, 40);
            gateway.CopyTo(msg, 44);
            Encoding.ASCII.GetBytes(location.Length > 40 ? location.Substring(0, 40) : location).CopyTo(msg, 48);
            msg[88] = 3;                                        // network port 100 Mbps, full duplex; telnet and tunnels inactive
            msg[89] = (byte)((hwVersion >= 2 ? 1 : 0) << 4);    // comm revision, software normal
            PutUInt16(msg, 96, telnetPort);
            PutUInt16(msg, 102, tunnelPort0);
            new Byte[] { 0x02, 0x42, ipAddr[0], ipAddr[1], ipAddr[2], ipAddr[3] }.CopyTo(msg, 104);
            ipAddr.CopyTo(msg, 110);
            PutUInt16(msg, 118, tunnelPort1);
            Encoding.ASCII.GetBytes("1.0.0").CopyTo(msg, 120);
            return msg;
        }

        static Byte[] GetCfgResponse()
        {
            Byte[] msg = NewMsg(1398, DISC_GET_CFG_RESP);
            ipAddr.CopyTo(msg, 11);
            PutUInt16(msg, 15, telnetPort);
            ipMask.CopyTo(msg, 17);
            gateway.CopyTo(msg, 21);
            gateway.CopyTo(msg, 25);
            BitConverter.GetBytes(baudRate).CopyTo(msg, 35);
            PutUInt16(msg, 40, tunnelPort0);
            PutUInt16(msg, 42, tunnelPort1);
            PutUInt16(msg, 44, webServPort);
            PutUInt16(msg, 46, sslPort);
            foreach (int block in new int[] { 50, 724 })
            {
                PutUInt16(msg, block + 668, 3);     // retry count
                PutUInt16(msg, block + 670, 10);    // retry sleep
                msg[block + 672] = 1;               // long beep
                msg[block + 673] = 2;               // short beep
            }
            return msg;
        }

        static byte Download(string uri)
        {
            try
            {
                Byte[] file = new WebClient().DownloadData(uri);
                Console.WriteLine("  read " + file.Length + " bytes");
                return CIC_CFG_COMPLETE;
            }
            catch (WebException ex) when (ex.Response != null)
            {
                Console.WriteLine("  server error: " + ex.Message);
                return CIC_CFG_FILE_ERR;
            }
            catch (Exception ex)
            {
                Console.WriteLine("  no server: " + ex.Message);
                return CIC_CFG_SERVER_ERR;
            }
        }
    }
}
