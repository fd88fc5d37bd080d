/*
 * Exercises the PLC client layer against PlcServer instances on loopback addresses. Rows entered
 * through AddPlc are connected by posting ConnectServer to WcsHost, after which WCSService.Clients
 * holds the client under test. The theory runs one read and write sequence for each vendor type in
 * its inline data, addressing items by name and equipment number, by DBItemGroup, in bulk as JSON,
 * and through the vendor client reached by reflection. It then checks the -1 marker after
 * Disconnect. The facts cover restarting the Siemens polling loop, connecting while one PLC is
 * unreachable, and closing every link through DisconnectServer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using Newtonsoft.Json;
using PlcDevice;
using TORVOBEX.WCSClient;
using TORVOBEX.WCSClient.Siemens;
using Xunit;

namespace TORVOBEX.Tests
{
    public class PlcClientTests
    {
        /// <summary>
        /// Enters a PLC row with its items ("name db value valtype [equipment]", E1 by default) and an
        /// enabled job of the same name, as the plant's operators would.
        /// </summary>
        private static dt_plcinfohead AddPlc(WcsHost host, string type, string name, string ip, params string[] items)
        {
            var head = new dt_plcinfohead { plcinfo_name = name, plcinfo_type = type, plcinfo_ip = ip, plcinfo_remark = "E1", plcinfo_down = "" };
            // The head is saved first so the context fills plcinfo_id before each detail row
            // copies it as plcdetail_headid; two AddPlc calls in one test would otherwise both
            // point at id 0.
            host.Add(head);
            // Items split on single spaces, so a doubled space survives as an empty field and is
            // stored as an empty plcdetail_value.
            host.Add(items.Select(i => i.Split(' ')).Select(i => new dt_plcinfodetail
            {
                plcdetail_headid = head.plcinfo_id, plcdetail_name = i[0], plcdetail_db = i[1], plcdetail_value = i[2],
                plcdetail_valtype = i[3], plcdetail_number = i.Length > 4 ? i[4] : "E1", plcdetail_remark = ""
            }).ToArray());
            host.Add(new dt_equipmentinfo { equipment_name = name, equipment_type = "Equi", equipment_state = "Normal", job_assemblyname = "TORVOBEX", job_classname = "TORVOBEX.EquiJob" });
            return head;
        }

        // count, ready, code: "db|value" of the int, bool and string items; hand: where the int
        // item's value 258 lies in the stand-in ("area offset hex"). CIP string items are
        // "tag.index" by the code's design. E2 has an int item of the same name as E1's at the
        // string's address; after Disconnect every read gives the failure marker -1.
        [Theory]
        [InlineData("SiemensPLCClient", "127.0.3.2:102", "DB1002|10", "DB1002|20.3", "DB1002|32", "DB1002 10 0102")]
        [InlineData("OmronPLCClient", "127.0.3.3:9600", "D100|0", "D101|3", "D110|0", "D 200 0102")]
        [InlineData("OmronCIPPLCClient", "127.0.3.4:44818", "Count|", "Ready|", "Code.0|", "COUNT 0 0201")]
        [InlineData("MecselPLCClient", "127.0.3.5:5001", "D100|0", "M10|0", "D110|0", "D 200 0201")]
        [InlineData("MecselPLCClient5010", "127.0.3.11:5010", "D100|0", "M10|0", "D110|0", "D 200 0201")]
        [InlineData("MecselPLCClient5011", "127.0.3.6:5011", "D100|0", "M10|0", "D110|0", "D 200 0201")]
        [InlineData("MecselPLCClient5002", "127.0.3.10:5002", "D100|0", "M10|0", "D110|0", "D 200 0201")]
        [InlineData("DeltaPLCClient", "127.0.3.7:502", "D100|0", "D101|3", "D110|0", "D 200 0201")]
        public void ConnectedClientReadsAndWritesIntBoolAndStringItems(string type, string endPoint, string count, string ready, string code, string hand)
        {
            using var host = new WcsHost();
            var plcServer = host.StartPlc(endPoint);
            // Turns "db|value" into two fields; for the CIP row "Count|" this yields "Count Count
            // int", so db is Count and value is empty.
            string Item(string name, string address, string valtype) => name + " " + address.Replace('|', ' ') + " " + valtype;
            // The fourth item reuses the name Count under equipment number E2 and sits at the
            // string item's address, so one name resolves to different cells per equipment.
            AddPlc(host, type, "PLC", endPoint.Split(':')[0], Item("Count", count, "int"), Item("Ready", ready, "bool"), Item("Code", code, "string"), Item("Count", code, "int") + " E2");
            Assert.True(host.Post<WebResponseContent>("/api/WCS/ConnectServer").Status);
            var plc = WCSService.Clients.Single();
            // The vendor client comes from the PLCClient property named after the type with Mecsel
            // spelled Melsec, so MecselPLCClient5010 reads property MelsecPLCClient5010; dynamic
            // lets Disconnect and ReadValues be called without naming its class.
            dynamic vendor = typeof(PLCClient).GetProperty(type.Replace("Mecsel", "Melsec")).GetValue(plc);

            string[] at = hand.Split(' ');
            // 0x0102 is 258, so the Siemens and Omron FINS rows seed 01 02 with the high byte
            // first, and the Mecsel, Delta and CIP rows seed 02 01 with the low byte first.
            plcServer.Memory.Write(at[0], int.Parse(at[1]), Convert.FromHexString(at[2]));
            Assert.Equal(258, Convert.ToInt32(plc.ReadValue("Count", "E1")));
            // 40000 is above 32767, so reading back 40000 rather than -25536 shows the int item is
            // not read as a signed 16-bit value.
            Assert.True(plc.WriteValue("Count", "E1", 40000));
            Assert.Equal(40000, Convert.ToInt32(plc.ReadValue("Count", "E1")));
            Assert.True(plc.WriteValue("Ready", "E1", true));
            Assert.Equal(true, plc.ReadValue("Ready", "E1"));
            Assert.True(plc.WriteValue("Code", "E1", "A12"));
            Assert.Equal("A12", plc.ReadValue("Code", "E1"));
            // By name alone, by the item, and all items of the equipment or of the name.
            Assert.True(plc.WriteValue("Ready", false));
            Assert.Equal(false, plc.ReadValue("Ready", "E1"));
            Assert.True(plc.WriteBarcodeValue("Code", "C56"));
            Assert.Equal("C56", plc.ReadBarcodeValue("Code"));
            Assert.True(plc.WriteValue("Code", "B34"));
            Assert.Equal("B34", plc.ReadValue("Code"));
            // Count exists under both E1 and E2, yet the name-only read returns E1's 40000.
            Assert.Equal(40000, Convert.ToInt32(plc.ReadValue("Count")));
            // The address joins db and value with a dot: "DB1002|10" becomes "DB1002.10", "D100|0"
            // becomes "D100.0", and "Count|" becomes "Count".
            Assert.Equal(40000, Convert.ToInt32(plc.ReadValue(new DBItemGroup { ItemAddress = count.TrimEnd('|').Replace('|', '.'), ItemDataType = "int" })));
            // Only E1's items appear, in entry order, each with the type it was written as.
            Assert.Equal("{\"Count\":40000,\"Ready\":false,\"Code\":\"B34\"}", plc.ReadValues("E1"));
            object countE2 = plc.ReadValue("Count", "E2");
            // E2's Count overlays the bytes holding "B34", so it must differ from both E1's value
            // and the failure marker.
            Assert.DoesNotContain(Convert.ToInt32(countE2), new[] { 40000, -1 });
            Assert.Equal(JsonConvert.SerializeObject(new Dictionary<string, object> { ["Count"] = countE2 }), (string)vendor.ReadValues("E2"));
            // Reading by item name keys each value by its equipment number.
            Assert.Equal(JsonConvert.SerializeObject(new Dictionary<string, object> { ["E1"] = 40000, ["E2"] = countE2 }), plc.ReadValuesByItemName("Count"));

            vendor.Disconnect();
            // The marker is the int -1 even for the bool and string items, not a value of their
            // own type.
            Assert.Equal(new object[] { -1, -1, -1 }, new[] { "Count", "Ready", "Code" }.Select(n => plc.ReadValue(n, "E1")));
            Assert.Equal(-1, plc.ReadBarcodeValue("Code"));
        }

        [Fact]
        public void SiemensStartAgainEndsTheEarlierPollingLoop()
        {
            using var plcServer = new PlcServer();
            plcServer.Start(IPEndPoint.Parse("127.0.3.12:102"));
            var client = new SiemensPLCClient { PLCIPAddress = "127.0.3.12", PLCName = "S" };
            client.Connect();
            int first = 0, second = 0;
            // Each Start takes a callback that its polling loop keeps invoking; the sleeps give
            // each loop time to run.
            client.Start(() => first++);
            Thread.Sleep(300);
            client.Start(() => second++);
            Thread.Sleep(300);
            // The snapshot is taken 300 ms after the second Start; if the first loop still ran,
            // first would grow during the next sleep.
            int firstThen = first;
            Thread.Sleep(300);
            client.Disconnect();
            Assert.Equal(firstThen, first);
            Assert.True(second > 0);
        }

        [Fact]
        public void ConnectLeavesOutThePlcWithNoStandInAndTellsWhy()
        {
            using var host = new WcsHost();
            host.StartPlc("127.0.3.8:9600");
            AddPlc(host, "OmronPLCClient", "served", "127.0.3.8");
            var unserved = AddPlc(host, "SiemensPLCClient", "unserved", "127.0.3.9");

            // ConnectServer still reports success and keeps only the client that connected.
            Assert.True(host.Post<WebResponseContent>("/api/WCS/ConnectServer").Status);
            Assert.Equal(new[] { "served" }, WCSService.Clients.Select(x => x.PLCName));

            // Building the client directly exposes Connect's own result: a message string,
            // returned rather than thrown.
            var plc = new PLCClient(unserved.plcinfo_type, unserved) { PLCName = unserved.plcinfo_name };
            Assert.StartsWith("连接失败,错误信息：", plc.Connect());
            Assert.False(plc.IsConnected);
        }

        [Fact]
        public void DisconnectServerClosesTheSiemensMelsecAndDeltaLinks()
        {
            using var host = new WcsHost();
            var endPoints = new[] { "127.0.3.14:102", "127.0.3.13:502", "127.0.3.15:5001" };
            Array.ForEach(endPoints, e => host.StartPlc(e));
            AddPlc(host, "SiemensPLCClient", "S", "127.0.3.14");
            AddPlc(host, "DeltaPLCClient", "D", "127.0.3.13");
            AddPlc(host, "MecselPLCClient", "M", "127.0.3.15");
            // Counts established TCP connections on this machine whose remote end is one of the
            // three endpoints; RemoteEndPoint.ToString() has the same "ip:port" form as the array.
            int Links() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Count(c => c.State == TcpState.Established && endPoints.Contains(c.RemoteEndPoint.ToString()));

            Assert.True(host.Post<WebResponseContent>("/api/WCS/ConnectServer").Status);
            // One link per PLC after connecting.
            Assert.Equal(3, Links());
            Assert.True(host.Post<WebResponseContent>("/api/WCS/DisconnectServer").Status);
            Assert.Equal(0, Links());
        }
    }
}
