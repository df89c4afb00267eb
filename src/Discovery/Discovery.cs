/*
 * Runs the discovery protocol from the client side and formats its results as text for a WPF
 * window. InitializeSockets must run first. It binds a listener socket and a send socket to the
 * same local endpoint and starts an asynchronous receive. The callback, DiscoveryCallback, sorts
 * each incoming datagram by length into discResponses, getCfgResponse or setCfgResponses and then
 * re-arms itself. The send methods build requests that begin with the ASCII id "RFIDDISC", a
 * message-type byte and a zero byte, and send them to UDP port 11000, either broadcast or to a
 * device picked from discResponses by index. The output methods read the stored replies by that
 * same index, and the file methods save and reload lists of device addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Net.Sockets;
using System.Net;

namespace DiscoveryGUI
{
    class DiscoveryVM
    {
        /// <summary>
        /// Passed as the receive state, so each callback can reach the listener and re-arm with the
        /// same object.
        /// </summary>
        public class UdpState
        {
            public UdpClient u;
            public IPEndPoint e;
        }
        /// <summary>
        /// DiscoveryCallback fills this list and each SendDiscoveryRequest empties it. The int
        /// index taken by GetDetailsOutput, SupportsConfigRequest, HasWebLink and the send methods
        /// is a position in this list.
        /// </summary>
        public List<DiscResponse> discResponses = new List<DiscResponse>();

        private UdpClient bcast;
        private UdpClient listener;
        private IPEndPoint localep;
        /// <summary>
        /// Null until the first 1398-byte reply arrives; DiscoveryCallback replaces it on each
        /// later one.
        /// </summary>
        private DiscCfgResponse getCfgResponse;
        /// <summary>
        /// Set-config acknowledgements in arrival order; ClearSetConfigResponse removes them from
        /// the front.
        /// </summary>
        public List<DiscSetCfgResponse> setCfgResponses = new List<DiscSetCfgResponse>();
        /// <summary>
        /// DiscoveryCallback sets these flags true when the matching reply type arrives;
        /// SendConfigurationRequest and SendUpdateRequest reset them.
        /// </summary>
        public bool cfgRespValid;
        public bool setCfgRespValid;
        public string detailsOutputText;
        public string configOutputText;
        public string setUpdateUri;

        IAsyncResult msgRxCallback;
        UdpState ustate;

        /// <summary>
        /// Shows a message box and returns false if any step throws.
        /// </summary>
        public bool InitializeSockets()
        {
            try
            {

                IPAddress ipaddr = LocalIPAddress();

                // Port 0 lets the OS choose a free port; the port actually assigned is read back
                // after binding.
                localep = new IPEndPoint(ipaddr, 0);
                listener = new UdpClient();
                // Address reuse lets the send socket bind to this very endpoint later in this
                // method.
                listener.ExclusiveAddressUse = false;
                listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Client.Bind(localep);

                listener.Client.ReceiveTimeout = 10;    //10 milliseconds
                IPEndPoint tmp = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    //listen for messages for 10 ms to see if program has already been started
                    listener.Receive(ref tmp);
                }
                catch (Exception ex)
                {
                    // A timeout is the expected result of the probe. Any other socket error, or a
                    // non-socket exception, is rethrown to the outer handler, which reports it.
                    if (ex is SocketException)
                    {
                        SocketException e = (SocketException)ex;
                        if (e.SocketErrorCode != SocketError.TimedOut) throw ex;     // if time has not expired, there is a problem
                    }
                    else throw ex;
                }

                listener.Client.ReceiveTimeout = 0; // no timeout used to make listener active.

                detailsOutputText = "Ready to listen on " + listener.Client.LocalEndPoint.ToString();
                // Replaces port 0 with the assigned port, so the send socket below binds to the
                // same port.
                localep = (IPEndPoint)listener.Client.LocalEndPoint;

                ustate = new UdpState();
                ustate.e = localep;
                ustate.u = listener;


                bcast = new UdpClient();
                bcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Binding the sender to the listener's endpoint makes requests leave from that
                // port, so device replies come back to where the listener is receiving.
                bcast.Client.Bind(localep);

                // Starts the receive loop; DiscoveryCallback starts the next receive after each
                // datagram.
                msgRxCallback = listener.BeginReceive(new AsyncCallback(DiscoveryCallback), ustate);

                return true;
            }
            catch (Exception ex)
            {
                if(ex is SocketException)
                {
                    MessageBox.Show("Error opening socket\n\rMake sure another instance of the Discovery Tool is not running");
                    detailsOutputText = "\r\n  Error opening IP address:Port : " + localep;
                }
                else
                {
                    MessageBox.Show(ex.ToString());
                }
                return false;
            }
        }

        /// <summary>
        /// Collects the host's IPv4 addresses and returns IPAddress.Any if there are none, or the
        /// single address if there is one. With several, a window lists the first two or three;
        /// only these fill its three entries. If the dialog is confirmed, the chosen index picks
        /// the address; otherwise the last address found is kept.
        /// </summary>
        public IPAddress LocalIPAddress()
        {
            IPHostEntry host;
            IPAddress localIP = IPAddress.Any;
            List<IPAddress> availIPs = new List<IPAddress>();

            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    availIPs.Add(ip);
                    localIP = ip;
                }
            }
            if (availIPs.Count > 1)
            {
                SelectNetWindow selectNetWindow = new SelectNetWindow();
                selectNetWindow.nic1.Content = availIPs[0].ToString();
                selectNetWindow.nic2.Content = availIPs[1].ToString();
                if (availIPs.Count > 2) selectNetWindow.nic3.Content = availIPs[2].ToString();
                selectNetWindow.ShowDialog();
                if (selectNetWindow.DialogResult.GetValueOrDefault() == true)
                {
                    localIP = availIPs[selectNetWindow.choice];
                    selectNetWindow.Close();
                }

            }
            return localIP;
        }

        public void SendDiscoveryRequest(string ipaddr = null)
        {
            discResponses.Clear();
            detailsOutputText = "";
            configOutputText = "";
            // Ten ASCII characters give a ten-byte buffer; the two trailing spaces are overwritten
            // with the type (DISC_REQ = 1) and a zero byte.
            Byte[] sendBytes = Encoding.ASCII.GetBytes("RFIDDISC  ");
            sendBytes[8] = (Byte)DiscResponse.DISC_MSG_TYPE.DISC_REQ;
            sendBytes[9] = 0;

            IPAddress sendip;
            if (ipaddr == null)
            {
                sendip = IPAddress.Parse("255.255.255.255");
            }
            else
            {
                sendip = IPAddress.Parse(ipaddr);
            }

            IPEndPoint ep = new IPEndPoint(sendip, 11000);

            bcast.Send(sendBytes, 10, ep);
        }

        /// <summary>
        /// Maps a two-bit port link code to text; the masked values passed in can only be 0-3.
        /// </summary>
        private string PortStatus(uint status)
        {
            switch (status)
            {
                case 0:
                    return "Link Down";
                case 1:
                    return "10 Mbps, half duplex";
                case 2:
                    return "10 Mbps, full duplex";
                case 3:
                    return "100 Mbps, full duplex";
                default:
                    return "Bad parameter";
            }
        }

        /// <summary>
        /// Builds the details text for discResponses[i], where i must be a valid index. It reads
        /// the status word once and uses its bits to decide which address lines show a value and
        /// which show Inactive.
        /// </summary>
        public string GetDetailsOutput(int i)
        {
            string retStr;
            uint status = discResponses[i].GetNetStatusBitMask();

            retStr = "Network IP       : " + discResponses[i].GetNetworkIPAddr().ToString() + Environment.NewLine;
            //MAC address
            retStr += "Network MAC addr : "
                 +  discResponses[i].GetNetworkMacAddrStr()
                 + Environment.NewLine;

            retStr += "Network mask     : " + discResponses[i].GetNetMask().ToString() + Environment.NewLine;
            retStr += "Network gateway  : " + discResponses[i].GetGateway().ToString() + Environment.NewLine;
            retStr += "Text ID          : " + discResponses[i].GetRFID() + Environment.NewLine;
            retStr += "Location         : " + discResponses[i].GetLocationStr() + Environment.NewLine;
            retStr += "Network Port     : " + PortStatus(status & DiscResponse.NET_PORT_STATUS_MASK) + Environment.NewLine;
            // The masked software bits range over 0x000-0xF00: 0 reads Normal, 0x100 (nibble value
            // 1) reads Corrupt, and anything else reads Bad Parameter.
            retStr += "Software status  : "
                    + ((status & DiscResponse.SOFTWARE_STATUS_MASK) == 0 ? "Normal" :
                      (status & DiscResponse.SOFTWARE_STATUS_MASK) == 0x100 ? "Corrupt" : "Bad Parameter") + Environment.NewLine;
            retStr += "Tunnel 0 port    : " + discResponses[i].GetTunnel0Port() + Environment.NewLine;
            // The flag bit decides whether the tunnel source address is printed; the port is
            // printed either way.
            if ((status & DiscResponse.TUNNEL0_STATUS_MASK) != 0)
            {
                retStr += "Tunnel 0 IP      : " + discResponses[i].GetTunnel0IPSrc().ToString() + Environment.NewLine;
            }
            else
            {
                retStr += "Tunnel 0 IP      : Inactive" + Environment.NewLine;
            }

            retStr += "Tunnel 1 port    : "
                + discResponses[i].GetTunnel1Port()
                + Environment.NewLine;

            if ((status & DiscResponse.TUNNEL1_STATUS_MASK) != 0)
            {
                retStr += "Tunnel 1 IP      : "
                + discResponses[i].GetTunnel1IPSrc().ToString()
                + Environment.NewLine;
            }
            else
            {
                retStr += "Tunnel 1 IP      : Inactive"
                    + Environment.NewLine;
            }


            retStr += "Telnet port      : "
                + discResponses[i].GetTelnetPort()
                + Environment.NewLine;

            if((status & DiscResponse.TELNET_STATUS_MASK) != 0)
            {
                retStr += "Telnet IP        : "
                + discResponses[i].GetTelnetIPSrc().ToString()
                + Environment.NewLine;
            }
            else
            {
                retStr += "Telnet IP        : Inactive"
                    + Environment.NewLine;
            }

            retStr += "Device IP        : " + discResponses[i].GetDeviceIPAddr().ToString() + Environment.NewLine;

            //MAC address
            retStr += ("Device MAC addr  : ")
                 + discResponses[i].GetDeviceMacAddrStr()
                 + Environment.NewLine;

            // Shifting right by 2 and masking with 3 moves the PRINTER_PORT_STATUS_MASK bits down
            // to a 0-3 code.
            retStr += "Device Port      : " + PortStatus((status >> 2) & 3) + Environment.NewLine;
            // The firmware version is shown only for devices that report comm revision 1 or
            // higher.
            if (discResponses[i].GetCommRev() >= DiscResponse.SOFTWARE_CFG_PROTOCOL_REV)
            {
                retStr += "Firmware version : " + discResponses[i].GetFwVersion() + Environment.NewLine;
            }

            return retStr;
        }

        /// <summary>
        /// Requires a stored get-config reply. After SendConfigurationRequest clears it, and before
        /// the new reply arrives, goodMsg is false and only the error line is returned.
        /// </summary>
        public string GetConfigOutput()
        {
            string retStr;

            if (getCfgResponse.goodMsg == false)
            {
                retStr = "Received incorrect response";
                return retStr;
            }

            retStr  = "IP Addr Mode : " + getCfgResponse.GetIpAddrMode() + Environment.NewLine;
            retStr += "IP Addr      : " + getCfgResponse.GetIPAddr().ToString() + Environment.NewLine;
            retStr += "Telnet Port  : " + getCfgResponse.GetTelnetPort() + Environment.NewLine;
            retStr += "IP Mask Addr : " + getCfgResponse.GetIPMaskAddr().ToString() + Environment.NewLine;
            retStr += "Gateway Addr : " + getCfgResponse.GetGatewayAddr().ToString() + Environment.NewLine;
            retStr += "DNS1 Addr    : " + getCfgResponse.GetDNS1Addr().ToString() + Environment.NewLine;
            retStr += "DNS2 Addr    : " + getCfgResponse.GetDNS2Addr().ToString() + Environment.NewLine;
            retStr += "Eth 0 Mode   : " + getCfgResponse.GetEth0Mode() + "(241)" + Environment.NewLine;
            retStr += "Eth 1 Mode   : " + getCfgResponse.GetEth1Mode() + "(Device)" + Environment.NewLine;
            retStr += "Baud Rate    : " + getCfgResponse.GetBaudRate() + Environment.NewLine;
            retStr += "Comm Mode    : " + getCfgResponse.GetCommMode() + Environment.NewLine;
            retStr += "Tunnel Port0 : " + getCfgResponse.GetTunnelPort0() + "(Serial)" + Environment.NewLine;
            retStr += "Tunnel Port1 : " + getCfgResponse.GetTunnelPort1() + "(USB)" + Environment.NewLine;
            retStr += "Web Srvr Port: " + getCfgResponse.GetWebServPort() + Environment.NewLine;
            retStr += "SSL Port     : " + getCfgResponse.GetSSLPort() + Environment.NewLine;
            retStr += "SSL Enabled  : " + getCfgResponse.GetSSLEnabled() + Environment.NewLine;

            retStr += Environment.NewLine + "--Init Server--" + Environment.NewLine;
            retStr += "Serv IP      : " + getCfgResponse.GetInitServIP() + Environment.NewLine;
            retStr += "Serv URL     : " + getCfgResponse.GetInitServURL() + Environment.NewLine;
            retStr += "Serv String  : " + getCfgResponse.GetInitStr() + Environment.NewLine;
            retStr += "Retry Count  : " + getCfgResponse.GetInitRetryCount() + Environment.NewLine;
            retStr += "Retry Sleep  : " + getCfgResponse.GetInitRetrySleep() + Environment.NewLine;
            retStr += "Long Beep    : " + getCfgResponse.GetInitLongBeep() + Environment.NewLine;
            retStr += "Short Beep   : " + getCfgResponse.GetInitShortBeep() + Environment.NewLine;

            retStr += Environment.NewLine + "--Data Server--" + Environment.NewLine;
            retStr += "Serv IP      : " + getCfgResponse.GetDataServIP() + Environment.NewLine;
            retStr += "Serv URL     : " + getCfgResponse.GetDataServURL() + Environment.NewLine;
            retStr += "Serv String  : " + getCfgResponse.GetDataStr() + Environment.NewLine;
            retStr += "Retry Count  : " + getCfgResponse.GetDataRetryCount() + Environment.NewLine;
            retStr += "Retry Sleep  : " + getCfgResponse.GetDataRetrySleep() + Environment.NewLine;
            retStr += "Long Beep    : " + getCfgResponse.GetDataLongBeep() + Environment.NewLine;
            retStr += "Short Beep   : " + getCfgResponse.GetDataShortBeep() + Environment.NewLine;


            return retStr;
        }

        public bool SupportsConfigRequest(int i)
        {
            if (discResponses[i].GetCommRev() >= DiscResponse.SOFTWARE_CFG_PROTOCOL_REV)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool HasWebLink(int i)
        {
            // A hardware version byte above 1 makes this return true.
            if(discResponses[i].GetHwVersion() > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Like GetConfigOutput, this needs getCfgResponse to be non-null.
        /// </summary>
        public bool IsGoodConfigResponse()
        {
            return getCfgResponse.goodMsg;
        }

        /// <summary>
        /// Clears any stored reply first, so the old configuration is not read as the answer to
        /// this request. The request, type DISC_GET_CFG (5), goes unicast to port 11000.
        /// </summary>
        public void SendConfigurationRequest(int i)
        {
            cfgRespValid = false;
            if (getCfgResponse != null)
            {
                getCfgResponse.Clear();
            }

            Byte[] sendBytes = Encoding.ASCII.GetBytes("RFIDDISC  ");
            sendBytes[8] = (Byte)DiscResponse.DISC_MSG_TYPE.DISC_GET_CFG;
            sendBytes[9] = 0;

            //find our device
            IPAddress destip = discResponses[i].GetNetworkIPAddr();
            // The device is addressed by the network IP from its discovery reply, not by the
            // sender address of that reply.
            IPEndPoint ep = new IPEndPoint(destip, 11000);

            bcast.Send(sendBytes, 10, ep);
        }

        /// <summary>
        /// Reports only the oldest pending acknowledgement; returns false when none has arrived.
        /// </summary>
        public bool IsGoodSetConfigResponse()
        {
            if(setCfgResponses.Count > 0)
            {
                return setCfgResponses[0].goodMsg;
            }

            return false;
        }

        public bool SetUpdateURI(string uri, bool firmware)  
        {
            try
            {
                if (uri.Length < 22 || uri.Length > 204) throw ( new ArgumentOutOfRangeException () );
                if (!uri.StartsWith("http", StringComparison.OrdinalIgnoreCase)) throw new ArgumentException();
                if (firmware && !uri.EndsWith("app.s19", StringComparison.OrdinalIgnoreCase)) throw new ArgumentException();
                else
                {
                    setUpdateUri = uri;
                    return true;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Reached only from the length check. This handler must stay before the
                // ArgumentException one, because ArgumentOutOfRangeException derives from
                // ArgumentException.
                MessageBox.Show("Length of configuration file path incorrect.");
                return false;
            }
            catch (ArgumentException)
            {
                if (firmware) MessageBox.Show("Configuration file path not of 'http...APP.s19' format.");
                else MessageBox.Show("Configuration file path not of 'http' format." );
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }


        }

        /// <summary>
        /// Builds a 214-byte request: bytes 0-7 "RFIDDISC", byte 8 the type, byte 9 zero, and bytes
        /// 10-213 the URI padded with zeros. It needs a prior successful SetUpdateURI, so that
        /// setUpdateUri is set and at most 204 characters long. Earlier acknowledgements are
        /// cleared so the ones that follow answer this request.
        /// </summary>
        public void SendUpdateRequest(int index, bool firmware)   //0x07 for config or 0x09 for firmware
        {
            setCfgResponses.Clear();
            setCfgRespValid = false;

            Byte[] sendBytes = new Byte[(204+ 10)];
            Byte[] msgId = Encoding.ASCII.GetBytes("RFIDDISC");
            Byte[] uri = Encoding.ASCII.GetBytes(setUpdateUri);
            int i;
            for(i=0; i<8; i++)
            {
                sendBytes[i] = msgId[i];
            }
            if(firmware == true)
            {
                sendBytes[8] = (Byte)DiscResponse.DISC_MSG_TYPE.DISC_SW_UPD;
            }
            else
            {
                sendBytes[8] = (Byte)DiscResponse.DISC_MSG_TYPE.DISC_SET_CFG;
            }
            sendBytes[9] = 0;
            // ASCII encoding gives one byte per character, so the string length equals the number
            // of bytes in uri; a 30-character URI fills bytes 10-39 and zeros follow.
            int urilen = setUpdateUri.Length;
            for (i = 0; i < 204; i++)
            {
                if(i < urilen)
                {
                    sendBytes[i + 10] = uri[i];
                }
                else
                {
                    sendBytes[i + 10] = 0;
                }
            }

            //find our device
            IPAddress destip = discResponses[index].GetNetworkIPAddr();
            // As in SendConfigurationRequest, the target is the network IP that the device
            // reported.
            IPEndPoint ep = new IPEndPoint(destip, 11000);

            bcast.Send(sendBytes, 214, ep);
        }

        /// <summary>
        /// Drops the oldest acknowledgement and recomputes setCfgRespValid from what remains. The
        /// list must not be empty, since RemoveAt(0) throws on an empty list.
        /// </summary>
        public void ClearSetConfigResponse()
        {
            setCfgResponses.RemoveAt(0);
            if(setCfgResponses.Count > 0)
                setCfgRespValid = true;
            else
                setCfgRespValid = false;
        }

        /// <summary>
        /// Reads a saved device list. Each line that begins with a dotted quad (1-3 digits per
        /// part, not range-checked) has that address added to the output buffer, and a unicast
        /// discovery request is sent to it. Text after the address is ignored, so lines written by
        /// Write241File read back correctly. Returns true only if the file exists and at least one
        /// line matched.
        /// </summary>
        public bool Read241File(string fileName)
        {
            string buffer = null;
            if (System.IO.File.Exists(fileName) == true)
            {
                string text;
                System.IO.StreamReader sr = new System.IO.StreamReader(fileName);

                while ((text = sr.ReadLine()) != null)
                {
                    System.Text.RegularExpressions.Match match =
                        System.Text.RegularExpressions.Regex.Match(text, @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}");
                    if(match.Success)
                    {
                        buffer = buffer + match.Value + Environment.NewLine;
                        SendDiscoveryRequest(match.Value);
                    }
                }
                // Assigned after the loop because every SendDiscoveryRequest call resets
                // configOutputText to an empty string.
                configOutputText = buffer;
                sr.Close();
            }
            if(buffer == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Creates or overwrites the file with three header lines and one line per discovered
        /// device: its network IP, a tab, and a '#' comment with MAC and location. Read241File
        /// parses this back by the leading address.
        /// </summary>
        public void Write241File(string fileName)
        {
            System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);

            string buffer;
            buffer = "List of 241's" + Environment.NewLine;
            buffer += "  One per line. Only the IP address is read by the 241 Discovery Tool." + Environment.NewLine;
            buffer += "  Anything other than a period, space or number starts a comment." + Environment.NewLine;

            foreach(var e in discResponses)
            {
                buffer += e.GetNetworkIPAddr().ToString() + " \t# Mac:" + e.GetNetworkMacAddrStr() + ", Location:" + e.GetLocationStr() + Environment.NewLine;
            }

            sw.Write(buffer);
            sw.Close();
        }

        public string[] DisplayInvalidIP(string[] ipList)
        {
            string ipPattern = @"(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])(\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])){3}";
            List<string> validIPs = new List<string>();
            string invalidIPs = "";

            foreach (string ip in ipList)
            {
                if (String.IsNullOrWhiteSpace(ip))
                    continue;
                if (System.Text.RegularExpressions.Regex.IsMatch(ip, "^" + ipPattern + "(-" + ipPattern + ")?$"))
                    validIPs.Add(ip);
                else
                    invalidIPs += ip + Environment.NewLine;
            }
            if (invalidIPs != "")
            {
                MessageBox.Show("Invalid IP address entries:" + Environment.NewLine + invalidIPs);
            }
            return validIPs.ToArray();
        }

        /// <summary>
        /// Completes the pending receive and sorts the datagram by its exact length: 128 bytes is a
        /// discovery reply, 1398 a get-config reply and 10 a set-config acknowledgement; any other
        /// length is ignored. It then starts the next receive with the same state. EndReceive fills
        /// e with the sender, which becomes the stored responder address. Exceptions are shown in a
        /// message box; because the re-arm call is inside the try, no further receive is started
        /// after one.
        /// </summary>
        public void DiscoveryCallback(IAsyncResult ar)
        {
            try
            {
                UdpClient u = ((UdpState)(ar.AsyncState)).u;
                IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                Byte[] receiveBytes;
                receiveBytes = u.EndReceive(ar, ref e);

                if(receiveBytes.Length == DiscResponse.DISCOVERY_RESPONSE_SIZE)
                {
                    discResponses.Add(new DiscResponse(receiveBytes, e.Address));
                }
                else if (receiveBytes.Length == DiscCfgResponse.DISC_GET_CFG_RESPONSE_SIZE)
                {
                    cfgRespValid = true;
                    getCfgResponse = new DiscCfgResponse(receiveBytes, e.Address);
                }
                else if (receiveBytes.Length == DiscSetCfgResponse.DISC_SET_CFG_RESPONSE_SIZE)
                {
                    setCfgRespValid = true;
                    setCfgResponses.Add(new DiscSetCfgResponse(receiveBytes, e.Address));
                }

                u.BeginReceive(new AsyncCallback(DiscoveryCallback), ar.AsyncState);

            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
