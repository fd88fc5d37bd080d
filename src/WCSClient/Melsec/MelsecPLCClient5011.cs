/*
 * Wraps an HslCommunication MelsecA1ENet client so the rest of the program can read and write PLC
 * values by item name instead of raw address. Each DBItemGroup in PLCDBItems maps an item name and
 * equipment number to a PLC address and a type string. The ReadValue and WriteValue overloads find
 * the matching entry, lock on the shared client object, and pass the address and type to Read or
 * Write, which pick the matching HslCommunication call. Callers set PLCIPAddress, PLCName and
 * PLCDBItems, then call Connect. Most failures are logged under PLCName and come back as -1, null
 * or false rather than as exceptions.
 */
using HslCommunication.Core;
using HslCommunication.LogNet;
using HslCommunication;
using HslCommunication.Profinet.Melsec;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DORDEBEX_Common.Tools;

namespace TORVOBEX.WCSClient.Melsec
{
    /// <summary>
    /// 三菱PLC客户端5011端口
    /// </summary>
    public class MelsecPLCClient5011
    {
        /// <summary>
        /// 设备客户端
        /// </summary>
        public IReadWriteNet readWriteNet;
        /// <summary>
        /// 设备实例化
        /// </summary>
        public MelsecA1ENet MelsecMcNetClient5011 { get; set; }
        /// <summary>
        /// 日志记录
        /// </summary>
        public ILogNet LogNet { get; set; }
        /// <summary>
        /// PLC交互的地址集合
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string PLCName { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string PLCIPAddress { get; set; }
        /// <summary>
        /// 描述信息
        /// </summary>
        public string PLCDescroption { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; } = 5011;
        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// Sets up the client and an empty item table; no connection is opened until Connect runs.
        /// </summary>
        public MelsecPLCClient5011()
        {
            // The client starts with no IP address or port; Connect copies PLCIPAddress and Port
            // into it.
            MelsecMcNetClient5011 = new MelsecA1ENet();
            // Starting with an empty list means lookups on an unfilled table return no match
            // instead of failing on null.
            PLCDBItems = new List<DBItemGroup>();
        }

        /// <summary>
        /// 连接PLC
        /// </summary>
        /// <returns></returns>
        public string Connect()
        {
            // PLCIPAddress and PLCName must be set before this call, because the address goes
            // straight into the client and the name selects the log.
            MelsecMcNetClient5011.IpAddress = PLCIPAddress;
            MelsecMcNetClient5011.Port = Port;
            // HslCommunication takes this timeout in milliseconds, so a dead PLC fails after about
            // two seconds.
            MelsecMcNetClient5011.ConnectTimeOut = 2000;
            // Any open connection is closed first, so calling Connect again reconnects instead of
            // stacking sockets.
            MelsecMcNetClient5011?.ConnectClose();
            OperateResult connect = MelsecMcNetClient5011.ConnectServer();//连接PLC
            if (!connect.IsSuccess)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + this.PLCName + "连接失败" + Environment.NewLine + "错误信息：" + connect.Message, PLCName);
                IsConnected = false;
                return "连接失败,错误信息：" + connect.Message;
            }
            else
            {
                IsConnected = true;
                // readWriteNet is only assigned after a successful connect, so it stays unset
                // until the first success.
                readWriteNet = MelsecMcNetClient5011;
                WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "连接成功！", PLCName);
                return "连接成功";
            }
        }
        /// <summary>
        /// 断开与PLC的连接
        /// </summary>
        public void Disconnect()
        {
            MelsecMcNetClient5011?.ConnectClose();
            WriteLog.GetLog(PLCName).Write("Info：已断开与" + PLCName + "的连接！", PLCName);
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="itemName">名称</param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName)
        {
            // Every public read and write locks on this same client object, so PLC requests from
            // several threads run one at a time. Monitor locks are reentrant, so ReadValues can
            // call ReadValue while already holding the lock.
            lock (MelsecMcNetClient5011)
            {
                object result = null;
                // Matches on item name only, so if several equipments share that name, the first
                // entry in list order is used.
                DBItemGroup itemAddress = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (itemAddress == null)
                {
                    // -1 means no item has this name. Read also returns -1 for a failed read, so
                    // callers cannot tell the two cases apart from the value alone.
                    return -1;
                }
                string address = itemAddress.ItemAddress;
                string type = itemAddress.ItemDataType;

                try
                {
                    // Read catches its own exceptions, so a failed read usually returns -1 rather
                    // than reaching the catch below, and result stays null only if the call itself
                    // throws.
                    result = this.Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + itemAddress.ItemDataType + "，" + itemAddress.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="item">读取信息项</param>
        public virtual object ReadValue(DBItemGroup item)
        {
            lock (MelsecMcNetClient5011)
            {
                object result = null;
                if (item == null)
                {
                    // A null item gives -1, the same value as an unknown name in the string
                    // overload.
                    return -1;
                }
                string address = item.ItemAddress;
                string type = item.ItemDataType;

                try
                {
                    result = this.Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }
        /// <summary>
        /// 读取PLC地址
        /// </summary>
        /// <param name="equipNum">设备编号</param>
        /// <returns></returns>
        public object ReadValues(string equipNum)
        {
            lock (MelsecMcNetClient5011)
            {
                Dictionary<string, object> dicResult = new Dictionary<string, object>();
                // Collects every item tagged with this equipment number and reads each one while
                // the lock is held, so the whole set comes from a single locked pass.
                List<DBItemGroup> Items = PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();
                for (int i = 0; i < Items.Count(); i++)
                {
                    // The item name is the dictionary key, so two items with the same name on one
                    // equipment make Add throw an ArgumentException.
                    dicResult.Add(Items[i].ItemName, ReadValue(Items[i]));
                }
                // Returns a JSON object string such as {"Status":1,"Code":"AB"}, even though the
                // declared return type is object.
                return JsonConvert.SerializeObject(dicResult);
            }
        }
        /// <summary>
        /// 根据项目名称读取数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public string ReadValuesByItemName(string itemName)
        {
            lock (MelsecMcNetClient5011)
            {
                Dictionary<string, object> dicResult = new Dictionary<string, object>();
                // The reverse of ReadValues: one item name read on every equipment that has it,
                // keyed by equipment number.
                List<DBItemGroup> Items = PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < Items.Count(); i++)
                {
                    // Two entries with the same name and equipment number would make Add throw,
                    // since the equipment number is the key here.
                    dicResult.Add(Items[i].EquipNum, ReadValue(Items[i]));
                }
                return JsonConvert.SerializeObject(dicResult);
            }
        }
        /// <summary>
        /// 读取指定设备数据
        /// </summary>
        /// <param name="equipNum"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName, string equipNum)
        {
            lock (MelsecMcNetClient5011)
            {
                object result = null;
                // Needs both item name and equipment number to match, so equipments sharing an
                // item name are told apart.
                DBItemGroup itemAddress = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (itemAddress == null)
                {
                    // Logging the missing entry is wrapped in its own try, so a logging failure
                    // still returns -1 instead of throwing.
                    try
                    {
                        WriteLog.GetLog(PLCName).Write("Info：" + Environment.NewLine + PLCName + "读取数据" + Environment.NewLine + Environment.NewLine + "(" + equipNum + ")：未在协议找到编号" + equipNum + "的地址", PLCName);
                    }
                    catch { }

                    return -1;
                }
                string address = itemAddress.ItemAddress;
                string type = itemAddress.ItemDataType;

                try
                {
                    result = this.Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + itemAddress.ItemDataType + "，" + itemAddress.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, object value)
        {
            lock (MelsecMcNetClient5011)
            {
                // Starts as a default OperateResult, so if Write throws before assigning, result
                // stays false.
                OperateResult connect = new OperateResult();
                bool result = false;
                string resultDetail = "";
                // Like the one-argument ReadValue, this uses the first entry with the name,
                // whatever its equipment.
                DBItemGroup itemAddress = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (itemAddress == null)
                {
                    // An unknown name returns false without writing any log line.
                    return false;
                }
                string address = itemAddress.ItemAddress;
                string type = itemAddress.ItemDataType;
                try
                {
                    connect = this.Write(address, type, value);
                    result = connect.IsSuccess;
                    // resultDetail stays empty if Write throws, so the info line below then
                    // reports neither success nor failure.
                    resultDetail = result ? "成功" : "失败:" + connect.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + itemAddress.ItemDataType + Environment.NewLine + itemAddress.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                // The info log runs on every path after a lookup hit, so each attempted write is
                // recorded with its value, and a logging failure cannot change the returned
                // result.
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + resultDetail + Environment.NewLine + "数据类型：" + itemAddress.ItemDataType + Environment.NewLine + itemAddress.Remark + "(" + address + ")：" + value, PLCName);
                }
                catch { }
                return result;
            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="equipNum"></param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            lock (MelsecMcNetClient5011)
            {
                OperateResult connect = new OperateResult();
                bool result = false;
                string resultDetail = "";
                // Same flow as the two-argument WriteValue, but the entry must match both the item
                // name and the equipment number.
                DBItemGroup itemAddress = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (itemAddress == null)
                {
                    return false;
                }
                string address = itemAddress.ItemAddress;
                string type = itemAddress.ItemDataType;
                try
                {
                    connect = this.Write(address, type, value);
                    result = connect.IsSuccess;
                    resultDetail = result ? "成功" : "失败:" + connect.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + itemAddress.ItemDataType + Environment.NewLine + itemAddress.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + resultDetail + Environment.NewLine + "数据类型：" + itemAddress.ItemDataType + Environment.NewLine + itemAddress.Remark + "(" + address + ")：" + value, PLCName);
                }
                catch { }
                return result;
            }
        }
        /// <summary>
        /// 写入数组
        /// </summary>
        /// <param name="adress">地址</param>
        /// <param name="type">字段类型</param>
        /// <param name="value">字段值</param>
        /// <returns></returns>
        public OperateResult WriteArray(string adress, string type, object value)
        {
            // If the type matches no case, this default result is returned without any write or
            // log line.
            OperateResult operate = new OperateResult();
            try
            {
                // Type strings are compared in lower case, so "INT" and "Int" both match "int".
                switch (type.ToLower())
                {
                    case "int":
                        // The as cast gives null when value is not a ushort[] (an int[] here, for
                        // example), and that null is passed on to the client.
                        operate = MelsecMcNetClient5011.Write(adress, value as ushort[]);
                        break;
                    case "dint":
                        operate = MelsecMcNetClient5011.Write(adress, value as int[]);
                        break;
                    case "char":
                        // Text arrays are written as bytes in Encoding.Default. That is the system
                        // ANSI code page on .NET Framework and UTF-8 on .NET Core, so the bytes
                        // sent depend on the runtime.
                        string values = value.ToString();
                        byte[] writebyte = System.Text.Encoding.Default.GetBytes(values);
                        operate = MelsecMcNetClient5011.Write(adress, writebyte);
                        break;
                    case "bool":
                        operate = MelsecMcNetClient5011.Write(adress, value as bool[]);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return operate;
        }
        /// <summary>
        /// 读取数组
        /// </summary>
        /// <param name="adress">地址</param>
        /// <param name="type">字段类型</param>
        /// <param name="length">返回数据长度</param>
        /// <returns></returns>
        public object ReadArray(string adress, string type, int length)
        {
            // -1 is returned for "byte", for unknown types, and when an exception is caught.
            // Unlike Read, an unknown type here is not logged.
            object returnValue = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Convert.ToUInt16 throws OverflowException for a negative length or one
                        // above 65535. The catch logs it and -1 is returned.
                        returnValue = MelsecMcNetClient5011.ReadUInt16(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "dint":
                        returnValue = MelsecMcNetClient5011.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":
                        byte[] content = MelsecMcNetClient5011.Read(adress, Convert.ToUInt16(length)).Content;
                        // The raw bytes are decoded with the same Encoding.Default that WriteArray
                        // uses for "char", then returned as a char array.
                        returnValue = Encoding.Default.GetString(content).ToCharArray();
                        break;
                    case "bool":
                        returnValue = MelsecMcNetClient5011.ReadBool(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "byte":
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return returnValue;
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="adress">读取地址</param>
        /// <param name="type">读取类型</param>
        /// <returns></returns>
        public object Read(string adress, string type)
        {
            // This stays -1 when the type is not recognised, the read fails or a call throws.
            object returnValue = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // The PLC word is read as signed and cast to ushort, so a stored -1
                        // (0xFFFF) comes back as 65535.
                        returnValue = (ushort)MelsecMcNetClient5011.ReadInt16(adress).SuccessContent();
                        break;
                    case "dint":
                        returnValue = MelsecMcNetClient5011.ReadUInt32(adress).SuccessContent();
                        break;
                    case "string":
                        // Reads a fixed 20-length string from the address, no matter what length
                        // the item table might suggest.
                        OperateResult<string> readStringValue = MelsecMcNetClient5011.ReadString(adress, 20);
                        // Strips backslashes, NUL padding and U+0014 characters before trimming. A
                        // read of "AB\0\0" becomes "AB".
                        readStringValue.Content = readStringValue.SuccessContent()?.Replace("\\", "")?.Replace("\0", "")?.Replace("\u0014", "");
                        // A null content is returned as an empty string.
                        returnValue = readStringValue.Content == null ? "" : readStringValue.Content.Trim();
                        break;
                    case "bool":
                        returnValue = MelsecMcNetClient5011.ReadBool(adress).SuccessContent();
                        break;
                    default:
                        // Throwing here sends unknown types into the same logged path as failed
                        // reads, so a type string typo shows up in the log.
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                // Captures the stack from inside the catch, so the log shows the call chain that
                // led to Read. File names and line numbers appear only when debug symbols are
                // present; otherwise they are empty or 0.
                StackFrame[] frames = new StackTrace().GetFrames();
                string frameStr = "";
                foreach (StackFrame frame in frames)
                {
                    frameStr += "方法名:" + frame.GetMethod().Name + ",行号:" + frame.GetFileLineNumber() + ",文件名:" + frame.GetFileName() + Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message + "," + frameStr, PLCName);
            }
            return returnValue;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="adress">写入地址</param>
        /// <param name="type">写入类型</param>
        /// <param name="value">写入值</param>
        /// <returns></returns>
        public OperateResult Write(string adress, string type, object value)
        {
            OperateResult operate = new OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Convert.ToUInt16 throws OverflowException for values outside 0..65535,
                        // for example 70000 or -1. The catch below logs that, and the default
                        // OperateResult is returned.
                        operate = MelsecMcNetClient5011.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        operate = MelsecMcNetClient5011.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string":
                        // String addresses must contain a '.'. Without one, stradress[1] throws
                        // IndexOutOfRangeException, which is caught and logged.
                        string[] stradress = adress.Split('.');
                        // Two is taken off the number after the dot before writing, so "D100.10"
                        // is written at "D100.8".
                        operate = MelsecMcNetClient5011.Write(stradress[0] + "." + (Convert.ToInt32(stradress[1]) - 2).ToString(), value.ToString());
                        break;
                    case "bool":
                        // Convert.ToBoolean accepts bool values, numbers (non-zero is true) and
                        // the strings "true"/"false". A string such as "1" throws FormatException
                        // and is logged.
                        operate = MelsecMcNetClient5011.Write(adress, Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from conversion or the client end here, and the OperateResult
                // returned is the one set before the failure.
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败"+Environment.NewLine+"数据类型："+ type + Environment.NewLine + adress + "："+Environment.NewLine+"错误信息："+ex.Message, PLCName);
            }
            return operate;
        }
    }
}
