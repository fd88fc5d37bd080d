/*
 * Drives EquipmentExecutor steps and EquiJob against a Plant built per test, then checks the AGV
 * tasks and location states they leave. Each test follows the same order. It declares PLC signal
 * items, adds locations, routes, stock and finished-task history, and calls steps in a fixed
 * order. It then compares the dt_agvtask rows, written as "from>to state" strings, and the
 * location_state values it reads back. Plant replaces the static WCSService.Clients list in its
 * constructor, so a step sees only the PLCs that the current test created. Two HttpListeners
 * started from static fields give every MES call either an accepting or a refusing JSON body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Entity.DomainModels;
using Microsoft.EntityFrameworkCore;
using PlcDevice;
using TORVOBEX.Jobs;
using TORVOBEX.WCSClient;
using Xunit;

namespace TORVOBEX.Tests
{
    /// <summary>
    /// The EquipmentExecutor steps as EquiJob calls them: stand-in PLCs joined to WCSService.Clients
    /// hold the machines' signals, the rows are what the plant would hold, and each test checks the
    /// tasks a step creates and the locations and stock it marks.
    /// </summary>
    public class EquipmentTests
    {
        /// <summary>
        /// In-test MES on this developer's loopback range: every call is answered with Code 0 and
        /// material M1, which is what the unload steps and the winder step need to go on.
        /// </summary>
        private static readonly string MesUrl = StartMes("http://127.0.6.1:18006/", "{\"Code\":0,\"Message\":\"ok\",\"MaterialType\":\"M1\"}");

        /// <summary>In-test MES that refuses every call.</summary>
        private static readonly string RefusingMesUrl = StartMes("http://127.0.6.1:18007/", "{\"Code\":1,\"Message\":\"refused\"}");

        /// <summary>
        /// Answers every request on the prefix with the same body, whatever its path or method. It
        /// returns the url so the static fields can hold it. Each static field initializer runs
        /// once per process, so each port is opened once and serves all tests.
        /// </summary>
        private static string StartMes(string url, string answer)
        {
            // HttpListener only accepts prefixes ending in '/', which both urls do.
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The serving loop runs on a pool thread so the field initializer returns at once.
            // GetContext blocks until the next request arrives.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext call = listener.GetContext();
                    // Neither status nor content type is set, so the response goes out with the
                    // default 200 and only the fixed JSON text.
                    call.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
                    // Closing the response sends it and ends that exchange; the loop then waits
                    // for the next call.
                    call.Response.Close();
                }
            });
            return url;
        }

        /// <summary>
        /// Both sides' roll stores take a roll back from their buffer rack. The negative rack is in
        /// state OStock and the positive one in Stored, and each ends in a task to the roll store's
        /// down code.
        /// </summary>
        [Fact]
        public void RollStoreTakesBackTheRollsOfTheBufferRacks()
        {
            using var p = new Plant();
            // AGV PLCs have no remark or down code; their signal items are keyed by location code
            // as the equipment number, here Is_Idle 1 at the roll store and 0 at the rack.
            p.Plc("负极1号AGV", "", "", ("Is_Idle", "FJXL-JJK001", 1), ("Is_Idle", "FJSL-FQHCJ001", 0));
            p.Plc("正极1号AGV", "", "", ("PLCAgvClientSendOutputToWMSInfo", "ZJXL-JJK001", 1), ("PLCAgvClientSendOutputToWMSInfo", "ZJSL-FQHCJ001", 0));
            // The roll store row carries FJSL as upper code and FJXL as down code. The expected
            // task goes to the down code FJXL-JJK001.
            p.Loc("FJSL-JJK001", "Free", "FJXL-JJK001");
            p.Loc("ZJSL-JJK001", "Free", "ZJXL-JJK001");
            p.Add(new bill_group_stock { stock_id = Guid.NewGuid(), location_id = p.Loc("FJSL-FQHCJ001", "OStock").id, BarCode = "R1", MaterialType = "M1", MaterialStatus = "OK", QX_Status = "OK" },
                  new bill_group_stock { stock_id = Guid.NewGuid(), location_id = p.Loc("ZJSL-FQHCJ001", "Stored").id, BarCode = "R2", MaterialType = "M2", MaterialStatus = "OK", GY_Status = "OK" });

            EquipmentExecutor.F_InOut_Djjk();
            EquipmentExecutor.ZF_InOut_Djjk();
            // F_InOut_Djjk runs a second time after the other step. HasTasks expects exactly two
            // tasks, so this second run must book nothing more for the same rack.
            EquipmentExecutor.F_InOut_Djjk();

            p.HasTasks("FJSL-FQHCJ001>FJXL-JJK001 Create", "ZJSL-FQHCJ001>ZJXL-JJK001 Create");
            Assert.Equal(new[] { "R1", "R2" }, p.AgvTasks().Select(t => t.agv_materbarcode).OrderBy(b => b));
            // The two sides are expected to mark different states: the negative side InTask on
            // rack and store, the positive side Inbounding.
            p.HasStates("FJSL-FQHCJ001=InTask", "FJXL-JJK001=InTask", "ZJSL-FQHCJ001=Inbounding", "ZJXL-JJK001=Inbounding");
        }

        /// <summary>
        /// Covers four coater steps: feeding the positive coater, feeding the negative coater, and
        /// unloading each one. The positive coater has no rack stock, so it gets a request task
        /// from "nou" with state WaitStockOut. The negative coater is fed from its rack holding R2.
        /// </summary>
        [Fact]
        public void CoatersAreFedFromRollStoreOrRackAndUnloaded()
        {
            using var p = new Plant();
            // SL codes name the machines as upper codes and XL codes their unload points as down
            // codes; the same pairing is used throughout.
            const string Z = "ZJSL-TBSB001", F = "FJSL-TBSB001";
            p.Plc("正极1号涂布机", Z, "ZJXL-TBSB001", ("CanUseWorkOrder", Z, true), ("OrderQty", Z, false), ("MaterialType", Z, "M1"), ("ProcessName", Z, "TB-01"),
                ("SingleFaceMode", Z, false), ("DoubleFaceMode", Z, true), ("work_complete", Z, true), ("WorkMode", Z, "W1"));
            p.Plc("正极1号AGV", "", "", ("Request", "ZJSL-TBHCJ001", 1), ("Request", "ZJXL-JJK001", 1));
            p.Feeds("ZJSL-TBHCJ001", Z, "Empty");
            p.Loc("ZJSL-JJK001", "Empty", "ZJXL-JJK001");
            p.Unloads("ZJXL-TBSB001", "ZJSL-GYHCJ001", "可用");
            p.Plc("负极1号涂布机", F, "FJXL-TBSB001", ("sProduct", F, true), ("sProductLatch", F, true), ("sMaterialLotNo", F, "M2"), ("sVLSCode", F, "TB-02"),
                ("sSingleMode", F, false), ("sDoubleMode", F, false), ("SBsfkxwl", F, true), ("SBlwlh", F, "W2"));
            // The negative rack reports sLocation 2 and holds roll R2, and the expected task runs
            // from that rack to the coater.
            p.Plc("负极1号AGV", "", "", ("sLocation", "FJSL-TBHCJ001", 2));
            p.Stock(p.Feeds("FJSL-TBHCJ001", F, "Stored"), "R2", "M2");
            p.Unloads("FJXL-TBSB001", "FJSL-GYHCJ001", "Null");

            EquipmentExecutor.Z_TBSB_UpTask();
            EquipmentExecutor.TBSB_UpTask();
            EquipmentExecutor.Z_TBSB_DownTask();
            EquipmentExecutor.F_TBSB_DownTask();

            // The unload of the positive coater turns its target from 可用 into 非可用. The unload of
            // the negative coater turns Null into Outing. Both targets come from Unloads.
            p.HasTasks("nou>ZJSL-TBHCJ001 WaitStockOut", "FJSL-TBHCJ001>FJSL-TBSB001 Create", "ZJXL-TBSB001>ZJSL-GYHCJ001 Create", "FJXL-TBSB001>FJSL-GYHCJ001 Create");
            // The request task's number is expected to end in "-01".
            Assert.EndsWith("-01", p.AgvTasks().Single(t => t.agv_fromaddress == "nou").agv_tasknum);
            p.HasStates("ZJXL-JJK001=Outing", "ZJSL-TBHCJ001=Outing", "FJSL-TBHCJ001=OutboundLocked", "ZJSL-GYHCJ001=非可用", "FJSL-GYHCJ001=Outing");
        }

        /// <summary>
        /// Two racks hold rolls of batch M1 with barcodes A1*01 and B1*01, and both report 2. The
        /// rack holding B1*01 is expected to be chosen.
        /// </summary>
        [Fact]
        public void NegativeCoaterIsLoadedWithTheHighestRollOfItsBatchAndToldThatRollsBatch()
        {
            using var p = new Plant();
            const string F = "FJSL-TBSB001";
            p.Plc("负极1号AGV", "", "", ("TBSBDW_PLC_Request_ZT", "FJSL-TBHCJ001", 2), ("TBSBDW_PLC_Request_ZT", "FJSL-TBHCJ002", 2));
            p.Plc("负极1号涂布机", F, "", ("PLC_Request", F, true), ("PLC_Request_VX", F, true), ("PLC_Request_CPHAO", F, "M1"), ("PLC_Request_GxDM", F, "P1"),
                ("PLC_Request_DTSM", F, false), ("PLC_Request_SSSM", F, false), ("PLC_Request_GSBD", F, ""));
            p.Stock(p.Feeds("FJSL-TBHCJ001", F, "空货位"), "A1*01", "M1");
            p.Stock(p.Feeds("FJSL-TBHCJ002", F, "空货位"), "B1*01", "M1");

            EquipmentExecutor.F_TBSB_UpTask();

            p.HasTasks("FJSL-TBHCJ002>FJSL-TBSB001 Create");
            // The step is expected to write the part of the chosen barcode before '*' into the
            // string item PLC_Request_GSBD: B1 from B1*01. Any NUL characters are trimmed before
            // comparing.
            Assert.Equal("B1", p.Read("负极1号涂布机", "PLC_Request_GSBD", F).TrimEnd('\0'));
        }

        /// <summary>
        /// The negative press has no stocked rack. Its feed becomes a WaitStockOut request, and its
        /// rack keeps Free. The positive press is fed R2 from its rack, which then reads InStock.
        /// </summary>
        [Fact]
        public void RollerPressesAreFedAndUnloaded()
        {
            using var p = new Plant();
            const string Z = "ZJSL-GYSB001", F = "FJSL-GYSB001";
            p.Plc("负极1号辊压机", F, "FJXL-GYSB001", ("PalletReq_PLC", F, true), ("BeginInfor", F, true), ("MaterialCode_PLC", F, "M1"), ("QRCode_PLC", F, "Q1"),
                ("IsNEAutoManual", F, true), ("DownScanningBarCodeInside", F, "M1"));
            p.Plc("负极1号AGV", "", "", ("Is_Idle", "FJSL-GYHCJ001", 1), ("Is_Idle", "FJXL-JJK001", 1));
            // A finished task from the rack to the press, ten minutes old, gives the feed step a
            // history entry for this press.
            p.Done("FJSL-GYHCJ001", F);
            // A finished task from the negative unload point to the cleaner rack gives the unload
            // step its history entry.
            p.Done("FJXL-GYSB001", "FJSL-QXHCJ001");
            p.Feeds("FJSL-GYHCJ001", F, "Free");
            p.Loc("FJSL-JJK001", "Free", "FJXL-JJK001");
            p.Unloads("FJXL-GYSB001", "FJSL-QXHCJ001", "库存有货");
            p.Plc("正极1号辊压机", Z, "ZJXL-GYSB001", ("GYSB_GetEnable", Z, true), ("Isnoagv", Z, true), ("GYSB_GetMaterielTypeUp", Z, "M2"), ("GYSB_getmaterielDT", Z, "D1"),
                ("GYSB_GetMaterielType", Z, true), ("GYSB_PalletUnloadRequest", Z, "M2"));
            p.Plc("正极1号AGV", "", "", ("HKSB_DownloadDone", "ZJSL-GYHCJ001", 2));
            p.Done("ZJSL-GYHCJ001", Z);
            p.Stock(p.Feeds("ZJSL-GYHCJ001", Z, "Free"), "R2", "M2");
            p.Unloads("ZJXL-GYSB001", "ZJSL-QXHCJ001", "Empty");

            EquipmentExecutor.Z_GYSB_UpTask();
            EquipmentExecutor.F_GYSB_UpTask();
            EquipmentExecutor.Z_GYSB_DownTask();
            EquipmentExecutor.F_GYSB_DownTask();

            p.HasTasks("nou>FJSL-GYSB001 WaitStockOut", "ZJSL-GYHCJ001>ZJSL-GYSB001 Create", "ZJXL-GYSB001>ZJSL-QXHCJ001 Create", "FJXL-GYSB001>FJSL-QXHCJ001 Create");
            // The task to the positive press must carry R2, the barcode of the stock on its rack.
            Assert.Equal("R2", p.AgvTasks().Single(t => t.agv_toaddress == Z).agv_materbarcode);
            p.HasStates("FJXL-JJK001=InTask", "FJSL-GYHCJ001=Free", "ZJSL-GYHCJ001=InStock", "ZJSL-QXHCJ001=InStock", "FJSL-QXHCJ001=库存锁定");
        }

        /// <summary>
        /// Each slitter is fed and then unloaded. The unload is split into legs with empty
        /// to-addresses, numbered in the part of the task number after ':', with the axis in
        /// agv_barcode.
        /// </summary>
        [Fact]
        public void SlittersAreFedAndUnloadedInLegsOfAtMost750mm()
        {
            using var p = new Plant();
            const string Z = "ZJSL-FQSB001", F = "FJSL-FQSB001";
            // Width 200 and one roll per axis on the negative slitter. The positive one below
            // reports width 500 with one roll per axis.
            p.Plc("负机2号分切机", F, "FJXL-FQSB001", ("EnablingwOrder", F, true), ("IsNEAutoManual", F, true), ("NotSHScanCode", F, "M1"), ("UpimmediateScanFeedback", F, "P1"),
                ("极卷组号", F, true), ("极卷组放卷呼叫", F, "M1"), ("目前最大库存宽度", F, 200), ("A轴待切入数量", F, 1), ("B轴待切入数量", F, 1));
            p.Plc("负极1号AGV", "", "", ("CacheOutMandrillReq", "FJSL-FQHCJ001", 1), ("CacheOutMandrillReq", "FJXL-JJK001", 1));
            p.Done("FJSL-FQHCJ001", F);
            p.Feeds("FJSL-FQHCJ001", F, "库存有货");
            p.Loc("FJSL-JJK001", "库存有货", "FJXL-JJK001");
            p.Unloads("FJXL-FQSB001", "FJSL-FQCJ001", "入货");
            p.Plc("正机2号分切机5010", Z, "ZJXL-FQSB001", ("MachineStatus", Z, true), ("LoadRequest", Z, true), ("BatchNo", Z, "M2"), ("ProcessName", Z, "P2"),
                ("UnloadRequest", Z, true), ("UnloadMaterial", Z, "M2"), ("RollWidth", Z, 500), ("AAxisRollCount", Z, 1), ("BAxisRollCount", Z, 1));
            p.Plc("正极1号AGV", "", "", ("BarcodeValid", "ZJSL-FQHCJ001", 0));
            p.Done("ZJSL-FQHCJ001", Z);
            p.Stock(p.Feeds("ZJSL-FQHCJ001", Z, "Free"), "R2", "M2");
            p.Unloads("ZJXL-FQSB001", "ZJSL-FQCJ001", "Stored");

            EquipmentExecutor.Z_FQSB_UpTask();
            EquipmentExecutor.F_FQSB_UpTask();
            EquipmentExecutor.Z_FQSB_DownTask();
            EquipmentExecutor.F_FQSB_DownTask();

            // 200 mm x (1 + 1) fits one vehicle: legs A, B and the return; 500 mm x (1 + 1) does not: leg B and the return.
            p.HasTasks("nou>FJSL-FQSB001 WaitStockOut", "ZJSL-FQHCJ001>ZJSL-FQSB001 Create", "FJXL-FQSB001> Create", "FJXL-FQSB001> Create", "FJSL-FQCJ001> Create", "ZJXL-FQSB001> Create", "ZJSL-FQCJ001> Create");
            // Substring from ':' keeps each task's leg suffix, and agv_barcode adds the axis
            // letter or nothing. Ordinal sorting puts ":2 B" before ":2,END " because a space
            // (0x20) sorts before a comma (0x2C).
            Assert.Equal(new[] { ":1 A", ":1 B", ":2 B", ":2,END ", ":3,END " }, p.AgvTasks().Where(t => t.agv_toaddress == "")
                .Select(t => t.agv_tasknum.Substring(t.agv_tasknum.IndexOf(':')) + " " + t.agv_barcode).OrderBy(t => t, StringComparer.Ordinal));
            p.HasStates("FJXL-JJK001=库存锁定", "ZJSL-FQHCJ001=Inbound", "FJSL-FQCJ001=出货", "ZJSL-FQCJ001=Inbound");
        }

        /// <summary>
        /// Feeds and unloads that have no finished task in the history still happen. A press whose
        /// rack has no stock is passed over for the press whose rack holds a roll.
        /// </summary>
        [Fact]
        public void MachinesWithNoTaskHistoryOrAnEmptyRackAreServed()
        {
            using var p = new Plant();
            const string S = "FJSL-FQSB001", Q = "FJSL-QXSB001";
            // The cleaner rack FJSL-QXHCJ002 reports huowei 2, but its location is Outing and
            // holds no stock. No task toward the cleaner is expected.
            p.Plc("负极1号AGV", "", "", ("Is_Idle", "FJSL-GYHCJ001", 0), ("Is_Idle", "FJSL-GYHCJ002", 0), ("CacheOutMandrillReq", "FJSL-QXHCJ001", 1),
                ("CacheOutMandrillReq", "FJSL-FQHCJ001", 0), ("huowei", "FJSL-QXHCJ002", 2));
            foreach ((string name, string press) in new[] { ("负极1号辊压机", "FJSL-GYSB001"), ("负极2号辊压机", "FJSL-GYSB002") })
            {
                // Replace turns FJSL-GYSB00n into FJXL-GYSB00n, the press's down code, for each of
                // the two presses.
                p.Plc(name, press, press.Replace("SL", "XL"), ("PalletReq_PLC", press, true), ("BeginInfor", press, true), ("MaterialCode_PLC", press, "M1"),
                    ("QRCode_PLC", press, "Q1"), ("IsNEAutoManual", press, true), ("DownScanningBarCodeInside", press, "M1"));
            }
            // Press 1's rack is empty, press 2's holds its roll; neither press has a task in the history.
            p.Feeds("FJSL-GYHCJ001", "FJSL-GYSB001", "OStock");
            p.Stock(p.Feeds("FJSL-GYHCJ002", "FJSL-GYSB002", "OStock"), "R2", "M1");
            p.Unloads("FJXL-GYSB001", "FJSL-QXHCJ001", "库存有货");
            p.Plc("负机2号分切机", S, "FJXL-FQSB001", ("EnablingwOrder", S, true), ("IsNEAutoManual", S, true), ("NotSHScanCode", S, "M1"), ("UpimmediateScanFeedback", S, "P1"));
            // The slitter's rack is in state 库存无货 yet holds R3, and a feed task from it is still
            // expected.
            p.Stock(p.Feeds("FJSL-FQHCJ001", S, "库存无货"), "R3", "M1");
            p.Plc("负极清洗机", Q, "FJXL-QXSB001", ("SBkrkq", Q, true), ("SBsqrkbz", Q, true), ("SBrkwlh", Q, "M1"), ("SBrkstr", Q, "C1"));
            p.Feeds("FJSL-QXHCJ002", Q, "Outing");

            EquipmentExecutor.F_GYSB_UpTask();
            EquipmentExecutor.F_GYSB_DownTask();
            EquipmentExecutor.F_FQSB_UpTask();
            EquipmentExecutor.F_QXSB_UpTask();

            p.HasTasks("FJSL-GYHCJ002>FJSL-GYSB002 Create", "FJXL-GYSB001>FJSL-QXHCJ001 Create", "FJSL-FQHCJ001>FJSL-FQSB001 Create");
        }

        /// <summary>
        /// The negative cleaner's rack is Null with no stock, so its feed becomes a WaitStockOut
        /// request, and the rack keeps Null. The positive cleaner is fed R2 from its rack in state
        /// Create.
        /// </summary>
        [Fact]
        public void CleanersAreFedAndUnloaded()
        {
            using var p = new Plant();
            const string Z = "ZJSL-QXSB001", F = "FJSL-QXSB001";
            p.Plc("负极清洗机", F, "FJXL-QXSB001", ("SBkrkq", F, true), ("SBsqrkbz", F, true), ("SBrkwlh", F, "M1"), ("SBrkstr", F, "C1"), ("SBzdfscqqq", F, true), ("sbzdfscwlh", F, "M1"));
            p.Plc("负极1号AGV", "", "", ("huowei", "FJSL-QXHCJ001", 1), ("huowei", "FJXL-JJK001", 1));
            p.Feeds("FJSL-QXHCJ001", F, "Null");
            p.Loc("FJSL-JJK001", "Null", "FJXL-JJK001");
            p.Unloads("FJXL-QXSB001", "FJSL-FQHCJ001", "Null");
            p.Plc("正极清洗机", Z, "ZJXL-QXSB001", ("Requttosto", Z, true), ("Task_CompleteSignal", Z, true), ("MaterialType", Z, "M2"), ("Batch", Z, "B2"), ("WorkMode", Z, "W2"));
            // JKGRequst at the positive roll store is false, and the positive feed is expected to
            // come from the rack.
            p.Plc("正极1号AGV", "", "", ("JKGRequst", "ZJXL-JJK001", false), ("LocationState", "ZJSL-QXHCJ001", 2));
            p.Stock(p.Feeds("ZJSL-QXHCJ001", Z, "Create"), "R2", "M2");
            // R1 is stock bound to no location; location_id stays null.
            p.Stock(null, "R1", "M1");
            p.Unloads("ZJXL-QXSB001", "ZJSL-FQHCJ001", "可用");

            EquipmentExecutor.Z_QXSB_UpTask();
            EquipmentExecutor.F_QXSB_UpTask();
            EquipmentExecutor.Z_QXSB_DownTask();
            EquipmentExecutor.F_QXSB_DownTask();

            p.HasTasks("nou>FJSL-QXSB001 WaitStockOut", "ZJSL-QXHCJ001>ZJSL-QXSB001 Create", "ZJXL-QXSB001>ZJSL-FQHCJ001 Create", "FJXL-QXSB001>FJSL-FQHCJ001 Create");
            // Both unload targets end as the states shown: 可用 turns into 非可用 and Null turns into
            // Outing.
            p.HasStates("FJXL-JJK001=Outing", "FJSL-QXHCJ001=Null", "ZJSL-QXHCJ001=非可用", "ZJSL-FQHCJ001=非可用", "FJSL-FQHCJ001=Outing");
        }

        /// <summary>
        /// The oven with HKSB_GetEnable gets four request tasks, each with its own task number, all
        /// on the positive AGV. The separator station gets one task from ZJXL-GMHX001 along its
        /// route.
        /// </summary>
        [Fact]
        public void OvensRequestFourRollsOrSeparatorMaterialOnce()
        {
            using var p = new Plant();
            const string H = "ZJSL-HKSB003", G = "ZJSL-GMHX_A1";
            p.Plc("正极3号烘烤机", H, "", ("HKSB_GetEnable", H, true), ("HKSB_GetMaterielType", H, 5));
            p.Plc("正极1号烘烤机", G, "", ("AGV_Trigger", G, true), ("Out_MID", G, 5));
            p.Plc("正极提升机", "ZJSL-TSJ001", "", ("Request_Out", "ZJSL-TSJ001", true), ("Out_Req", "ZJSL-TSJ001", 2), ("Request_In", "ZJSL-TSJ001", false), ("In_Req", "ZJSL-TSJ001", 0));
            p.Route("ZJXL-GMHX001", G);

            // Both steps run twice. The expected list still holds four oven requests and one
            // separator task, so the second round must add nothing.
            for (int run = 0; run < 2; run++)
            {
                EquipmentExecutor.Z_HKSB_UpTask();
                EquipmentExecutor.GMHKSB_UpTask();
            }

            p.HasTasks("nou>nou WaitStockOut", "nou>nou WaitStockOut", "nou>nou WaitStockOut", "nou>nou WaitStockOut", "ZJXL-GMHX001>" + G + " Create");
            List<dt_agvtask> oven = p.AgvTasks().Where(t => t.agv_remark == H).ToList();
            Assert.Equal(4, oven.Select(t => t.agv_tasknum).Distinct().Count());
            Assert.All(oven, t => Assert.Equal("正极1号AGV", t.agv_code));
            // A bool item is read back through ToString, so "False" shows that the oven step
            // cleared its enable signal.
            Assert.Equal("False", p.Read("正极3号烘烤机", "HKSB_GetEnable", H));
        }

        /// <summary>
        /// Queue rows hold barcodes separated by ';'. The step takes the first two of each queue
        /// and sends them to the oven named by the first roll's stock Remark1.
        /// </summary>
        [Fact]
        public void LiftSendsTheNextTwoQueuedRollsToTheirOven()
        {
            using var p = new Plant();
            p.Plc("正极提升机", "ZJSL-TSJ001", "", ("ZTSJdrawer", "ZJSL-TSJ001", true), ("FTSJdrawer", "ZJSL-TSJ001", true));
            // Queue 1 "R1;R2;R5;" should yield a task for "R1;R2" and keep "R5;". Queue 2 "R3;R4;"
            // should yield "R3;R4" and end empty.
            p.Add(new dt_task_number { taskno = 1, numtype = "R1;R2;R5;" }, new dt_task_number { taskno = 2, numtype = "R3;R4;" });
            // Remark1 names the oven each queue's rolls go to: ZJSL-HKSB003 for R1 and
            // FJSL-HKSB003 for R3.
            p.Stock(null, "R1", "M1", "ZJSL-HKSB003");
            p.Stock(null, "R3", "M1", "FJSL-HKSB003");

            EquipmentExecutor.Z_TSJ_DownTask();

            p.HasTasks("ZJXL-WLX002>ZJSL-HKSB003 Create", "FJXL-WLX002>FJSL-HKSB003 Create");
            Assert.Equal(new[] { "R1;R2", "R3;R4" }, p.AgvTasks().Select(t => t.agv_materbarcode).OrderBy(b => b));
            Assert.Equal(new[] { "R5;", "" }, new VOLContext().Set<dt_task_number>().OrderBy(n => n.taskno).Select(n => n.numtype));
        }

        /// <summary>
        /// ZF_XJJK_DownTask books a WaitStockOut request for FJXL-ZZLJ001 and reserves that row.
        /// ZF_KPHLX_DownTask runs twice and yields one WaitBind task. Z_ZZLJ_Task sends R1 on to
        /// rack row ZXC0101.
        /// </summary>
        [Fact]
        public void FinalStationsGoToTheNextRackRowAndStationsGetEmptyPallets()
        {
            using var p = new Plant();
            p.Plc("负极1号AGV", "", "", ("Position", "FJXL-ZZLJ001", 1));
            p.Plc("正极提升机", "ZJSL-TSJ001", "", ("PLCCall501Put", "ZJSL-TSJ001", true), ("PLCCall601Put", "ZJSL-TSJ001", false), ("PLCCall501Back1", "ZJSL-TSJ001", true));
            p.Add(new bill_group_stock { stock_id = Guid.NewGuid(), location_id = p.Loc("ZJSL-ZZLJ001", "Free", "ZJXL-ZZLJ001").id, BarCode = "R1", MaterialType = "M1", FQ_Status = "OK" });
            // The last finished task from the station went to ZXB0101. The next task is expected
            // to go to ZXC0101, the row after it.
            p.Done("ZJXL-ZZLJ001", "ZXB0101");
            p.RackRows("Empty");
            p.Route("FJXL-KPHLX001", "FJXL-ZZLJ001");
            p.Loc("FJSL-ZZLJ001", "None", "FJXL-ZZLJ001");

            EquipmentExecutor.ZF_XJJK_DownTask();
            EquipmentExecutor.ZF_KPHLX_DownTask();
            EquipmentExecutor.ZF_KPHLX_DownTask();
            EquipmentExecutor.Z_ZZLJ_Task();

            p.HasTasks("nou>FJXL-ZZLJ001 WaitStockOut", "ZJXL-KPHLX001>nou WaitBind", "ZJXL-ZZLJ001>ZXC0101 Create");
            // The stock's FQ_Status changes from OK to OKdoing once its task is booked.
            Assert.Equal("OKdoing", new VOLContext().Set<bill_group_stock>().Single(s => s.BarCode == "R1").FQ_Status);
            p.HasStates("FJXL-ZZLJ001=ReservedOutStock", "ZJXL-ZZLJ001=Locking", "ZXC0101=Locking");
        }

        /// <summary>
        /// Same setup as the ZF_XJJK_DownTask part of the final-station test, but every MES call is
        /// refused.
        /// </summary>
        [Fact]
        public void AStepThatAsksTheMesMakesNoTaskAndReservesNothingWhenTheMesRefuses()
        {
            using var p = new Plant(RefusingMesUrl);
            p.Plc("负极1号AGV", "", "", ("Position", "FJXL-ZZLJ001", 1));
            p.Route("FJXL-KPHLX001", "FJXL-ZZLJ001");
            p.Loc("FJSL-ZZLJ001", "None", "FJXL-ZZLJ001");

            EquipmentExecutor.ZF_XJJK_DownTask();

            Assert.Empty(p.Tasks());
            // The station row keeps None, so nothing is reserved when the MES refuses.
            p.HasStates("FJXL-ZZLJ001=None");
        }

        /// <summary>
        /// The logistics line's last finished task went to ZXB0101. While every row is Stored no
        /// task is made. Once ZXC0101 and ZXD0101 are None, the step picks ZXC0101 and reserves
        /// only that row.
        /// </summary>
        [Fact]
        public void LogisticsLineTakesTheNextFreeRackRowOnlyWhenOneIsFree()
        {
            using var p = new Plant();
            p.Plc("正极提升机", "ZJSL-TSJ001", "", ("ZTSJdrawer", "ZJSL-TSJ001", true), ("FTSJdrawer", "ZJSL-TSJ001", false));
            p.Done("ZJXL-WLX001", "ZXB0101");
            p.RackRows("Stored");

            EquipmentExecutor.ZF_WLX_DownTask();
            Assert.Empty(p.Tasks());

            p.SetState("None", "ZXD0101", "ZXC0101");
            // The step runs twice after the rows are freed. Exactly one task is expected, so the
            // reservation from the first run stops a second booking.
            EquipmentExecutor.ZF_WLX_DownTask();
            EquipmentExecutor.ZF_WLX_DownTask();

            p.HasTasks("ZJXL-WLX001>ZXC0101 Create");
            p.HasStates("ZXC0101=ReservedOutStock", "ZXD0101=None");
        }

        /// <summary>
        /// With no finished task in the history, both the final-station step and the logistics-line
        /// step start each side's rotation at its first row: ZXD0101 and FXD0101.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithNoFinishedTaskYetTheRackRowRotationStartsAtItsFirstRow(bool finalStations)
        {
            using var p = new Plant();
            if (finalStations)
            {
                // FinalStations creates all eight station rows; only ZJXL-ZZLJ001 and FJXL-ZZLJ001
                // get stock. Each barcode is set to the station's down code so the two are
                // distinct.
                foreach (base_ware_location station in p.FinalStations().Where(l => l.down_code.EndsWith("001")))
                {
                    p.Add(new bill_group_stock { stock_id = Guid.NewGuid(), location_id = station.id, BarCode = station.down_code, MaterialType = "M1", FQ_Status = "OK" });
                }
                p.RackRows("Empty");
                EquipmentExecutor.Z_ZZLJ_Task();
                // Running the station step twice must still yield one task per side.
                EquipmentExecutor.Z_ZZLJ_Task();
            }
            else
            {
                p.Plc("正极提升机", "ZJSL-TSJ001", "", ("ZTSJdrawer", "ZJSL-TSJ001", true), ("FTSJdrawer", "ZJSL-TSJ001", true));
                p.RackRows("None");
                EquipmentExecutor.ZF_WLX_DownTask();
            }

            string from = finalStations ? "XL-ZZLJ001>" : "XL-WLX001>";
            p.HasTasks("ZJ" + from + "ZXD0101 Create", "FJ" + from + "FXD0101 Create");
        }

        /// <summary>
        /// The cathode queue is held back in one of three ways: it is empty, it has a task to its
        /// oven already open, or it names R7 and R8, which have no stock row. In every case the
        /// anode queue is still served, and the cathode queue is left as it was.
        /// </summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("R1;R2;", true)]
        [InlineData("R7;R8;", false)]
        public void TheAnodeLiftIsServedWhateverHoldsBackTheCathodeLift(string cathodeQueue, bool cathodeTaskOpen)
        {
            using var p = new Plant();
            p.Plc("正极提升机", "ZJSL-TSJ001", "", ("ZTSJdrawer", "ZJSL-TSJ001", true), ("FTSJdrawer", "ZJSL-TSJ001", true));
            p.Add(new dt_task_number { taskno = 1, numtype = cathodeQueue }, new dt_task_number { taskno = 2, numtype = "R3;R4;" });
            p.Stock(null, "R3", "M1", "FJSL-HKSB003");
            if (cathodeTaskOpen)
            {
                p.Add(new dt_agvtask { agv_id = Guid.NewGuid(), agv_fromaddress = "ZJXL-WLX002", agv_toaddress = "ZJSL-HKSB003", agv_taskstate = "Create", agv_tasktype = "TaskType_Outbound" });
            }

            EquipmentExecutor.Z_TSJ_DownTask();

            Assert.Contains("FJXL-WLX002>FJSL-HKSB003 Create", p.Tasks());
            // The cathode queue row must still hold exactly what the case put in it.
            Assert.Equal(cathodeQueue, new VOLContext().Set<dt_task_number>().Single(n => n.taskno == 1).numtype);
        }

        /// <summary>
        /// Neither press nor the slitter has a task in the history. Press 1's rack holds no stock,
        /// so press 2 is fed from its rack, and the slitter is fed R3 from its own.
        /// </summary>
        [Fact]
        public void PressesAndTheSlitterWithNoFinishedTaskYetAreFedPastAPressWhoseRackHoldsNoStock()
        {
            using var p = new Plant();
            const string Z1 = "ZJSL-GYSB001", Z2 = "ZJSL-GYSB002", S = "ZJSL-FQSB001";
            foreach ((string name, string press) in new[] { ("正极1号辊压机", Z1), ("正极2号辊压机", Z2) })
            {
                p.Plc(name, press, "", ("GYSB_GetEnable", press, true), ("Isnoagv", press, true), ("GYSB_GetMaterielTypeUp", press, "M2"), ("GYSB_getmaterielDT", press, "D1"));
            }
            p.Plc("正机2号分切机5010", S, "", ("MachineStatus", S, true), ("LoadRequest", S, true), ("BatchNo", S, "M3"), ("ProcessName", S, "P3"));
            p.Plc("正极1号AGV", "", "", ("HKSB_DownloadDone", "ZJSL-GYHCJ001", 2), ("HKSB_DownloadDone", "ZJSL-GYHCJ002", 2), ("BarcodeValid", "ZJSL-FQHCJ001", 0));
            p.Feeds("ZJSL-GYHCJ001", Z1, "Free");
            p.Stock(p.Feeds("ZJSL-GYHCJ002", Z2, "Free"), "R2", "M2");
            p.Stock(p.Feeds("ZJSL-FQHCJ001", S, "Free"), "R3", "M3");

            EquipmentExecutor.Z_GYSB_UpTask();
            EquipmentExecutor.Z_FQSB_UpTask();

            p.HasTasks("ZJSL-GYHCJ002>" + Z2 + " Create", "ZJSL-FQHCJ001>" + S + " Create");
        }

        /// <summary>
        /// One roll on axis A at width 800 is expected to book no leg on either side. The slitter
        /// test shows width 200 with two rolls fitting one vehicle. Both unload targets keep their
        /// states.
        /// </summary>
        [Fact]
        public void ASlitterUnloadWiderThanOneVehicleOnAxisAAloneBooksNoLeg()
        {
            using var p = new Plant();
            const string Z = "ZJSL-FQSB001";
            p.Plc("正机2号分切机5010", Z, "ZJXL-FQSB001", ("UnloadRequest", Z, true), ("UnloadMaterial", Z, "M2"), ("RollWidth", Z, 800), ("AAxisRollCount", Z, 1), ("BAxisRollCount", Z, 0));
            p.Plc("正极1号AGV", "", "", ("BarcodeValid", "ZJSL-FQCJ001", 0));
            p.Unloads("ZJXL-FQSB001", "ZJSL-FQCJ001", "Stored");
            const string F = "FJSL-FQSB001";
            // The negative slitter reports the same width 800 with one roll on A and none on B.
            p.Plc("负机2号分切机", F, "FJXL-FQSB001", ("极卷组号", F, true), ("极卷组放卷呼叫", F, "M1"), ("目前最大库存宽度", F, 800), ("A轴待切入数量", F, 1), ("B轴待切入数量", F, 0));
            p.Plc("负极1号AGV", "", "", ("提升机处请求", "FJSL-FQCJ001", 0));
            p.Unloads("FJXL-FQSB001", "FJSL-FQCJ001", "入货");

            EquipmentExecutor.Z_FQSB_DownTask();
            EquipmentExecutor.F_FQSB_DownTask();

            Assert.Empty(p.Tasks());
            p.HasStates("ZJSL-FQCJ001=Stored", "FJSL-FQCJ001=入货");
        }

        /// <summary>
        /// Each coater has two stocked racks: TBHCJ001 routed to it by its upper code, and TBHCJ002
        /// routed by its down code. The task is expected to leave from the down code named in the
        /// route.
        /// </summary>
        [Fact]
        public void CoatersWithTwoLoadedRacksAreFedFromTheRackCodeTheRouteNames()
        {
            using var p = new Plant();
            const string Z = "ZJSL-TBSB001", F = "FJSL-TBSB001";
            p.Plc("正极1号涂布机", Z, "", ("CanUseWorkOrder", Z, true), ("OrderQty", Z, true), ("MaterialType", Z, "M1"), ("ProcessName", Z, "TB-01"),
                ("SingleFaceMode", Z, false), ("DoubleFaceMode", Z, false));
            p.Plc("正极1号AGV", "", "", ("Request", "ZJSL-TBHCJ001", 2), ("Request", "ZJXL-TBHCJ002", 2));
            p.Plc("负极1号涂布机", F, "", ("sProduct", F, true), ("sProductLatch", F, true), ("sMaterialLotNo", F, "M2"), ("sVLSCode", F, "TB-02"),
                ("sSingleMode", F, false), ("sDoubleMode", F, false));
            p.Plc("负极1号AGV", "", "", ("sLocation", "FJSL-TBHCJ001", 2), ("sLocation", "FJXL-TBHCJ002", 2));
            foreach ((string side, string machine, string material) in new[] { ("Z", Z, "M1"), ("F", F, "M2") })
            {
                // side builds both codes: "Z" gives ZJSL-TBHCJ001 and roll ZR1; "F" gives
                // FJSL-TBHCJ001 and FR1.
                p.Stock(p.Feeds(side + "JSL-TBHCJ001", machine, "Stored"), side + "R1", material);
                p.Route(side + "JXL-TBHCJ002", machine);
                p.Stock(p.Loc(side + "JSL-TBHCJ002", "Stored", side + "JXL-TBHCJ002"), side + "R2", material);
            }

            EquipmentExecutor.Z_TBSB_UpTask();
            EquipmentExecutor.TBSB_UpTask();

            p.HasTasks("ZJXL-TBHCJ002>" + Z + " Create", "FJXL-TBHCJ002>" + F + " Create");
        }

        /// <summary>
        /// The stocked rack FJSL-TBHCJ001 is routed both to the coater and to rack FJSL-TBHCJ002.
        /// After two runs only one task is expected, from the stocked rack's down code to
        /// FJSL-TBHCJ002, so the second run does not deliver from it again.
        /// </summary>
        [Fact]
        public void ACoaterRackWhoseRollIsBeingMovedIsNotDeliveredFromAgain()
        {
            using var p = new Plant();
            const string F = "FJSL-TBSB001";
            p.Plc("负极1号涂布机", F, "", ("sProduct", F, true), ("sProductLatch", F, true), ("sMaterialLotNo", F, "M2"), ("sVLSCode", F, "TB-02"),
                ("sSingleMode", F, true), ("sDoubleMode", F, false), ("sKGSLMaterialCode", F, "C1*P1"));
            p.Plc("负极1号AGV", "", "", ("sLocation", "FJSL-TBHCJ001", 2), ("sLocation", "FJSL-TBHCJ002", 1));
            p.Route("FJSL-TBHCJ001", F);
            p.Route("FJSL-TBHCJ001", "FJSL-TBHCJ002");
            p.Feeds("FJSL-TBHCJ002", F, "Free");
            // Remark2 and Remark3 of R1 match the two halves of sKGSLMaterialCode "C1*P1".
            p.Add(new bill_group_stock { stock_id = Guid.NewGuid(), location_id = p.Loc("FJSL-TBHCJ001", "Stored", "FJXL-TBHCJ001").id, BarCode = "R1", MaterialType = "M2", Remark2 = "C1", Remark3 = "P1" });

            EquipmentExecutor.TBSB_UpTask();
            EquipmentExecutor.TBSB_UpTask();

            p.HasTasks("FJXL-TBHCJ001>FJSL-TBHCJ002 Create");
        }

        /// <summary>
        /// Winder ports with an input signal set get WaitStockOut requests. JROutBind then binds
        /// reported stock to them, turning each request into a task from the reporting device with
        /// one barcode per port.
        /// </summary>
        [Fact]
        public void WinderPortsRequestMaterialAndReportedStockIsBoundToThem()
        {
            using var p = new Plant();
            const string J = "格林晟1号卷绕机";
            p.Plc(J, "", "", ("Z_in", J, true), ("F_in", J, true), ("Y_in", J, false), ("H_in", J, false), ("MID", J, "M1"));
            p.Add(new JROutBind { Devid = "FJXL-FBT001", sum = 2, materialtype = "M1", barcode = "FJR1", barcodes = "R1,R2" });

            EquipmentExecutor.JRSB_UpTask();
            p.HasTasks("nou>FJSL-JRSB001-B WaitStockOut", "nou>FJSL-JRSB002-B WaitStockOut");
            EquipmentExecutor.JROutBind();

            p.HasTasks("FJXL-FBT001>FJSL-JRSB001-B Create", "FJXL-FBT001>FJSL-JRSB002-B Create");
            Assert.Equal(new[] { "R1", "R2" }, p.AgvTasks().Select(t => t.agv_materbarcode).OrderBy(b => b));
            // Two barcodes were bound, and the row's sum goes from 2 to 0.
            Assert.Equal(0, new VOLContext().Set<JROutBind>().Single().sum);

            // Stock reported with fewer barcodes than its sum binds none of the tasks it matches.
            p.Set(J, "Y_in", J, true);
            // Y_in and H_in now request for ports 003 and 004 as well. The two ports bound earlier
            // keep their tasks unchanged.
            p.Set(J, "H_in", J, true);
            // Only one barcode, R3, for a sum of 2.
            p.Add(new JROutBind { Devid = "ZJXL-FBT001", sum = 2, materialtype = "M1", barcode = "ZJR1", barcodes = "R3" });
            EquipmentExecutor.JRSB_UpTask();
            EquipmentExecutor.JROutBind();

            p.HasTasks("FJXL-FBT001>FJSL-JRSB001-B Create", "FJXL-FBT001>FJSL-JRSB002-B Create", "nou>ZJSL-JRSB003-B WaitStockOut", "nou>ZJSL-JRSB004-B WaitStockOut");
            // Nothing was bound, so this row's sum stays 2 and both new requests stay
            // WaitStockOut.
            Assert.Equal(2, new VOLContext().Set<JROutBind>().Single(r => r.Devid == "ZJXL-FBT001").sum);
        }

        /// <summary>
        /// PDA records with ishandle 1 become stock, and the negative one also yields a task. That
        /// task goes to FJSL-TBHCJ001, which requests through its signal and is routed from the
        /// record's device. The location turns from 有货 to 出货.
        /// </summary>
        [Fact]
        public void PdaRecordsBecomeStockAndATaskToARequestingLocation()
        {
            using var p = new Plant();
            p.Plc("负极1号AGV", "", "", ("提升机处请求", "FJSL-TBHCJ001", 1));
            p.Unloads("FJXL-CBJ001", "FJSL-TBHCJ001", "有货");
            p.Add(new bill_pda_groupdisk { Devid = "FJXL-CBJ001", BarCode = "R1", MaterialType = "M1", ishandle = 1 },
                  new bill_pda_groupdisk { Devid = "ZJXL-CBJ001", BarCode = "R2", MaterialType = "M2", Remark2 = "C2", Remark3 = "P2", ishandle = 1 });

            EquipmentExecutor.CBJtask();
            EquipmentExecutor.Z_CBJtask();

            p.HasTasks("FJXL-CBJ001>FJSL-TBHCJ001 Create");
            p.HasStates("FJSL-TBHCJ001=出货");
            // A null Remark2 or Remark3 concatenates as empty, so R1 reads "R1" followed by two
            // spaces. The positive record keeps C2 and P2 on its stock.
            Assert.Equal(new[] { "R1  ", "R2 C2 P2" }, new VOLContext().Set<bill_group_stock>().Select(s => s.BarCode + " " + s.Remark2 + " " + s.Remark3).OrderBy(s => s));
            // Both records end with ishandle 0, including the positive one that made no task.
            Assert.All(new VOLContext().Set<bill_pda_groupdisk>(), r => Assert.Equal(0, r.ishandle));
        }

        /// <summary>
        /// A full EquiJob run unloads the negative coater only when all three conditions hold.
        /// SBsfkxwl must be true, the target location must have been set to Null, and no unload
        /// task may be booked yet. The task is expected to carry material M1, the MES answer's
        /// MaterialType, while SBlwlh holds W1.
        /// </summary>
        [Fact]
        public void EquiJobUnloadsAMachineOnlyOnItsSignalToAFreeLocationAndOnce()
        {
            using var p = new Plant();
            const string F = "FJSL-TBSB001";
            p.Plc("负极1号涂布机", F, "FJXL-TBSB001", ("SBsfkxwl", F, false), ("SBlwlh", F, "W1"));
            p.Plc("负极1号AGV", "", "", ("huowei", "FJSL-GYHCJ001", 1));
            p.Unloads("FJXL-TBSB001", "FJSL-GYHCJ001", "Outing");
            // Only the station rows are needed here, so the returned list is dropped.
            p.FinalStations();
            var job = new EquiJob();

            job.Run(null);
            p.Set("负极1号涂布机", "SBsfkxwl", F, true);
            // The signal is now on, but the target is still Outing, and Assert.Empty shows no task
            // came from either run.
            job.Run(null);
            Assert.Empty(p.Tasks());

            p.SetState("Null", "FJSL-GYHCJ001");
            job.Run(null);
            // The target is reset to Null before the last run. A single task afterwards shows the
            // unload is not booked twice.
            p.SetState("Null", "FJSL-GYHCJ001");
            job.Run(null);

            p.HasTasks("FJXL-TBSB001>FJSL-GYHCJ001 Create");
            Assert.Equal("M1", p.AgvTasks().Single().agv_materielid);
        }

        /// <summary>
        /// The positive cleaner asks for a roll while its rack is Null with no stock. The same
        /// EquiJob run must still book the negative coater's unload.
        /// </summary>
        [Fact]
        public void EquiJobUnloadsAMachineWhileACleanerAsksForARollItsRackDoesNotHold()
        {
            using var p = new Plant();
            const string Z = "ZJSL-QXSB001", F = "FJSL-TBSB001";
            p.Plc("正极清洗机", Z, "ZJXL-QXSB001", ("Requttosto", Z, true), ("Task_CompleteSignal", Z, true), ("MaterialType", Z, "M2"), ("Batch", Z, "B2"));
            p.Plc("正极1号AGV", "", "", ("JKGRequst", "ZJXL-JJK001", false), ("LocationState", "ZJSL-QXHCJ001", 2));
            p.Feeds("ZJSL-QXHCJ001", Z, "Null");
            p.Plc("负极1号涂布机", F, "FJXL-TBSB001", ("SBsfkxwl", F, true), ("SBlwlh", F, "W1"));
            p.Plc("负极1号AGV", "", "", ("huowei", "FJSL-GYHCJ001", 1));
            p.Unloads("FJXL-TBSB001", "FJSL-GYHCJ001", "Null");
            p.FinalStations();

            new EquiJob().Run(null);

            p.HasTasks("FJXL-TBSB001>FJSL-GYHCJ001 Create");
        }

        /// <summary>
        /// The program on a fresh database with stand-in Siemens PLCs, each given its own address
        /// in 127.0.6.0/24 and joined to WCSService.Clients as the service joins them.
        /// </summary>
        private sealed class Plant : IDisposable
        {
            /// <summary>
            /// Static, so addresses keep advancing across all Plant instances in the process.
            /// </summary>
            private static int _lastIp = 1;
            private readonly WcsHost _host;
            /// <summary>
            /// Keyed by (PLC name, item, equipment number), giving the server and byte offset each
            /// item was placed at. Set can only change items declared through Plc; any other key
            /// throws KeyNotFoundException.
            /// </summary>
            private readonly Dictionary<(string, string, string), (PlcServer Plc, int Offset)> _signals = new Dictionary<(string, string, string), (PlcServer, int)>();

            public Plant(string mesUrl = null)
            {
                // With no url given, calls go to the accepting MES.
                _host = new WcsHost(mesUrl ?? MesUrl);
                // A new list drops the clients of any earlier Plant, so steps only find this
                // test's PLCs.
                WCSService.Clients = new List<PLCClient>();
            }

            /// <summary>
            /// A PLC named name with one signal item per (item, equipment number, value): a bool, int
            /// or string item, each at its own place in DB1, holding the value.
            /// </summary>
            public void Plc(string name, string remark, string down, params (string Item, string Num, object Value)[] signals)
            {
                string ip = "127.0.6." + (++_lastIp % 250 + 2);
                // Port 102 is the ISO-TSAP port that S7 connections use.
                PlcServer plc = _host.StartPlc(ip + ":102");
                var head = new dt_plcinfohead { plcinfo_name = name, plcinfo_type = "SiemensPLCClient", plcinfo_ip = ip, plcinfo_remark = remark, plcinfo_down = down };
                // head is added before its items so that each detail row can point at
                // head.plcinfo_id.
                Add(head);
                for (int i = 0; i < signals.Length; i++)
                {
                    (string item, string num, object value) = signals[i];
                    // The item type follows the runtime type of the value. Any value that is
                    // neither bool nor int is treated as a string.
                    string type = value is bool ? "bool" : value is int ? "int" : "string";
                    // Each item gets its own 64-byte slot at i * 64. A bool names bit 0 of the
                    // slot's first byte: the third item is "128.0" as a bool, or "128" otherwise.
                    string place = type == "bool" ? i * 64 + ".0" : (i * 64).ToString();
                    Add(new dt_plcinfodetail { plcdetail_headid = head.plcinfo_id, plcdetail_name = item, plcdetail_db = "DB1", plcdetail_value = place, plcdetail_valtype = type, plcdetail_number = num, plcdetail_remark = item });
                    _signals[(name, item, num)] = (plc, i * 64);
                    // Writes the starting value into the server's DB1 before the client connects.
                    Set(name, item, num, value);
                }
                var client = new PLCClient(head.plcinfo_type, head) { PLCName = name, PLCDescroption = remark, PLCDownLoc = down };
                // Connect must return the string shown, so a PLC that fails to connect stops the
                // test here and not inside a step.
                Assert.Equal("连接成功", client.Connect());
                // Added to the static list, so steps running after this find the PLC by name.
                WCSService.Clients.Add(client);
            }

            /// <summary>Sets a signal on the stand-in PLC, as the machine would.</summary>
            public void Set(string name, string item, string num, object value)
            {
                (PlcServer plc, int offset) = _signals[(name, item, num)];
                if (value is bool on)
                {
                    // Bools sit in bit 0 of the slot's first byte.
                    plc.Memory.WriteBit("DB1", offset, 0, on);
                }
                else if (value is int number)
                {
                    // Two bytes, high byte first, so only the low 16 bits are kept: 750 is written
                    // as 0x02, 0xEE.
                    plc.Memory.Write("DB1", offset, new[] { (byte)(number >> 8), (byte)number });
                }
                else
                {
                    byte[] text = Encoding.UTF8.GetBytes((string)value);
                    // S7 STRING layout: a maximum-length byte of 62, the actual length byte, then
                    // the text. 2 + 62 fills the 64-byte slot, so the UTF-8 text should stay
                    // within 62 bytes. Each Chinese character takes three bytes.
                    plc.Memory.Write("DB1", offset, new byte[] { 62, (byte)text.Length }.Concat(text).ToArray());
                }
            }

            /// <summary>
            /// Find returns null when no client has that name, and the call then throws
            /// NullReferenceException.
            /// </summary>
            public string Read(string name, string item, string num) => WCSService.Clients.Find(c => c.PLCName == name).ReadValue(item, num).ToString();

            public void Add(params object[] rows) => _host.Add(rows);

            /// <summary>
            /// The row is returned so callers can bind stock to its id. Without a down code, the
            /// location is only found by its upper code.
            /// </summary>
            public base_ware_location Loc(string upper, string state, string down = null)
            {
                var location = new base_ware_location { upper_code = upper, down_code = down, location_state = state };
                Add(location);
                return location;
            }

            /// <summary>The rows of the eight final stations, which Z_ZZLJ_Task reads on every run.</summary>
            public List<base_ware_location> FinalStations() =>
                new[] { "ZJXL-ZZLJ001", "ZJXL-ZZLJ002", "ZJXL-ZZLJ003", "ZJXL-ZZLJ004", "FJXL-ZZLJ001", "FJXL-ZZLJ002", "FJXL-ZZLJ003", "FJXL-ZZLJ004" }
                    .Select(station => Loc(station.Replace("XL", "SL"), "Free", station)).ToList();

            /// <summary>The positive and negative rack rows of the final stations and the logistics line.</summary>
            public void RackRows(string state) => Array.ForEach(new[] { "ZXD0101", "ZXB0101", "ZXC0101", "ZXA0101", "FXD0101", "FXB0101", "FXC0101", "FXA0101" }, row => Loc(row, state));

            public void SetState(string state, params string[] codes)
            {
                using var context = new VOLContext();
                foreach (string code in codes)
                {
                    // ExecuteSql turns the interpolated state and code into SQL parameters. The
                    // update goes straight to the table, so fresh contexts see it and every row
                    // with that upper code is changed.
                    context.Database.ExecuteSql($"UPDATE base_ware_location SET location_state = {state} WHERE upper_code = {code}");
                }
            }

            public void Route(string began, string end) => Add(new base_routing_table { route_began = began, route_end = end });

            /// <summary>A route from a buffer rack to the machine it feeds, and the rack's location.</summary>
            public base_ware_location Feeds(string rack, string machine, string state)
            {
                // The route's start is the rack's upper code; the test using Route on a down code
                // sets that up separately.
                Route(rack, machine);
                return Loc(rack, state);
            }

            /// <summary>A route from a machine's unload point to a location, and that location.</summary>
            public void Unloads(string down, string end, string state)
            {
                Route(down, end);
                // The target location gets only an upper code, equal to the route's end.
                Loc(end, state);
            }

            /// <summary>
            /// A null location leaves the stock unbound. Remark1 is only given in the lift tests,
            /// where it names the oven.
            /// </summary>
            public void Stock(base_ware_location location, string barCode, string material, string remark1 = null) =>
                Add(new bill_group_stock { stock_id = Guid.NewGuid(), location_id = location?.id, BarCode = barCode, MaterialType = material, MaterialStatus = "OK", Remark1 = remark1, created_time = DateTime.Now });

            /// <summary>A task finished ten minutes ago, as the history holds it.</summary>
            public void Done(string from, string to) =>
                Add(new dt_agvtask_hty { agv_id = Guid.NewGuid(), agv_fromaddress = from, agv_toaddress = to, agv_taskstate = "Finished", agv_createtime = DateTime.Now.AddMinutes(-20), agv_finishedtime = DateTime.Now.AddMinutes(-10) });

            /// <summary>
            /// A new context on each call reads what the steps saved, not rows cached by an earlier
            /// context.
            /// </summary>
            public List<dt_agvtask> AgvTasks() => new VOLContext().Set<dt_agvtask>().ToList();

            /// <summary>The tasks as "from>to state", sorted; every one is an outbound task.</summary>
            public string[] Tasks()
            {
                List<dt_agvtask> tasks = AgvTasks();
                // Any task with another type fails the test here, before states are compared.
                Assert.All(tasks, t => Assert.Equal("TaskType_Outbound", t.agv_tasktype));
                // Ordinal sorting keeps the order independent of culture, for codes mixing
                // letters, digits and Chinese text.
                return tasks.Select(t => $"{t.agv_fromaddress}>{t.agv_toaddress} {t.agv_taskstate}").OrderBy(t => t, StringComparer.Ordinal).ToArray();
            }

            /// <summary>
            /// Both sides are sorted, so the order of expected strings does not matter but repeats
            /// do. Two identical strings require two identical tasks.
            /// </summary>
            public void HasTasks(params string[] expected) => Assert.Equal(expected.OrderBy(t => t, StringComparer.Ordinal), Tasks());

            /// <summary>
            /// Matches on either upper or down code. Single throws when no row or several rows
            /// match, so a code used in both roles on different rows cannot be checked this way.
            /// </summary>
            public string State(string code) => new VOLContext().Set<base_ware_location>().Single(l => l.upper_code == code || l.down_code == code).location_state;

            /// <summary>
            /// Each "code=state" pair is rebuilt with the actual state in the same order, so a
            /// failure shows the code and its real state side by side.
            /// </summary>
            public void HasStates(params string[] codeStates) => Assert.Equal(codeStates, codeStates.Select(s => s.Split('=')[0] + "=" + State(s.Split('=')[0])));

            /// <summary>
            /// Disposing the host ends the PLC servers and data of this test.
            /// </summary>
            public void Dispose() => _host.Dispose();
        }
    }
}
