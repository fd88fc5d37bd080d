using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using PlcDevice;
using TORVOBEX.SchedulerExecute.AGV;
using Xunit;

namespace TORVOBEX.Tests
{
    /// <summary>
    /// The AGV jobs: AGVJob (SendAGVTask1, UpdateState) and the relays ToMesggeJob, ToMesggeFJob,
    /// ToMesggeThreeJob, called as the jobs call them with the clients that ConnectServer builds.
    /// </summary>
    public class AgvTests
    {
        /// <summary>
        /// Agv is each task's agv_code and the number of most AgvItems; From and To are the default
        /// task addresses and the numbers of the DB1003 station flags.
        /// </summary>
        private const string Agv = "正极1号AGV";
        private const string From = "ZJXL-JJK001";
        private const string To = "ZJSL-QXHCJ001";

        // The AGV PLC's items: task block DB1000 (TaskTarget = the task number in it), handshake
        // and feedback words in DB1001, station flags in DB1003.
        private static readonly (string, string, string, string)[] AgvItems =
        {
            ("TaskTarget", "DB1000.0", "string", Agv), ("IsRequest", "DB1001.0", "int", Agv), ("IsTestRequest", "DB1001.2", "int", Agv),
            ("IsTaskComplete", "DB1001.4", "int", Agv), ("IsStop", "DB1001.6", "int", Agv), ("ReadUpdateAGVTask", "DB1001.8", "int", Agv),
            ("FeedBackAGV_DataOver", "DB1001.10", "int", Agv), ("FeedBackAGV_ReportAck", "DB1001.12", "int", Agv),
            ("FeedBackAGV_TaskState", "DB1001.14", "int", Agv), ("FeedBackAGV_TaskNum", "DB1001.16", "string", Agv),
            ("OnStation", "DB1003.0", "int", From), ("NGStation", "DB1003.2", "int", From), ("OnStation", "DB1003.4", "int", To), ("NGStation", "DB1003.6", "int", To),
        };

        /// <summary>
        /// Answered keeps IsTestRequest following IsRequest only during the first and last pass;
        /// the two bare calls in between run with nothing answering.
        /// </summary>
        [Fact]
        public void SendAGVTask1_WritesTaskBlockAndExecutesOnlyWhenAgvAnswers()
        {
            using var host = new WcsHost();
            var client = StartAgv(host, out PlcServer plc);
            host.Add(AgvTask("KH-001", "NoStart"));

            Answered(plc, () => AGVSchedulerExecute.SendAGVTask1(client));

            // The test expects this task block: the task number as an S7 string of 30 (bytes
            // 0-31), From with its text from 34, To with its text from 56, agv_worktype as a word
            // at 76, agv_barcode as an S7 string of 30 at 78 and agv_grade as a word at 110.
            byte[] block = plc.Memory.Read("DB1000", 0, 114);
            // The S7 string header: maximum 30, length 6 for KH-001.
            Assert.Equal(new byte[] { 30, 6 }, block[..2]);
            Assert.Equal("KH-001", Encoding.ASCII.GetString(block, 2, 6));
            Assert.Equal(From, Encoding.ASCII.GetString(block, 34, From.Length));
            Assert.Equal(To, Encoding.ASCII.GetString(block, 56, To.Length));
            // {0, 2} is agv_worktype 2 as a big-endian word; {30, 4} is the header of the P001
            // string.
            Assert.Equal(new byte[] { 0, 2, 30, 4 }, block[76..80]);
            Assert.Equal("P001", Encoding.ASCII.GetString(block, 80, 4));
            // {0, 5} is agv_grade 5; bytes 112-113 stay 0.
            Assert.Equal(new byte[] { 0, 5, 0, 0 }, block[110..114]);
            Assert.Equal("Execute", Tasks().Single().agv_taskstate);
            // IsRequest (DB1001.0) is expected back at 0 once the answered send is done.
            Assert.Equal(0, Word(plc, "DB1001", 0));

            // Without the answer the task stays NoStart and the request stays up; the next pass
            // takes the recovery handshake and clears the request.
            host.Add(AgvTask("KH-002", "NoStart"));
            AGVSchedulerExecute.SendAGVTask1(client);
            // KH-002 sorts last, so Last() is the new task; with nobody answering, IsRequest is
            // left at 1.
            Assert.Equal(("NoStart", 1), (Tasks().Last().agv_taskstate, Word(plc, "DB1001", 0)));
            AGVSchedulerExecute.SendAGVTask1(client);
            Assert.Equal(("NoStart", 0), (Tasks().Last().agv_taskstate, Word(plc, "DB1001", 0)));
            // With all signals back at 0 the pass leaves recovery and sends the task again.
            Answered(plc, () => AGVSchedulerExecute.SendAGVTask1(client));
            Assert.Equal("Execute", Tasks().Last().agv_taskstate);
        }

        /// <summary>
        /// Here TaskTarget lies at DB1004.0, and the AGV's copy of the task number is written there
        /// with a leading backspace before each pass; answer 1 is expected to give Execute and the
        /// error answer 11 WaitForAgvHandle.
        /// </summary>
        [Fact]
        public void SendAGVTasks_ReadTheNumberBackPastABackspaceAndParkATaskTheAgvRefuses()
        {
            // This AGV reports the task number it holds at DB1004, after a backspace.
            using var host = new WcsHost();
            var plc = host.StartPlc("127.0.7.2:102");
            // AgvItems is reused with only TaskTarget's address changed, so the handshake words
            // stay in DB1001.
            var client = Connect(host, (Agv, "SiemensPLCClient", "127.0.7.2", "TORVOBEX.AGVJob", AgvItems.Select(i => i.Item1 == "TaskTarget" ? (i.Item1, "DB1004.0", i.Item3, i.Item4) : i).ToArray())).Single();
            foreach (var (num, answer, state) in new[] { ("KH-001", 1, "Execute"), ("KH-002", 11, "WaitForAgvHandle") })
            {
                host.Add(AgvTask(num, "NoStart"));
                // S7String counts the backspace in the length: "\bKH-001" gives {30, 7, 8, 'K',
                // ...}.
                plc.Memory.Write("DB1004", 0, S7String("\b" + num, 30));
                Answered(plc, () => AGVSchedulerExecute.SendAGVTask1(client), answer);
                Assert.Equal(state, Tasks().Last().agv_taskstate);
            }

            // SendAGVTask raises the request for the task it rewrote.
            host.Add(AgvTask("KH-003", "WaitLoading"));
            plc.Memory.Write("DB1004", 0, S7String("\bKH-003", 30));
            // KH-003 is WaitLoading rather than NoStart and goes through SendAGVTask, not
            // SendAGVTask1; nothing answers, so only the raised request is checked.
            AGVSchedulerExecute.SendAGVTask(client);
            Assert.Equal(1, Word(plc, "DB1001", 0));
        }

        /// <summary>
        /// Stages as this test uses them: 1 takes Execute to Executing, 2 (pick-up) to
        /// FinishedStart, 3 to ExecutingEnd, and 4 moves the task into dt_agvtask_hty; a 1 in
        /// DB1001.10 (FeedBackAGV_DataOver) is the confirmation each step checks.
        /// </summary>
        [Fact]
        public void UpdateState_MovesTaskFromStartThroughPickUpAndPutDownToHistory()
        {
            // FakeMes and WcsHost get the same loopback address; the listener's prefix needs the
            // trailing slash that HttpListener requires.
            using var mes = new FakeMes("http://127.0.7.1:8707/");
            using var host = new WcsHost("http://127.0.7.1:8707");
            var client = StartAgv(host, out PlcServer plc);
            var from = new base_ware_location { upper_code = From, location_state = "Stored" };
            var to = new base_ware_location { upper_code = To, location_state = "Empty" };
            host.Add(from, to);
            // B001 is AgvTask's default agv_materbarcode, so this row, at From, is the load the
            // task picks up.
            host.Add(new bill_group_stock { stock_id = Guid.NewGuid(), BarCode = "B001", MaterialType = "M1", MaterialStatus = "OK", location_id = from.id, TB_Status = "OK", created_time = DateTime.Now });
            host.Add(AgvTask("KH-001", "Execute"));
            // OnStation for From (DB1003.0) starts at 1; the pick-up is expected to clear it.
            SetWord(plc, "DB1003", 0, 1);

            Feedback(plc, client, "KH-001", 1);
            Assert.Equal(("Executing", 1), (Tasks().Single().agv_taskstate, Word(plc, "DB1001", 10)));

            // Pick-up done: while the MES refuses the move, the feedback stays unconfirmed.
            mes.Code = 1;
            // Each refused pass still makes one MES call, so after the accepted one the count is
            // 3.
            for (int i = 0; i < 2; i++)
            {
                Feedback(plc, client, "KH-001", 2);
                Assert.Equal(("Executing", 0), (Tasks().Single().agv_taskstate, Word(plc, "DB1001", 10)));
            }
            mes.Code = 0;
            Feedback(plc, client, "KH-001", 2);
            Assert.Equal(("FinishedStart", 1), (Tasks().Single().agv_taskstate, Word(plc, "DB1001", 10)));
            Assert.Equal("UsedFree", Location(From).location_state);
            Assert.Null(Stock("B001").location_id);
            Assert.Equal(0, Word(plc, "DB1003", 0));
            // FakeMes records the last segment of the request path, then a space, then the body it
            // received.
            Assert.Equal("OutStockMaterMove {\"Devid\":\"ZJXL-JJK001\",\"MaterialType\":\"M1\",\"Kind\":1,\"Qty\":0}", mes.Calls.Last());
            // A repeated pick-up report is only confirmed: no second move.
            Feedback(plc, client, "KH-001", 2);
            // Still 3 calls: the two refused ones and the accepted one.
            Assert.Equal((3, 1), (mes.Calls.Count, Word(plc, "DB1001", 10)));

            Feedback(plc, client, "KH-001", 3);
            Assert.Equal("ExecutingEnd", Tasks().Single().agv_taskstate);
            // So is a late one: the task stays ExecutingEnd.
            Feedback(plc, client, "KH-001", 2);
            Assert.Equal("ExecutingEnd", Tasks().Single().agv_taskstate);

            Feedback(plc, client, "KH-001", 4);
            Assert.Empty(Tasks());
            var history = new VOLContext().Set<dt_agvtask_hty>().Single();
            Assert.Equal(("KH-001", "ExecutingEnd", "Finshed"), (history.agv_tasknum, history.agv_taskstate, history.agv_operatetype));
            Assert.Equal((to.id, ""), (Stock("B001").location_id, Stock("B001").TB_Status));
            Assert.Equal("EMPTY", Location(To).location_state);
            // DB1003.4 is OnStation for To, expected at 1 after the put-down.
            Assert.Equal((1, 1), (Word(plc, "DB1003", 4), Word(plc, "DB1001", 10)));
            Assert.Equal(3, mes.Calls.Count);

            // The AGV drops its flag once it has seen the confirmation; WCS then clears it.
            SetWord(plc, "DB1001", 8, 0);
            AGVSchedulerExecute.UpdateState(client);
            Assert.Equal(0, Word(plc, "DB1001", 10));
        }

        /// <summary>
        /// Stage 5 is a cancel: KH-001, not yet picked up, is expected back as a new Create task
        /// numbered KH-, the current date as yyyyMMdd and 0001, with the same addresses and barcode
        /// and a new id; KH-002, already picked up, is finished at its own destination instead.
        /// </summary>
        [Fact]
        public void UpdateState_CancelRecreatesAStartedTaskAndFinishesAPickedUpOne()
        {
            using var mes = new FakeMes("http://127.0.7.1:8707/");
            using var host = new WcsHost("http://127.0.7.1:8707");
            var client = StartAgv(host, out PlcServer plc);
            var started = AgvTask("KH-001", "Executing");
            var pickedUp = AgvTask("KH-002", "FinishedStart");
            pickedUp.agv_toaddress = "ZXB0101";
            pickedUp.agv_materbarcode = "B002";
            // Only From and ZXB0101 get location rows in this test; To has none.
            host.Add(new base_ware_location { upper_code = From, location_state = "Stored" }, new base_ware_location { upper_code = "ZXB0101", location_state = "Empty" });
            // B002 starts with no location; the cancel of the picked-up task is expected to bind
            // it to ZXB0101.
            host.Add(new bill_group_stock { stock_id = Guid.NewGuid(), BarCode = "B002", MaterialType = "M1", MaterialStatus = "OK", created_time = DateTime.Now });
            host.Add(started, pickedUp);

            Feedback(plc, client, "KH-001", 5);
            var again = Tasks().Single(t => t.agv_tasknum != "KH-002");
            Assert.Equal(("KH-" + DateTime.Now.ToString("yyyyMMdd") + "0001", "Create", From, To, "B001"), (again.agv_tasknum, again.agv_taskstate, again.agv_fromaddress, again.agv_toaddress, again.agv_materbarcode));
            Assert.NotEqual(started.agv_id, again.agv_id);

            Feedback(plc, client, "KH-002", 5);
            Assert.Equal(new[] { again.agv_tasknum }, Tasks().Select(t => t.agv_tasknum));
            var history = new VOLContext().Set<dt_agvtask_hty>().OrderBy(h => h.id).Select(h => h.agv_tasknum + " " + h.agv_taskstate + " " + h.agv_operatetype).ToList();
            // Both cancelled tasks are expected in the history with operatetype Create, in id
            // order.
            Assert.Equal(new[] { "KH-001 Executing Create", "KH-002 FinishedStart Create" }, history);
            Assert.Equal(("UsedFree", "EMPTY"), (Location(From).location_state, Location("ZXB0101").location_state));
            Assert.Equal(Location("ZXB0101").id, Stock("B002").location_id);
            // The only MES call is expected to be InStockMaterBind with Kind 3 at ZXB0101; the
            // cancel of the started task makes none.
            Assert.Equal(new[] { "InStockMaterBind {\"Devid\":\"ZXB0101\",\"MaterialType\":\"M1\",\"BarCode\":\"B002\",\"MaterialStatus\":\"OK\",\"Kind\":3}" }, mes.Calls);
            Assert.Equal(1, Word(plc, "DB1001", 10));
        }

        /// <summary>
        /// The test treats a task number as group:index: A100:1 to A100:3 form one group, and
        /// KA100:1, whose number contains A100, must be left untouched.
        /// </summary>
        [Fact]
        public void UpdateState_SegmentGroupEndsAndFreesItsOwnZzljSlots()
        {
            using var host = new WcsHost();
            var client = StartAgv(host, out PlcServer plc);
            // A slot whose down code is the tasks' destination comes first.
            host.Add(new base_ware_location { upper_code = "X", down_code = To, location_state = "Stored" });
            host.Add(new base_ware_location { upper_code = "ZJXL-ZZLJ001", location_state = "Stored" }, new base_ware_location { upper_code = "ZJXL-ZZLJ002", location_state = "Stored" });
            var tasks = new[] { AgvTask("A100:1", "Executing"), AgvTask("A100:2", "Executing"), AgvTask("A100:3", "Executing"), AgvTask("KA100:1", "Executing") };
            tasks[0].agv_fromaddress = "ZJXL-ZZLJ001";
            tasks[1].agv_fromaddress = "ZJXL-ZZLJ002";
            host.Add(tasks);

            // A segment picked up at ZZLJ001 ends there; A100:3 fails its group, A100:2 with it.
            Feedback(plc, client, "A100:1", 2);
            Feedback(plc, client, "A100:3", 3);

            Assert.Equal(new[] { "KA100:1" }, Tasks().Select(t => t.agv_tasknum));
            // X stays Stored although its down_code is To; only the two ZZLJ slots the group's
            // tasks came from are freed.
            Assert.Equal(("Stored", "EMPTY", "EMPTY"), (Location("X").location_state, Location("ZJXL-ZZLJ001").location_state, Location("ZJXL-ZZLJ002").location_state));
        }

        /// <summary>
        /// None of B009, B010 or B011 has a stock row before the passes.
        /// </summary>
        [Fact]
        public void UpdateState_TakesLoadsThatHaveNoStockRecord()
        {
            using var host = new WcsHost();
            var client = StartAgv(host, out PlcServer plc);
            var to = new base_ware_location { upper_code = To, location_state = "Empty" };
            host.Add(to, new base_ware_location { upper_code = "ZJSL-HCJ001", location_state = "Stored" });
            var oven = AgvTask("KH-001", "Executing");
            (oven.agv_fromaddress, oven.agv_toaddress, oven.agv_materbarcode) = ("ZJSL-HCJ001", "ZJ-HXWLX001", "B009");
            var rack = AgvTask("KH-002", "ExecutingEnd");
            rack.agv_materbarcode = "B010";
            var cancelled = AgvTask("KH-003", "FinishedStart");
            cancelled.agv_materbarcode = "B011";
            host.Add(oven, rack, cancelled);

            // Picked up from a rack for the horizontal oven with one barcode.
            Feedback(plc, client, "KH-001", 2);
            // Tasks() sorts by number, so First() is KH-001; its source is expected freed though
            // no stock row holds B009.
            Assert.Equal(("FinishedStart", "UsedFree"), (Tasks().First().agv_taskstate, Location("ZJSL-HCJ001").location_state));
            // Put down, or cancelled after the pick-up, at a rack: a "nou" stock row is added there, NG raised.
            foreach (var (num, stage, barCode) in new[] { ("KH-002", 4, "B010"), ("KH-003", 5, "B011") })
            {
                // NGStation for To (DB1003.6) is reset before each case, so each pass has to raise
                // it again.
                SetWord(plc, "DB1003", 6, 0);
                Feedback(plc, client, num, stage);
                Assert.DoesNotContain(num, Tasks().Select(t => t.agv_tasknum));
                // A new stock row is expected at To with MaterialStatus nou.
                Assert.Equal((to.id, "nou", 1), (Stock(barCode).location_id, Stock(barCode).MaterialStatus, Word(plc, "DB1003", 6)));
            }
        }

        /// <summary>
        /// The coater's only item, TBSB_BatchNo_W at DB2000.2, has the destination ZJSL-TBSB001 as
        /// its number, and the put-down there is expected to write the batch.
        /// </summary>
        [Fact]
        public void UpdateState_PutDownAtACoaterWritesItsBatchNumber()
        {
            using var host = new WcsHost();
            var agvPlc = host.StartPlc("127.0.7.2:102");
            var coater = host.StartPlc("127.0.7.8:102");
            var client = Connect(host, (Agv, "SiemensPLCClient", "127.0.7.2", "TORVOBEX.AGVJob", AgvItems),
                ("正极1号涂布机", "SiemensPLCClient", "127.0.7.8", "TORVOBEX.EquiJob", new[] { ("TBSB_BatchNo_W", "DB2000.2", "string", "ZJSL-TBSB001") })).Single(c => c.PLCName == Agv);
            var task = AgvTask("KH-001", "ExecutingEnd");
            task.agv_toaddress = "ZJSL-TBSB001";
            task.agv_materbarcode = "LOT1*01";
            host.Add(task, new bill_group_stock { stock_id = Guid.NewGuid(), BarCode = "LOT1*01", MaterialType = "M1", MaterialStatus = "OK", created_time = DateTime.Now });

            Feedback(agvPlc, client, "KH-001", 4);

            Assert.Empty(Tasks());
            // Read as an S7 string: byte 1 is its length and the text starts at byte 2; LOT1 is
            // the barcode LOT1*01 up to the asterisk.
            byte[] batch = coater.Memory.Read("DB2000", 2, 110);
            Assert.Equal("LOT1", Encoding.ASCII.GetString(batch, 2, batch[1]).TrimEnd('\0'));
        }

        /// <summary>
        /// The machine offsets in each row are word numbers, doubled into byte offsets: with
        /// machineOut 18000 the coater's request word lies at D bytes 36000-36001. agvIn and agvOut
        /// are DB1002 byte offsets, and in both rows agvIn = agvOut + 100.
        /// </summary>
        [Theory]
        [InlineData("正极1号AGV", "127.0.7.2", "正极1号涂布机", "127.0.7.3", "D", 100, 18050, 0, 18000)]
        [InlineData("负极1号AGV", "127.0.7.6", "负极1号辊压机", "127.0.7.7", "W", 1700, 150, 1600, 100)]
        public void ToMesggeJobs_RelayMachineBlocksBothWays(string agvName, string agvIp, string machine, string machineIp, string area, int agvIn, int machineIn, int agvOut, int machineOut)
        {
            // ToMesggeJob relays the positive side (here the first coater), ToMesggeFJob the negative
            // side (here the first press): an AGV request block goes to the machine's receive area,
            // the machine's request area to the AGV's block before it.
            using var host = new WcsHost();
            var agv = host.StartPlc(agvIp + ":102");
            var plc = host.StartPlc(machineIp + ":9600");
            Connect(host, (agvName, "SiemensPLCClient", agvIp, "TORVOBEX.AGVJob", Machine(agvName)), (machine, "OmronPLCClient", machineIp, "TORVOBEX.EquiJob", Machine(machine)));
            // AGV request block: bit 0 of its first byte, word 7 at +24, bit 3 of byte +92, bytes
            // 0x21 0x22 at +94, and the S7 strings PAL01 at +2 and OWN1 at +26.
            agv.Memory.WriteBit("DB1002", agvIn, 0, true);
            SetWord(agv, "DB1002", agvIn + 24, 7);
            agv.Memory.WriteBit("DB1002", agvIn + 92, 3, true);
            agv.Memory.Write("DB1002", agvIn + 94, new byte[] { 0x21, 0x22 });
            agv.Memory.Write("DB1002", agvIn + 2, S7String("PAL01", 20));
            agv.Memory.Write("DB1002", agvIn + 26, S7String("OWN1", 30));
            // Machine request block: word 1 at +0, 9 at +12, 0x0008 at +46 and 0x3132 at +47.
            SetWord(plc, area, machineOut * 2, 1);
            SetWord(plc, area, (machineOut + 12) * 2, 9);
            SetWord(plc, area, (machineOut + 46) * 2, 0x0008);
            SetWord(plc, area, (machineOut + 47) * 2, 0x3132);

            // Twice: the AGV's own block must still hold its values after the first run.
            Action job = agvName.StartsWith("正") ? AGVSchedulerExecute.AgvAndEquiWork : AGVSchedulerExecute.AgvAndEquiWorkF;
            job();
            job();

            // Bit 0 becomes word 1, bit 3 of byte +92 becomes 0x0008 (1 << 3), and the bytes 0x21
            // 0x22 arrive swapped, read back as 0x2221.
            Assert.Equal((1, 7, 0x0008, 0x2221), (Word(plc, area, machineIn * 2), Word(plc, area, (machineIn + 12) * 2), Word(plc, area, (machineIn + 46) * 2), Word(plc, area, (machineIn + 47) * 2)));
            // Text reads words * 2 bytes from byte word * 2 and drops trailing zeros; the strings
            // are expected without their two-byte S7 header.
            string Text(int word, int words) => Encoding.ASCII.GetString(plc.Memory.Read(area, word * 2, words * 2)).TrimEnd('\0');
            Assert.Equal(("PAL01", "OWN1"), (Text(machineIn + 1, 10), Text(machineIn + 13, 15)));
            Assert.True(agv.Memory.ReadBit("DB1002", agvOut, 0));
            Assert.Equal(9, Word(agv, "DB1002", agvOut + 24));
            Assert.True(agv.Memory.ReadBit("DB1002", agvOut + 92, 3));
            // The 13 bytes from agvOut + 94: 0x3132 swapped to 0x32 0x31, zeros up to +99, then
            // the AGV's own request block at agvOut + 100 = agvIn, which must still read 1, 0, 20,
            // 5, PAL after both runs.
            Assert.Equal(new byte[] { 0x32, 0x31, 0, 0, 0, 0, 1, 0, 20, 5, 0x50, 0x41, 0x4C }, agv.Memory.Read("DB1002", agvOut + 94, 13));
        }

        /// <summary>
        /// Y is written per bit, so byte 1 bits 4 and 6 stand for YC and YE (8 + 4 = 0xC, 8 + 6 =
        /// 0xE); D byte offsets are word numbers times two, so 3920 is D1960 and 3900 is D1950,
        /// written low byte first.
        /// </summary>
        [Fact]
        public void ToMesggeThreeJob_RelaysOvenSignalsBothWays()
        {
            using var host = new WcsHost();
            var agv = host.StartPlc("127.0.7.4:102");
            var oven = host.StartPlc("127.0.7.5:5001");
            var positiveAgv = host.StartPlc("127.0.7.9:102");
            var positiveOvens = new[] { host.StartPlc("127.0.7.10:5001"), host.StartPlc("127.0.7.11:5001") };
            Connect(host, ("负极2号AGV", "SiemensPLCClient", "127.0.7.4", "TORVOBEX.AGVJob", Machine("负极2号AGV")), ("负极3号烘烤机", "MecselPLCClient", "127.0.7.5", "TORVOBEX.EquiJob", Machine("负极3号烘烤机")),
                ("正极2号AGV", "SiemensPLCClient", "127.0.7.9", "TORVOBEX.AGVJob", Machine("正极2号AGV")), ("正极1号烘烤机", "MecselPLCClient", "127.0.7.10", "TORVOBEX.EquiJob", Machine("正极1号烘烤机")),
                ("正极3号烘烤机", "MecselPLCClient", "127.0.7.11", "TORVOBEX.EquiJob", Machine("正极3号烘烤机")));
            // YE = 1 and YF = 0 on an oven of each group.
            Array.ForEach(positiveOvens.Append(oven).ToArray(), o => o.Memory.WriteBit("Y", 1, 6, true));
            // Oven YC, D1960 and D1950; the AGV's answer bytes for the oven's first exchange.
            oven.Memory.WriteBit("Y", 1, 4, true);
            oven.Memory.Write("D", 3920, new byte[] { 3, 0 });
            oven.Memory.Write("D", 3900, new byte[] { 4, 0 });
            agv.Memory.Write("DB1002", 4996, new byte[] { 6 });
            agv.Memory.WriteBit("DB1002", 4992, 2, true);

            AGVSchedulerExecute.AgvAndEquiWorkThree();

            Assert.True(agv.Memory.ReadBit("DB1002", 4893, 6));
            // D1960's bytes {3, 0} are expected as they stand at 4894, and D1950's {4, 0} swapped
            // to {0, 4} at 4896.
            Assert.Equal(new byte[] { 3, 0, 0, 4 }, agv.Memory.Read("DB1002", 4894, 4));
            // The AGV's byte 6 at 4996 is expected in D1955, byte offset 3910.
            Assert.Equal(new byte[] { 6, 0 }, oven.Memory.Read("D", 3910, 2));
            Assert.True(oven.Memory.ReadBit("M", 86, 3));
            // YE and YF reach bits .6 and .7 of the group's transfer byte: 正极1号 at 3493 and
            // 正极3号 at 293 on 正极2号AGV, 负极3号 at 5093 on 负极2号AGV.
            (bool, bool) Transfer(PlcServer to, int at) => (to.Memory.ReadBit("DB1002", at, 6), to.Memory.ReadBit("DB1002", at, 7));
            Assert.Equal(new[] { (true, false), (true, false), (true, false) }, new[] { Transfer(positiveAgv, 3493), Transfer(positiveAgv, 293), Transfer(agv, 5093) });
        }

        /// <summary>
        /// plcs[i] listens on 127.0.7.(10 + i); the even indexes, the first oven of each pair, are
        /// stopped.
        /// </summary>
        [Fact]
        public void ToMesggeThreeJob_AnOfflineOvenKeepsTheNextOvensSlot()
        {
            // In each group the first oven goes offline and the second reports D1960 = 3, which
            // belongs at the second oven's slot, 400 bytes on.
            using var host = new WcsHost();
            var agv = host.StartPlc("127.0.7.4:102");
            host.StartPlc("127.0.7.9:102");
            string[] ovens = { "正极1号烘烤机", "正极2号烘烤机", "负极3号烘烤机", "负极4号烘烤机", "正极3号烘烤机", "正极4号烘烤机", "负极1号烘烤机", "负极2号烘烤机" };
            var plcs = ovens.Select((o, i) => host.StartPlc("127.0.7." + (10 + i) + ":5001")).ToArray();
            Connect(host, ovens.Select((o, i) => (o, "MecselPLCClient", "127.0.7." + (10 + i), "TORVOBEX.EquiJob", Machine(o)))
                .Append(("负极2号AGV", "SiemensPLCClient", "127.0.7.4", "TORVOBEX.AGVJob", Machine("负极2号AGV"))).Append(("正极2号AGV", "SiemensPLCClient", "127.0.7.9", "TORVOBEX.AGVJob", Machine("正极2号AGV"))).ToArray());
            for (int i = 0; i < ovens.Length; i += 2)
            {
                plcs[i].Stop();
                plcs[i + 1].Memory.Write("D", 3920, new byte[] { 3, 0 });
            }

            AGVSchedulerExecute.AgvAndEquiWorkThree();

            // In the previous test 负极3号 put D1960 at 4894 on 负极2号AGV; here 负极4号's value is
            // expected at 5294 = 4894 + 400.
            Assert.Equal(new byte[] { 3, 3, 3, 3 }, new[] { 8494, 5294, 2094, 9294 }.Select(at => agv.Memory.Read("DB1002", at, 1)[0]).ToArray());

            // Without 正极2号AGV the positive groups are skipped and the negative ones still run.
            WCSService.Clients.RemoveAll(c => c.PLCName == "正极2号AGV");
            plcs[3].Memory.Write("D", 3920, new byte[] { 5, 0 });
            AGVSchedulerExecute.AgvAndEquiWorkThree();
            // plcs[3] is 负极4号, so 5 replacing 3 at 5294 shows the negative groups still ran.
            Assert.Equal(5, agv.Memory.Read("DB1002", 5294, 1)[0]);
        }

        [Theory]
        [InlineData("正极1号涂布机", "涂布机")]
        [InlineData("正极1号辊压机", "辊压机")]
        public void ToMesggeJob_LogsTheFailureOfAnOfflineMachine(string machine, string section)
        {
            using var host = new WcsHost();
            host.StartPlc("127.0.7.2:102");
            var plc = host.StartPlc("127.0.7.3:9600");
            Connect(host, (Agv, "SiemensPLCClient", "127.0.7.2", "TORVOBEX.AGVJob", Machine(Agv)), (machine, "OmronPLCClient", "127.0.7.3", "TORVOBEX.EquiJob", Machine(machine)));
            plc.Stop();
            string log = System.IO.Path.Combine(AppContext.BaseDirectory, "Log", "信号传递", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // Lines already in the day's log are counted and skipped, so an entry from an earlier
            // run on the same day cannot satisfy the check.
            int before = System.IO.File.Exists(log) ? System.IO.File.ReadAllLines(log).Length : 0;

            AGVSchedulerExecute.AgvAndEquiWork();

            Assert.Contains(System.IO.File.ReadAllLines(log).Skip(before), line => line.Contains(Agv + section + "信号传递异常"));
        }

        // ---- helpers ----

        /// <summary>
        /// Runs a pass while the AGV answers as its PLC does: IsTestRequest follows IsRequest, the
        /// answer (1, or the error 11) when a request is up and 0 once it is cleared.
        /// </summary>
        private static void Answered(PlcServer plc, Action pass, int answer = 1)
        {
            // answering is shared with the thread through Volatile, so the loop sees the stop once
            // pass returns; Join waits out its last write before the test reads memory.
            bool answering = true;
            var agv = new Thread(() =>
            {
                while (Volatile.Read(ref answering))
                {
                    // IsTestRequest (DB1001.2) = IsRequest (DB1001.0) * answer: with answer 11 a
                    // raised request gives 11 and a cleared one 0.
                    SetWord(plc, "DB1001", 2, Word(plc, "DB1001", 0) * answer);
                    Thread.Sleep(50);
                }
            });
            agv.Start();
            pass();
            Volatile.Write(ref answering, false);
            agv.Join();
        }

        /// <summary>
        /// Sends the AGV's feedback for one stage as the AGV PLC would and runs UpdateState.
        /// </summary>
        private static void Feedback(PlcServer plc, WCSClient.PLCClient client, string taskNum, int stage)
        {
            // Writes FeedBackAGV_TaskNum (DB1001.16) and FeedBackAGV_TaskState (.14), clears
            // FeedBackAGV_DataOver (.10) so a 1 seen afterwards comes from this pass, and raises
            // ReadUpdateAGVTask (.8) last.
            plc.Memory.Write("DB1001", 16, S7String(taskNum, 30));
            SetWord(plc, "DB1001", 14, stage);
            SetWord(plc, "DB1001", 10, 0);
            SetWord(plc, "DB1001", 8, 1);
            AGVSchedulerExecute.UpdateState(client);
        }

        /// <summary>An S7 String[max]: max, length, the text.</summary>
        private static byte[] S7String(string text, byte max) => new byte[] { max, (byte)text.Length }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();

        private static WCSClient.PLCClient StartAgv(WcsHost host, out PlcServer plc)
        {
            plc = host.StartPlc("127.0.7.2:102");
            return Connect(host, (Agv, "SiemensPLCClient", "127.0.7.2", "TORVOBEX.AGVJob", AgvItems)).Single();
        }

        /// <summary>
        /// Each relay PLC gets one placeholder item, Ready at D0.0, numbered with the PLC's own
        /// name.
        /// </summary>
        private static (string, string, string, string)[] Machine(string name) => new[] { ("Ready", "D0.0", "int", name) };

        /// <summary>
        /// Each lookup uses a new VOLContext, so it reads what the job saved, not an entity already
        /// tracked.
        /// </summary>
        private static base_ware_location Location(string code) => new VOLContext().Set<base_ware_location>().Single(l => l.upper_code == code);

        private static bill_group_stock Stock(string barCode) => new VOLContext().Set<bill_group_stock>().Single(b => b.BarCode == barCode);

        /// <summary>
        /// A stand-in MES on the loopback: records each call as "Method body" and answers {"Code":Code}.
        /// </summary>
        private sealed class FakeMes : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public FakeMes(string url)
            {
                _listener.Prefixes.Add(url);
                _listener.Start();
                // The loop ends when GetContext throws once Dispose has closed the listener.
                new Thread(() =>
                {
                    while (_listener.IsListening)
                    {
                        HttpListenerContext call;
                        try { call = _listener.GetContext(); } catch (Exception) { return; }
                        using (var reader = new System.IO.StreamReader(call.Request.InputStream))
                        {
                            Calls.Add(call.Request.Url.AbsolutePath.Split('/').Last() + " " + reader.ReadToEnd());
                        }
                        // Every call gets the same answer, the current Code: 0 unless a test sets
                        // it.
                        call.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"Code\":" + Code + "}"));
                        call.Response.Close();
                    }
                }) { IsBackground = true }.Start();
            }

            public List<string> Calls { get; } = new List<string>();

            public int Code { get; set; }

            public void Dispose() => _listener.Close();
        }

        /// <summary>
        /// This template's agv_worktype 2, agv_barcode P001 and agv_grade 5 are the values the
        /// first test finds in the task block.
        /// </summary>
        private static dt_agvtask AgvTask(string num, string state) => new dt_agvtask
        {
            agv_id = Guid.NewGuid(), agv_tasknum = num, agv_taskstate = state, agv_tasktype = "AGVFORK", agv_code = Agv,
            agv_fromaddress = From, agv_toaddress = To, agv_worktype = 2, agv_barcode = "P001", agv_grade = 5,
            agv_materbarcode = "B001", agv_materielid = "M1", agv_createtime = DateTime.Now,
        };

        /// <summary>
        /// Sorted by number, so First and Last give the lowest and the highest task number.
        /// </summary>
        private static List<dt_agvtask> Tasks() => new VOLContext().Set<dt_agvtask>().OrderBy(t => t.agv_tasknum).ToList();

        /// <summary>
        /// Big-endian: bytes {0, 5} give 5.
        /// </summary>
        private static int Word(PlcServer plc, string area, int offset)
        {
            byte[] b = plc.Memory.Read(area, offset, 2);
            return b[0] << 8 | b[1];
        }

        /// <summary>
        /// High byte first, the inverse of Word; only the low 16 bits of value are kept.
        /// </summary>
        private static void SetWord(PlcServer plc, string area, int offset, int value) => plc.Memory.Write(area, offset, new[] { (byte)(value >> 8), (byte)value });

        /// <summary>
        /// Enters each PLC (head, items, an enabled job row) and connects them as the service does.
        /// </summary>
        private static List<WCSClient.PLCClient> Connect(WcsHost host, params (string name, string type, string ip, string job, (string item, string address, string valtype, string number)[] items)[] plcs)
        {
            foreach (var p in plcs)
            {
                var head = new dt_plcinfohead { plcinfo_name = p.name, plcinfo_type = p.type, plcinfo_ip = p.ip, plcinfo_remark = p.name, plcinfo_down = "" };
                host.Add(head);
                host.Add(p.items.Select(i => (object)new dt_plcinfodetail
                {
                    // An address such as DB1001.16 is split at the dot into plcdetail_db DB1001
                    // and plcdetail_value 16.
                    plcdetail_headid = head.plcinfo_id, plcdetail_name = i.item, plcdetail_db = i.address.Split('.')[0], plcdetail_value = i.address.Split('.')[1],
                    plcdetail_valtype = i.valtype, plcdetail_number = i.number, plcdetail_remark = i.item,
                }).ToArray());
                // The job row names the class the PLC's job runs, with a trigger interval of 1.
                host.Add(new dt_equipmentinfo { equipment_name = p.name, equipment_type = "AGV", equipment_state = "Normal", job_assemblyname = "TORVOBEX", job_classname = p.job, job_triggertype = 1, job_intervalsecond = 1 });
            }
            // ConnectServer must report success; the list returned holds every client it made, so
            // callers pick theirs with Single.
            Assert.True(WCSService.ConnectServer().Status);
            return WCSService.Clients;
        }
    }
}
