/*
 * Packs an AGV task into one byte buffer in a fixed field order (task number, source, destination,
 * work type, barcode, grade, then the job operation code) and writes it in a single call to
 * DB1000.0 through the PLC client's Siemens S7 connection. On failure it returns the client's
 * message. On success it logs the task and returns an empty message, so callers treat a non-empty
 * result as the error text.
 */
using HslCommunication;
using System;
using System.Collections.Generic;
using System.Linq;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;
using TORVOBEX.WCSClient;

namespace TORVOBEX.EquipBaseInfo
{
    public class AGVBaseInfo
    {
        /// <summary>
        /// 写入AGV任务
        /// </summary>
        /// <param name="client"></param>
        /// <param name="agvTask"></param>
        /// <returns></returns>
        public static string TaskWrite(PLCClient client, dt_agvtask agvTask, AGVJobEnum jobEnum)
        {
            // Field order here fixes each value's byte offset in DB1000.
            List<byte> BtList = new List<byte>();
            //任务号，编号30，长度30
            AGVMethod.SetBytes(BtList, agvTask.agv_tasknum, 30);
            //起始地址，编号20，长度为20
            AGVMethod.SetBytes(BtList, agvTask.agv_fromaddress, 20);
            //目的地址
            AGVMethod.SetBytes(BtList, agvTask.agv_toaddress, 20);
            //作业类型
            BtList.AddRange(AGVMethod.GetBytes(Convert.ToInt16(agvTask.agv_worktype)));
            //物料条码
            AGVMethod.SetBytes(BtList, agvTask.agv_barcode, 30);
            //物料等级
            BtList.AddRange(AGVMethod.GetBytes(Convert.ToInt16(agvTask.agv_grade)));
            //AGV操作类型，Short
            BtList.AddRange(AGVMethod.GetBytes(Convert.ToInt16(jobEnum)));

            //将任务下发到DB1000中
            var result = client.SiemensPLCClient.SiemensS7NetClient.Write("DB1000.0", BtList.ToArray());
            if (!result.IsSuccess)
            {
                return result.Message;
            }
            WriteLog.Info("AGV发送任务").Write($"任务号{agvTask.agv_tasknum}AGV编号{client.PLCName}" + DateTime.Now.ToString(), "AGV发送任务");
            return "";
        }
       
    }
}
