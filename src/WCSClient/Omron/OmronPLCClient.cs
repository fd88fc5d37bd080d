/*
 * Wraps an HslCommunication OmronFinsNet connection to one PLC and reads or writes the values
 * listed in PLCDBItems. PLCDBItems is a table of DBItemGroup entries, each holding an address, a
 * data type, an item name and an equipment number. Callers set PLCIPAddress, PLCName and the
 * table, call Connect, then use the ReadValue, ReadValues and WriteValue methods. Those methods
 * find an entry by item name, and optionally by equipment number, then pass its address and type
 * to Read or Write, which switch on the lowercased type string to pick the typed client call. The
 * named-item methods lock on the client instance so their calls run one at a time, while Read,
 * Write and the array methods take no lock of their own. Most failures are written to the log
 * named by PLCName and come back as -1, null or false instead of being thrown.
 */
using HslCommunication;
using HslCommunication.Profinet.Omron;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DORDEBEX_Common.Tools;

namespace TORVOBEX.WCSClient.Omron
{
    public class OmronPLCClient
    {
        /// <summary>
        /// FINS/TCP port passed to the client on each Connect; changing it takes effect on the next
        /// Connect.
        /// </summary>
        public int Port { get; set; } = 9600;

        public OmronFinsNet OmronFinsNetClient { get; set; }
        /// <summary>
        /// Lookup table for every named read and write: entries are matched by ItemName, or by
        /// ItemName plus EquipNum, and the first match wins.
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }
        public string PLCName { get; set; }
        public string PLCIPAddress { get; set; }
        public string PLCDescroption { get; set; }

        /// <summary>
        /// Set only by Connect; Disconnect leaves it unchanged.
        /// </summary>
        public bool IsConnected { get; set; }


        public OmronPLCClient()
        {
            // Creating the client here gives the lock statements a non-null object from
            // construction on.
            OmronFinsNetClient = new OmronFinsNet();
            PLCDBItems = new List<DBItemGroup>();
        }

        public string Connect()
        {
            byte.TryParse("0", out var node);
            OmronFinsNetClient.IpAddress = PLCIPAddress;
            OmronFinsNetClient.Port = Port;
            // Timeout of 2000 ms applies to every attempt, so a dead address can take about six
            // timeouts before Connect returns.
            OmronFinsNetClient.ConnectTimeOut = 2000;
            OmronFinsNetClient.DA2 = node;
            // Closing first means a repeated Connect on an open client starts from a closed
            // connection.
            OmronFinsNetClient?.ConnectClose();
            OperateResult connect = OmronFinsNetClient.ConnectServer();
            if (!connect.IsSuccess)
            {
                IsConnected = false;
                // Up to five more attempts after the first failure, six in total; each closes and
                // reconnects, and the loop stops at the first success.
                for (int i = 0; i < 5; i++)
                {
                    OmronFinsNetClient?.ConnectClose();
                    connect = OmronFinsNetClient.ConnectServer();
                    if (connect.IsSuccess)
                    {
                        IsConnected = true;
                        break;
                    }
                }
                if (!IsConnected)
                {
                    // connect holds the last attempt's result, so the logged and returned message
                    // come from the final retry.
                    WriteLog.GetLog(PLCName).Write($"Error：{PLCName}连接失败{System.Environment.NewLine}错误信息：{connect.Message}{DateTime.Now}", PLCName);
                    return "连接失败,错误信息：" + connect.Message;
                }
                else
                {
                    WriteLog.GetLog(PLCName).Write($"Info：{PLCName}连接成功！{DateTime.Now}", PLCName);
                    return "连接成功";
                }
            }
            else
            {
                IsConnected = true;
                WriteLog.GetLog(PLCName).Write($"Info：{PLCName}连接成功！{DateTime.Now}", PLCName);
                return "连接成功";
            }

        }

        public void Disconnect()
        {
            OmronFinsNetClient?.ConnectClose();
            WriteLog.GetLog(PLCName).Write($"Info：已断开与{PLCName}的连接！{DateTime.Now}", PLCName);
        }

        /// <summary>
        /// 同步读取数据
        /// </summary>
        public virtual object ReadValue(string itemName)
        {
            lock (OmronFinsNetClient)
            {
                object result = null;
                DBItemGroup group = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (group == null)
                {
                    return -1;
                }
                string adress = group.ItemAddress;
                string type = group.ItemDataType;
                try
                {
                    // Read catches its own errors and returns -1, so result stays null only if
                    // Read itself lets an exception out.
                    result = Read(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + System.Environment.NewLine + PLCName + "读取数据失败" + System.Environment.NewLine + "数据类型：" + group.ItemDataType + "，" + group.Remark + "(" + adress + ")：" + System.Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }

        /// <summary>
        /// 同步读取数据
        /// </summary>
        public virtual object ReadValue(DBItemGroup item)
        {
            lock (OmronFinsNetClient)
            {
                object result = null;
                if (item == null)
                {
                    return -1;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    result = Read(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + System.Environment.NewLine + PLCName + "读取数据失败" + System.Environment.NewLine + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + System.Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }

        /// <summary>
        /// 根据协议读取所有数据并转化为Json
        /// </summary>
        public object ReadValues(string equipNum)
        {
            // ReadValue takes the same lock again on this thread; C# locks are reentrant, so this
            // does not deadlock and keeps the whole batch from mixing with other threads' calls.
            lock (OmronFinsNetClient)
            {
                Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                // Keys are item names, so two entries for this equipment with the same name make
                // Dictionary.Add throw.
                List<DBItemGroup> li = PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();

                // Each value is whatever ReadValue returns, so a failed read shows up in the JSON
                // as -1 and not as a missing key.
                for (int i = 0; i < li.Count(); i++)
                {
                    keyValuePairs.Add(li[i].ItemName, ReadValue(li[i]));
                }
                // The JSON text is returned typed as object; with no matching entries it is "{}".
                return JsonConvert.SerializeObject(keyValuePairs);
            }
        }
        /// <summary>
        /// 根据协议读取所有数据并转化为Json
        /// </summary>
        public string ReadValuesByItemName(string itemName)
        {
            lock (OmronFinsNetClient)
            {
                Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                // Keys here are equipment numbers: entries (Speed, A1) and (Speed, A2) give
                // {"A1":..,"A2":..}; two entries with the same EquipNum make Add throw, as does a
                // null EquipNum.
                List<DBItemGroup> li = PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < li.Count(); i++)
                {
                    keyValuePairs.Add(li[i].EquipNum, ReadValue(li[i]));
                }
                return JsonConvert.SerializeObject(keyValuePairs);
            }
        }

        /// <summary>
        /// 根据编号读取数据
        /// </summary>
        public virtual object ReadValue(string itemName, string equipNum)
        {

            lock (OmronFinsNetClient)
            {
                object result = null;
                DBItemGroup group = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (group == null)
                {
                    try
                    {
                        // Logging is wrapped so a logging failure still lets the method return -1.
                        WriteLog.GetLog(PLCName).Write("Info：" + System.Environment.NewLine + PLCName + "读取数据" + System.Environment.NewLine + System.Environment.NewLine + "(" + equipNum + ")：未在协议找到编号" + equipNum + "的地址", PLCName);
                    }
                    catch { }

                    return -1;
                }
                string adress = group.ItemAddress;
                string type = group.ItemDataType;
                try
                {
                    result = Read(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + System.Environment.NewLine + PLCName + "读取数据失败" + System.Environment.NewLine + "数据类型：" + group.ItemDataType + "，" + group.Remark + "(" + adress + ")：" + System.Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }

        /// <summary>
        /// PLC写入
        /// </summary>
        /// <param name="value">值</param>
        public virtual bool WriteValue(string itemName, object value)
        {
            lock (OmronFinsNetClient)
            {
                OperateResult result = new OperateResult();
                bool writeResult = false;

                string writeMessage = "";
                DBItemGroup group = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (group == null)
                {
                    return false;
                }
                string adress = group.ItemAddress;
                string type = group.ItemDataType;

                try
                {
                    // Write logs its own exceptions and returns its result, so this catch only
                    // sees errors Write lets out; writeResult then stays false.
                    result = Write(adress, type, value);
                    writeResult = result.IsSuccess;
                    writeMessage = writeResult ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write($"Error：{PLCName}写入数据失败{System.Environment.NewLine}数据类型：{group.ItemDataType}{System.Environment.NewLine}{group.Remark}({adress})：{System.Environment.NewLine}错误信息：{ex.Message}", PLCName);
                }
                try
                {
                    // Runs after every attempt, success or not, and logs the value's ToString
                    // text; a null value logs as empty.
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + writeMessage + System.Environment.NewLine + "数据类型：" + group.ItemDataType + System.Environment.NewLine + group.Remark + "(" + adress + ")：" + (value == null ? null : value.ToString()), PLCName);
                }
                catch { }
                return writeResult;
            }
        }
        /// <summary>
        /// PLC写入
        /// </summary>
        /// <param name="value">值</param>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            lock (OmronFinsNetClient)
            {
                OperateResult result = new OperateResult();
                bool writeResult = false;

                string writeMessage = "";
                DBItemGroup group = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (group == null)
                {
                    return false;
                }
                string adress = group.ItemAddress;
                string type = group.ItemDataType;

                try
                {
                    result = Write(adress, type, value);
                    writeResult = result.IsSuccess;
                    writeMessage = writeResult ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write($"Error：{PLCName}写入数据失败{System.Environment.NewLine}数据类型：{group.ItemDataType}{System.Environment.NewLine}{group.Remark}({adress})：{System.Environment.NewLine}错误信息：{ex.Message}", PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + writeMessage + System.Environment.NewLine + "数据类型：" + group.ItemDataType + System.Environment.NewLine + group.Remark + "(" + adress + ")：" + (value == null ? null : value.ToString()), PLCName);
                }
                catch { }
                return writeResult;
            }
        }

        /// <summary>
        /// 数组写入
        /// </summary>
        /// <param name="type">数据类型</param>
        /// <param name="value">值</param>
        public OperateResult WriteArray(string adress, string type, object value)
        {
            OperateResult result = new OperateResult();

            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // as gives null when value is not exactly ushort[]; for example an int[]
                        // passed with type "int" is not converted.
                        result = OmronFinsNetClient.Write(adress, value as ushort[]);
                        break;
                    case "dint":
                        result = OmronFinsNetClient.Write(adress, value as int[]);
                        break;
                    case "char":
                        // value.ToString() is encoded with the system default encoding and written
                        // as raw bytes, so the byte count depends on that encoding.
                        string charstr = value.ToString();
                        byte[] charbytes = System.Text.Encoding.Default.GetBytes(charstr);
                        result = OmronFinsNetClient.Write(adress, charbytes);
                        break;
                    case "bool":
                        result = OmronFinsNetClient.Write(adress, value as bool[]);
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write($"Error：{PLCName}写入数据失败{System.Environment.NewLine}数据类型：{type}{System.Environment.NewLine}{adress}：{System.Environment.NewLine}错误信息：{ex.Message}", PLCName);
            }
            return result;
        }
        /// <summary>
        /// 数组读取
        /// </summary>
        /// <param name="type">数据类型</param>

        public object ReadArray(string adress, string type, int length)
        {
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Content is taken without checking IsSuccess, so a failed read returns
                        // whatever Content the failed result carries, not -1.
                        result = OmronFinsNetClient.ReadUInt16(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "dint":
                        result = OmronFinsNetClient.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":
                        byte[] charbytes = OmronFinsNetClient.Read(adress, Convert.ToUInt16(length)).Content;
                        // Raw bytes are decoded with the system default encoding and returned as a
                        // char array, not a string.
                        result = System.Text.Encoding.Default.GetString(charbytes).ToCharArray();
                        break;
                    case "bool":
                        result = OmronFinsNetClient.ReadBool(adress, Convert.ToUInt16(length)).Content;
                        break;
                    // Listed but does nothing, so "byte" returns -1 like an unknown type.
                    case "byte":
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + System.Environment.NewLine + PLCName + "读取数据失败" + System.Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + System.Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }
        /// <summary>
        /// 单一数据读取
        /// </summary>
        /// <param name="type">数据类型</param>
        public object Read(string adress, string type)
        {
            // Starts as -1 and is returned as-is when the read fails or throws or the type is
            // unknown.
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        result = OmronFinsNetClient.ReadUInt16(adress).SuccessContent();
                        break;
                    case "dint":
                        result = OmronFinsNetClient.ReadUInt32(adress).SuccessContent();
                        break;
                    case "string":
                        // Reads with a fixed length of 10; longer strings are cut to what that
                        // read returns.
                        OperateResult<string> readString = OmronFinsNetClient.ReadString(adress, 10);
                        // Removes every backslash, NUL and \x14 character; a null content passes
                        // through the ?. chain as null.
                        readString.Content = readString.SuccessContent()?.Replace("\\", "")?.Replace("\0", "")?.Replace("\x14", "");
                        // Null becomes "" and the rest is trimmed, so "AB\0\0 " comes back as
                        // "AB".
                        result = readString.Content == null ? "" : readString.Content.Trim();
                        break;
                    case "bool":
                        result = OmronFinsNetClient.ReadBool(adress).SuccessContent();
                        break;
                    default:
                        // Thrown inside the try on purpose, so an unknown type is logged below and
                        // -1 is returned.
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                // Captures the call path that led into Read at this point, not the exception's own
                // trace, and appends one line per frame to the log entry.
                StackFrame[] t = new StackTrace().GetFrames();

                string str = "";
                foreach (var item in t)
                {
                    str = str + "方法名:" + item.GetMethod().Name + ",行号:" + item.GetFileLineNumber() + ",文件名:" + item.GetFileName() + System.Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + System.Environment.NewLine + PLCName + "读取数据失败" + System.Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + System.Environment.NewLine + "错误信息：" + ex.Message + "," + str, PLCName);
            }
            return result;
        }
        /// <summary>
        /// 单一数据写入
        /// </summary>
        /// <param name="type">数据类型</param>
        /// <param name="value">值</param>
        public OperateResult Write(string adress, string type, object value)
        {
            OperateResult result = new OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Convert.ToUInt16 throws for values outside 0 to 65535, for example 70000
                        // or -1; the error is logged and nothing is written.
                        result = OmronFinsNetClient.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        result = OmronFinsNetClient.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string":
                        // The address is split on '.', and the part after the first dot is run
                        // through ToInt32 to drop leading zeros: "D100.05" becomes "D100.5" and
                        // "D1.2.3" becomes "D1.2".
                        string[] arr = adress.Split('.');
                        // An address with no dot makes arr[1] throw, and a null value throws on
                        // ToString; both are caught and logged, and the default result is
                        // returned.
                        result = OmronFinsNetClient.Write(arr[0] + "." + (Convert.ToInt32(arr[1])).ToString(), value.ToString());
                        break;
                    case "bool":
                        // Numbers convert as non-zero means true, and strings must be "True" or
                        // "False"; "1" throws FormatException, which is caught and logged.
                        result = OmronFinsNetClient.Write(adress, Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write($"Error：{PLCName}写入数据失败{System.Environment.NewLine}数据类型：{type}{System.Environment.NewLine}{adress}：{System.Environment.NewLine}错误信息：{ex.Message}", PLCName);
            }
            return result;
        }
    }
}
