/*
 * Relays signals, once per call, between oven PLCs read through the Melsec client and two cart
 * controllers written through the Siemens S7 client, all found by PLCName in WCSService.Clients.
 * Four fixed oven lists are walked in turn. For each oven found, its Y bits and D registers are
 * written into that oven's slot of data block DB1002 on a cart controller, and bytes and flags
 * from the same slot are written back into the oven's D registers and M691 or M692. Each list has
 * its own base addresses and an offset that grows by 400 per list position. FuhongkaoiClienttwo
 * serves all four lists; YanghongkaoiClienttwo serves only the 正极 lists.
 */
using HslCommunication;
using Microsoft.AspNetCore.Cors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Common;
using HslCommunication;
using TORVOBEX.WCSClient;
using DORDEBEX_Common.Tools;
using HslCommunication.Profinet.Melsec;
using DORDEBEX_Services.Repositories;
using HslCommunication.Profinet.Siemens;
using HslCommunication.Profinet.Omron;
using Microsoft.Extensions.DependencyInjection;




namespace TORVOBEX.SchedulerExecute.AGV
{
    public partial class AGVSchedulerExecute
    {
        /// <summary>
        /// Takes no input and returns nothing; its only effects are PLC writes and log lines.
        /// Nothing is kept between calls, so each call copies the values as they stand at that
        /// moment. No try or catch appears here, so an exception from byte.Parse or from a client
        /// call ends the pass at the oven that raised it. The later ovens and lists are then not
        /// served in that call.
        /// </summary>
        public static void AgvAndEquiWorkThree()
        {
            // The order of these names fixes each oven's slot in the first list: 正极1号烘烤机 uses
            // offset 0 and 正极2号烘烤机 uses offset 400. A name must equal a PLCName exactly to be
            // found.
            List<string> list_YanghongkaoEquipmentCode = new List<string> { "正极1号烘烤机", "正极2号烘烤机" };
            // Walked by the last list, with the same two-slot layout of offsets 0 and 400 in the
            // order shown.
            List<string> list_FuhongkaoEquipmentCode = new List<string> { "负极1号烘烤机", "负极2号烘烤机" };

            // Eight names, so this list's offsets run 0, 400 and so on up to 2800; the fifth name,
            // 正极7号烘烤机, gets 1600. Reordering or inserting names moves every later oven to another
            // slot.
            List<string> list_YanghongkaoEquipmentCodeThree = new List<string> { "正极3号烘烤机", "正极4号烘烤机", "正极5号烘烤机", "正极6号烘烤机", "正极7号烘烤机", "正极8号烘烤机", "正极9号烘烤机", "正极10号烘烤机" };
            // Walked by the second list, again with eight slots and offsets 0 to 2800 in the order
            // shown.
            List<string> list_FuhongkaoEquipmentCodeThree = new List<string> { "负极3号烘烤机", "负极4号烘烤机", "负极5号烘烤机", "负极6号烘烤机", "负极7号烘烤机", "负极8号烘烤机", "负极9号烘烤机", "负极10号烘烤机" };

            VOLContext db = new VOLContext();
            dt_plcinfodetailRepository db1 = new dt_plcinfodetailRepository(db);
            dt_plcinfoheadRepository db2 = new dt_plcinfoheadRepository(db);
            #region 烘烤机通讯

            #region 更换信号

            // Each cart controller is looked up once per cycle. When a name is not found, Find
            // returns null, and each group that needs that controller is skipped.
            var YanghongkaoiClientone = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV"); ;

            var FuhongkaoiClientone = WCSService.Clients.Find(v => v.PLCName == "负极1号AGV"); ;
            // Only the two 正极 lists use this controller; the 负极 lists run without it.
            var YanghongkaoiClienttwo = WCSService.Clients.Find(v => v.PLCName == "正极2号AGV"); ;

            // Every list writes to this controller. When it is null, each of the four loops breaks
            // on its first pass, and the call ends with only the final log line.
            var FuhongkaoiClienttwo = WCSService.Clients.Find(v => v.PLCName == "负极2号AGV"); ;

            // Running offset for the first list. It grows by 400 exactly once per list position,
            // also for ovens that are not found, and it is added to every base address below.
            int leixingint = 0;

            #region 烘烤机到AGV

            // "DB1002." followed by base plus offset forms an S7 address in block DB1002. A whole
            // number picks a byte and a digit after the point picks a bit in it, so these two are
            // bits 6 and 7 of byte 8093. Both go to FuhongkaoiClienttwo.
            double SiangongkaocaozuomoshiOne = 8093.6;
            double SiangongkaocaozuomoshiTwo = 8093.7;
            // Bits 6 and 7 of byte 3493, written to YanghongkaoiClienttwo rather than to
            // FuhongkaoiClienttwo.
            double SiangongkaochuanxlOne = 3493.6;
            double SiangongkaochuanxlTwo = 3493.7;
            // Bytes 8094 to 8098 receive D1960, D15, D1961, D1950 and D1951 in that order. For the
            // second oven, offset 400 turns 8094 into byte 8494.
            double SiangongkaoAdj = 8094;
            double SiangongkaoAdr = 8095;
            double SiangongkaoAnr = 8096;
            double SiangongkaoAwr = 8097;
            double SiangongkaoErr = 8098;
            // Bytes 8194 to 8197 are read back from FuhongkaoiClienttwo and copied into D1940,
            // D1941, D1955 and D1956, and bit 2 of byte 8192 goes to M691. On that controller one
            // slot spans bytes 8093 to 8197, well inside 400. The second slot ends at 8597, below
            // the 8893 base of the last list.
            double SiangongkaoAdi = 8194;
            double SiangongkaoAdio = 8195;
            double SiangongkaoAdjo = 8196;
            double SiangongkaoAdro = 8197;
            // Second-half targets on YanghongkaoiClienttwo: bytes 3494 to 3496 receive D1960, D35
            // and D1962.
            double SiangongkaoAdjoTwo = 3494;
            double SiangongkaoAdroTwo = 3495;
            double SiangongkaoErrTwo = 3496;
            // Read back from YanghongkaoiClienttwo into D1940, D1941, D1957, D1952, D1953 and
            // D1958, and bit 2 of byte 3592 goes to M692. A slot on this controller spans bytes
            // 3493 to 3599.
            double SiangongkaoAdiOne = 3594;
            double SiangongkaoAdioOne = 3595;
            double SiangongkaoAdjoOne = 3596;
            double SiangongkaoAdroOne = 3597;
            double SiangongkaoErrOne = 3598;
            double SiangongkaoAnrOne = 3599;
            double SiangongkaoAwrDB = 8192.2;
            double SiangongkaoAwrDBtwo = 3592.2;


            // Serves 正极1号烘烤机 and 正极2号烘烤机 through both cart controllers.
            foreach (string ZHKSB in list_YanghongkaoEquipmentCode)
            {
                // Without either cart controller, no oven in this group can be relayed.
                if (FuhongkaoiClienttwo == null || YanghongkaoiClienttwo == null)
                {
                    // Neither controller variable is reassigned inside the loop, so this break
                    // happens on the first pass or not at all.
                    break;
                }
                // Find returns the first client whose PLCName equals the oven name, or null.
                var YanghongkaoiClient = WCSService.Clients.Find(v => v.PLCName == ZHKSB);
                if (YanghongkaoiClient == null)
                {
                    // Advancing before continue keeps the next oven in its own slot even when this
                    // one is missing.
                    leixingint = leixingint + 400;

                    continue;
                }
                // These four bit reads are not checked for success before their Content is copied.
                OperateResult<bool> YCStr = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YC");
                OperateResult<bool> YDStr = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YD");
                OperateResult<bool> YEStr = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YE");
                OperateResult<bool> YFStr = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YF");


                // YC and YD go to FuhongkaoiClienttwo at bits 6 and 7 of byte 8093 plus offset,
                // and YE and YF go to YanghongkaoiClienttwo at byte 3493 plus offset. Write
                // results are not checked, so a failed write does not stop this oven's exchange.
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaocaozuomoshiOne + leixingint).ToString(), (bool)YCStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaocaozuomoshiTwo + leixingint).ToString(), (bool)YDStr.Content);
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaochuanxlOne + leixingint).ToString(), (bool)YEStr.Content);
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaochuanxlTwo + leixingint).ToString(), (bool)YFStr.Content);

                // The values copied in the rest of this oven's exchange are read and written only
                // when D1960 can be read. The offset advances after this block either way.
                OperateResult<short> RobotModeOS = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                if (RobotModeOS.IsSuccess)
                {
                    // Read only once D1960 has succeeded. These four results are used without
                    // their own success checks.
                    OperateResult<short> NRobotModeOS = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D15");
                    OperateResult<short> PLCMX = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1961");
                    OperateResult<short> PStationNumj = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1950");
                    OperateResult<short> PStationNums = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1951");

                    // The short is turned into a byte through its text form, and byte.Parse
                    // accepts only 0 to 255, so a negative or larger register value throws here.
                    // Example: D1960 holding 3 at offset 400 writes 3 to byte 8494.
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoAdj + leixingint).ToString(), byte.Parse(RobotModeOS.Content.ToString()));
                    // Logs the D1960 value together with the byte address that received it.
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSB}" + DateTime.Now.ToString() + "读D1960" + RobotModeOS.Content.ToString() + "写DB1002." + (SiangongkaoAdj + leixingint).ToString() + RobotModeOS.Content.ToString(), "信号传递sssss");

                    //AGV返回值-机械手号
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoAdr + leixingint).ToString(), byte.Parse(NRobotModeOS.Content.ToString()));
                    //AGV返回值-PLC通讯字段
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoAnr + leixingint).ToString(), byte.Parse(PLCMX.Content.ToString()));
                    //AGV返回值-机械站位号
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoAwr + leixingint).ToString(), byte.Parse(PStationNumj.Content.ToString()));
                    //AGV返回值-小车站位号
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoErr + leixingint).ToString(), byte.Parse(PStationNums.Content.ToString()));




                    //烘烤机返回-1F门
                    OperateResult<byte> SiangongkaoAdi1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdi + leixingint).ToString());
                    //烘烤机返回-1F门
                    OperateResult<byte> SiangongkaoAdio1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdio + leixingint).ToString());
                    // These two bytes come back from bytes 8196 and 8197 of the slot and go to
                    // D1955 and D1956 below.
                    OperateResult<byte> SiangongkaoAdjo1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdjo + leixingint).ToString());
                    OperateResult<byte> SiangongkaoAdro1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdro + leixingint).ToString());
                    //烘烤机返回-可放
                    OperateResult<bool> SiangongkaoAwrDb = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (SiangongkaoAwrDB + leixingint).ToString());


                    //PLC-1F门号
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1940", (short)SiangongkaoAdi1F.Content);
                    //PLC-1F门号
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1941", (short)SiangongkaoAdio1F.Content);

                    //PLC-1Q温度
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1955", (short)SiangongkaoAdjo1F.Content);
                    //PLC-上次温度
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1956", (short)SiangongkaoAdro1F.Content);
                    //PLC-可放标志位
                    if (YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("M691", (bool)SiangongkaoAwrDb.Content).IsSuccess == true)
                    {
                        // The M691 write result only decides which log line is written; the
                        // exchange goes on either way.
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSB}" + DateTime.Now.ToString()+"读DB1002."+ SiangongkaoAwrDB.ToString()+ leixingint.ToString() + "写M691:" + SiangongkaoAwrDb.Content.ToString()+"成功", "信号传递sssss");


                    }
                    else
                    {
                        // A failed M691 write is logged here and not retried in this call.
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSB}" + DateTime.Now.ToString() + "读DB1002." + SiangongkaoAwrDB.ToString()+ leixingint.ToString() + "写M691:" + SiangongkaoAwrDb.Content.ToString() + "失败", "信号传递sssss");


                    }



                    // The second half reads D1960 again, so the value sent to
                    // YanghongkaoiClienttwo can differ from the one sent to FuhongkaoiClienttwo
                    // moments earlier. D35 and D1962 fill the other two bytes.
                    OperateResult<short> RobotModeOS1 = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                    OperateResult<short> NRobotModeOS1 = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D35");
                    OperateResult<short> PLCMX1 = YanghongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1962");
                    // Bytes 3494, 3495 and 3496 plus offset. The same byte.Parse range of 0 to 255
                    // applies to each value.
                    YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoAdjoTwo + leixingint).ToString(), byte.Parse(RobotModeOS1.Content.ToString()));
                    YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoAdroTwo + leixingint).ToString(), byte.Parse(NRobotModeOS1.Content.ToString()));
                    YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SiangongkaoErrTwo + leixingint).ToString(), byte.Parse(PLCMX1.Content.ToString()));


                    //烘烤机返回-1F门
                    OperateResult<byte> SiangongkaoAdi2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdiOne + leixingint).ToString());
                    //烘烤机返回-1F门
                    OperateResult<byte> SiangongkaoAdio2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdioOne + leixingint).ToString());
                    // These reads and the two above are taken from YanghongkaoiClienttwo at 3594
                    // to 3599 plus offset. The first half already wrote D1940 and D1941 from
                    // FuhongkaoiClienttwo, and they are written again afterwards, so after this
                    // oven they hold the values from YanghongkaoiClienttwo.
                    OperateResult<byte> SiangongkaoAdjo2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdjoOne + leixingint).ToString());
                    OperateResult<byte> SiangongkaoAdro2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAdroOne + leixingint).ToString());
                    OperateResult<byte> SiangongkaoErr2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoErrOne + leixingint).ToString());
                    // Bytes 3598 and 3599 plus offset feed D1953 and D1958.
                    OperateResult<byte> SiangongkaoAnr2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SiangongkaoAnrOne + leixingint).ToString());
                    //烘烤机返回-可放
                    OperateResult<bool> SiangongkaoAwrDB1 = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (SiangongkaoAwrDBtwo + leixingint).ToString());



                    //PLC-21F门号
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1940", (short)SiangongkaoAdi2F.Content);
                    //PLC-21F门号
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1941", (short)SiangongkaoAdio2F.Content);
                    //PLC-2Q温度
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1957", (short)SiangongkaoAdjo2F.Content);
                    //PLC-上次温度
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1952", (short)SiangongkaoAdro2F.Content);
                    //PLC- 上次错误代码
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1953", (short)SiangongkaoErr2F.Content);
                    //PLC-上次焙烤用时
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1958", (short)SiangongkaoAnr2F.Content);
                    //PLC-可放标志位 
                    YanghongkaoiClient.MelsecPLCClient.readWriteNet.Write("M692", (bool)SiangongkaoAwrDB1.Content);
                }
                // Outside the D1960 success block, so a failed read does not shift every later
                // oven into this oven's slot.
                leixingint = leixingint + 400;
            }

            #endregion

            #region AGV到烘烤机
            // Running offset for the 负极3号 to 负极10号 list. It also grows by 400 once per list
            // position.
            int fuleixingint = 0;


            // All addresses of this list are on FuhongkaoiClienttwo. A slot spans bytes 4893 to
            // 5199, so with eight slots the last ends at 5199 plus 2800, byte 7999. That is just
            // below the 8093 base of the first list.
            double SifangkaocaozuomoshiOne = 4893.6;
            double SifangkaocaozuomoshiTwo = 4893.7;
            // Unlike the 正极 lists, YE and YF also go to FuhongkaoiClienttwo, at bits 6 and 7 of
            // byte 5093.
            double SifangkaochuanxlOne = 5093.6;
            double SifangkaochuanxlTwo = 5093.7;
            // Bytes 4894 to 4898 receive D1960, D15, D1961, D1950 and D1951.
            double SifangkaoAdj = 4894;
            double SifangkaoAdr = 4895;
            double SifangkaoAnr = 4896;
            double SifangkaoAwr = 4897;
            double SifangkaoErr = 4898;
            // Read back into D1940, D1941, D1955 and D1956, and bit 2 of byte 4992 goes to M691.
            double SifangkaoAdi = 4994;
            double SifangkaoAdio = 4995;
            double SifangkaoAdjo = 4996;
            double SifangkaoAdro = 4997;
            // Second-half bytes for D1960, D35 and D1962.
            double SifangkaoAdjoTwo = 5094;
            double SifangkaoAdroTwo = 5095;
            double SifangkaoErrTwo = 5096;
            // Read back into D1940, D1941, D1957, D1952, D1953 and D1958, and bit 2 of byte 5192
            // goes to M692.
            double SifangkaoAdiOne = 5194;
            double SifangkaoAdioOne = 5195;
            double SifangkaoAdjoOne = 5196;
            double SifangkaoAdroOne = 5197;
            double SifangkaoErrOne = 5198;
            double SifangkaoAnrOne = 5199;
            double SifangkaoAwrDB = 4992.2;
            double SifangkaoAwrDBtwo = 5192.2;


            // Serves 负极3号 to 负极10号 through FuhongkaoiClienttwo alone.
            foreach (string FHKSBthree in list_FuhongkaoEquipmentCodeThree)
            {
                // Only FuhongkaoiClienttwo is needed here, so a missing YanghongkaoiClienttwo does
                // not stop this list.
                if (FuhongkaoiClienttwo == null)
                {
                    break;
                }
                var FuhongkaoiClient = WCSService.Clients.Find(v => v.PLCName == FHKSBthree);
                if (FuhongkaoiClient == null)
                {
                    // Keeps later ovens in their own slots. For example, if 负极4号烘烤机 is missing,
                    // 负极5号烘烤机 still uses offset 800.
                    fuleixingint = fuleixingint + 400;

                    continue;
                }
                // The same four Y bits as in the first list, read from this oven's PLC without
                // success checks.
                OperateResult<bool> YCStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YC");
                OperateResult<bool> YDStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YD");
                OperateResult<bool> YEStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YE");
                OperateResult<bool> YFStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YF");


                // Write results are not checked. All four bits land on FuhongkaoiClienttwo, at
                // bytes 4893 and 5093 plus offset.
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaocaozuomoshiOne + fuleixingint).ToString(), (bool)YCStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaocaozuomoshiTwo + fuleixingint).ToString(), (bool)YDStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaochuanxlOne + fuleixingint).ToString(), (bool)YEStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaochuanxlTwo + fuleixingint).ToString(), (bool)YFStr.Content);
                OperateResult<short> RobotModeOS = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                // This log line runs before IsSuccess is checked, so a failed D1960 read is still
                // logged.
                WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSBthree}" + DateTime.Now.ToString() + "读D1960" + RobotModeOS.Content.ToString(), "信号传递sssss");
                // Only the D1960 read gates the rest. Whatever happens inside, the offset grows
                // once after this block.
                if (RobotModeOS.IsSuccess)
                {
                    // Used without their own success checks.
                    OperateResult<short> NRobotModeOS = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D15");
                    OperateResult<short> PLCMX = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1961");
                    OperateResult<short> PStationNumj = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1950");
                    OperateResult<short> PStationNums = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1951");



                    // Each value passes through byte.Parse, which throws outside 0 to 255.
                    // Example: the third oven, at offset 800, writes D1960 to byte 5694.
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoAdj + fuleixingint).ToString(), byte.Parse(RobotModeOS.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoAdr + fuleixingint).ToString(), byte.Parse(NRobotModeOS.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoAnr + fuleixingint).ToString(), byte.Parse(PLCMX.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoAwr + fuleixingint).ToString(), byte.Parse(PStationNumj.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoErr + fuleixingint).ToString(), byte.Parse(PStationNums.Content.ToString()));




                    // The reply bytes at 4994 to 4997 and bit 2 of byte 4992, all plus offset, are
                    // read back for the oven PLC.
                    OperateResult<byte> SifangkaoAdi1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdi + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAdio1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdio + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAdjo1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdjo + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAdro1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdro + fuleixingint).ToString());
                    OperateResult<bool> SifangkaoAwrDb = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (SifangkaoAwrDB + fuleixingint).ToString());

                    // Each byte widens to a short between 0 and 255 for the D register.
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1940", (short)SifangkaoAdi1F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1941", (short)SifangkaoAdio1F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1955", (short)SifangkaoAdjo1F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1956", (short)SifangkaoAdro1F.Content);
                    // The write result decides only the log text.
                    if (FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("M691", (bool)SifangkaoAwrDb.Content).IsSuccess == true)
                    {
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSBthree}" + DateTime.Now.ToString() + "读DB1002." + SifangkaoAwrDB.ToString() + fuleixingint.ToString() + "写M691:" + SifangkaoAwrDb.Content.ToString() + "成功", "信号传递sssss");


                    }
                    else
                    {
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSBthree}" + DateTime.Now.ToString() + "读DB1002." + SifangkaoAwrDB.ToString() + fuleixingint.ToString() + "写M691:" + SifangkaoAwrDb.Content.ToString() + "失败", "信号传递sssss");


                    }




                    // Second half: D1960 is read again together with D35 and D1962. Unlike in the
                    // 正极 lists, these also go to FuhongkaoiClienttwo.
                    OperateResult<short> RobotModeOS1 = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                    OperateResult<short> NRobotModeOS1 = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D35");
                    OperateResult<short> PLCMX1 = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1962");
                    // Bytes 5094 to 5096 plus offset.
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoAdjoTwo + fuleixingint).ToString(), byte.Parse(RobotModeOS1.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoAdroTwo + fuleixingint).ToString(), byte.Parse(NRobotModeOS1.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SifangkaoErrTwo + fuleixingint).ToString(), byte.Parse(PLCMX1.Content.ToString()));


                    // Read from bytes 5194 to 5199 and bit 2 of byte 5192, all plus offset.
                    OperateResult<byte> SifangkaoAdi2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdiOne + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAdio2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdioOne + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAdjo2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdjoOne + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAdro2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAdroOne + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoErr2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoErrOne + fuleixingint).ToString());
                    OperateResult<byte> SifangkaoAnr2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SifangkaoAnrOne + fuleixingint).ToString());
                    OperateResult<bool> SifangkaoAwrDB1 = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (SifangkaoAwrDBtwo + fuleixingint).ToString());


                    // Writing D1940 and D1941 again leaves the values from this second read in
                    // them after this oven.
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1940", (short)SifangkaoAdi2F.Content);
                    // Logs the second D1940 value, which is the one that remains.
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSBthree}" + DateTime.Now.ToString() + "D1940" + SifangkaoAdi2F.Content.ToString(), "信号传递sssss");
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1941", (short)SifangkaoAdio2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1957", (short)SifangkaoAdjo2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1952", (short)SifangkaoAdro2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1953", (short)SifangkaoErr2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1958", (short)SifangkaoAnr2F.Content);
                    // M692 gets the bit from byte 5192 plus offset; its write result is not
                    // checked.
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("M692", (bool)SifangkaoAwrDB1.Content);


                }
                // The one increment for every oven that was found, whether or not D1960 could be
                // read.
                fuleixingint = fuleixingint + 400;
            }

            #endregion
            #endregion

            #endregion

            #region  烘烤机通讯31

            #region AGV到烘烤机

            // Running offset for the 正极3号 to 正极10号 list.
            int zhengleixingint = 0;


            // YC and YD go to FuhongkaoiClienttwo at byte 1693, and YE and YF go to
            // YanghongkaoiClienttwo at byte 293. On FuhongkaoiClienttwo a slot spans 1693 to 1797,
            // so the eighth slot ends at 4597. That is below the 4893 base of the second list.
            double SizhengkaocaozuomoshiOne = 1693.6;
            double SizhengkaocaozuomoshiTwo = 1693.7;
            double SizhengkaochuanxlOne = 293.6;
            double SizhengkaochuanxlTwo = 293.7;
            // Bytes 1694 to 1698 receive D1960, D15, D1961, D1950 and D1951.
            double SizhengkaoAdj = 1694;
            double SizhengkaoAdr = 1695;
            double SizhengkaoAnr = 1696;
            double SizhengkaoAwr = 1697;
            double SizhengkaoErr = 1698;
            // Read back into D1940, D1941, D1955 and D1956, and bit 2 of byte 1792 goes to M691.
            double SizhengkaoAdi = 1794;
            double SizhengkaoAdio = 1795;
            double SizhengkaoAdjo = 1796;
            double SizhengkaoAdro = 1797;
            // Second-half bytes on YanghongkaoiClienttwo for D1960, D35 and D1962. A slot there
            // spans 293 to 399, so the eighth ends at 3199, below the 3493 base of the first list.
            double SizhengkaoAdjoTwo = 294;
            double SizhengkaoAdroTwo = 295;
            double SizhengkaoErrTwo = 296;
            // Read back from YanghongkaoiClienttwo into D1940, D1941, D1957, D1952, D1953 and
            // D1958, and bit 2 of byte 392 goes to M692.
            double SizhengkaoAdiOne = 394;
            double SizhengkaoAdioOne = 395;
            double SizhengkaoAdjoOne = 396;
            double SizhengkaoAdroOne = 397;
            double SizhengkaoErrOne = 398;
            double SizhengkaoAnrOne = 399;
            double SizhengkaoAwrDB = 1792.2;
            double SizhengkaoAwrDBtwo = 392.2;


            // Unlike the other lists, this one checks several steps and skips the rest of an
            // oven's exchange at the first failure.
            foreach (string ZHKSBthree in list_YanghongkaoEquipmentCodeThree)
            {
                // Without either cart controller, no oven in this group can be relayed.
                if (FuhongkaoiClienttwo == null || YanghongkaoiClienttwo == null)
                {
                    break;
                }
                var YanghongkaoiClient2 = WCSService.Clients.Find(v => v.PLCName == ZHKSBthree);
                if (YanghongkaoiClient2 == null)
                {
                    // Keeps the next oven's slot. For example, a missing 正极3号烘烤机 still leaves
                    // 正极4号烘烤机 at offset 400.
                    zhengleixingint = zhengleixingint + 400;

                    continue;
                }
                // Read without success checks, as in the first list.
                OperateResult<bool> YCStr = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadBool("YC");
                OperateResult<bool> YDStr = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadBool("YD");
                OperateResult<bool> YEStr = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadBool("YE");
                OperateResult<bool> YFStr = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadBool("YF");


                // These bit writes have no result checks. YC and YD go to FuhongkaoiClienttwo, and
                // YE and YF go to YanghongkaoiClienttwo.
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaocaozuomoshiOne + zhengleixingint).ToString(), (bool)YCStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaocaozuomoshiTwo + zhengleixingint).ToString(), (bool)YDStr.Content);
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaochuanxlOne + zhengleixingint).ToString(), (bool)YEStr.Content);
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaochuanxlTwo + zhengleixingint).ToString(), (bool)YFStr.Content);
                // An extra log for one oven only. 正极7号烘烤机 is fifth in the list, so its offset is
                // 1600 and its YC lands on bit 6 of byte 3293.
                if (ZHKSBthree== "正极7号烘烤机")
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读YC" + YCStr.Content.ToString() + ";读YD" + YDStr.Content.ToString() + ";写DB1002." + (SizhengkaocaozuomoshiOne + zhengleixingint).ToString()+YCStr.Content.ToString()+ ";写DB1002." + (SizhengkaocaozuomoshiTwo + zhengleixingint).ToString()+ YDStr.Content.ToString(), "信号传递sssss");

                }

                // D1960 is read, but its success does not gate this oven; the D15 read decides.
                OperateResult<short> RobotModeOS = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                OperateResult<short> NRobotModeOS = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D15");
                if (NRobotModeOS.IsSuccess)
                {

                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读D15成功" + NRobotModeOS.Content.ToString(), "信号传递sssss");
                }
                else
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读D15失败" + NRobotModeOS.Content.ToString(), "信号传递sssss");

                    // The offset advances before each continue, so the next oven keeps its own slot.
                    zhengleixingint = zhengleixingint + 400;
                    continue;
                }
                // Read without their own success checks.
                OperateResult<short> PLCMX = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D1961");
                OperateResult<short> PStationNumj = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D1950");
                OperateResult<short> PStationNums = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D1951");

                // This write's result is not checked; the D15 write on the next line is the one
                // that gates.
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoAdj + zhengleixingint).ToString(), byte.Parse(RobotModeOS.Content.ToString()));
                // When this write fails, the rest of the exchange is skipped for this oven.
                if (FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoAdr + zhengleixingint).ToString(), byte.Parse(NRobotModeOS.Content.ToString())).IsSuccess)
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "写AGVDB1002." + (SizhengkaoAdr + zhengleixingint).ToString() + "成功" + NRobotModeOS.Content.ToString(), "信号传递sssss");
                }
                else
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "写AGVDB1002." + (SizhengkaoAdr + zhengleixingint).ToString() + "失败" + NRobotModeOS.Content.ToString(), "信号传递sssss");

                    // The same rule applies to every continue in this loop: one increment before
                    // leaving the pass.
                    zhengleixingint = zhengleixingint + 400;
                    continue;
                }
                // Bytes 1696 to 1698 plus offset. Each value must parse as a byte, 0 to 255.
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoAnr + zhengleixingint).ToString(), byte.Parse(PLCMX.Content.ToString()));
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoAwr + zhengleixingint).ToString(), byte.Parse(PStationNumj.Content.ToString()));
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoErr + zhengleixingint).ToString(), byte.Parse(PStationNums.Content.ToString()));




                // The first reply byte gates the rest. When it cannot be read, nothing is written
                // to the oven PLC for this pass.
                OperateResult<byte> SizhengkaoAdi1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdi + zhengleixingint).ToString());
                if (SizhengkaoAdi1F.IsSuccess)
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读AGVDB1002." + (SizhengkaoAdi + zhengleixingint).ToString() + "成功" + SizhengkaoAdi1F.Content.ToString(), "信号传递sssss");

                }
                else
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读AGVDB1002." + (SizhengkaoAdi + zhengleixingint).ToString() + "失败" + SizhengkaoAdi1F.Content.ToString(), "信号传递sssss");

                    zhengleixingint = zhengleixingint + 400;
                    continue;
                }
                // The other reply values are read without their own checks.
                OperateResult<byte> SizhengkaoAdio1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdio + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoAdjo1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdjo + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoAdro1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdro + zhengleixingint).ToString());
                OperateResult<bool> SizhengkaoAwrDb = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (SizhengkaoAwrDB + zhengleixingint).ToString());

                // A failed D1940 write skips the remaining writes and the whole second half for
                // this oven.
                if (YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1940", (short)SizhengkaoAdi1F.Content).IsSuccess)
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "写D1940成功" + SizhengkaoAdi1F.Content.ToString(), "信号传递sssss");
                }
                else
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "写D1940失败" + SizhengkaoAdi1F.Content.ToString(), "信号传递sssss");

                    zhengleixingint = zhengleixingint + 400;
                    continue;
                }
                // These three writes and the M691 write below do not stop the exchange when they
                // fail.
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1941", (short)SizhengkaoAdio1F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1955", (short)SizhengkaoAdjo1F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1956", (short)SizhengkaoAdro1F.Content);
                // The result of the M691 write only chooses the log line.
                if (YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("M691", (bool)SizhengkaoAwrDb.Content).IsSuccess == true)
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读DB1002." + SizhengkaoAwrDB.ToString() + zhengleixingint.ToString() + "写M691:" + SizhengkaoAwrDb.Content.ToString() + "成功", "信号传递sssss");


                }
                else
                {
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读DB1002." + SizhengkaoAwrDB.ToString() + zhengleixingint.ToString() + "写M691:" + SizhengkaoAwrDb.Content.ToString() + "失败", "信号传递sssss");


                }




                // Second half: D1960 is read again, so it can differ from the value sent to
                // FuhongkaoiClienttwo above.
                OperateResult<short> RobotModeOS1 = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                OperateResult<short> NRobotModeOS1 = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D35");
                OperateResult<short> PLCMX1 = YanghongkaoiClient2.MelsecPLCClient.readWriteNet.ReadInt16("D1962");
                // The second-half writes go to YanghongkaoiClienttwo at bytes 294 to 296 plus
                // offset and are not checked.
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoAdjoTwo + zhengleixingint).ToString(), byte.Parse(RobotModeOS1.Content.ToString()));
                WriteLog.GetLog("信号传递sssss").Write($"Info：{ZHKSBthree}" + DateTime.Now.ToString() + "读D1960:" + RobotModeOS1.Content.ToString() + "写DB1002." + (SizhengkaoAdjoTwo + zhengleixingint).ToString() + RobotModeOS1.Content.ToString(), "信号传递sssss");
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoAdroTwo + zhengleixingint).ToString(), byte.Parse(NRobotModeOS1.Content.ToString()));
                YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (SizhengkaoErrTwo + zhengleixingint).ToString(), byte.Parse(PLCMX1.Content.ToString()));




                // The second half has no success checks. Its six bytes come from 394 to 399 plus
                // offset.
                OperateResult<byte> SizhengkaoAdi2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdiOne + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoAdio2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdioOne + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoAdjo2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdjoOne + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoAdro2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAdroOne + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoErr2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoErrOne + zhengleixingint).ToString());
                OperateResult<byte> SizhengkaoAnr2F = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (SizhengkaoAnrOne + zhengleixingint).ToString());


                // Bit 2 of byte 392 plus offset, copied to M692 below.
                OperateResult<bool> SizhengkaoAwrDB1 = YanghongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (SizhengkaoAwrDBtwo + zhengleixingint).ToString());


                // D1940 and D1941 are written again here, so after this oven they hold the values
                // from YanghongkaoiClienttwo, not the ones written above.
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1940", (short)SizhengkaoAdi2F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1941", (short)SizhengkaoAdio2F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1957", (short)SizhengkaoAdjo2F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1952", (short)SizhengkaoAdro2F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1953", (short)SizhengkaoErr2F.Content);
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("D1958", (short)SizhengkaoAnr2F.Content);
                // The last step of a full pass for this oven.
                YanghongkaoiClient2.MelsecPLCClient.readWriteNet.Write("M692", (bool)SizhengkaoAwrDB1.Content);



                // Reached only when every gate passed. Each path through the body adds 400 exactly
                // once.
                zhengleixingint = zhengleixingint + 400;
            }

            #endregion




            #region 烘烤机到AGV


            // Running offset for the 负极1号 and 负极2号 list.
            int fuzhengleixingint = 0;


            // All addresses are on FuhongkaoiClienttwo. This base is the first list's 8093 plus
            // 800, the two 400-byte slots that list uses, so the two layouts sit back to back. A
            // slot here spans 8893 to 9199, and the second slot ends at 9599.
            double FuSifangkaocaozuomoshiOne = 8893.6;
            double FuSifangkaocaozuomoshiTwo = 8893.7;
            // YE and YF go to the same controller, at byte 9093.
            double FuSifangkaochuanxlOne = 9093.6;
            double FuSifangkaochuanxlTwo = 9093.7;
            // Bytes 8894 to 8898 receive D1960, D15, D1961, D1950 and D1951.
            double FuSifangkaoAdj = 8894;
            double FuSifangkaoAdr = 8895;
            double FuSifangkaoAnr = 8896;
            double FuSifangkaoAwr = 8897;
            double FuSifangkaoErr = 8898;
            // Read back into D1940, D1941, D1955 and D1956, and bit 2 of byte 8992 goes to M691.
            double FuSifangkaoAdi = 8994;
            double FuSifangkaoAdio = 8995;
            double FuSifangkaoAdjo = 8996;
            double FuSifangkaoAdro = 8997;
            // Second-half bytes for D1960, D35 and D1962.
            double FuSifangkaoAdjoTwo = 9094;
            double FuSifangkaoAdroTwo = 9095;
            double FuSifangkaoErrTwo = 9096;
            // Read back into D1940, D1941, D1957, D1952, D1953 and D1958, and bit 2 of byte 9192
            // goes to M692.
            double FuSifangkaoAdiOne = 9194;
            double FuSifangkaoAdioOne = 9195;
            double FuSifangkaoAdjoOne = 9196;
            double FuSifangkaoAdroOne = 9197;
            double FuSifangkaoErrOne = 9198;
            double FuSifangkaoAnrOne = 9199;
            double FuSifangkaoAwrDB = 8992.2;
            double FuSifangkaoAwrDBtwo = 9192.2;


            // Serves 负极1号烘烤机 and 负极2号烘烤机 through FuhongkaoiClienttwo alone.
            foreach (string FHKSB in list_FuhongkaoEquipmentCode)
            {
                // As in the second list, only FuhongkaoiClienttwo is required.
                if (FuhongkaoiClienttwo == null)
                {
                    break;
                }
                var FuhongkaoiClient = WCSService.Clients.Find(v => v.PLCName == FHKSB);
                if (FuhongkaoiClient == null)
                {
                    // Keeps 负极2号烘烤机 at offset 400 when 负极1号烘烤机 is missing.
                    fuzhengleixingint = fuzhengleixingint + 400;

                    continue;
                }
                // Read without success checks.
                OperateResult<bool> YCStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YC");
                OperateResult<bool> YDStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YD");
                OperateResult<bool> YEStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YE");
                OperateResult<bool> YFStr = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadBool("YF");


                // All four bits go to FuhongkaoiClienttwo without result checks.
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaocaozuomoshiOne + fuzhengleixingint).ToString(), (bool)YCStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaocaozuomoshiTwo + fuzhengleixingint).ToString(), (bool)YDStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaochuanxlOne + fuzhengleixingint).ToString(), (bool)YEStr.Content);
                FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaochuanxlTwo + fuzhengleixingint).ToString(), (bool)YFStr.Content);
                OperateResult<short> RobotModeOS = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                // A failed D1960 read skips the exchange and falls through to the increment after
                // the block.
                if (RobotModeOS.IsSuccess)
                {
                    OperateResult<short> NRobotModeOS = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D15");
                    // This oven needs both the D1960 and the D15 reads to succeed.
                    if (NRobotModeOS.IsSuccess)
                    {

                        WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSB}" + DateTime.Now.ToString() + "读D15成功" + NRobotModeOS.Content.ToString(), "信号传递sssss");
                    }
                    else
                    {
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSB}" + DateTime.Now.ToString() + "读D15失败" + NRobotModeOS.Content.ToString(), "信号传递sssss");

                        // This continue leaves the foreach pass, so the offset must be added
                        // first; the increment after the block is not reached.
                        fuzhengleixingint = fuzhengleixingint + 400;
                        continue;
                    }
                    // Used without their own checks.
                    OperateResult<short> PLCMX = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1961");
                    OperateResult<short> PStationNumj = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1950");
                    OperateResult<short> PStationNums = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1951");



                    // Example: the second oven, at offset 400, writes D1960 to byte 9294. A value
                    // outside 0 to 255 makes byte.Parse throw.
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoAdj + fuzhengleixingint).ToString(), byte.Parse(RobotModeOS.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoAdr + fuzhengleixingint).ToString(), byte.Parse(NRobotModeOS.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoAnr + fuzhengleixingint).ToString(), byte.Parse(PLCMX.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoAwr + fuzhengleixingint).ToString(), byte.Parse(PStationNumj.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoErr + fuzhengleixingint).ToString(), byte.Parse(PStationNums.Content.ToString()));




                    // Reply bytes from 8994 to 8997 plus offset, followed below by bit 2 of byte
                    // 8992 plus offset.
                    OperateResult<byte> FuSifangkaoAdi1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdi + fuzhengleixingint).ToString());
                    WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSB}" + DateTime.Now.ToString() + "读AGV请求烘箱开门地址：DB1002." + FuSifangkaoAdi.ToString() + "\t" + FuSifangkaoAdi1F.Content.ToString(), "信号传递sssss");
                    OperateResult<byte> FuSifangkaoAdio1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdio + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoAdjo1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdjo + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoAdro1F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdro + fuzhengleixingint).ToString());
                    OperateResult<bool> FuSifangkaoAwrDb = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (FuSifangkaoAwrDB + fuzhengleixingint).ToString());

                    // Bytes widen to shorts between 0 and 255.
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1940", (short)FuSifangkaoAdi1F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1941", (short)FuSifangkaoAdio1F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1955", (short)FuSifangkaoAdjo1F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1956", (short)FuSifangkaoAdro1F.Content);
                    // The write result only picks the log text.
                    if (FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("M691", (bool)FuSifangkaoAwrDb.Content).IsSuccess == true)
                    {
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSB}" + DateTime.Now.ToString() + "读DB1002." + FuSifangkaoAwrDB.ToString() + fuzhengleixingint.ToString() + "写M691:" + FuSifangkaoAwrDb.Content.ToString() + "成功", "信号传递sssss");


                    }
                    else
                    {
                        WriteLog.GetLog("信号传递sssss").Write($"Info：{FHKSB}" + DateTime.Now.ToString() + "读DB1002." + FuSifangkaoAwrDB.ToString() + fuzhengleixingint.ToString() + "写M691:" + FuSifangkaoAwrDb.Content.ToString() + "失败", "信号传递sssss");


                    }




                    // Second half, again all on FuhongkaoiClienttwo: D1960 is read a second time
                    // along with D35 and D1962.
                    OperateResult<short> RobotModeOS1 = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1960");
                    OperateResult<short> NRobotModeOS1 = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D35");
                    OperateResult<short> PLCMX1 = FuhongkaoiClient.MelsecPLCClient.readWriteNet.ReadInt16("D1962");
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoAdjoTwo + fuzhengleixingint).ToString(), byte.Parse(RobotModeOS1.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoAdroTwo + fuzhengleixingint).ToString(), byte.Parse(NRobotModeOS1.Content.ToString()));
                    FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.Write("DB1002." + (FuSifangkaoErrTwo + fuzhengleixingint).ToString(), byte.Parse(PLCMX1.Content.ToString()));
                    // Second-half reply bytes from 9194 to 9199 plus offset.
                    OperateResult<byte> FuSifangkaoAdi2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdiOne + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoAdio2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdioOne + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoAdjo2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdjoOne + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoAdro2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAdroOne + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoErr2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoErrOne + fuzhengleixingint).ToString());
                    OperateResult<byte> FuSifangkaoAnr2F = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadByte("DB1002." + (FuSifangkaoAnrOne + fuzhengleixingint).ToString());
                    OperateResult<bool> FuSifangkaoAwrDB1 = FuhongkaoiClienttwo.SiemensPLCClient.SiemensS7NetClient.ReadBool("DB1002." + (FuSifangkaoAwrDBtwo + fuzhengleixingint).ToString());




                    // D1940 and D1941 are written a second time, so the values from this read
                    // remain.
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1940", (short)FuSifangkaoAdi2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1941", (short)FuSifangkaoAdio2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1957", (short)FuSifangkaoAdjo2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1952", (short)FuSifangkaoAdro2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1953", (short)FuSifangkaoErr2F.Content);
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("D1958", (short)FuSifangkaoAnr2F.Content);
                    // M692 gets bit 2 of byte 9192 plus offset; the result is not checked.
                    FuhongkaoiClient.MelsecPLCClient.readWriteNet.Write("M692", (bool)FuSifangkaoAwrDB1.Content);



                }
                // One increment for each oven that was found, whether or not its reads succeeded.
                fuzhengleixingint = fuzhengleixingint + 400;
            }

            #endregion


            #endregion

            // Written once per call after all four lists, even when the cart controllers were
            // missing. It is not written when an exception ended the pass earlier.
            WriteLog.GetLog("信号传递sssss").Write($"Info：{DateTime.Now}" + $"烘烤设备一次循环完成", "信号传递sssss");


        }

    }
}
