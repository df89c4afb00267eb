/*
 * Builds raw RFIDDISC messages byte by byte at fixed offsets, wraps them in DiscResponse,
 * DiscCfgResponse or DiscSetCfgResponse, and checks the text and flags that DiscoveryVM derives
 * from them. Private DiscoveryVM fields are set through reflection, so a test can inject a
 * configuration response or swap in a loopback UdpClient. The two UDP tests bind loopback port
 * 11000 as a fake device and wait up to two seconds for what the view model sends there, so that
 * port must be free while they run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;

namespace DiscoveryGUI.Tests
{
    public class DiscoveryVMTests
    {
        /// <summary>
        /// Expected output is matched line by line, with each line ending in Environment.NewLine.
        /// </summary>
        static string NL = Environment.NewLine;

        /// <summary>
        /// Layout used here: name from 14, MAC at 29 to 34, IP at 36, mask at 40, location from 48,
        /// status bytes at 88 and 89, telnet IP at 92 with its port at 96, and tunnel 0 IP at 98
        /// with its port at 102. Bytes that are not written stay zero.
        /// </summary>
        static Byte[] MakeDiscResponse(byte hwVersion, byte status0, byte status1, string ip, string location, string fwVersion)
        {
            Byte[] msg = new Byte[DiscResponse.DISCOVERY_RESPONSE_SIZE];
            Encoding.ASCII.GetBytes("RFIDDISC").CopyTo(msg, 0);
            msg[8] = (byte)DiscResponse.DISC_MSG_TYPE.DISC_REQ_RESP;
            msg[9] = hwVersion;
            Encoding.ASCII.GetBytes("ETHERNET241-01").CopyTo(msg, 14);
            new Byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x5A }.CopyTo(msg, 29);
            IPAddress.Parse(ip).GetAddressBytes().CopyTo(msg, 36);
            new Byte[] { 255, 255, 255, 0 }.CopyTo(msg, 40);
            Encoding.ASCII.GetBytes(location).CopyTo(msg, 48);
            msg[88] = status0;
            msg[89] = status1;
            new Byte[] { 10, 0, 0, 8 }.CopyTo(msg, 92);
            msg[96] = 23;
            new Byte[] { 10, 0, 0, 9 }.CopyTo(msg, 98);
            // The port is stored low byte first, so 0x10 then 0x27 is 0x2710, which is 10000, as
            // the second device's "Tunnel 0 port" line expects.
            msg[102] = 0x10;
            msg[103] = 0x27;
            Encoding.ASCII.GetBytes(fwVersion).CopyTo(msg, 120);
            return msg;
        }

        /// <summary>
        /// GetField returns null for a misspelled field name, and SetValue then throws, which makes
        /// the calling test fail.
        /// </summary>
        static void SetPrivate(DiscoveryVM vm, string name, object value)
        {
            typeof(DiscoveryVM).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, value);
        }

        [Fact]
        public void DetailsShowEachDeviceAsItsRevisionAllows()
        {
            DiscoveryVM vm = new DiscoveryVM();
            // Status0 0x03 gives "100 Mbps, full duplex" with telnet and tunnel 0 inactive. The
            // next device uses 0x33, and both of those then show their IP while tunnel 1 stays
            // inactive.
            vm.discResponses.Add(new DiscResponse(MakeDiscResponse(1, 0x03, 0x00, "10.0.0.1", "Lobby", ""), IPAddress.Parse("10.0.0.1")));
            // This device differs from the first in hwVersion (2 against 1) and status1 (0x10
            // against 0x00). With these values it shows a firmware line and reports both config
            // requests and a web link, while the first device shows and reports none of them.
            vm.discResponses.Add(new DiscResponse(MakeDiscResponse(2, 0x33, 0x10, "10.0.0.2", "Dock 2", "2.1.4"), IPAddress.Parse("10.0.0.2")));

            string b = vm.GetDetailsOutput(0);
            Assert.Contains("Network IP       : 10.0.0.1" + NL, b);
            Assert.Contains("Network MAC addr : 00:11:22:33:44:5A" + NL, b);
            Assert.Contains("Network mask     : 255.255.255.0" + NL, b);
            Assert.Contains("Location         : Lobby" + NL, b);
            Assert.Contains("Network Port     : 100 Mbps, full duplex" + NL, b);
            Assert.Contains("Software status  : Normal" + NL, b);
            Assert.Contains("Tunnel 0 IP      : Inactive" + NL, b);
            Assert.Contains("Telnet IP        : Inactive" + NL, b);
            Assert.DoesNotContain("Firmware version", b);
            Assert.False(vm.SupportsConfigRequest(0));
            Assert.False(vm.HasWebLink(0));

            string c = vm.GetDetailsOutput(1);
            Assert.Contains("Location         : Dock 2" + NL, c);
            Assert.Contains("Tunnel 0 port    : 10000" + NL + "Tunnel 0 IP      : 10.0.0.9" + NL, c);
            Assert.Contains("Tunnel 1 IP      : Inactive" + NL, c);
            Assert.Contains("Telnet port      : 23" + NL + "Telnet IP        : 10.0.0.8" + NL, c);
            Assert.Contains("Firmware version : 2.1.4" + NL, c);
            Assert.True(vm.SupportsConfigRequest(1));
            Assert.True(vm.HasWebLink(1));

            // A zero-filled 127-byte buffer must give goodMsg false.
            Assert.False(new DiscResponse(new Byte[127], IPAddress.Parse("10.0.0.3")).goodMsg);
        }

        [Fact]
        public void ConfigurationDecodesTheCfgResponse()
        {
            Byte[] msg = new Byte[DiscCfgResponse.DISC_GET_CFG_RESPONSE_SIZE];
            Encoding.ASCII.GetBytes("RFIDDISC").CopyTo(msg, 0);
            msg[8] = (byte)DiscResponse.DISC_MSG_TYPE.DISC_GET_CFG_RESP;
            msg[10] = 1;
            new Byte[] { 10, 0, 0, 2 }.CopyTo(msg, 11);
            msg[15] = 23;
            new Byte[] { 255, 255, 0, 0 }.CopyTo(msg, 17);
            // Bytes 29 to 32 are printed as DNS2.
            new Byte[] { 8, 8, 4, 4 }.CopyTo(msg, 29);
            BitConverter.GetBytes((UInt32)115200).CopyTo(msg, 35);
            // Only tunnel port 1 at offset 42 is set, and its value prints with a "(USB)" suffix.
            BitConverter.GetBytes((UInt16)10001).CopyTo(msg, 42);
            BitConverter.GetBytes((UInt16)443).CopyTo(msg, 46);
            msg[48] = 1;
            Encoding.ASCII.GetBytes("init.example").CopyTo(msg, 50);
            Encoding.ASCII.GetBytes("/init.cfg").CopyTo(msg, 114);
            // Both server blocks share one layout from their start (50 or 724): IP text at +0, URL
            // at +64, string at +268, retry count at +668, retry sleep at +670, long and short
            // beep at +672 and +673. Each block sets different fields, so the expected text shows
            // that each value is read from its own block.
            BitConverter.GetBytes((UInt16)3).CopyTo(msg, 718);
            msg[723] = 2;
            Encoding.ASCII.GetBytes("data.example").CopyTo(msg, 724);
            Encoding.ASCII.GetBytes("id=%s").CopyTo(msg, 992);
            BitConverter.GetBytes((UInt16)500).CopyTo(msg, 1394);
            msg[1397] = 5;

            DiscoveryVM vm = new DiscoveryVM();
            DiscCfgResponse response = new DiscCfgResponse(msg, IPAddress.Parse("10.0.0.2"));
            // The response is injected directly, so no UDP exchange is needed.
            SetPrivate(vm, "getCfgResponse", response);
            Assert.True(vm.IsGoodConfigResponse());

            string text = vm.GetConfigOutput();
            Assert.StartsWith("IP Addr Mode : 1" + NL + "IP Addr      : 10.0.0.2" + NL + "Telnet Port  : 23" + NL + "IP Mask Addr : 255.255.0.0" + NL, text);
            Assert.Contains("DNS2 Addr    : 8.8.4.4" + NL, text);
            Assert.Contains("Baud Rate    : 115200" + NL, text);
            Assert.Contains("Tunnel Port1 : 10001(USB)" + NL, text);
            Assert.Contains("SSL Port     : 443" + NL + "SSL Enabled  : True" + NL, text);
            Assert.Contains("--Init Server--" + NL + "Serv IP      : init.example" + NL + "Serv URL     : /init.cfg" + NL
                + "Serv String  : " + NL + "Retry Count  : 3" + NL + "Retry Sleep  : 0" + NL + "Long Beep    : 0" + NL + "Short Beep   : 2" + NL, text);
            Assert.Contains("--Data Server--" + NL + "Serv IP      : data.example" + NL + "Serv URL     : " + NL
                + "Serv String  : id=%s" + NL + "Retry Count  : 0" + NL + "Retry Sleep  : 500" + NL + "Long Beep    : 0" + NL + "Short Beep   : 5" + NL, text);

            // Clear acts on the same object the view model holds, so the view model's output
            // switches to the error text.
            response.Clear();
            Assert.Equal("Received incorrect response", vm.GetConfigOutput());
            // A zero-filled buffer of 1397 bytes must give goodMsg false.
            Assert.False(new DiscCfgResponse(new Byte[1397], IPAddress.Parse("10.0.0.2")).goodMsg);
        }

        [Fact]
        public void UpdateSendsTheUriAndReadsTheDeviceStatus()
        {
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11000)))
            {
                DiscoveryVM vm = new DiscoveryVM();
                // With bcast swapped for a loopback client, the request reaches the fake device
                // instead of going out on the network.
                SetPrivate(vm, "bcast", new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)));
                vm.discResponses.Add(new DiscResponse(MakeDiscResponse(2, 0x03, 0x10, "127.0.0.1", "Lobby", "2.1.4"), IPAddress.Loopback));
                vm.setUpdateUri = "http://server.example/241/app.s19";

                vm.SendUpdateRequest(0, true);
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                device.Client.ReceiveTimeout = 2000;
                Byte[] request = device.Receive(ref from);
                // Ten header bytes are followed by 204 bytes of URI, padded with zeros, which is
                // why the comparison trims trailing '\0'.
                Assert.Equal(214, request.Length);
                Assert.Equal("RFIDDISC", Encoding.ASCII.GetString(request, 0, 8));
                Assert.Equal((byte)DiscResponse.DISC_MSG_TYPE.DISC_SW_UPD, request[8]);
                Assert.Equal(vm.setUpdateUri, Encoding.ASCII.GetString(request, 10, 204).TrimEnd('\0'));

                // The string supplies ten bytes, and bytes 8 and 9 are then overwritten with the
                // message type and the status.
                Byte[] status = Encoding.ASCII.GetBytes("RFIDDISC  ");
                status[8] = (byte)DiscResponse.DISC_MSG_TYPE.DISC_SW_UPD_RESP;
                status[9] = (byte)DiscSetCfgResponse.ConfigState.CIC_CFG_COMPLETE;
                vm.setCfgResponses.Add(new DiscSetCfgResponse(status, IPAddress.Parse("10.0.0.1")));
                // A second response of nine zero bytes sits behind the good one. The good check
                // still passes, and index 0 keeps the qualifier 4 and the sender IP.
                vm.setCfgResponses.Add(new DiscSetCfgResponse(new Byte[9], IPAddress.Parse("10.0.0.2")));
                Assert.True(vm.IsGoodSetConfigResponse());
                Assert.Equal(4, vm.setCfgResponses[0].GetMsgQualifier());
                Assert.Equal("10.0.0.1", vm.setCfgResponses[0].GetIP().ToString());

                // With two responses held, the first call leaves setCfgRespValid true while
                // IsGoodSetConfigResponse turns false. Only the second call sets setCfgRespValid
                // false.
                vm.ClearSetConfigResponse();
                Assert.True(vm.setCfgRespValid);
                Assert.False(vm.IsGoodSetConfigResponse());
                vm.ClearSetConfigResponse();
                Assert.False(vm.setCfgRespValid);
            }
        }

        [Fact]
        public void SavedListLoadsBackAsDiscoveryRequests()
        {
            string fileName = Path.GetTempFileName();
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11000)))
            {
                DiscoveryVM vm = new DiscoveryVM();
                SetPrivate(vm, "bcast", new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)));
                vm.discResponses.Add(new DiscResponse(MakeDiscResponse(1, 0x03, 0x00, "127.0.0.1", "Lobby", ""), IPAddress.Loopback));

                vm.Write241File(fileName);
                string[] lines = File.ReadAllLines(fileName);
                Assert.Equal(4, lines.Length);
                Assert.Equal("List of 241's", lines[0]);
                Assert.Equal("127.0.0.1 \t# Mac:00:11:22:33:44:5A, Location:Lobby", lines[3]);

                // Reading the saved list puts each listed IP into configOutputText, empties
                // discResponses, and sends a DISC_REQ that the fake device then receives.
                Assert.True(vm.Read241File(fileName));
                Assert.Equal("127.0.0.1" + NL, vm.configOutputText);
                Assert.Empty(vm.discResponses);
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                device.Client.ReceiveTimeout = 2000;
                Byte[] request = device.Receive(ref from);
                Assert.Equal("RFIDDISC", Encoding.ASCII.GetString(request, 0, 8));
                Assert.Equal((byte)DiscResponse.DISC_MSG_TYPE.DISC_REQ, request[8]);
            }
            File.Delete(fileName);
            // Once the file is deleted, Read241File reports false.
            Assert.False(new DiscoveryVM().Read241File(fileName));
        }
    }
}
