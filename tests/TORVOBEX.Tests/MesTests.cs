/*
 * Exercises each /api/MES route of the WCS over HTTP. Every test builds a Rig, which starts MesApp
 * in-process with a WcsHost pointed at it, then seeds rows with Host.Add. Where AGV or lift
 * signals matter, a test registers PLC rows with Rig.Plc and then calls Connect so the program's
 * PLC clients attach to the PlcServer instances. Requests go through Host.Post, and outcomes are
 * checked against the reply's code and message, table rows read back through Rows, PLC memory, and
 * the calls MesStore recorded. The WCSService flags and DORDEBEX.Helper.Token are static, so Rig
 * resets them for each test. PLC items are laid out by list position through Offset, so an item's
 * place in a Plc call decides which index the Word, SetWord, SetBit and Text helpers use for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using MesServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using PlcDevice;
using Xunit;

namespace TORVOBEX.Tests
{
    /// <summary>
    /// The routes the MES calls (/api/MES/...), with the MES stand-in on a real loopback socket and
    /// stand-in AGV PLCs (Siemens, port 102) in 127.0.5.0/24.
    /// </summary>
    public class MesTests
    {
        /// <summary>
        /// Each PLC gets its own loopback host because Rig.Plc always appends the same port, so
        /// several PlcServer instances in one test can only coexist on different hosts.
        /// </summary>
        private const string Z1 = "127.0.5.2", F1 = "127.0.5.3", Z2 = "127.0.5.4", Lift = "127.0.5.5", F2 = "127.0.5.6";

        [Fact]
        public void Updatestockstate_BindsRackMaterialAndSignalsTheAgvOfItsArea()
        {
            using var rig = new Rig();
            base_ware_location rack = Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ");
            rig.Host.Add(rack);
            // Item 0 is MesRes_1 and item 1 is MesRes_0, both keyed by the rack's code, so
            // Word(agv, 0) and Word(agv, 1) below read those two signals in that order.
            PlcServer agv = rig.Plc("正极1号AGV", Z1, ("MesRes_1", "ZJSL-TBHCJ001", "int"), ("MesRes_0", "ZJSL-TBHCJ001", "int"));
            rig.Connect();

            Assert.Equal(0, Bind(rig, "ZJSL-TBHCJ001", "P*01*ZT1*x", "OK").Code);
            bill_group_stock stock = Rows<bill_group_stock>().Single();
            // The material type is the barcode's third '*' field (ZT1 from P*01*ZT1*x). The status
            // goes into both MaterialStatus and TB_Status, and GY_Status is left at "nou".
            Assert.Equal(("ZT1", "OK", "OK", "nou", rack.id), (stock.MaterialType, stock.MaterialStatus, stock.TB_Status, stock.GY_Status, stock.location_id));
            Assert.Equal("InStock", Rows<base_ware_location>().Single().location_state);
            // An OK binding raises MesRes_1 to 1 and leaves MesRes_0 at 0.
            Assert.Equal((1, 0), (Word(agv, 0), Word(agv, 1)));

            // A new barcode on a bound rack rewrites its newest row; not OK is signalled on MesRes_0.
            Assert.Equal(0, Bind(rig, "ZJSL-TBHCJ001", "P*02*ZT2*x", "NG").Code);
            // Single still holds, so the second call updated the existing row instead of adding
            // one.
            stock = Rows<bill_group_stock>().Single();
            Assert.Equal(("P*02*ZT2*x", "ZT2", "NG", "NG"), (stock.BarCode, stock.MaterialType, stock.MaterialStatus, stock.TB_Status));
            // MesRes_0 is now 1 for the NG status.
            Assert.Equal(1, Word(agv, 1));
        }

        [Fact]
        public async Task Updatestockstate_RefusesEmptyStatusBusyRackUnconnectedAgvAndACallWhileOneRuns()
        {
            using var rig = new Rig();
            // The task whose source is ZJSL-TBHCJ001 marks that rack busy, which the second
            // refusal below relies on; FJSL-TBHCJ001 has no task.
            rig.Host.Add(Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ"), Location("FJSL-TBHCJ001", "FJSL", "TBHCJ"),
                new dt_agvtask { agv_tasknum = "KH-1", agv_fromaddress = "ZJSL-TBHCJ001", agv_toaddress = "ZJSL-WLX001" });
            rig.Plc("正极1号AGV", Z1, ("MesRes_1", "ZJSL-TBHCJ001", "int"));
            // This PLC row exists but nothing listens for it. Connect still reports success, and
            // the last bind below names this AGV as unconnected.
            rig.Plc("负极1号AGV", F1, start: false, ("MesRes_1", "FJSL-TBHCJ001", "int"));
            rig.Connect();

            // An empty status is refused before the busy-rack check, since the same busy rack
            // gives a different message on the next call.
            Assert.Equal((1, "物料状态不能为空"), Result(Bind(rig, "ZJSL-TBHCJ001", "P*01*ZT1*x", "")));
            Assert.Equal((1, "该货位有正在进行的任务，不能绑定"), Result(Bind(rig, "ZJSL-TBHCJ001", "P*01*ZT1*x", "OK")));

            // The database is held by another writer, so the first call waits inside; the other is refused at once.
            using var holder = new SqliteConnection("Data Source=" + Path.Combine(rig.Host.Folder, "wcs.db"));
            holder.Open();
            // A transaction on a second connection to the program's database file keeps the file
            // locked until Rollback, so a bind that must write blocks inside the route.
            SqliteTransaction hold = holder.BeginTransaction();
            // Two identical binds start together on the rack whose AGV is unconnected. One enters
            // and waits on the database; the other meets the in-progress guard.
            Task<ResultMaterstateUp>[] calls = Enumerable.Range(0, 2).Select(_ => Task.Run(() => Bind(rig, "FJSL-TBHCJ001", "N*01*FT1*x", "OK"))).ToArray();
            // WhenAny yields the call that finishes first, which is the refused one, because the
            // other cannot finish while the lock is held.
            Task<ResultMaterstateUp> first = await Task.WhenAny(calls);
            Assert.Equal((1, "请勿重复调用"), Result(await first));
            // Releasing the lock lets the waiting call continue, and it then fails on the
            // unconnected PLC rather than on the database.
            hold.Rollback();
            Assert.Equal((1, "负极1号AGVplc未连接上"), Result(await calls.Single(c => c != first)));
            // None of the refused calls left a stock row or changed any rack state.
            Assert.Empty(Rows<bill_group_stock>());
            Assert.All(Rows<base_ware_location>(), l => Assert.Null(l.location_state));
        }

        [Fact]
        public void GetLocationState_AnswersOneRackOrAllRacks()
        {
            using var rig = new Rig();
            base_ware_location bound = Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ"), free = Location("ZJSL-TBHCJ002", "ZJSL", "TBHCJ");
            rig.Host.Add(bound, free);
            // location_id uses the id that the earlier Add gave the rack.
            rig.Host.Add(new bill_group_stock { BarCode = "P*01*ZT1*x", MaterialType = "ZT1", MaterialStatus = "OK", location_id = bound.id });

            // A body with one rack code returns a one-element list for that rack, carrying its
            // bound stock's barcode, type and status.
            ResultLocationState one = rig.Host.Post<List<ResultLocationState>>("/api/MES/GetLocationState", "ZJSL-TBHCJ001").Single();
            Assert.Equal(("ZJSL-TBHCJ001", "P*01*ZT1*x", "ZT1", "OK"), (one.Devid, one.BarCode, one.MaterialType, one.MaterialStatus));
            // With no body, every rack comes back in table order, and a rack without a stock row
            // reports an empty barcode.
            List<ResultLocationState> all = rig.Host.Post<List<ResultLocationState>>("/api/MES/GetLocationState");
            Assert.Equal(new[] { ("ZJSL-TBHCJ001", "P*01*ZT1*x"), ("ZJSL-TBHCJ002", "") }, all.Select(s => (s.Devid, s.BarCode)));
        }

        [Fact]
        public void Uprequest_CreatesOneSupplyTaskWhenTheWinderAsksAndMesAccepts()
        {
            using var rig = new Rig();
            // SupplyTask_0 is a bool at item 0, so its state is bit 0 of that item's byte, which
            // SetBit flips below.
            PlcServer agv = rig.Plc("正极2号AGV", Z2, ("SupplyTask_0", "ZJSL-JRSB003", "bool"));
            rig.Connect();
            var request = new UpThreerequest { Uprequest = "1", UpequipNo = "ZJSL-JRSB003", UpbatchNo = "WO-7" };

            // While the request bit is clear the call is refused, and the message reports the
            // bit's value.
            Assert.Equal((1, "上料口请求是：False"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/Uprequest", request)));
            SetBit(agv, 0, true);
            ResultMaterstateUp result = rig.Host.Post<ResultMaterstateUp>("/api/MES/Uprequest", request);
            // The accepted reply echoes the batch number as MaterialType.
            Assert.Equal((0, "WO-7"), (result.Code, result.MaterialType));
            // A repeat request arrives while the first task exists; the Single below shows it
            // creates no second task.
            rig.Host.Post<ResultMaterstateUp>("/api/MES/Uprequest", request);

            dt_agvtask task = Rows<dt_agvtask>().Single();
            // The new task has no source yet ("nou") and waits in WaitStockOut for the MES to name
            // the material's place.
            Assert.Equal(("nou", "ZJSL-JRSB003", "正极2号AGV", "WaitStockOut", "WO-7"), (task.agv_fromaddress, task.agv_toaddress, task.agv_code, task.agv_taskstate, task.agv_materielid));
            // The accepted call asked the MES once for material, with kind 4 and the two dispatch
            // tables as candidate areas.
            OutNeedStoskRequest asked = rig.Store.Calls.OfType<OutNeedStoskRequest>().Single();
            Assert.Equal((task.agv_tasknum, 4, "WO-7", "ZJSL-JRSB003"), (asked.TaskNum, asked.Kind, asked.MaterialType, asked.Target));
            Assert.Equal(new[] { "ZJXL-FBT001", "ZJXL-FBT002" }, asked.Areas);
        }

        [Fact]
        public void InStockMaterMove_FreesTheRackAndDetachesItsMaterial()
        {
            using var rig = new Rig();
            base_ware_location rack = Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ", "InStock");
            rig.Host.Add(rack);
            rig.Host.Add(new bill_group_stock { BarCode = "P*01*ZT1*x", MaterialType = "ZT1", location_id = rack.id });

            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/InStockMaterMove", new MEStockMaterMoveRequest { Devid = "ZJSL-TBHCJ001", MaterialType = "ZT1" }).Code);
            // An unknown rack code is also answered with code 0 and changes nothing, as the Single
            // checks below confirm.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/InStockMaterMove", new MEStockMaterMoveRequest { Devid = "ZJSL-NONE", MaterialType = "ZT1" }).Code);

            Assert.Equal("NoStock", Rows<base_ware_location>().Single().location_state);
            // The stock row is kept and only unlinked from the rack.
            Assert.Null(Rows<bill_group_stock>().Single().location_id);
        }

        [Fact]
        public void OutStockMaterBind_EmptyTrayMakesAReturnTaskOnlyWhenTheLinesAsk()
        {
            using var rig = new Rig();
            // Item 0 is the lift's tray request bit and item 1 its move bit. Both must be set
            // before an empty-tray binding is accepted.
            PlcServer lift = rig.Plc("正极提升机", Lift, ("MiddleTask_tuopai2_0", "TSJ", "bool"), ("MiddleMove_0", "TSJ", "bool"));
            rig.Connect();
            // The tray request's Devid and CacheDevid become the new task's source and target.
            var tray = new MEStockMaterBindRequest { MaterialType = "空托盘", Devid = "ZJXL-KPHLX001", CacheDevid = "ZJSL-WLX002" };
            var other = new MEStockMaterBindRequest { MaterialType = "电芯", Devid = "ZJXL-A", BarCode = "ZJSL-B" };

            // With both lift bits clear, the tray is refused.
            Assert.Equal((1, "正极空盘回流线没有请求"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", tray)));
            // The refused tray stays pending, and other bindings wait for it.
            Assert.Equal((1, "choose:False"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", other)));
            SetBit(lift, 0, true);
            SetBit(lift, 1, true);
            // With both bits set, the same tray request now creates the return task.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", tray).Code);
            // A second tray request is refused because an AGV task on that line already exists.
            Assert.Equal((1, "AGV有正极物流线的任务"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", tray)));

            dt_agvtask task = Rows<dt_agvtask>().Single();
            // The return task gets worktype 2 and the AGV named here, although this test registers
            // no PLC for that AGV.
            Assert.Equal(("ZJXL-KPHLX001", "ZJSL-WLX002", "负极2号AGV", "空托盘", 2), (task.agv_fromaddress, task.agv_toaddress, task.agv_code, task.agv_materielid, task.agv_worktype));
        }

        [Fact]
        public void OutStockMaterBind_BindsMaterialToTasksAndConfirmsDispatchTableRemoval()
        {
            using var rig = new Rig();
            base_ware_location rack = Location("ZJSL-FQHCJ001", "ZJSL", "FQHCJ");
            // KH-1 is a placeholder with both ends "nou" in WaitStockOut, and KH-2 is a winding
            // supply task. The JROutBind row makes ZJXL-FBT001 the only dispatch table with a
            // binding.
            rig.Host.Add(rack, new dt_agvtask { agv_tasknum = "KH-1", agv_fromaddress = "nou", agv_toaddress = "nou", agv_taskstate = "WaitStockOut" },
                new dt_agvtask { agv_tasknum = "KH-2", agv_fromaddress = "nou", agv_toaddress = "ZJSL-JRSB003" },
                new JROutBind { Devid = "ZJXL-FBT001" });

            // A placeholder task takes the rack as source and the side's line as target.
            var toLine = new MEStockMaterBindRequest { TaskID = "GH-KH-1", Devid = "ZJSL-FQHCJ001", BarCode = "P*01*ZT1*x", MaterialType = "ZT1", MaterialStatus = "OK" };
            // The route resolves TaskID GH-KH-1 to task KH-1, as the lookup of KH-1 below shows.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", toLine).Code);
            dt_agvtask task = Rows<dt_agvtask>().Single(t => t.agv_tasknum == "KH-1");
            Assert.Equal(("ZJSL-FQHCJ001", "ZJSL-WLX001", "Create", "P*01*ZT1*x"), (task.agv_fromaddress, task.agv_toaddress, task.agv_taskstate, task.agv_materbarcode));
            bill_group_stock stock = Rows<bill_group_stock>().Single();
            // For this rack the status lands in FQ_Status, while TB_Status is set to an empty
            // string.
            Assert.Equal((rack.id, "OK", ""), (stock.location_id, stock.FQ_Status, stock.TB_Status));
            Assert.Equal("InStock", Rows<base_ware_location>().Single().location_state);

            // A winding task records the barcodes bound at the dispatch table; a table with no binding row is refused.
            var unbound = new MEStockMaterBindRequest { TaskID = "KH-2", Devid = "ZJXL-FBT003", BarCodes = new List<string>(), MaterialType = "M1", sum = 1 };
            // ZJXL-FBT003 has no JROutBind row, so this binding is refused.
            Assert.Equal(1, rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", unbound).Code);
            var toWinder = new MEStockMaterBindRequest { TaskID = "KH-2", Devid = "ZJXL-FBT001", BarCode = "R1", BarCodes = new List<string> { "A1", "A2" }, MaterialType = "M1", sum = 2 };
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", toWinder).Code);
            JROutBind bind = Rows<JROutBind>().Single();
            // The barcode list is stored joined with a trailing comma, so two codes give "A1,A2,".
            // The single barcode, type, count and task id go to their own columns.
            Assert.Equal(("A1,A2,", "R1", "M1", 2, "KH-2"), (bind.barcodes, bind.barcode, bind.materialtype, bind.sum, bind.taskid));

            // An unknown task at a dispatch table is confirmed to the MES as removed, which needs a place it knows.
            var removed = new MEStockMaterBindRequest { TaskID = "KH-9", Devid = "ZJXL-FBT002", MaterialType = "M1", sum = 3 };
            // KH-9 matches no task, so the route asks the MES to confirm the material left
            // ZJXL-FBT002. The MES holds nothing there yet and refuses.
            Assert.Equal((1, "分拨台出库确认搬走接口MES不通过"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", removed)));
            // Putting material at ZJXL-FBT002 straight into the MES store lets the next removal
            // confirmation pass.
            rig.Store.InStockMaterBind(new InStockMaterBindRequest { Devid = "ZJXL-FBT002", BarCode = "R2", MaterialType = "M1" });
            Assert.Equal((0, "未查询到当前任务号的信息"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/OutStockMaterBind", removed)));
            OutStockMaterMoveRequest move = rig.Store.Calls.OfType<OutStockMaterMoveRequest>().Single();
            // The removal sent kind 4 and took its quantity from the request's sum, 3.
            Assert.Equal(("ZJXL-FBT002", "M1", 4, 3), (move.Devid, move.MaterialType, move.Kind, move.Qty));
            // Accepting the removal emptied the MES store at that table.
            Assert.Empty(rig.Store.At("ZJXL-FBT002"));
        }

        [Fact]
        public void UpdateAGVTaskState_CompletesARackDeliveryAndSignalsTheAgv()
        {
            using var rig = new Rig();
            rig.Host.Add(Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ", "InStock"), Location("ZJSL-GYHCJ001", "ZJSL", "GYHCJ"),
                new dt_agvtask { agv_tasknum = "KH-1", agv_code = "正极1号AGV", agv_fromaddress = "ZJSL-TBHCJ001", agv_toaddress = "ZJSL-GYHCJ001", agv_materbarcode = "P*01*ZT1*a*b*c*OK", agv_materielid = "ZT1" });
            // Both signals are keyed by the destination rack and start at 1, so the completion's
            // effect on each word is visible.
            PlcServer agv = rig.Plc("正极1号AGV", Z1, ("MesRes_1", "ZJSL-GYHCJ001", "int"), ("MesRes_0", "ZJSL-GYHCJ001", "int"));
            SetWord(agv, 0, 1);
            SetWord(agv, 1, 1);
            rig.Connect();

            // An unknown task is refused and named in the message.
            Assert.Equal((1, "未查询到手动完成任务：KH-9"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-9" })));
            // The material had no stock row yet: it is made from the task's barcode.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-1" }).Code);

            // Completion frees the source rack and fills the destination.
            Assert.Equal(new[] { ("ZJSL-TBHCJ001", "NoStock"), ("ZJSL-GYHCJ001", "InStock") }, Rows<base_ware_location>().Select(l => (l.upper_code, l.location_state)));
            bill_group_stock stock = Rows<bill_group_stock>().Single();
            // The new stock row sits at the destination rack. Its status OK matches the barcode's
            // last '*' field, and its type comes from the task's material id.
            Assert.Equal(("OK", "ZT1", Rows<base_ware_location>()[1].id), (stock.MaterialStatus, stock.MaterialType, stock.location_id.Value));
            // Completion cleared MesRes_1 to 0 and left MesRes_0 at 1.
            Assert.Equal((0, 1), (Word(agv, 0), Word(agv, 1)));
            // The task row moved into history with operate type Completed.
            Assert.Empty(Rows<dt_agvtask>());
            Assert.Equal(("KH-1", "Completed"), Rows<dt_agvtask_hty>().Select(h => (h.agv_tasknum, h.agv_operatetype)).Single());
        }

        [Fact]
        public void UpdateAGVTaskState_KeepsTheTaskWhenTheMesRefuses()
        {
            using var rig = new Rig();
            // KH-1 runs from a dispatch table the MES store holds nothing for, so its completion
            // is refused. KH-2 runs from a rack to a cache row.
            rig.Host.Add(Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ", "InStock"), Location("ZXA0101", "ZJXL", "HCJ"),
                new dt_agvtask { agv_tasknum = "KH-1", agv_code = "正极2号AGV", agv_fromaddress = "ZJXL-FBT002", agv_toaddress = "ZJSL-JRSB003", agv_taskstate = "Complete", agv_remark = "true", agv_materielid = "M1", agv_qty = 2 },
                new dt_agvtask { agv_tasknum = "KH-2", agv_code = "正极1号AGV", agv_fromaddress = "ZJSL-TBHCJ001", agv_toaddress = "ZXA0101", agv_materbarcode = "P*01*ZT1*a*b*c*OK", agv_materielid = "ZT1" });
            rig.Plc("正极2号AGV", Z2, ("MesRes_1", "ZJSL-JRSB003", "int"));
            rig.Connect();

            // The MES knows no material at the winder's dispatch table, and refuses a bind without its token.
            Assert.Equal((1, "未知库位:ZJXL-FBT002"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-1" })));
            // Without the token the MES rejects the bind, and the route reports that rejection
            // with code 1.
            DORDEBEX.Helper.Token = null;
            Assert.Equal((1, "token无效"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-2" })));
            // Neither refusal removed a task or wrote history.
            Assert.Equal(new[] { "KH-1", "KH-2" }, Rows<dt_agvtask>().Select(t => t.agv_tasknum).OrderBy(t => t));
            Assert.Empty(Rows<dt_agvtask_hty>());

            // Fetching a fresh token, as Rig's constructor does, lets the same call succeed.
            DORDEBEX.Helper.GetToken();
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-2" }).Code);
            // The completion told the MES of a bind at the destination ZXA0101.
            Assert.Equal("ZXA0101", rig.Store.Calls.OfType<InStockMaterBindRequest>().Single().Devid);
        }

        [Fact]
        public void UpdateAGVTaskState_TellsTheMesOfTraysBoundAndOvenFeeds()
        {
            using var rig = new Rig();
            // KH-1 brings a tray to a cache rack. KH-2 carries the ';'-separated barcodes A and B
            // to an oven-feed line, and their types come from the stock rows.
            rig.Host.Add(Location("ZJXL-HCJ0101", "ZJXL", "HCJ"), Location("ZJSL-HXWLX001", "ZJSL", "HXWLX", "InStock"),
                new dt_agvtask { agv_tasknum = "KH-1", agv_code = "负极2号AGV", agv_fromaddress = "ZJSL-WLX001", agv_toaddress = "ZJXL-HCJ0101" },
                new dt_agvtask { agv_tasknum = "KH-2", agv_code = "负极2号AGV", agv_fromaddress = "ZJSL-HCJ002", agv_toaddress = "ZJSL-HXWLX001", agv_materbarcode = "A;B" },
                new bill_group_stock { BarCode = "A", MaterialType = "MA" }, new bill_group_stock { BarCode = "B", MaterialType = "MB" });
            rig.Plc("负极2号AGV", F2, ("MesRes_1", "ZJXL-HCJ0101", "int"));
            rig.Connect();

            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-1" }).Code);
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/UpdateAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-2" }).Code);

            // The cache rack is filled, while the feed line is left NoStock after its material
            // went to the MES.
            Assert.Equal(new[] { "InStock", "NoStock" }, Rows<base_ware_location>().Select(l => l.location_state));
            // The tray was bound at the MES with the task number as barcode, the tray material
            // type, status OK and kind 3.
            Assert.Equal(("KH-1", "空托盘", "OK", 3), rig.Store.Calls.OfType<InStockMaterBindRequest>().Select(b => (b.BarCode, b.MaterialType, b.MaterialStatus, b.Kind)).Single());
            // Each listed barcode went to the MES at the feed line with its stock row's type, in
            // list order.
            Assert.Equal(new[] { ("A", "MA"), ("B", "MB") }, rig.Store.At("ZJSL-HXWLX001").Select(m => (m.BarCode, m.MaterialType)));
            // Both stock rows were deleted once handed over, and both tasks left the table.
            Assert.Empty(Rows<bill_group_stock>());
            Assert.Empty(Rows<dt_agvtask>());
        }

        [Fact]
        public async Task DeleteAGVTaskState_CancelsThroughTheAgvHandshakeOrRefusesWithoutItsPlc()
        {
            using var rig = new Rig();
            rig.Host.Add(Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ", "InStock"), Location("ZJSL-GYHCJ001", "ZJSL", "GYHCJ", "InStock"),
                new dt_agvtask { agv_tasknum = "KH-1", agv_code = "正极1号AGV", agv_fromaddress = "ZJSL-TBHCJ001", agv_toaddress = "ZJSL-GYHCJ001", agv_materbarcode = "P1" },
                new dt_agvtask { agv_tasknum = "KH-2", agv_code = "负极1号AGV", agv_fromaddress = "FJSL-A", agv_toaddress = "FJSL-B" },
                new dt_agvtask { agv_tasknum = "KH-3", agv_code = "正极1号AGV", agv_fromaddress = "ZJSL-A", agv_toaddress = "ZJSL-B" },
                new bill_group_stock { BarCode = "P1" });
            // Item 0 holds the task id string, item 1 the W word the program writes, and item 2
            // the R word the loop below answers with.
            PlcServer agv = rig.Plc("正极1号AGV", Z1, ("task_Id", "AGV", "string"), ("taskInteractiveW", "AGV", "int"), ("taskInteractiveR", "AGV", "int"));
            rig.Connect();
            // The AGV's side of the handshake: R follows W (2 -> 1, then 0 -> 0).
            using var stop = new CancellationTokenSource();
            Task vehicle = Task.Run(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    // R becomes 1 when W is 2 and 0 when W is 0; otherwise it keeps its value. The
                    // 100 ms poll means each answer can lag a write by that much.
                    SetWord(agv, 2, Word(agv, 1) == 2 ? (ushort)1 : Word(agv, 1) == 0 ? (ushort)0 : Word(agv, 2));
                    Thread.Sleep(100);
                }
            });

            // KH-2's AGV has no PLC row, so its cancel fails.
            Assert.Equal((1, "取消任务失败"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-2" })));
            // The MES deletes KH-3 while its cancel waits on the AGV, so the cancel's own archiving fails.
            Task<ResultMaterstateUp> cancel = Task.Run(() => rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-3" }));
            // Waits up to about 10 seconds (100 polls of 100 ms) for the cancel to write W = 2, so
            // the delete below lands mid-handshake.
            for (int i = 0; i < 100 && Word(agv, 1) != 2; i++) Thread.Sleep(100);
            // DeleteTask archives KH-3 as Cancel while the cancel's handshake is still running.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteTask", new MESDeleteRequest { taskid = "KH-3" }).Code);
            // With its task already gone, the running cancel ends with code 1.
            Assert.Equal(1, (await cancel).Code);
            // KH-1 goes through the whole handshake and succeeds.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteAGVTaskState", new MEStockMaterBindRequest { TaskID = "KH-1" }).Code);
            stop.Cancel();
            await vehicle;

            // The last task id written to the AGV is KH-1's.
            Assert.Equal("KH-1", Text(agv, 0));
            // The cancel freed both of KH-1's racks and removed the stock row of its barcode P1.
            Assert.All(Rows<base_ware_location>(), l => Assert.Equal("NoStock", l.location_state));
            Assert.Empty(Rows<bill_group_stock>());
            Assert.Equal("KH-2", Rows<dt_agvtask>().Single().agv_tasknum);
            // KH-1 is archived as Delete by the cancel route and KH-3 as Cancel by DeleteTask;
            // KH-2 stays in the task table.
            Assert.Equal(new[] { ("KH-1", "Delete"), ("KH-3", "Cancel") }, Rows<dt_agvtask_hty>().Select(h => (h.agv_tasknum, h.agv_operatetype)).OrderBy(h => h.agv_tasknum));
        }

        [Fact]
        public void GetAbnormalState_ReplacesTheTaskAndAsksTheMesForItsMaterialAgain()
        {
            using var rig = new Rig();
            rig.Host.Add(new dt_agvtask { agv_tasknum = "KH-1", agv_code = "正极1号AGV", agv_fromaddress = "ZJSL-TBHCJ001", agv_toaddress = "ZJSL-TBSB001", agv_materielid = "ZT1", agv_remark = "ZJSL-TBSB001", agv_taskstate = "Executing" });

            // An unknown task gives code 1 and changes nothing.
            Assert.Equal(1, rig.Host.Post<ResulAbnormalState>("/api/MES/GetAbnormalState", new AbnormalId { taskId = "KH-9" }).Code);
            // GH-KH-1 resolves to KH-1, as in the other routes.
            Assert.Equal(0, rig.Host.Post<ResulAbnormalState>("/api/MES/GetAbnormalState", new AbnormalId { taskId = "GH-KH-1" }).Code);

            dt_agvtask task = Rows<dt_agvtask>().Single();
            // The replacement gets a new task number but keeps the old source, target and
            // material, and goes back to WaitStockOut with worktype 1. KH-1 goes to history as
            // Replace.
            Assert.NotEqual("KH-1", task.agv_tasknum);
            Assert.Equal(("ZJSL-TBHCJ001", "ZJSL-TBSB001", "WaitStockOut", "ZT1", 1), (task.agv_fromaddress, task.agv_toaddress, task.agv_taskstate, task.agv_materielid, task.agv_worktype));
            Assert.Equal(("KH-1", "Replace"), Rows<dt_agvtask_hty>().Select(h => (h.agv_tasknum, h.agv_operatetype)).Single());
            // The MES is asked again for the material, with kind 3, the new task number and four
            // cache rows as candidate areas.
            OutNeedStoskRequest asked = rig.Store.Calls.OfType<OutNeedStoskRequest>().Single();
            Assert.Equal((task.agv_tasknum, 3, "ZT1", "ZJSL-TBSB001"), (asked.TaskNum, asked.Kind, asked.MaterialType, asked.Target));
            Assert.Equal(new[] { "ZXD0201", "ZXC0201", "ZXB0201", "ZXA0201" }, asked.Areas);
        }

        [Fact]
        public void Getlocationwork_ReadsRackOccupancyFromTheAgvOfEachSide()
        {
            using var rig = new Rig();
            rig.Host.Add(Location("ZJSL-CBJ001", "ZJSL", "CBJ"), Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ"), Location("FJSL-TBHCJ001", "FJSL", "TBHCJ"));
            // Position items follow rack order: items 0 and 1 are CBJ001 and TBHCJ001 for the
            // first AGV, and item 0 is the other side's rack for the second.
            PlcServer z = rig.Plc("正极1号AGV", Z1, ("Position", "ZJSL-CBJ001", "int"), ("Position", "ZJSL-TBHCJ001", "int"));
            PlcServer f = rig.Plc("负极1号AGV", F1, ("Position", "FJSL-TBHCJ001", "int"));
            // A Position word of 1 reads back as the empty answer and 2 as the loaded one, which
            // the expected list below pairs with each rack.
            SetWord(z, 0, 1);
            SetWord(z, 1, 2);
            SetWord(f, 0, 2);
            rig.Connect();

            // An empty request returns every rack that has a Position item, named after its AGV,
            // in the order shown.
            List<LocationInfo> all = rig.Host.Post<List<LocationInfo>>("/api/MES/Getlocationwork", new LocationworkRequest());
            Assert.Equal(new[] { ("ZJSL-CBJ001", "正极1号AGV", "空"), ("ZJSL-TBHCJ001", "正极1号AGV", "有货"), ("FJSL-TBHCJ001", "负极1号AGV", "有货") },
                all.Select(l => (l.Devid, l.name, l.iswork)));
            // PLCDescroption "FJSL" keeps only that side's rack.
            List<LocationInfo> one = rig.Host.Post<List<LocationInfo>>("/api/MES/Getlocationwork", new LocationworkRequest { PLCDescroption = "FJSL" });
            Assert.Equal(("FJSL-TBHCJ001", "有货"), one.Select(l => (l.Devid, l.iswork)).Single());
        }

        [Fact]
        public void DeleteTask_FreesBothEndsAndArchivesTheTask()
        {
            using var rig = new Rig();
            rig.Host.Add(Location("ZJSL-TBHCJ001", "ZJSL", "TBHCJ", "InStock"), Location("ZJSL-GYHCJ001", "ZJSL", "GYHCJ", "InStock"),
                new dt_agvtask { agv_tasknum = "KH-1", agv_fromaddress = "ZJSL-TBHCJ001", agv_toaddress = "ZJSL-GYHCJ001" },
                new dt_agvtask { agv_tasknum = "KH-2", agv_fromaddress = "nou", agv_toaddress = "ZJSL-JRSB003" });

            // An unknown task still returns code 0, with a message saying so.
            Assert.Equal((0, "没有当前任务号"), Result(rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteTask", new MESDeleteRequest { taskid = "KH-9" })));
            // GH-KH-1 resolves to KH-1, whose two racks are then freed.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteTask", new MESDeleteRequest { taskid = "GH-KH-1" }).Code);
            // A winding supply task still waiting for material has no location at either end.
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteTask", new MESDeleteRequest { taskid = "KH-2" }).Code);

            // Both racks are free, and both deletions are archived as Cancel.
            Assert.All(Rows<base_ware_location>(), l => Assert.Equal("NoStock", l.location_state));
            Assert.Empty(Rows<dt_agvtask>());
            Assert.Equal(new[] { ("KH-1", "Cancel"), ("KH-2", "Cancel") }, Rows<dt_agvtask_hty>().Select(h => (h.agv_tasknum, h.agv_operatetype)).OrderBy(h => h.agv_tasknum));
        }

        [Fact]
        public void DeleteOvenBarCodes_DropTheFirstTwoListedBarcodesOfEachSide()
        {
            using var rig = new Rig();
            // Without their counter rows both are refused.
            Assert.Equal((1, 1), (rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteZHXBarCode").Code, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteFHXBarCode").Code));
            // taskno 1 holds the ZHX list and taskno 2 the FHX list, as the results below show.
            rig.Host.Add(new dt_task_number { taskno = 1, numtype = "A;B;C;" }, new dt_task_number { taskno = 2, numtype = "D;" },
                new bill_group_stock { BarCode = "A" }, new bill_group_stock { BarCode = "B" }, new bill_group_stock { BarCode = "C" }, new bill_group_stock { BarCode = "D" });

            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteZHXBarCode").Code);
            Assert.Equal(0, rig.Host.Post<ResultMaterstateUp>("/api/MES/DeleteFHXBarCode").Code);

            // Each side drops up to its first two entries: A and B leave "C;", and the lone D
            // leaves an empty list.
            Assert.Equal(new[] { "C;", "" }, Rows<dt_task_number>().OrderBy(n => n.taskno).Select(n => n.numtype));
            // The stock rows of the dropped barcodes are deleted, leaving only C.
            Assert.Equal("C", Rows<bill_group_stock>().Single().BarCode);
        }

        /// <summary>
        /// Posts a stock-state binding for one rack; every Updatestockstate call in these tests
        /// goes through here.
        /// </summary>
        private static ResultMaterstateUp Bind(Rig rig, string devid, string barCode, string status) =>
            rig.Host.Post<ResultMaterstateUp>("/api/MES/Updatestockstate", new MESupdateMaterStateRequest { Devid = devid, BarCode = barCode, MaterialStatus = status });

        /// <summary>
        /// Pairs code and message so that one Assert.Equal checks both.
        /// </summary>
        private static (int, string) Result(ResultMaterstateUp r) => (r.Code, r.Message);

        /// <summary>
        /// Uses the same code for upper_code and down_code. State defaults to null, which a
        /// successful binding turns into InStock.
        /// </summary>
        private static base_ware_location Location(string code, string area, string type, string state = null) =>
            new base_ware_location { upper_code = code, down_code = code, area = area, equipment_type = type, location_state = state };

        /// <summary>
        /// Opens a new VOLContext per call and disposes it, so each read reflects the rows the
        /// routes committed.
        /// </summary>
        private static List<T> Rows<T>() where T : class
        {
            using var db = new VOLContext();
            return db.Set<T>().ToList();
        }

        // Item i of a stand-in PLC sits at DB2000 byte 40 * i + 2 (a string's header there, its text 2 bytes later).
        private static int Offset(int item) => 40 * item + 2;

        /// <summary>
        /// Reads the item's two bytes high byte first, so bytes 0x00 0x02 give 2.
        /// </summary>
        private static ushort Word(PlcServer plc, int item) => (ushort)(plc.Memory.Read("DB2000", Offset(item), 2)[0] << 8 | plc.Memory.Read("DB2000", Offset(item), 2)[1]);

        /// <summary>
        /// Writes the value high byte first, matching Word, so SetWord(plc, 1, 2) stores 0x00 0x02
        /// at byte 42.
        /// </summary>
        private static void SetWord(PlcServer plc, int item, ushort value) => plc.Memory.Write("DB2000", Offset(item), new[] { (byte)(value >> 8), (byte)value });

        /// <summary>
        /// Sets bit 0 of the item's first byte, the ".0" bit that Rig.Plc gives bool items.
        /// </summary>
        private static void SetBit(PlcServer plc, int item, bool value) => plc.Memory.WriteBit("DB2000", Offset(item), 0, value);

        /// <summary>
        /// Reads the current-length byte at Offset + 1, then that many ASCII bytes; for "KH-1" the
        /// length byte is 4.
        /// </summary>
        private static string Text(PlcServer plc, int item) =>
            System.Text.Encoding.ASCII.GetString(plc.Memory.Read("DB2000", Offset(item) + 2, plc.Memory.Read("DB2000", Offset(item) + 1, 1)[0]));

        /// <summary>
        /// The program on a fresh database, the MES stand-in on 127.0.5.1 (its token fetched as
        /// StartService does), and the AGV PLCs a test adds; the pending tray choice cleared.
        /// </summary>
        private sealed class Rig : IDisposable
        {
            /// <summary>
            /// The MES web app, started in the constructor and stopped last in Dispose.
            /// </summary>
            private readonly WebApplication mes;

            public Rig()
            {
                // Port 0 lets the server pick a free port. After start, Urls holds the bound
                // address that WcsHost is told to call.
                mes = MesApp.Build("--urls", "http://127.0.5.1:0");
                mes.StartAsync().Wait();
                Store = MesApp.Store(mes);
                Host = new WcsHost(mes.Urls.Single());
                // The MES rejects binds without a token, as the token test shows, so one is
                // fetched before any test posts.
                DORDEBEX.Helper.GetToken();
                // choose and type are static and outlive a test. A refused tray turns choose
                // false, which would otherwise block later binding calls.
                WCSService.choose = true;
                WCSService.type = "";
            }

            /// <summary>
            /// The program under test; tests seed rows, post routes and start PLCs through it.
            /// </summary>
            public WcsHost Host { get; }

            /// <summary>
            /// The MES app's store, used to read the calls the program made and to place material
            /// directly.
            /// </summary>
            public MesStore Store { get; }

            /// <summary>
            /// Same as the overload below with start true.
            /// </summary>
            public PlcServer Plc(string name, string ip, params (string Item, string EquipNum, string Type)[] items) => Plc(name, ip, true, items);

            /// <summary>An enabled Siemens PLC row at ip:102 with its items (see Offset); its stand-in is started unless start is false.</summary>
            public PlcServer Plc(string name, string ip, bool start, params (string Item, string EquipNum, string Type)[] items)
            {
                // The head's remark is the first item's equipment number; First throws if no items
                // are given.
                var head = new dt_plcinfohead { plcinfo_name = name, plcinfo_type = "SiemensPLCClient", plcinfo_ip = ip, plcinfo_remark = items.First().EquipNum };
                Host.Add(head, new dt_equipmentinfo { equipment_name = name, equipment_type = "AGV", equipment_state = "Normal" });
                // Item i gets DB2000 at Offset(i), with ".0" appended for bools, so a bool at item
                // 0 is "2.0" and an int at item 1 is "42".
                Host.Add(items.Select((item, i) => (object)new dt_plcinfodetail
                {
                    // Uses the plcinfo_id read after the head row was added.
                    plcdetail_headid = head.plcinfo_id, plcdetail_name = item.Item, plcdetail_number = item.EquipNum, plcdetail_valtype = item.Type,
                    plcdetail_db = "DB2000", plcdetail_value = Offset(i) + (item.Type == "bool" ? ".0" : ""), plcdetail_remark = "",
                }).ToArray());
                // Returns null when start is false, so the result is then unusable.
                return start ? Host.StartPlc(ip + ":102") : null;
            }

            /// <summary>
            /// Asserts that the program's connect step succeeded; tests call it after all their PLC
            /// rows are in place.
            /// </summary>
            public void Connect() => Assert.True(WCSService.ConnectServer().Status);

            public void Dispose()
            {
                Host.Dispose();
                mes.StopAsync().Wait();
            }
        }
    }
}
