/*
 * Wraps one Omron CIP connection and a table of named PLC items, so callers read and write by item
 * name and equipment number instead of raw tag addresses. Callers set PLCIPAddress (and optionally
 * Port), fill PLCDBItems, then call Connect before any read or write. The name-based methods find
 * a DBItemGroup and lock on the shared connection object. They then pass the item's address and
 * data-type string to the address-level Read or Write, which switch on the lower-cased type and
 * call the matching HslCommunication method. Most failures are logged under PLCName and returned
 * as -1, null or false rather than thrown.
 */
using HslCommunication;
using HslCommunication.Profinet.Omron;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using DORDEBEX_Common.Tools;

namespace TORVOBEX.WCSClient.Omron
{
    public class OmronCIPPLCClient
    {
        /// <summary>
        /// The one connection used by every method; the name-based methods also use this instance
        /// as their lock object.
        /// </summary>
        public OmronConnectedCipNet OmronConnectedCipNetClient { get; set; }
        /// <summary>
        /// Item table searched by ItemName and/or EquipNum; lookups take the first match in list
        /// order, so order decides which entry wins when keys repeat.
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }
        public string PLCName { get; set; }
        public string PLCIPAddress { get; set; }
        public string PLCDescroption { get; set; }
        /// <summary>
        /// Set only by Connect: true after a successful ConnectServer, false after a failed one;
        /// Disconnect leaves it unchanged.
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// 44818 is the registered EtherNet/IP TCP port, on which CIP traffic runs.
        /// </summary>
        public int Port { get; set; } = 44818;
        public OmronCIPPLCClient()
        {
            this.OmronConnectedCipNetClient = new OmronConnectedCipNet();
            this.PLCDBItems = new List<DBItemGroup>();
        }
        /// <summary>
        /// Applies address, port and a 2000 ms timeout, then reconnects and returns a readable
        /// status string; the outcome is also mirrored in IsConnected and the log.
        /// </summary>
        public string Connect()
        {
            this.OmronConnectedCipNetClient.IpAddress = this.PLCIPAddress;
            OmronConnectedCipNetClient.Port = Port;
            this.OmronConnectedCipNetClient.ConnectTimeOut = 2000;
            // Closes any earlier session before ConnectServer, so calling Connect again reconnects
            // from scratch with the current settings.
            this.OmronConnectedCipNetClient?.ConnectClose();
            var vResult = this.OmronConnectedCipNetClient.ConnectServer();
            if (!vResult.IsSuccess)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + this.PLCName + "连接失败" + Environment.NewLine + "错误信息：" + vResult.Message, PLCName);
                IsConnected = false;
                return "连接失败,错误信息：" + vResult.Message;
            }
            IsConnected = true;
            WriteLog.GetLog(PLCName).Write("Info：" + this.PLCName + "连接成功！", this.PLCName);
            return "连接成功";
        }
        /// <summary>
        /// Only closes the session and logs; nothing else on this object is reset, so Connect can
        /// be called again later.
        /// </summary>
        public void Disconnect()
        {
            this.OmronConnectedCipNetClient?.ConnectClose();
            WriteLog.GetLog(PLCName).Write("Info：已断开与" + PLCName + "的连接！", PLCName);
        }

        /// <summary>
        /// Resolves the item by ItemName alone, so with the same name under several equipment
        /// numbers the first listed one is read.
        /// </summary>
        public virtual object ReadValue(string itemName)
        {
            // Serialises all name-based access to the single connection; Monitor locks are
            // re-entrant, so the batch readers below can call back into this method while already
            // holding it.
            lock (this.OmronConnectedCipNetClient)
            {
                object vValue = null;
                var vItem = this.PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (vItem == null)
                {
                    // A boxed int -1 marks an unknown item name; a read failure comes back from
                    // Read as -1 as well.
                    return -1;
                }
                string vAddress = vItem.ItemAddress;
                string vDataType = vItem.ItemDataType;
                try
                {
                    // Read catches and logs its own errors and returns -1, so this catch only sees
                    // exceptions thrown outside that handler, and then the result is null.
                    vValue = Read(vAddress, vDataType);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + vItem.ItemDataType + "，" + vItem.Remark + "(" + vAddress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return vValue;
            }
        }
        /// <summary>
        /// Same as the name overload but for an item the caller already holds; a null item returns
        /// -1.
        /// </summary>
        public virtual object ReadValue(DBItemGroup item)
        {
            lock (this.OmronConnectedCipNetClient)
            {
                object vValue = null;
                if (item == null)
                {
                    return -1;
                }
                string vAddress = item.ItemAddress;
                string vDataType = item.ItemDataType;
                try
                {
                    vValue = Read(vAddress, vDataType);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + vAddress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return vValue;
            }
        }
        /// <summary>
        /// Returns a JSON object string (typed as object) mapping each item name of one equipment
        /// number to its value, e.g. {"Speed":12,"Run":true}; no matches give "{}".
        /// </summary>
        public object ReadValues(string equipNum)
        {
            lock (this.OmronConnectedCipNetClient)
            {
                Dictionary<string, object> vlist = new Dictionary<string, object>();
                List<DBItemGroup> vItems = this.PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();
                for (int i = 0; i < vItems.Count; i++)
                {
                    // If two items of this equipment share an ItemName, Dictionary.Add throws
                    // ArgumentException, which is not caught here.
                    vlist.Add(vItems[i].ItemName, this.ReadValue(vItems[i]));
                }
                return JsonConvert.SerializeObject(vlist);
            }
        }
        /// <summary>
        /// Inverse of ReadValues: one item name read across every equipment number that defines it,
        /// keyed by EquipNum in the JSON.
        /// </summary>
        public string ReadValuesByItemName(string itemName)
        {
            lock (this.OmronConnectedCipNetClient)
            {
                Dictionary<string, object> vlist = new Dictionary<string, object>();
                List<DBItemGroup> vItems = this.PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < vItems.Count; i++)
                {
                    // A repeated EquipNum throws ArgumentException and a null EquipNum throws
                    // ArgumentNullException from Dictionary.Add.
                    vlist.Add(vItems[i].EquipNum, this.ReadValue(vItems[i]));
                }
                return JsonConvert.SerializeObject(vlist);
            }
        }

        /// <summary>
        /// The most exact lookup: both ItemName and EquipNum must match, so it is the only reader
        /// that tells apart items sharing a name.
        /// </summary>
        public virtual object ReadValue(string itemName, string equipNum)
        {
            lock (this.OmronConnectedCipNetClient)
            {
                object vValue = null;
                var vItem = this.PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (vItem == null)
                {
                    // Logging failure is ignored so that a missing item still returns -1 instead
                    // of throwing.
                    try
                    {
                        WriteLog.GetLog(PLCName).Write("Info：" + Environment.NewLine + PLCName + "读取数据" + Environment.NewLine + Environment.NewLine + "(" + equipNum + ")：未在协议找到编号" + equipNum + "的地址", PLCName);
                    }
                    catch
                    {
                    }

                    return -1;
                }
                string vAddress = vItem.ItemAddress;
                string vDataType = vItem.ItemDataType;
                try
                {
                    vValue = Read(vAddress, vDataType);
                }
                catch (Exception ex)
                {
                    StackFrame[] stackFrames = new StackTrace().GetFrames();
                    string message = "";
                    foreach (var item in stackFrames)
                    {
                        message = message + "方法名:" + item.GetMethod().Name + ",行号:" + item.GetFileLineNumber().ToString() + ",文件名:" + item.GetFileName() + Environment.NewLine;
                    }
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + vItem.ItemDataType + "，" + vItem.Remark + "(" + vAddress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return vValue;
            }
        }
        /// <summary>
        /// Writes by item name only (first match) and returns true only when the PLC reports
        /// success; an unknown name or an exception both give false.
        /// </summary>
        public virtual bool WriteValue(string itemName, object value)
        {
            lock (this.OmronConnectedCipNetClient)
            {
                OperateResult result = new OperateResult();
                bool vIsSuccess = false;
                string vResultMessage = "";
                var vItem = this.PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (vItem == null)
                {
                    return false;//编号不存在，返回false
                }
                string vAddress = vItem.ItemAddress;
                string vDataType = vItem.ItemDataType;
                try
                {
                    // Write converts value according to ItemDataType, e.g. "int" with "300" sends
                    // a ushort 300.
                    result = Write(vAddress, vDataType, value);
                    vIsSuccess = result.IsSuccess;
                    vResultMessage = vIsSuccess ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + this.PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + vItem.ItemDataType + Environment.NewLine + vItem.Remark + "(" + vAddress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                // The outcome, including the written value, is logged whether the write succeeded
                // or failed; a logging error is swallowed so it cannot change the result.
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + this.PLCName + "写入数据" + vResultMessage + Environment.NewLine + "数据类型：" + vItem.ItemDataType + Environment.NewLine + vItem.Remark + "(" + vAddress + ")：" + value, PLCName);
                }
                catch
                {
                }
                return vIsSuccess;
            }
        }
        /// <summary>
        /// Same as the name-only WriteValue but requires the EquipNum to match too, for items whose
        /// names repeat across equipment.
        /// </summary>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            lock (this.OmronConnectedCipNetClient)
            {
                OperateResult result = new OperateResult();
                bool vIsSuccess = false;
                string vResultMessage = "";
                var vItem = this.PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (vItem == null)
                {
                    return false;//编号不存在，返回false
                }
                string vAddress = vItem.ItemAddress;
                string vDataType = vItem.ItemDataType;
                try
                {
                    result = Write(vAddress, vDataType, value);
                    vIsSuccess = result.IsSuccess;
                    vResultMessage = vIsSuccess ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + this.PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + vItem.ItemDataType + Environment.NewLine + vItem.Remark + "(" + vAddress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + this.PLCName + "写入数据" + vResultMessage + Environment.NewLine + "数据类型：" + vItem.ItemDataType + Environment.NewLine + vItem.Remark + "(" + vAddress + ")：" + value, PLCName);
                }
                catch
                {
                }
                return vIsSuccess;
            }
        }

        #region 地址级读写方法
        /// <summary>
        /// Array writes by type string: "int" takes ushort[], "dint" int[], "bool" bool[], "char"
        /// any value turned into text; other types leave the default OperateResult. No lock is
        /// taken here.
        /// </summary>
        public OperateResult WriteArray(string adress, string type, object value)
        {
            OperateResult vOperateResult = new OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // The as-cast yields null when value is not exactly that array type, and
                        // null is what gets passed on.
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, value as ushort[]);
                        break;
                    case "dint":
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, value as int[]);
                        break;
                    case "char":
                        string vStr = value.ToString();
                        // Encoding.Default depends on the runtime (UTF-8 on .NET Core, the ANSI
                        // code page on .NET Framework), so the byte count per character can
                        // differ.
                        var array = Encoding.Default.GetBytes(vStr);
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, array);
                        break;
                    case "bool":
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, value as bool[]);
                        break;
                    default:

                        break;
                }

            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + this.PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return vOperateResult;
        }

        /// <summary>
        /// Array reads that return -1 for unknown types, for "byte", and for any exception; no lock
        /// is taken here.
        /// </summary>
        public object ReadArray(string adress, string type, int length)
        {
            object vValue = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Convert.ToUInt16 throws OverflowException for a length above 65535 or
                        // below 0; the catch logs it and -1 is returned.
                        vValue = this.OmronConnectedCipNetClient.ReadUInt16(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "dint":
                        vValue = this.OmronConnectedCipNetClient.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":
                        var array = this.OmronConnectedCipNetClient.Read(adress, Convert.ToUInt16(length)).Content;
                        // Bytes are decoded with the same Encoding.Default used by WriteArray, so
                        // "char" data written here reads back the same on one runtime.
                        vValue = Encoding.Default.GetString(array).ToCharArray();
                        break;
                    case "bool":
                        vValue = this.OmronConnectedCipNetClient.ReadBool(adress, Convert.ToUInt16(length)).Content;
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
            return vValue;
        }
        /// <summary>
        /// 地址级读
        /// </summary>
        public object Read(string adress, string type)
        {
            // -1 stays the result whenever the type is unknown or any call below throws.
            object vValue = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // "int" is read as an unsigned 16-bit value and "dint" as unsigned 32-bit,
                        // matching the conversions in Write.
                        vValue = this.OmronConnectedCipNetClient.ReadUInt16(adress).SuccessContent();
                        break;
                    case "dint":
                        vValue = this.OmronConnectedCipNetClient.ReadUInt32(adress).SuccessContent();
                        break;
                    case "string":
                        // A null string result becomes "" and a present one is trimmed of
                        // surrounding whitespace.
                        vValue = OmronConnectedCipNetClient.ReadString(adress).SuccessContent()?.Trim() ?? ""; ;
                        break;
                    case "bool":
                        vValue = this.OmronConnectedCipNetClient.ReadBool(adress).SuccessContent();
                        break;
                    default:
                        // Thrown only to reach the catch below, which logs the unknown type and
                        // returns -1.
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                StackFrame[] stackFrames = new StackTrace().GetFrames();
                string message = "";
                foreach (var item in stackFrames)
                {
                    message = message + "方法名:" + item.GetMethod().Name + ",行号:" + item.GetFileLineNumber().ToString() + ",文件名:" + item.GetFileName() + Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return vValue;
        }
        /// <summary>
        /// 地址级写
        /// </summary>
        public OperateResult Write(string adress, string type, object value)
        {
            OperateResult vOperateResult = new OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Convert.ToUInt16 throws OverflowException for values outside 0..65535,
                        // e.g. -1 or 70000, which the catch logs.
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string":
                        // String addresses are rebuilt from their first two dot-separated parts
                        // with the second parsed as an integer, e.g. "Msg.05" becomes "Msg.5" and
                        // "A.1.2" becomes "A.1".
                        string[] vStr = adress.Split('.');
                        // With no dot in the address vStr[1] throws IndexOutOfRangeException, and
                        // a non-numeric second part throws FormatException; both are caught and
                        // logged below.
                        vOperateResult = this.OmronConnectedCipNetClient.Write(vStr[0] + "." + Convert.ToInt32(vStr[1] ?? "0").ToString(), value.ToString());
                        break;
                    case "bool":
                        // Convert.ToBoolean accepts bools, numbers (non-zero is true) and the
                        // strings "True"/"False", but not "1" or "0" as text.
                        vOperateResult = this.OmronConnectedCipNetClient.Write(adress, Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }

            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + this.PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return vOperateResult;
        }
        #endregion
    }
}
