/*
 * Copies handshake signals both ways, on every call, between one AGV's Siemens S7 controller and
 * the Omron controllers of the coaters, the cleaner and the roller presses. Two public entries
 * pick the positive-side or negative-side names and pass them to one private routine. That routine
 * runs three sections in a fixed order (coaters, cleaners, presses), and each section has its own
 * try/catch. In data block DB1002, each device gets a 400-byte region: the blocks at +100 and +300
 * are read and sent to the device, and what the device reports is written back to +0 and +200.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HslCommunication.Profinet.Omron;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Services.Repositories;
using TORVOBEX.WCSClient;

namespace TORVOBEX.SchedulerExecute.AGV
{
    public partial class AGVSchedulerExecute
    {
        /// <summary>
        /// Positive-side entry. It passes the AGV name, three coater names, one cleaner name and
        /// three press names to the private overload. The order of each list fixes where a device's
        /// signals sit in DB1002, because every entry moves its section's base offsets by 400.
        /// Reordering a list therefore swaps which AGV region each device talks to, and the AGV
        /// program must expect the same order.
        /// </summary>
        public static void AgvAndEquiWork()
        {
            // With these lists the coaters get the regions starting at 0, 400 and 800, the cleaner
            // gets 1200, and the presses get 1600, 2000 and 2400. All of these lie in DB1002 of
            // the client found under this AGV name. Every press name here contains 正, so the press
            // section also uses the client found by this name.
            AgvAndEquiWork("正极1号AGV", new List<string> { "正极1号涂布机", "正极2号涂布机", "正极3号涂布机" }, new List<string> { "正极清洗机" }, new List<string> { "正极1号辊压机", "正极2号辊压机", "正极3号辊压机" });
        }

        /// <summary>
        /// 负极：负极1号AGV 与负极涂布机、清洗机、辊压机之间的信号传递
        /// </summary>
        public static void AgvAndEquiWorkF()
        {
            // Same layout as the positive entry: coater regions at 0, 400 and 800, the cleaner at
            // 1200, and presses from 1600, all in DB1002 of the 负极1号AGV client. None of these
            // press names contains 正, so the press section uses the client looked up by the fixed
            // name 负极1号AGV. That is the same name passed in here, so both lookups find the same
            // controller.
            AgvAndEquiWork("负极1号AGV", new List<string> { "负极1号涂布机", "负极2号涂布机", "负极3号涂布机" }, new List<string> { "负极清洗机" }, new List<string> { "负极1号辊压机", "负极2号辊压机", "负极3号辊压机" });
        }

        /// <summary>
        /// Makes one pass of signal copying for one AGV and returns nothing. Its only effects are
        /// PLC writes and log lines. Device clients are looked up by name in WCSService.Clients on
        /// each call, so a device that is added to or dropped from that list is used or skipped
        /// from the next call on. Each call copies a single snapshot, so the two sides see each
        /// other's newer values only when the method runs again.
        /// </summary>
        private static void AgvAndEquiWork(string agvName, List<string> coaters, List<string> cleaners, List<string> presses)
        {
            VOLContext vOLContext = new VOLContext();
            dt_plcinfodetailRepository plcinfodetailRepository = new dt_plcinfodetailRepository(vOLContext);
            dt_plcinfoheadRepository plcinfoheadRepository = new dt_plcinfoheadRepository(vOLContext);

            //正极+号AGV client
            PLCClient plcclientaglhead1 = WCSService.Clients.Find(v => v.PLCName == agvName);
            //负极+号AGV client
            PLCClient plcclientaglheadf1 = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV");
            //正极-号AGV client
            PLCClient plcclientaglreducedp1 = WCSService.Clients.Find(v => v.PLCName == "正极2号AGV");
            //负极-号AGV client
            PLCClient plcclientaglreducedf1 = WCSService.Clients.Find(v => v.PLCName == "负极2号AGV");
            //工位/工装Client
            PLCClient plcclient = WCSService.Clients.Find(v => v.PLCName == "正极1号烘烤机");

            #region 第一版 传入参数为AGV+:AGV Client ,-:AGV Client
            // Base of the AGV block that receives what the coater reports in D18000–D18049. It
            // starts at 0 for the first coater and grows by 400 per coater, so the second coater's
            // data lands at 400 and the third coater's at 800.
            int aReadStart = 0;//欧姆龙请求读取偏移量										
            // Base of the AGV block that receives the coater's second group, D18100–D18149. It is
            // 200 bytes past aReadStart within the same 400-byte region, for example 600 for the
            // second coater and 1000 for the third.
            int aWriteOverStart = 200;//欧姆龙允许放货偏移量或者出入库完成偏移量
            // Base of the AGV block that is read and sent to the coater at D18050–D18099. It sits
            // 100 bytes into each region, for example 100 for the first coater and 900 for the
            // third.
            int aWercdStart = 100;//欧姆龙工位请求上报偏移量
            // Base of the second AGV block sent to the coater, at D18150–D18199, 300 bytes into
            // each region. All four bases move together by the same step, so within every region
            // they stay at +0, +100, +200 and +300.
            int aRedoneStart = 300;//欧姆龙AGV移动完成	
            // Field offsets inside one 100-byte block. The same offsets are used for every block
            // in all three sections and in both directions. Each is added to a base, and the sum
            // is appended to the text "DB1002." to form the S7 address. For example, base 100 plus
            // offset 0 gives DB1002.100 and base 100 plus offset 2 gives DB1002.102.
            int DefaultReadStart = 0;// 读取请求站台号
            // The text fields start at 2, 26 and 58. The space up to the next field is 22, 32 and
            // 32 bytes. Changing one of these offsets moves only where the S7 side reads or writes
            // the field; the Omron addresses further down are written out by hand and do not
            // follow the change.
            int DefaultPlateStart = 2;//读取请求托盘号
            int DefaultCargoTypeStart = 24;//读取请求货种
            int DefaultProductCodeStart = 26;//读取请求货主
            // By the calls below, the block holds: a bool at 0, text at 2, an unsigned 16-bit
            // value at 24, text at 26 and 58, an unsigned 16-bit value at 90, sixteen bits in
            // bytes 92 and 93, and single bytes from 94 to 99. Each offset is read and written
            // with that type whatever its constant is called.
            int DefaultCurrentPositionStart = 58;//读取请求作业数量
            int DefaultTaskNumStart = 90;//读取请求任务号
            // Bit offsets are doubles, so adding an int base gives byte and bit in one number. For
            // example, base 300 plus 92.1 is 392.1, and the address text becomes DB1002.392.1,
            // byte 392 bit 1. The offsets 92.0–92.7 and 93.0–93.7 give sixteen bits, the same
            // count as bits .0 to .15 of one Omron word on the device side.
            double DefaultRequestStart = 92.0;//读取请求请求
            double DefaultAvoidStart = 92.1;//读取请求避让请求
            double DefaultInterruptStart = 92.2;//读取请求中断请求
            double DefaultInPutStart = 92.3;//读取请求入库请求
            double DefaultOutPutStart = 92.4;//读取请求出库请求
            double DefaultPickEmptyRequestStart = 92.5;//读取请求取空请求
            double DefaultChargeStart = 92.6;//读取请求充电请求
            double DefaultChargeAndPickRequestStart = 92.7;//读取请求充电后取货请求
            // A double with no fraction turns into text with no decimal part. So base 100 plus
            // 93.0 gives DB1002.193, not DB1002.193.0, and the same happens for 92.0. Those two
            // bits are addressed without a bit suffix, while the other fourteen carry one.
            double DefaultNonInPutStart = 93.0;//读取请求叠加请求
            double DefaultNonOutPutStart = 93.1;//读取请求叠加出库请求
            // Offsets 93.2 to 93.7 are the last six of the sixteen request bits. Together with
            // 92.0–93.1 they map one to one onto bits .0 to .15 of a single Omron word: byte 92
            // goes to bits 0–7 and byte 93 to bits 8–15.
            double DefaultEquipmentReqCode1Start = 93.2;//读取请求工装环形线号请求
            double DefaultEquipmentReqCode2Start = 93.3;//读取请求工装编码1请求
            double DefaultEquipmentReqCode3Start = 93.4;//读取请求工装编码2请求
            double DefaultEquipmentReqCode4Start = 93.5;//读取请求工装条码号码请求
            double DefaultEquipmentReqCode5Start = 93.6;//读取请求工装放热风枪请求
            double DefaultEquipmentReqCode6Start = 93.7;//读取请求备用3请求
            // The six byte offsets 94 to 99 are read from the AGV one byte at a time. Toward the
            // Omron side they are joined in pairs into three words. On the way back, three Omron
            // words are each split into two bytes and written to the same six offsets.
            int DefaultMclrStart = 94;//读取请求转移地址
            int DefaultCmd2Start = 95;//读取请求Cmd2
            int DefaultSitePickStart = 96;//读取请求Cmd3站台货叉位
            int DefaultAnotherStationHighStart = 97;//读取请求Cmd4备用1
            int DefaultMotionStateStart = 98;//读取请求Cmd5备用2
            int DefaultTaskStateStart = 99;//读取请求Cmd6备用3

            #region 环形线+AGV 在Client切换
            // Any exception thrown by a read, a write or a null Content is logged and ends this
            // whole coater section for the run. Coaters later in the list are then not relayed until the next
            // run, while the cleaner and roller sections still run because each has its own try.
            try
            {
                // One iteration per coater, in list order. The position in the list, not the name,
                // decides the region: the coater at index n (counting from 0) uses aReadStart =
                // 400·n, provided every earlier iteration advanced the bases.
                foreach (string tbsb in coaters)
                {
                    // The AGV client is the same on every iteration. When it was not found, every
                    // coater is skipped without moving the offsets, so this section does nothing
                    // for this call.
                    if (plcclientaglhead1 != null)
                    {
                        //涂布机Client
                        PLCClient plcclienttb = WCSService.Clients.Find(v => v.PLCName == tbsb);

                        // A coater missing from the client list still moves the bases, which keeps
                        // later coaters in their own regions. For example, if the second coater is
                        // missing, aReadStart goes from 400 to 800 with no I/O, and the third
                        // coater still uses 800–1199.
                        if (plcclienttb == null)
                        {
                            // All four counters change by the same 400 here, as they do after a
                            // successful pass, so they stay 0, 100, 200 and 300 bytes past the
                            // start of the next region.
                            aReadStart += 400;
                            aWriteOverStart += 400;
                            aWercdStart += 400;
                            aRedoneStart += 400;
                        }
                        else
                        {
                            // First group of 28 reads: the AGV block at aWercdStart, from
                            // DB1002.100 to DB1002.199 for the first coater. No result is checked
                            // for IsSuccess; each Content is passed on as it is. Both AGV groups
                            // are read in full before anything is written to the coater.
                            var owbabl = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultReadStart));
                            // S7 text is read with an address only and no length. The length
                            // appears only on the Omron write below, where 10 or 15 is passed for
                            // the fixed-size field.
                            var LDH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (aWercdStart + DefaultPlateStart));
                            // TPH is the unsigned 16-bit value at offset 24. It is passed to the
                            // coater as a ushort, so it keeps its full 0–65535 range.
                            var TPH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (aWercdStart + DefaultCargoTypeStart));
                            var HZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (aWercdStart + DefaultProductCodeStart));
                            var WOWZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (aWercdStart + DefaultCurrentPositionStart));
                            var ZYSL = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (aWercdStart + DefaultTaskNumStart));
                            var owbt = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultRequestStart));
                            var owbt1 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultAvoidStart));
                            var owbt2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultInterruptStart));
                            var owbt3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultInPutStart));
                            var owbt4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultOutPutStart));
                            var owbt5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultPickEmptyRequestStart));
                            var owbt6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultChargeStart));
                            var owbt7 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultChargeAndPickRequestStart));
                            var owbt8 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultNonInPutStart));
                            var owbt9 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultNonOutPutStart));
                            var owbt10 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultEquipmentReqCode1Start));
                            var owbt11 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultEquipmentReqCode2Start));
                            var owbt12 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultEquipmentReqCode3Start));
                            var owbt13 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultEquipmentReqCode4Start));
                            var owbt14 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultEquipmentReqCode5Start));
                            var owbt15 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aWercdStart + DefaultEquipmentReqCode6Start));
                            // The six command bytes come from offsets 94–99 of the block, one read
                            // each, which is DB1002.194 to DB1002.199 for the first coater.
                            var KZJY = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aWercdStart + DefaultMclrStart));
                            var KZFLCmd2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aWercdStart + DefaultCmd2Start));
                            var KZFLCmd3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aWercdStart + DefaultSitePickStart));
                            var KZFLCmd4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aWercdStart + DefaultAnotherStationHighStart));
                            var KZFLCmd5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aWercdStart + DefaultMotionStateStart));
                            var KZFLCmd6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aWercdStart + DefaultTaskStateStart));

                            // Second group of 28 reads with the same layout, taken from the block
                            // at aRedoneStart: 300 for the first coater and 700 for the second. It
                            // goes to the coater's D18150 area, separate from the first group's
                            // D18050 area.
                            var GBwbabl = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultReadStart));
                            var GBLDH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (aRedoneStart + DefaultPlateStart));
                            var GBTPH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (aRedoneStart + DefaultCargoTypeStart));
                            var GBHZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (aRedoneStart + DefaultProductCodeStart));
                            var GBHZHBH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (aRedoneStart + DefaultCurrentPositionStart));
                            var GBZYSL = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (aRedoneStart + DefaultTaskNumStart));
                            var GBwbtTask = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultRequestStart));
                            var GBwbt1 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultAvoidStart));
                            var GBwbt2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultInterruptStart));
                            var GBwbt3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultInPutStart));
                            var GBwbt4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultOutPutStart));
                            var GBwbt5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultPickEmptyRequestStart));
                            var GBwbt6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultChargeStart));
                            var GBwbt7 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultChargeAndPickRequestStart));
                            var GBwbt8 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultNonInPutStart));
                            var GBwbt9 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultNonOutPutStart));
                            var GBwbt10 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultEquipmentReqCode1Start));
                            var GBwbt11 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultEquipmentReqCode2Start));
                            var GBwbt12 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultEquipmentReqCode3Start));
                            var GBwbt13 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultEquipmentReqCode4Start));
                            var GBwbt14 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultEquipmentReqCode5Start));
                            var GBwbt15 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (aRedoneStart + DefaultEquipmentReqCode6Start));
                            var GBKZJY = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aRedoneStart + DefaultMclrStart));
                            var GBKZFLCmd2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aRedoneStart + DefaultCmd2Start));
                            var GBKZFLCmd3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aRedoneStart + DefaultSitePickStart));
                            var GBKZFLCmd4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aRedoneStart + DefaultAnotherStationHighStart));
                            var GBKZFLCmd5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aRedoneStart + DefaultMotionStateStart));
                            var GBKZFLCmd6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (aRedoneStart + DefaultTaskStateStart));

                            // Writes to the coater begin here. The D18050–D18099 area mirrors the
                            // AGV block field by field: the bool goes to D18050, the text to
                            // D18051, D18063 and D18079, and the two 16-bit values to D18062 and
                            // D18095. Write results are not inspected. An exception stops the
                            // section here, leaving this coater partly updated and the AGV side
                            // unchanged for this call.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18050", owbabl.Content);//工位/工装请求允许放货
                            // The last argument is the length given to the library for the text
                            // field: 10 for D18051 and 15 for D18063 and D18079. The next field's
                            // address leaves room for this length: D18062 is 11 words after
                            // D18051, and D18079 is 16 after D18063.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18051", LDH.Content, 10);//工位/工装请求皮带轮号
                            // TPH, read from offset 24, goes to D18062. ZYSL, read from offset 90,
                            // goes to D18095 just below.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18062", TPH.Content);//工位/工装请求托盘号
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18063", HZH.Content, 15);//工位/工装请求货种
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18079", WOWZH.Content, 15);//工位/工装请求货主
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18095", ZYSL.Content);//工位/工装请求作业数量
                            // The sixteen bools from AGV bits 92.0–93.7 go into one word, D18096.0
                            // to .15: byte 92 bits 0–7 go to .0–.7, and byte 93 bits 0–7 go to
                            // .8–.15. Each bit is its own write call, so the word changes in
                            // sixteen steps rather than all at once.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.0", owbt.Content);//工位/工装请求任务号
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.1", owbt1.Content);//工位/工装请求避让请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.2", owbt2.Content);//工位/工装请求中断请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.3", owbt3.Content);//工位/工装请求入库请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.4", owbt4.Content);//工位/工装请求出库请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.5", owbt5.Content);//工位/工装请求取空请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.6", owbt6.Content);//工位/工装请求充电请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.7", owbt7.Content);//工位/工装请求充电后取货请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.8", owbt8.Content);//工位/工装请求叠加请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.9", owbt9.Content);//工位/工装请求叠加出库请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.10", owbt10.Content);//工位/工装请求工装环形线号请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.11", owbt11.Content);//工位/工装请求工装编码1请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.12", owbt12.Content);//工位/工装请求工装编码2请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.13", owbt13.Content);//工位/工装请求工装条码号请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.14", owbt14.Content);//工位/工装请求工装放热风枪请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18096.15", owbt15.Content);//工位/工装请求备用3请求
                            // Each pair of command bytes is written as one word, the first byte in
                            // the lower half: KZJY/Cmd2 in D18097, Cmd3/Cmd4 in D18098 and
                            // Cmd5/Cmd6 in D18099. A word write cannot fill half a word.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18097", (short)(KZFLCmd2.Content << 8 | KZJY.Content));//工位/工装请求转移地址
                            // Worked example: KZFLCmd3 = 0x05 and KZFLCmd4 = 0x03 give 0x03 << 8 |
                            // 0x05 = 0x0305 = 773 in D18098. The shift binds tighter than |, so
                            // the high byte is shifted before the OR, and both bytes widen to int
                            // first, so nothing is lost in the shift.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18098", (short)(KZFLCmd4.Content << 8 | KZFLCmd3.Content));
                            // When the upper byte is 0x80 or more, the value no longer fits a
                            // short. In the default unchecked context the cast keeps the bits:
                            // 0x90 << 8 | 0x01 = 36865 becomes -28671, and the coater word still
                            // holds 0x9001.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18099", (short)(KZFLCmd6.Content << 8 | KZFLCmd5.Content));

                            // Second area written to the coater, D18150–D18199, filled from the
                            // AGV block read at aRedoneStart. Its layout is the D18050–D18099
                            // layout moved 100 words further on.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18150", GBwbabl.Content);//工位/工装请求允许放货
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18151", GBLDH.Content, 10);//工位/工装请求皮带轮号
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18162", GBTPH.Content);//工位/工装请求托盘号
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18163", GBHZH.Content, 15);//工位/工装请求货种
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18179", GBHZHBH.Content, 15);//工位/工装请求货主
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18195", GBZYSL.Content);//工位/工装请求作业数量
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.0", GBwbtTask.Content);//工位/工装请求任务号
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.1", GBwbt1.Content);//工位/工装请求避让请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.2", GBwbt2.Content);//工位/工装请求中断请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.3", GBwbt3.Content);//工位/工装请求入库请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.4", GBwbt4.Content);//工位/工装请求出库请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.5", GBwbt5.Content);//工位/工装请求取空请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.6", GBwbt6.Content);//工位/工装请求充电请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.7", GBwbt7.Content);//工位/工装请求充电后取货请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.8", GBwbt8.Content);//工位/工装请求叠加请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.9", GBwbt9.Content);//工位/工装请求叠加出库请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.10", GBwbt10.Content);//工位/工装请求工装环形线号请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.11", GBwbt11.Content);//工位/工装请求工装编码1请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.12", GBwbt12.Content);//工位/工装请求工装编码2请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.13", GBwbt13.Content);//工位/工装请求工装条码号请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.14", GBwbt14.Content);//工位/工装请求工装放热风枪请求
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18196.15", GBwbt15.Content);//工位/工装请求备用3请求
                            // The three packed words for this group go to D18197–D18199 in the
                            // same byte order. A change to the packing must be made in both groups
                            // here and in the cleaner and press sections too.
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18197", (short)(GBKZFLCmd2.Content << 8 | GBKZJY.Content));//工位/工装请求转移地址
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18198", (short)(GBKZFLCmd4.Content << 8 | GBKZFLCmd3.Content));
                            plcclienttb.OmronPLCClient.OmronFinsNetClient.Write("D18199", (short)(GBKZFLCmd6.Content << 8 | GBKZFLCmd5.Content));

                            // Reading back from the coater starts here, after all 50 writes toward
                            // it. The D18000–D18049 area goes to the AGV block at aReadStart. Its
                            // layout is the D18050 area's layout moved back by 50 words.
                            var AGVAbl = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18000");
                            // Removing NUL characters keeps any zero padding of the 10-word area
                            // out of the text sent to the AGV. The null check avoids calling
                            // Replace on a null Content, which would throw a
                            // NullReferenceException.
                            var AGVLDH = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadString("D18001", 10);
                            if (AGVLDH.Content != null)
                            {
                                AGVLDH.Content = AGVLDH.Content.Replace("\0", "");
                            }
                            var Plate = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadUInt16("D18012");
                            // D18013 is read as 15 words of text. After NUL removal it goes to the
                            // text field at offset 26, and D18012 just above goes to the 16-bit
                            // field at offset 24.
                            var ProductName = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadString("D18013", 15);
                            if (ProductName.Content != null)
                            {
                                ProductName.Content = ProductName.Content.Replace("\0", "");
                            }
                            // D18029 is the text that goes to offset 58 of the AGV block.
                            var ProductCode = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadString("D18029", 15);
                            if (ProductCode.Content != null)
                            {
                                // Only this field, in the coater's first group, is also cleared of
                                // 0x01 characters and question marks. The matching field at D18129
                                // gets only NUL removal, as do the cleaner and press fields. Any
                                // question mark that is really part of the text is removed as
                                // well.
                                ProductCode.Content = ProductCode.Content.Replace("\0", "").Replace("\x01", "").Replace("?", "");
                            }
                            // D18045 is the 16-bit value sent to offset 90 of the aReadStart
                            // block.
                            var CurrentPosition = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadUInt16("D18045");
                            // Bits .0 to .15 of D18046 go back to AGV bits 92.0–93.7 in the same
                            // order used on the way out: .0–.7 go to byte 92, and .8–.15 go to
                            // byte 93.
                            var AGVwbt = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.0");
                            var AGVwbt1 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.1");
                            var AGVwbt2 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.2");
                            var AGVwbt3 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.3");
                            var AGVwbt4 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.4");
                            var AGVwbt5 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.5");
                            var AGVwbt6 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.6");
                            var AGVwbt7 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.7");
                            var AGVwbt8 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.8");
                            var AGVwbt9 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.9");
                            var AGVwbt10 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.10");
                            var AGVwbt11 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.11");
                            var AGVwbt12 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.12");
                            var AGVwbt13 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.13");
                            var AGVwbt14 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.14");
                            var AGVwbt15 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18046.15");
                            // Each of the words D18047, D18048 and D18049 is read with its own
                            // call of length 8, and its Content is passed to both SpiltByte_0 and
                            // SpiltByte_8. The _0 result is written to the even offset (94, 96,
                            // 98) and the _8 result to the odd offset (95, 97, 99).
                            var DCJY = plcclienttb.OmronPLCClient.OmronFinsNetClient.Read("D18047", 8);
                            var JYCmd2 = SpiltByte_0(DCJY.Content);
                            var JYCmd3 = SpiltByte_8(DCJY.Content);
                            // JYCmd4 holds the read of D18048, the second command word. Its two
                            // results go to offsets 96 and 97.
                            var JYCmd4 = plcclienttb.OmronPLCClient.OmronFinsNetClient.Read("D18048", 8);
                            var JYCmd4_0 = SpiltByte_0(JYCmd4.Content);
                            var JYCmd5 = SpiltByte_8(JYCmd4.Content);
                            // D18049 is the third command word. Its two results go to offsets 98
                            // and 99.
                            var JYCmd6 = plcclienttb.OmronPLCClient.OmronFinsNetClient.Read("D18049", 8);
                            var JYCmd6_0 = SpiltByte_0(JYCmd6.Content);
                            var JYCmd7 = SpiltByte_8(JYCmd6.Content);

                            // Second read group from the coater, D18100–D18149, laid out like
                            // D18000–D18049 but 100 words further on. It goes to the AGV block at
                            // aWriteOverStart.
                            var AGVGBAbl = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18100");
                            var AGVGBLDH = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadString("D18101", 10);
                            if (AGVGBLDH.Content != null)
                            {
                                AGVGBLDH.Content = AGVGBLDH.Content.Replace("\0", "");
                            }
                            var GBPlate = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadUInt16("D18112");
                            var GBProductName = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadString("D18113", 15);
                            if (GBProductName.Content != null)
                            {
                                GBProductName.Content = GBProductName.Content.Replace("\0", "");
                            }
                            var GBProductCode = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadString("D18129", 15);
                            if (GBProductCode.Content != null)
                            {
                                GBProductCode.Content = GBProductCode.Content.Replace("\0", "");
                            }
                            // D18145 goes to offset 90 of the aWriteOverStart block, and the
                            // D18146 bits below go to 92.0–93.7.
                            var GBCurrentPosition = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadUInt16("D18145");
                            var AGVGBwbt = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.0");
                            var AGVGBwbt1 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.1");
                            var AGVGBwbt2 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.2");
                            var AGVGBwbt3 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.3");
                            var AGVGBwbt4 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.4");
                            var AGVGBwbt5 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.5");
                            var AGVGBwbt6 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.6");
                            var AGVGBwbt7 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.7");
                            var AGVGBwbt8 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.8");
                            var AGVGBwbt9 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.9");
                            var AGVGBwbt10 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.10");
                            var AGVGBwbt11 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.11");
                            var AGVGBwbt12 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.12");
                            var AGVGBwbt13 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.13");
                            var AGVGBwbt14 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.14");
                            var AGVGBwbt15 = plcclienttb.OmronPLCClient.OmronFinsNetClient.ReadBool("D18146.15");
                            // Same byte split as for D18047–D18049, here for D18147–D18149. The
                            // results go to offsets 94–99 of the aWriteOverStart block.
                            var GBDCJY = plcclienttb.OmronPLCClient.OmronFinsNetClient.Read("D18147", 8);
                            var GBJYCmd2 = SpiltByte_0(GBDCJY.Content);
                            var GBJYCmd3 = SpiltByte_8(GBDCJY.Content);
                            var GBJYCmd4 = plcclienttb.OmronPLCClient.OmronFinsNetClient.Read("D18148", 8);
                            var GBJYCmd4_0 = SpiltByte_0(GBJYCmd4.Content);
                            var GBJYCmd5 = SpiltByte_8(GBJYCmd4.Content);
                            var GBJYCmd6 = plcclienttb.OmronPLCClient.OmronFinsNetClient.Read("D18149", 8);
                            var GBJYCmd6_0 = SpiltByte_0(GBJYCmd6.Content);
                            var GBJYCmd7 = SpiltByte_8(GBJYCmd6.Content);

                            //正极1号AGV
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultReadStart), AGVAbl.Content);
                            // Writes to the AGV begin only after every coater read. The first
                            // group lands at aReadStart, so this text goes to DB1002.2 when
                            // aReadStart is 0 and to DB1002.402 for the second coater. Unlike the
                            // Omron text writes, the S7 text writes pass no length.
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultPlateStart), AGVLDH.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultCargoTypeStart), Plate.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultProductCodeStart), ProductName.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultCurrentPositionStart), ProductCode.Content);
                            // The 16-bit value read from D18045 goes to offset 90, which is
                            // DB1002.890 when aReadStart is 800.
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultTaskNumStart), CurrentPosition.Content);
                            // The sixteen bits are written one at a time to 92.0–93.7 of the
                            // block. For aReadStart 400, the first goes to DB1002.492 and the
                            // ninth to DB1002.493, both without a bit suffix as noted at 93.0.
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultRequestStart), AGVwbt.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultAvoidStart), AGVwbt1.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultInterruptStart), AGVwbt2.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultInPutStart), AGVwbt3.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultOutPutStart), AGVwbt4.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultPickEmptyRequestStart), AGVwbt5.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultChargeStart), AGVwbt6.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultChargeAndPickRequestStart), AGVwbt7.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultNonInPutStart), AGVwbt8.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultNonOutPutStart), AGVwbt9.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultEquipmentReqCode1Start), AGVwbt10.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultEquipmentReqCode2Start), AGVwbt11.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultEquipmentReqCode3Start), AGVwbt12.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultEquipmentReqCode4Start), AGVwbt13.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultEquipmentReqCode5Start), AGVwbt14.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultEquipmentReqCode6Start), AGVwbt15.Content);
                            // Six single-byte writes, to offsets 94 through 99, finish the first
                            // group. JYCmd2 and JYCmd3 come from D18047, JYCmd4_0 and JYCmd5 from
                            // D18048, and JYCmd6_0 and JYCmd7 from D18049.
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultMclrStart), JYCmd2);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultCmd2Start), JYCmd3);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultSitePickStart), JYCmd4_0);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultAnotherStationHighStart), JYCmd5);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultMotionStateStart), JYCmd6_0);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aReadStart + DefaultTaskStateStart), JYCmd7);

                            //正极1号AGV完成
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultReadStart), AGVGBAbl.Content);
                            // Second group written to the AGV at aWriteOverStart, taken from
                            // D18100–D18149. For the first coater this text goes to DB1002.202,
                            // since aWriteOverStart is 200 there.
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultPlateStart), AGVGBLDH.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultCargoTypeStart), GBPlate.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultProductCodeStart), GBProductName.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultCurrentPositionStart), GBProductCode.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultTaskNumStart), GBCurrentPosition.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultRequestStart), AGVGBwbt.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultAvoidStart), AGVGBwbt1.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultInterruptStart), AGVGBwbt2.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultInPutStart), AGVGBwbt3.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultOutPutStart), AGVGBwbt4.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultPickEmptyRequestStart), AGVGBwbt5.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultChargeStart), AGVGBwbt6.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultChargeAndPickRequestStart), AGVGBwbt7.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultNonInPutStart), AGVGBwbt8.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultNonOutPutStart), AGVGBwbt9.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultEquipmentReqCode1Start), AGVGBwbt10.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultEquipmentReqCode2Start), AGVGBwbt11.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultEquipmentReqCode3Start), AGVGBwbt12.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultEquipmentReqCode4Start), AGVGBwbt13.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultEquipmentReqCode5Start), AGVGBwbt14.Content);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultEquipmentReqCode6Start), AGVGBwbt15.Content);
                            // Bytes from D18147–D18149 go to offsets 94–99 of this block, in the
                            // same even/odd order as the first group.
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultMclrStart), GBJYCmd2);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultCmd2Start), GBJYCmd3);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultSitePickStart), GBJYCmd4_0);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultAnotherStationHighStart), GBJYCmd5);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultMotionStateStart), GBJYCmd6_0);
                            plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (aWriteOverStart + DefaultTaskStateStart), GBJYCmd7);

                            // The bases advance only after every read and write for this coater
                            // finished without an exception. Trace with all three coaters present:
                            // aReadStart goes 0 → 400 → 800 → 1200, and aWercdStart goes 100 → 500
                            // → 900 → 1300. The cleaner section uses its own counters, so these
                            // end values are not carried over.
                            aReadStart += 400;
                            aWriteOverStart += 400;
                            aWercdStart += 400;
                            aRedoneStart += 400;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message joins the time, the AGV name and the exception. String concatenation
                // calls ex.ToString(), so the stack trace is included. Logging is the only
                // handling: no flag is set and nothing is retried in this call.
                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + agvName + "涂布机信号传递异常：" + ex, "信号传递");
            }
            #endregion
            #endregion

            #region 第一版  传入参数为AGV:AGV Client
            // Cleaner bases: one region per cleaner, starting at 1200, right after the three
            // coater regions 0–1199. QXbanlStart (+0) receives the cleaner's H300 group.
            int QXbanlStart = 1200;//请求-AGV
            // bltStart (+100) is read from the AGV and sent to the cleaner at H350.
            int bltStart = 1300;//AGV-请求
            // QXbanlStart1 (+200) receives the cleaner's H400 group.
            int QXbanlStart1 = 1400;//请求+AGV
            // bltStart1 (+300) is read from the AGV and sent to the cleaner at H450.
            int bltStart1 = 1500;//AGV1+请求
            try
            {
                // One iteration per cleaner. The lists from both entries hold a single name, so
                // only the region at 1200 is used. The bases still move by 400 per entry, as the
                // coater bases do.
                foreach (string QXSB in cleaners)
                {
                    // The AGV client is checked on each iteration. When it is null, no cleaner is
                    // handled and the bases stay where they are.
                    if (plcclientaglhead1 != null)
                    {
                        PLCClient QXcheck = WCSService.Clients.Find(v => v.PLCName == QXSB);

                        // A cleaner missing from WCSService.Clients is skipped but still advances
                        // all four bases. With a longer list, this keeps the later names in their
                        // own regions.
                        if (QXcheck == null)
                        {
                            QXbanlStart += 400;
                            bltStart += 400;
                            QXbanlStart1 += 400;
                            bltStart1 += 400;
                        }
                        else
                        {
                            // Reads the AGV block at bltStart, 1300 for the first cleaner, with
                            // the same 28 fields as the coater section. CXWZ is the 16-bit field
                            // at offset 90.
                            var owbabl = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultReadStart));
                            var LDH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (bltStart + DefaultPlateStart));
                            var TPH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (bltStart + DefaultCargoTypeStart));
                            var HZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (bltStart + DefaultProductCodeStart));
                            var WOWZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (bltStart + DefaultCurrentPositionStart));
                            var CXWZ = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (bltStart + DefaultTaskNumStart));
                            var owbt = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultRequestStart));
                            var owbt1 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultAvoidStart));
                            var owbt2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultInterruptStart));
                            var owbt3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultInPutStart));
                            var owbt4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultOutPutStart));
                            var owbt5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultPickEmptyRequestStart));
                            var owbt6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultChargeStart));
                            var owbt7 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultChargeAndPickRequestStart));
                            var owbt8 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultNonInPutStart));
                            var owbt9 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultNonOutPutStart));
                            var owbt10 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultEquipmentReqCode1Start));
                            var owbt11 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultEquipmentReqCode2Start));
                            var owbt12 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultEquipmentReqCode3Start));
                            var owbt13 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultEquipmentReqCode4Start));
                            var owbt14 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultEquipmentReqCode5Start));
                            var owbt15 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart + DefaultEquipmentReqCode6Start));
                            var KZJY = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart + DefaultMclrStart));
                            var KZFLCmd2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart + DefaultCmd2Start));
                            var KZFLCmd3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart + DefaultSitePickStart));
                            var KZFLCmd4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart + DefaultAnotherStationHighStart));
                            var KZFLCmd5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart + DefaultMotionStateStart));
                            var KZFLCmd6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart + DefaultTaskStateStart));

                            // Reads the block at bltStart1, 1500 for the first cleaner. Its values
                            // go to H450–H499.
                            var GBowbabl = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultReadStart));
                            var GBowLDH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (bltStart1 + DefaultPlateStart));
                            var GBowTPH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (bltStart1 + DefaultCargoTypeStart));
                            var GBowHZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (bltStart1 + DefaultProductCodeStart));
                            var GBowWOWZH = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (bltStart1 + DefaultCurrentPositionStart));
                            var GBowCXWZ = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (bltStart1 + DefaultTaskNumStart));
                            var GBowbt = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultRequestStart));
                            var GBowbt1 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultAvoidStart));
                            var GBowbt2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultInterruptStart));
                            var GBowbt3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultInPutStart));
                            var GBowbt4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultOutPutStart));
                            var GBowbt5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultPickEmptyRequestStart));
                            var GBowbt6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultChargeStart));
                            var GBowbt7 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultChargeAndPickRequestStart));
                            var GBowbt8 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultNonInPutStart));
                            var GBowbt9 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultNonOutPutStart));
                            var GBowbt10 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultEquipmentReqCode1Start));
                            var GBowbt11 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultEquipmentReqCode2Start));
                            var GBowbt12 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultEquipmentReqCode3Start));
                            var GBowbt13 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultEquipmentReqCode4Start));
                            var GBowbt14 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultEquipmentReqCode5Start));
                            var GBowbt15 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (bltStart1 + DefaultEquipmentReqCode6Start));
                            var GBowKZJY = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart1 + DefaultMclrStart));
                            var GBowKZFLCmd2 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart1 + DefaultCmd2Start));
                            var GBowKZFLCmd3 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart1 + DefaultSitePickStart));
                            var GBowKZFLCmd4 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart1 + DefaultAnotherStationHighStart));
                            var GBowKZFLCmd5 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart1 + DefaultMotionStateStart));
                            var GBowKZFLCmd6 = plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (bltStart1 + DefaultTaskStateStart));

                            // The cleaner's fields are in the H area. H350.00 addresses bit 00 of
                            // H350, where the coater used the whole word D18050 for the same bool.
                            // The other H addresses here are the coater's D addresses minus 17700:
                            // D18051 becomes H351, and D18096.3 becomes H396.03.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H350.00", owbabl.Content);
                            // The text fields again take lengths 10 and 15 and go to H351, H363
                            // and H379.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H351", LDH.Content, 10);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H362", TPH.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H363", HZH.Content, 15);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H379", WOWZH.Content, 15);
                            // CXWZ, the 16-bit value from offset 90 of the AGV block, goes to
                            // H395.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H395", CXWZ.Content);
                            // Bits 92.0–93.7 go to H396.00–H396.15, with the low AGV byte going to
                            // bits 00–07.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.00", owbt.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.01", owbt1.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.02", owbt2.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.03", owbt3.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.04", owbt4.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.05", owbt5.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.06", owbt6.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.07", owbt7.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.08", owbt8.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.09", owbt9.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.10", owbt10.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.11", owbt11.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.12", owbt12.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.13", owbt13.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.14", owbt14.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H396.15", owbt15.Content);
                            // The two command bytes of each word are written as its lower and upper
                            // byte, matching the split on the read side.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H397.00", (short)(KZFLCmd2.Content << 8 | KZJY.Content));
                            // Example: KZFLCmd3 = 0x10 and KZFLCmd4 = 0x00 give 0x0010 = 16 in
                            // H398.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H398.00", (short)(KZFLCmd4.Content << 8 | KZFLCmd3.Content));
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H399.00", (short)(KZFLCmd6.Content << 8 | KZFLCmd5.Content));

                            // Second cleaner area, H450–H499, filled from the AGV block at
                            // bltStart1. It mirrors H350–H399 100 words further on, but its bool
                            // goes to the whole word H450.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H450", GBowbabl.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H451", GBowLDH.Content, 10);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H462", GBowTPH.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H463", GBowHZH.Content, 15);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H479", GBowWOWZH.Content, 15);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H495", GBowCXWZ.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.00", GBowbt.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.1", GBowbt1.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.2", GBowbt2.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.3", GBowbt3.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.4", GBowbt4.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.5", GBowbt5.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.6", GBowbt6.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.7", GBowbt7.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.8", GBowbt8.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.9", GBowbt9.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.10", GBowbt10.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.11", GBowbt11.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.12", GBowbt12.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.13", GBowbt13.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.14", GBowbt14.Content);
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H496.15", GBowbt15.Content);
                            // The command bytes again go as one word per pair.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H497.00", (short)(GBowKZFLCmd2.Content << 8 | GBowKZJY.Content));
                            // The packed words H497–H499 are built from the bytes read at offsets
                            // 94–99 of the bltStart1 block.
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H498.00", (short)(GBowKZFLCmd4.Content << 8 | GBowKZFLCmd3.Content));
                            QXcheck.OmronPLCClient.OmronFinsNetClient.Write("H499.00", (short)(GBowKZFLCmd6.Content << 8 | GBowKZFLCmd5.Content));

                            {
                                // Reading back from the cleaner: the H300–H349 group goes to the
                                // AGV block at QXbanlStart. The braces around this part only limit
                                // the scope of its variables; they do not change the order of the
                                // calls.
                                var QAbwbabl = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H300.00");
                                var QALDH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadString("H301", 10);
                                if (QALDH.Content != null)
                                {
                                    QALDH.Content = QALDH.Content.Replace("\0", "");
                                }
                                var QATPH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("H312 ");
                                // The text at H313 and H329 gets only NUL removal. Unlike the
                                // coater's D18029 field, no other characters are taken out.
                                var QAHZH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadString("H313", 15);
                                if (QAHZH.Content != null)
                                {
                                    QAHZH.Content = QAHZH.Content.Replace("\0", "");
                                }
                                var QAWOWZH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadString("H329", 15);
                                if (QAWOWZH.Content != null)
                                {
                                    QAWOWZH.Content = QAWOWZH.Content.Replace("\0", "");
                                }
                                // H345 is the 16-bit value that goes to offset 90.
                                var QACXWZ = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("H345");
                                // Bits H346.00–.15 go to 92.0–93.7, low byte first.
                                var QAowbt = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.00");
                                var QAowbt1 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.01");
                                var QAowbt2 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.02");
                                var QAowbt3 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.03");
                                var QAowbt4 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.04");
                                var QAowbt5 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.05");
                                var QAowbt6 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.06");
                                var QAowbt7 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.07");
                                var QAowbt8 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.08");
                                var QAowbt9 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.09");
                                var QAowbt10 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.10");
                                var QAowbt11 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.11");
                                var QAowbt12 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.12");
                                var QAowbt13 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.13");
                                var QAowbt14 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.14");
                                var QAowbt15 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H346.15");
                                // Three word reads, at H347, H348.00 and H349.00, are each split
                                // with SpiltByte_0 and SpiltByte_8. The resulting pairs go to
                                // offsets 94/95, 96/97 and 98/99 of the QXbanlStart block.
                                var QAKZJYDH = QXcheck.OmronPLCClient.OmronFinsNetClient.Read("H347", 8);
                                var QAKZJY = SpiltByte_0(QAKZJYDH.Content);
                                var QAKZFLCmd2 = SpiltByte_8(QAKZJYDH.Content);
                                var QAKZFLCmd3 = QXcheck.OmronPLCClient.OmronFinsNetClient.Read("H348.00", 8);
                                var QAKZFLCmd3_0 = SpiltByte_0(QAKZFLCmd3.Content);
                                var QAKZFLCmd4 = SpiltByte_8(QAKZFLCmd3.Content);
                                var QAKZFLCmd5 = QXcheck.OmronPLCClient.OmronFinsNetClient.Read("H349.00", 8);
                                var QAKZFLCmd5_0 = SpiltByte_0(QAKZFLCmd5.Content);
                                var QAKZFLCmd6 = SpiltByte_8(QAKZFLCmd5.Content);

                                {
                                    // Second group back from the cleaner, H400–H449, bound for
                                    // QXbanlStart1 (1400 for the first cleaner). It is read before
                                    // any write to the AGV, so both cleaner groups are read in
                                    // full before the AGV receives either.
                                    var QAGBwbabl = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H400.00");
                                    var QAGBLDH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadString("H401", 10);
                                    if (QAGBLDH.Content != null)
                                    {
                                        QAGBLDH.Content = QAGBLDH.Content.Replace("\0", "");
                                    }
                                    var QAGBTPH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("H412");
                                    var QAGBHZH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadString("H413", 15);
                                    if (QAGBHZH.Content != null)
                                    {
                                        QAGBHZH.Content = QAGBHZH.Content.Replace("\0", "");
                                    }
                                    var QAGBWOWZH = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadString("H429", 15);
                                    if (QAGBWOWZH.Content != null)
                                    {
                                        QAGBWOWZH.Content = QAGBWOWZH.Content.Replace("\0", "");
                                    }
                                    var QAGBCXWZ = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("H445");
                                    var QAGBowbt = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.00");
                                    var QAGBowbt1 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.01");
                                    var QAGBowbt2 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.02");
                                    var QAGBowbt3 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.03");
                                    var QAGBowbt4 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.04");
                                    var QAGBowbt5 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.05");
                                    var QAGBowbt6 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.06");
                                    var QAGBowbt7 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.07");
                                    var QAGBowbt8 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.08");
                                    var QAGBowbt9 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.09");
                                    var QAGBowbt10 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.10");
                                    var QAGBowbt11 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.11");
                                    var QAGBowbt12 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.12");
                                    var QAGBowbt13 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.13");
                                    var QAGBowbt14 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.14");
                                    var QAGBowbt15 = QXcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("H446.15");
                                    var QAGBKZJYDH = QXcheck.OmronPLCClient.OmronFinsNetClient.Read("H447.00", 8);
                                    var QAGBKZJY = SpiltByte_0(QAGBKZJYDH.Content);
                                    var QAGBKZFLCmd2 = SpiltByte_8(QAGBKZJYDH.Content);
                                    var QAGBKZFLCmd3 = QXcheck.OmronPLCClient.OmronFinsNetClient.Read("H448.00", 8);
                                    var QAGBKZFLCmd3_0 = SpiltByte_0(QAGBKZFLCmd3.Content);
                                    var QAGBKZFLCmd4 = SpiltByte_8(QAGBKZFLCmd3.Content);
                                    var QAGBKZFLCmd5 = QXcheck.OmronPLCClient.OmronFinsNetClient.Read("H449.00", 8);
                                    var QAGBKZFLCmd5_0 = SpiltByte_0(QAGBKZFLCmd5.Content);
                                    var QAGBKZFLCmd6 = SpiltByte_8(QAGBKZFLCmd5.Content);

                                    // Writes to the AGV at QXbanlStart. For the first cleaner,
                                    // DB1002.1200 gets the H300.00 bit and DB1002.1202 gets the
                                    // H301 text.
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultReadStart), QAbwbabl.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultPlateStart), QALDH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultCargoTypeStart), QATPH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultProductCodeStart), QAHZH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultCurrentPositionStart), QAWOWZH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultTaskNumStart), QACXWZ.Content);
                                    // The H346 bits go to DB1002.1292 through DB1002.1293.7 for
                                    // the first cleaner, one call per bit.
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultRequestStart), QAowbt.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultAvoidStart), QAowbt1.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultInterruptStart), QAowbt2.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultInPutStart), QAowbt3.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultOutPutStart), QAowbt4.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultPickEmptyRequestStart), QAowbt5.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultChargeStart), QAowbt6.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultChargeAndPickRequestStart), QAowbt7.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultNonInPutStart), QAowbt8.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultNonOutPutStart), QAowbt9.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultEquipmentReqCode1Start), QAowbt10.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultEquipmentReqCode2Start), QAowbt11.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultEquipmentReqCode3Start), QAowbt12.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultEquipmentReqCode4Start), QAowbt13.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultEquipmentReqCode5Start), QAowbt14.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultEquipmentReqCode6Start), QAowbt15.Content);
                                    // The split bytes from H347–H349 go to offsets 94–99, which is
                                    // DB1002.1294 to DB1002.1299 for the first cleaner.
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultMclrStart), QAKZJY);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultCmd2Start), QAKZFLCmd2);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultSitePickStart), QAKZFLCmd3_0);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultAnotherStationHighStart), QAKZFLCmd4);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultMotionStateStart), QAKZFLCmd5_0);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart + DefaultTaskStateStart), QAKZFLCmd6);

                                    // Second AGV group at QXbanlStart1, filled from H400–H449. For
                                    // the first cleaner the bool goes to DB1002.1400 and the text
                                    // to DB1002.1402.
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultReadStart), QAGBwbabl.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultPlateStart), QAGBLDH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultCargoTypeStart), QAGBTPH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultProductCodeStart), QAGBHZH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultCurrentPositionStart), QAGBWOWZH.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultTaskNumStart), QAGBCXWZ.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultRequestStart), QAGBowbt.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultAvoidStart), QAGBowbt1.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultInterruptStart), QAGBowbt2.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultInPutStart), QAGBowbt3.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultOutPutStart), QAGBowbt4.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultPickEmptyRequestStart), QAGBowbt5.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultChargeStart), QAGBowbt6.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultChargeAndPickRequestStart), QAGBowbt7.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultNonInPutStart), QAGBowbt8.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultNonOutPutStart), QAGBowbt9.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultEquipmentReqCode1Start), QAGBowbt10.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultEquipmentReqCode2Start), QAGBowbt11.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultEquipmentReqCode3Start), QAGBowbt12.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultEquipmentReqCode4Start), QAGBowbt13.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultEquipmentReqCode5Start), QAGBowbt14.Content);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultEquipmentReqCode6Start), QAGBowbt15.Content);
                                    // The bytes from H447–H449 go to DB1002.1494 to DB1002.1499
                                    // for the first cleaner.
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultMclrStart), QAGBKZJY);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultCmd2Start), QAGBKZFLCmd2);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultSitePickStart), QAGBKZFLCmd3_0);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultAnotherStationHighStart), QAGBKZFLCmd4);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultMotionStateStart), QAGBKZFLCmd5_0);
                                    plcclientaglhead1.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (QXbanlStart1 + DefaultTaskStateStart), QAGBKZFLCmd6);
                                }
                                // The bases advance only after both directions for this cleaner
                                // finished without an exception. QXbanlStart goes from 1200 to
                                // 1600.
                                QXbanlStart += 400;
                                bltStart += 400;
                                QXbanlStart1 += 400;
                                bltStart1 += 400;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Same handling as the coater catch: the exception is logged with the AGV name,
                // and any remaining cleaners are not handled in this call. The press section below
                // still runs.
                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + agvName + "清洗机信号传递异常：" + ex, "信号传递");
            }
            #endregion

            #region 第二版 传入参数为AGV/AGV Client
            // Press bases start at 1600, after the cleaner region. HNbanlStart (+0) receives the
            // press's W100 group.
            int HNbanlStart = 1600;//混匀站请求-AGV
            // HNbltStart (+100) is read from the AGV and sent to the press at W150.
            int HNbltStart = 1700;//AGV-混匀站请求
            // HNbanlStart1 (+200) receives the press's W200 group.
            int HNbanlStart1 = 1800;//混匀站请求+AGV
            // HNbltStart1 (+300) is read from the AGV and sent to the press at W250.
            int HNbltStart1 = 1900;//AGV1+混匀站请求

            try
            {
                // One iteration per press. With three presses the regions start at 1600, 2000 and
                // 2400, and the last one ends at DB1002.2799.
                foreach (string GYSBMeg in presses)
                {
                    // Unlike the coater and cleaner sections, the AGV client is chosen separately
                    // for each press.
                    PLCClient plcclienthn = null;
                    // A press whose name contains 正 uses the client found by the AGV name passed
                    // in. Any other name uses the client found under 负极1号AGV. For example, 负极2号辊压机
                    // has no 正, so it would use the 负极1号AGV client even if it appeared in the
                    // positive entry's list.
                    if (GYSBMeg.Contains("正"))
                    {
                        plcclienthn = plcclientaglhead1;
                    }
                    else
                    {
                        plcclienthn = plcclientaglheadf1;
                    }
                    // When the chosen AGV client is null, the press is skipped and the bases are
                    // not moved. The next press that does run then uses the region this press
                    // would have had.
                    if (plcclienthn != null)
                    {
                        PLCClient GYSBcheck = WCSService.Clients.Find(v => v.PLCName == GYSBMeg);

                        // A press missing from the client list advances all four bases by 400,
                        // which keeps later presses in their own regions.
                        if (GYSBcheck == null)
                        {
                            HNbanlStart += 400;
                            HNbltStart += 400;
                            HNbanlStart1 += 400;
                            HNbltStart1 += 400;
                        }
                        else
                        {
                            // Reads the AGV block at HNbltStart, 1700 for the first press, with
                            // the same 28-field layout as the other sections.
                            var owbabl = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultReadStart));
                            var LDH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (HNbltStart + DefaultPlateStart));
                            var TPH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (HNbltStart + DefaultCargoTypeStart));
                            var HZH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (HNbltStart + DefaultProductCodeStart));
                            var WOWZH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (HNbltStart + DefaultCurrentPositionStart));
                            var CXWZ = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (HNbltStart + DefaultTaskNumStart));
                            var owbt = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultRequestStart));
                            var owbt1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultAvoidStart));
                            var owbt2 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultInterruptStart));
                            var owbt3 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultInPutStart));
                            var owbt4 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultOutPutStart));
                            var owbt5 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultPickEmptyRequestStart));
                            var owbt6 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultChargeStart));
                            var owbt7 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultChargeAndPickRequestStart));
                            var owbt8 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultNonInPutStart));
                            var owbt9 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultNonOutPutStart));
                            var owbt10 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultEquipmentReqCode1Start));
                            var owbt11 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultEquipmentReqCode2Start));
                            var owbt12 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultEquipmentReqCode3Start));
                            var owbt13 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultEquipmentReqCode4Start));
                            var owbt14 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultEquipmentReqCode5Start));
                            var owbt15 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart + DefaultEquipmentReqCode6Start));
                            var KZJY = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart + DefaultMclrStart));
                            var KZFLCmd2 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart + DefaultCmd2Start));
                            var KZFLCmd3 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart + DefaultSitePickStart));
                            var KZFLCmd4 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart + DefaultAnotherStationHighStart));
                            var KZFLCmd5 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart + DefaultMotionStateStart));
                            var KZFLCmd6 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart + DefaultTaskStateStart));

                            // Reads the block at HNbltStart1, 1900 for the first press. Its values
                            // go to the W250 area.
                            var GBowbabl = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultReadStart));
                            var GBowLDH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (HNbltStart1 + DefaultPlateStart));
                            var GBowTPH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (HNbltStart1 + DefaultCargoTypeStart));
                            var GBowHZH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (HNbltStart1 + DefaultProductCodeStart));
                            var GBowWOWZH = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadString("DB1002." + (HNbltStart1 + DefaultCurrentPositionStart));
                            var GBowCXWZ = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadUInt16("DB1002." + (HNbltStart1 + DefaultTaskNumStart));
                            var GBowbt = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultRequestStart));
                            var GBowbt1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultAvoidStart));
                            var GBowbt2 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultInterruptStart));
                            var GBowbt3 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultInPutStart));
                            var GBowbt4 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultOutPutStart));
                            var GBowbt5 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultPickEmptyRequestStart));
                            var GBowbt6 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultChargeStart));
                            var GBowbt7 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultChargeAndPickRequestStart));
                            var GBowbt8 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultNonInPutStart));
                            var GBowbt9 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultNonOutPutStart));
                            var GBowbt10 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultEquipmentReqCode1Start));
                            var GBowbt11 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultEquipmentReqCode2Start));
                            var GBowbt12 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultEquipmentReqCode3Start));
                            var GBowbt13 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultEquipmentReqCode4Start));
                            var GBowbt14 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultEquipmentReqCode5Start));
                            var GBowbt15 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (HNbltStart1 + DefaultEquipmentReqCode6Start));
                            var GBowKZJY = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart1 + DefaultMclrStart));
                            var GBowKZFLCmd2 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart1 + DefaultCmd2Start));
                            var GBowKZFLCmd3 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart1 + DefaultSitePickStart));
                            var GBowKZFLCmd4 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart1 + DefaultAnotherStationHighStart));
                            var GBowKZFLCmd5 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart1 + DefaultMotionStateStart));
                            var GBowKZFLCmd6 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (HNbltStart1 + DefaultTaskStateStart));

                            // Writes to the press's W area start here, and each result is kept in
                            // OperateResult1. W150.00 is a bit address for the bool. The text
                            // lengths are 10 and 15, as in the other sections.
                            var OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W150.00", owbabl.Content);//工艺请求放货
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W151", LDH.Content, 10);//工艺请求皮带轮号
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W162", TPH.Content);//工艺请求托盘号
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W163", HZH.Content, 15);//工艺请求货种
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W179", WOWZH.Content, 15);//工艺请求货主
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W195", CXWZ.Content);//工艺请求作业数量
                            // Only the result of the W195 write just above decides which message
                            // is logged; the results of the W150–W179 writes have been overwritten
                            // by then. A line is written on every pass for every press that is
                            // reached, success or not.
                            if (OperateResult1.IsSuccess)
                            {
                                // The success line carries the 16-bit value just written to W195.
                                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + GYSBMeg + "设备写入成功" + CXWZ.Content, "信号传递");
                            }
                            else
                            {
                                // The failure line carries the AGV bool read at offset 0 and the
                                // library's Message for the W195 write. The method goes on with
                                // the remaining writes either way.
                                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + GYSBMeg + "设备写入失败" + owbabl.Content + OperateResult1.Message, "信号传递");
                            }
                            // Bits 92.0–93.7 of the AGV block go to W196.00–W196.15, with the low
                            // AGV byte going to bits 0–7.
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.00", owbt.Content);
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.1", owbt1.Content);//工艺请求避让
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.2", owbt2.Content);//工艺请求中断
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.3", owbt3.Content);//工艺请求入库
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.4", owbt4.Content);//工艺请求出库
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.5", owbt5.Content);//工艺请求取空
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.6", owbt6.Content);//工艺请求充电
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.7", owbt7.Content);//工艺请求充电后取货
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.8", owbt8.Content);//工艺请求叠加
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.9", owbt9.Content);//工艺请求叠加出库
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.10", owbt10.Content);//工艺请求工装环形线号请求
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.11", owbt11.Content);//工艺请求工装编码1请求
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.12", owbt12.Content);//工艺请求工装编码2请求
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.13", owbt13.Content);//工艺请求工装条码号请求
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.14", owbt14.Content);//工艺请求工装放热风枪请求
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W196.15", owbt15.Content);//工艺请求备用3请求
                            // The command bytes go as one word per pair, as in the cleaner.
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W197.00", (short)(KZFLCmd2.Content << 8 | KZJY.Content));//工艺请求转移地址
                            // Example: byte 0xFF at offset 97 and 0x02 at offset 96 make 0xFF02 =
                            // 65282, which the cast turns into -254. The press word still holds
                            // 0xFF02.
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W198.00", (short)(KZFLCmd4.Content << 8 | KZFLCmd3.Content));//工艺请求命令3
                            OperateResult1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W199.00", (short)(KZFLCmd6.Content << 8 | KZFLCmd5.Content));//工艺请求命令5

                            // Second press area, W250–W299, filled from the HNbltStart1 block.
                            // These writes do not keep their results, so a failure here shows up
                            // only if it throws.
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W250", GBowbabl.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W251", GBowLDH.Content, 10);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W262", GBowTPH.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W263", GBowHZH.Content, 15);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W279", GBowWOWZH.Content, 15);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W295", GBowCXWZ.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.00", GBowbt.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.1", GBowbt1.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.2", GBowbt2.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.3", GBowbt3.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.4", GBowbt4.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.5", GBowbt5.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.6", GBowbt6.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.7", GBowbt7.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.8", GBowbt8.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.9", GBowbt9.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.10", GBowbt10.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.11", GBowbt11.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.12", GBowbt12.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.13", GBowbt13.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.14", GBowbt14.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W296.15", GBowbt15.Content);
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W297.00", (short)(GBowKZFLCmd2.Content << 8 | GBowKZJY.Content));
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W298.00", (short)(GBowKZFLCmd4.Content << 8 | GBowKZFLCmd3.Content));
                            GYSBcheck.OmronPLCClient.OmronFinsNetClient.Write("W299.00", (short)(GBowKZFLCmd6.Content << 8 | GBowKZFLCmd5.Content));

                            // Reading back from the press: W100–W149 goes to the AGV block at
                            // HNbanlStart (1600 for the first press). These reads start only after
                            // all writes to the press.
                            var AGVAbl = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W100.00");
                            var AGVLDH = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadString("W101", 10);
                            if (AGVLDH.Content != null)
                            {
                                AGVLDH.Content = AGVLDH.Content.Replace("\0", "");
                            }
                            var Plate = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("W112");
                            var ProductName = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadString("W113", 15);
                            if (ProductName.Content != null)
                            {
                                ProductName.Content = ProductName.Content.Replace("\0", "");
                            }
                            // The W129 text gets only NUL removal, like the cleaner and unlike the
                            // coater's D18029 field.
                            var ProductCode = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadString("W129", 15);
                            if (ProductCode.Content != null)
                            {
                                ProductCode.Content = ProductCode.Content.Replace("\0", "");
                            }
                            // W145 goes to offset 90, and the W146 bits below go to 92.0–93.7.
                            var CurrentPosition = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("W145");
                            var AGVwbt = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.00");
                            var AGVwbt1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.01");
                            var AGVwbt2 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.02");
                            var AGVwbt3 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.03");
                            var AGVwbt4 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.04");
                            var AGVwbt5 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.05");
                            var AGVwbt6 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.06");
                            var AGVwbt7 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.07");
                            var AGVwbt8 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.08");
                            var AGVwbt9 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.09");
                            var AGVwbt10 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.10");
                            var AGVwbt11 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.11");
                            var AGVwbt12 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.12");
                            var AGVwbt13 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.13");
                            var AGVwbt14 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.14");
                            var AGVwbt15 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W146.15");
                            // W147–W149 are each read once and split with SpiltByte_0 and
                            // SpiltByte_8 for offsets 94–99.
                            var DCJY = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Read("W147.00", 8);
                            var JYCmd2 = SpiltByte_0(DCJY.Content);
                            var JYCmd3 = SpiltByte_8(DCJY.Content);
                            var JYCmd4 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Read("W148.00", 8);
                            var JYCmd4_0 = SpiltByte_0(JYCmd4.Content);
                            var JYCmd5 = SpiltByte_8(JYCmd4.Content);
                            var JYCmd6 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Read("W149.00", 8);
                            var JYCmd6_0 = SpiltByte_0(JYCmd6.Content);
                            var JYCmd7 = SpiltByte_8(JYCmd6.Content);


                            // Second group back from the press, W200–W249, for the AGV block at
                            // HNbanlStart1 (1800 for the first press).
                            var GBwbabl = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W200.00");
                            var GBLDH = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadString("W201", 10);
                            if (GBLDH.Content != null)
                            {
                                GBLDH.Content = GBLDH.Content.Replace("\0", "");
                            }
                            var GBPlate = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("W212");
                            var GBProductName = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadString("W213", 15);
                            if (GBProductName.Content != null)
                            {
                                GBProductName.Content = GBProductName.Content.Replace("\0", "");
                            }
                            var GBProductCode = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadString("W229", 15);
                            if (GBProductCode.Content != null)
                            {
                                GBProductCode.Content = GBProductCode.Content.Replace("\0", "");
                            }
                            var GBCurrentPosition = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadUInt16("W245");
                            var GBwbt = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.00");
                            var GBwbt1 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.01");
                            var GBwbt2 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.02");
                            var GBwbt3 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.03");
                            var GBwbt4 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.04");
                            var GBwbt5 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.05");
                            var GBwbt6 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.06");
                            var GBwbt7 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.07");
                            var GBwbt8 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.08");
                            var GBwbt9 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.09");
                            var GBwbt10 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.10");
                            var GBwbt11 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.11");
                            var GBwbt12 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.12");
                            var GBwbt13 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.13");
                            var GBwbt14 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.14");
                            var GBwbt15 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.ReadBool("W246.15");
                            // Same split for W247–W249. The results go to offsets 94–99 of the
                            // HNbanlStart1 block.
                            var GBDCJY = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Read("W247.00", 8);
                            var GBJYCmd2 = SpiltByte_0(GBDCJY.Content);
                            var GBJYCmd3 = SpiltByte_8(GBDCJY.Content);
                            var GBJYCmd4 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Read("W248.00", 8);
                            var GBJYCmd4_0 = SpiltByte_0(GBJYCmd4.Content);
                            var GBJYCmd5 = SpiltByte_8(GBJYCmd4.Content);
                            var GBJYCmd6 = GYSBcheck.OmronPLCClient.OmronFinsNetClient.Read("W249.00", 8);
                            var GBJYCmd6_0 = SpiltByte_0(GBJYCmd6.Content);
                            var GBJYCmd7 = SpiltByte_8(GBJYCmd6.Content);


                            // Writes to the AGV side of the press relay, with each result again
                            // kept in OperateResult1. For the first press the bool goes to
                            // DB1002.1600 and the W101 text to DB1002.1602.
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultReadStart), AGVAbl.Content);//工艺请求放货
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultPlateStart), AGVLDH.Content);//工艺请求皮带轮号
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultCargoTypeStart), Plate.Content);//工艺请求托盘号
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultProductCodeStart), ProductName.Content);//工艺请求货种
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultCurrentPositionStart), ProductCode.Content);//工艺请求货主
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultTaskNumStart), CurrentPosition.Content);//工艺请求作业数量
                            // As on the press side, only the last write above (offset 90) decides
                            // success or failure in the log. This message says AGV rather than 设备,
                            // so the two lines logged for one press can be told apart.
                            if (OperateResult1.IsSuccess)
                            {
                                // The success line carries the W145 value just sent to offset 90.
                                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + GYSBMeg + "AGV写入成功" + CurrentPosition.Content, "信号传递");
                            }
                            else
                            {
                                // The failure line reuses the AGV bool read at offset 0 of the
                                // HNbltStart block, not a value from this write, together with the
                                // library's Message.
                                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + GYSBMeg + "AGV写入失败" + owbabl.Content + OperateResult1.Message, "信号传递");
                            }
                            // The W146 bits go to 92.0–93.7 of the block, for example DB1002.1692
                            // to DB1002.1693.7 for the first press.
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultRequestStart), AGVwbt.Content);
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultAvoidStart), AGVwbt1.Content);//工艺请求避让
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultInterruptStart), AGVwbt2.Content);//工艺请求中断
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultInPutStart), AGVwbt3.Content);//工艺请求入库
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultOutPutStart), AGVwbt4.Content);//工艺请求出库
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultPickEmptyRequestStart), AGVwbt5.Content);//工艺请求取空
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultChargeStart), AGVwbt6.Content);//工艺请求充电
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultChargeAndPickRequestStart), AGVwbt7.Content);//工艺请求充电后取货
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultNonInPutStart), AGVwbt8.Content);//工艺请求叠加
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultNonOutPutStart), AGVwbt9.Content);//工艺请求叠加出库
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultEquipmentReqCode1Start), AGVwbt10.Content);//工艺请求工装环形线号请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultEquipmentReqCode2Start), AGVwbt11.Content);//工艺请求工装编码1请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultEquipmentReqCode3Start), AGVwbt12.Content);//工艺请求工装编码2请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultEquipmentReqCode4Start), AGVwbt13.Content);//工艺请求工装条码号请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultEquipmentReqCode5Start), AGVwbt14.Content);//工艺请求工装放热风枪请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultEquipmentReqCode6Start), AGVwbt15.Content);//工艺请求备用3请求
                            // The bytes split from W147–W149 go to offsets 94–99. For the second
                            // press, where HNbanlStart is 2000, that is DB1002.2094 to
                            // DB1002.2099.
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultMclrStart), JYCmd2);//工艺请求转移地址
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultCmd2Start), JYCmd3);//工艺请求命令2
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultSitePickStart), JYCmd4_0);//工艺请求命令3
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultAnotherStationHighStart), JYCmd5);//工艺请求命令4
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultMotionStateStart), JYCmd6_0);//工艺请求命令5
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart + DefaultTaskStateStart), JYCmd7);//工艺请求命令6

                            // Second group to the AGV at HNbanlStart1, filled from W200–W249. For
                            // the first press that is DB1002.1800 for the bool and DB1002.1802 for
                            // the text.
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultReadStart), GBwbabl.Content);//工艺请求放货
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultPlateStart), GBLDH.Content);//工艺请求皮带轮号
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultCargoTypeStart), GBPlate.Content);//工艺请求托盘号
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultProductCodeStart), GBProductName.Content);//工艺请求货种
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultCurrentPositionStart), GBProductCode.Content);//工艺请求货主
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultTaskNumStart), GBCurrentPosition.Content);//工艺请求作业数量
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultRequestStart), GBwbt.Content);
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultAvoidStart), GBwbt1.Content);//工艺请求避让
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultInterruptStart), GBwbt2.Content);//工艺请求中断
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultInPutStart), GBwbt3.Content);//工艺请求入库
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultOutPutStart), GBwbt4.Content);//工艺请求出库
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultPickEmptyRequestStart), GBwbt5.Content);//工艺请求取空
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultChargeStart), GBwbt6.Content);//工艺请求充电
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultChargeAndPickRequestStart), GBwbt7.Content);//工艺请求充电后取货
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultNonInPutStart), GBwbt8.Content);//工艺请求叠加
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultNonOutPutStart), GBwbt9.Content);//工艺请求叠加出库
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultEquipmentReqCode1Start), GBwbt10.Content);//工艺请求工装环形线号请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultEquipmentReqCode2Start), GBwbt11.Content);//工艺请求工装编码1请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultEquipmentReqCode3Start), GBwbt12.Content);//工艺请求工装编码2请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultEquipmentReqCode4Start), GBwbt13.Content);//工艺请求工装条码号请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultEquipmentReqCode5Start), GBwbt14.Content);//工艺请求工装放热风枪请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultEquipmentReqCode6Start), GBwbt15.Content);//工艺请求备用3请求
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultMclrStart), GBJYCmd2);//工艺请求转移地址
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultCmd2Start), GBJYCmd3);//工艺请求命令2
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultSitePickStart), GBJYCmd4_0);//工艺请求命令3
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultAnotherStationHighStart), GBJYCmd5);//工艺请求命令4
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultMotionStateStart), GBJYCmd6_0);//工艺请求命令5
                            OperateResult1 = plcclienthn.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (HNbanlStart1 + DefaultTaskStateStart), GBJYCmd7);//工艺请求命令6

                            // The bases advance only when every read and write for this press has
                            // finished. Trace over three presses: HNbanlStart goes 1600 → 2000 →
                            // 2400 → 2800.
                            HNbanlStart += 400;
                            HNbltStart += 400;
                            HNbanlStart1 += 400;
                            HNbltStart1 += 400;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch logs the AGV name passed in, even when the failing press used the
                // other AGV client chosen above. After it, only the closing run line is written.
                WriteLog.GetLog("信号传递").Write("Info：" + DateTime.Now + agvName + "辊压机信号传递异常：" + ex, "信号传递");
            }
            #endregion
            // This is written at the end of every run, even when a section failed (its error is
            // logged above). It shows that the job ran, not that any relay succeeded.
            WriteLog.GetLog("信号传递").Write($"Info："+DateTime.Now, "信号传递");
        }
    }
}
