/*
 * Reads and writes points on a Delta AS-series PLC over TCP through HslCommunication's
 * DeltaTcpNet, using the point table in PLCDBItems, where each entry carries a name, equipment
 * number, address, data-type string and remark. The name-based methods find the entry by ItemName
 * and/or EquipNum, then pass its address and type to Read or Write, which switch on the type
 * string to choose the typed library call. Failures are written to the per-PLC log rather than
 * thrown: reads answer -1 and writes answer false. Connect has to run first, and the name-based
 * read and write methods lock on the client object so their calls take turns on the one
 * connection.
 */
using HslCommunication.Profinet.Delta;
using Newtonsoft.Json;
using Quartz;
using DORDEBEX_Common.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TORVOBEX.WCSClient.Delta
{
    public class DeltaPLCClient
    {
        /// <summary>
        /// 台达客户端
        /// </summary>
        public DeltaTcpNet DeltaDvpTcpNetClient { get; set; }

        /// <summary>
        /// 端口号
        /// </summary>
        public int Port { get; set; } = 502;

        /// <summary>
        /// 构造函数初始化客户端
        /// </summary>
        public DeltaPLCClient()
        {
            // The client starts without an address or port; Connect copies PLCIPAddress and Port
            // into it before opening the link.
            DeltaDvpTcpNetClient = new DeltaTcpNet();
            // Starting with an empty table means every lookup misses until the caller fills it, so
            // reads return -1 and writes return false rather than throwing.
            PLCDBItems = new List<DBItemGroup>();
        }

        /// <summary>
        /// PLCDB地址集合
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }

        /// <summary>
        /// PLC名称
        /// </summary>
        public string PLCName { get; set; }

        /// <summary>
        /// PLC IP
        /// </summary>
        public string PLCIPAddress { get; set; }

        /// <summary>
        /// PLC描述
        /// </summary>
        public string PLCDescroption { get; set; }

        /// <summary>
        /// 连接状态
        /// </summary>
        public bool IsConnected { get; set; }

        #region 连接操作
        /// <summary>
        /// 连结PLC
        /// </summary>
        /// <returns></returns>
        public string Connect()
        {
            // Settings are copied on every call, so a changed PLCIPAddress or Port takes effect at
            // the next Connect.
            DeltaDvpTcpNetClient.IpAddress = PLCIPAddress;
            DeltaDvpTcpNetClient.Port = Port;
            DeltaDvpTcpNetClient.ConnectTimeOut = 2000;
            DeltaDvpTcpNetClient.Series = DeltaSeries.AS;
            // Any earlier connection is closed before ConnectServer, so calling Connect again
            // starts from a closed link and works as a reconnect.
            DeltaDvpTcpNetClient?.ConnectClose();
            HslCommunication.OperateResult result = DeltaDvpTcpNetClient.ConnectServer();
            // On failure IsConnected is cleared, and the library message is both logged and
            // returned in the status string; the caller gets text, not an exception.
            if (!result.IsSuccess)//连接失败
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "连接失败" + Environment.NewLine + "错误信息：" + result.Message, PLCName);
                IsConnected = false;
                return "连接失败" + "," + "错误信息：" + result.Message;
            }
            // IsConnected becomes true only here and false only in the failure branch above.
            IsConnected = true;
            WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "连接成功！", PLCName);
            return "连接成功";
        }
        /// <summary>
        /// 断开连接
        /// </summary>
        public void Disconnect()
        {
            // Closes the link and logs, but IsConnected is not reset, so it still reads true after
            // an earlier successful Connect.
            DeltaDvpTcpNetClient?.ConnectClose();
            WriteLog.GetLog(PLCName).Write("Info：" + "已断开与" + PLCName + "的连接！", PLCName);
        }
        #endregion

        #region 读取操作
        /// <summary>
        /// 根据块名称和名称读取值
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName)
        {
            // Locking the shared client object serialises this read with the other locked reads
            // and writes; Monitor locks are re-entrant, so ReadValues can call ReadValue(item)
            // while already holding this lock.
            lock (DeltaDvpTcpNetClient)
            {
                object value = null;
                // The first entry with a matching name wins, whatever its EquipNum; use the
                // two-argument overload when several devices share a name.
                var item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                // A missing name gives boxed -1, the same value Read returns when a read fails.
                if (item == null)
                    return -1;
                var address = item.ItemAddress;
                var type = item.ItemDataType;
                try
                {
                    //获取DB块的值
                    value = Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                // Read catches its own errors and returns -1, so value stays null only if
                // something throws from inside Read's own handler.
                return value;
            }
        }
        /// <summary>
        /// 根据块名称和名称读取值
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual object ReadValue(DBItemGroup item)
        {
            lock (DeltaDvpTcpNetClient)
            {
                object value = null;
                // A null item returns -1, matching an unknown name in the string overload.
                if (item == null)
                    return -1;
                var address = item.ItemAddress;
                var type = item.ItemDataType;
                try
                {

                    value = Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return value;
            }
        }

        /// <summary>
        /// 根据设备编号读取单个设备下所有值
        /// </summary>
        /// <param name="equipNum">编号</param>
        /// <returns></returns>
        public object ReadValues(string equipNum)
        {
            lock (DeltaDvpTcpNetClient)
            {
                Dictionary<string, object> list = new Dictionary<string, object>();
                // Points are read one at a time in table order through ReadValue(item), so a
                // failed point shows as -1 in the output while the rest are still read.
                var pLCDBItem = PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();
                for (int i = 0; i < pLCDBItem.Count(); i++)
                {
                    // Dictionary.Add throws if two items for the same equipment share an ItemName.
                    list.Add(pLCDBItem[i].ItemName, ReadValue(pLCDBItem[i]));
                }
                // Returns JSON text keyed by ItemName, for example {"A":12,"B":true}; an equipment
                // number with no entries gives "{}".
                return JsonConvert.SerializeObject(list);
            }
        }
        /// <summary>
        /// 根据名称读取值
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public string ReadValuesByItemName(string itemName)
        {
            lock (DeltaDvpTcpNetClient)
            {
                Dictionary<string, object> list = new Dictionary<string, object>();
                var pLCDBItem = PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < pLCDBItem.Count(); i++)
                {
                    // Keys are EquipNum here, so two entries with the same name and equipment
                    // number make Dictionary.Add throw, and a null EquipNum throws as well,
                    // because dictionary keys cannot be null.
                    list.Add(pLCDBItem[i].EquipNum, ReadValue(pLCDBItem[i]));
                }
                return JsonConvert.SerializeObject(list);
            }
        }


        /// <summary>
        /// 根据命名和设备编号读取值
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="equipNum"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName, string equipNum)
        {
            lock (DeltaDvpTcpNetClient)
            {
                object value = null;
                // Both name and equipment number must match; if there are duplicates, the first
                // match in table order is used.
                var dBItem = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (dBItem == null)
                {
                    // The not-found log is wrapped so that a logging failure cannot stop the -1
                    // return.
                    try
                    {
                        WriteLog.GetLog(PLCName).Write("Info：" + Environment.NewLine + PLCName + "读取数据" + Environment.NewLine + Environment.NewLine + "(" + equipNum + ")：未在协议找到编号" + equipNum + "的地址", PLCName);
                    }
                    catch (Exception ex)
                    {
                    }
                    return -1;
                }
                var address = dBItem.ItemAddress;
                var type = dBItem.ItemDataType;
                try
                {
                    value = Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + dBItem.ItemDataType + "，" + dBItem.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return value;
            }
        }
        #endregion

        #region 写入操作
        /// <summary>
        /// 根据名称写入值
        /// </summary>
        /// <param name="itemName">数据地址点名</param>
        /// <param name="value">写入值</param>
        /// <returns>true:成功 false:失败</returns>
        public virtual bool WriteValue(string itemName, object value)
        {
            lock (DeltaDvpTcpNetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool flag = false;
                string str = "";
                // The lookup is by name only, so a name shared by several devices always writes
                // the first matching entry's address.
                var dBItem = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (dBItem == null)
                    return false;
                var address = dBItem.ItemAddress;
                var type = dBItem.ItemDataType;
                try
                {
                    // Write catches its own exceptions and returns a result, so flag comes from
                    // result.IsSuccess; str stays empty only when something throws outside Write's
                    // handler.
                    result = Write(address, type, value);
                    flag = result.IsSuccess;
                    str = flag ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + dBItem.ItemDataType + Environment.NewLine + dBItem.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                // The outcome log has its own empty handler so that a logging failure cannot
                // change the returned flag.
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + str+ Environment.NewLine + "数据类型：" + dBItem.ItemDataType + Environment.NewLine + dBItem.Remark + "(" + address + ")："+ (value != null ? value.ToString() : null), PLCName);
                }
                catch(Exception ex)
                {

                }
                // True only when the library reported success; a missing item returns false
                // without any log entry.
                return flag;
            }
        }

        /// <summary>
        /// 根据命名和设备号写入值
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="equipNum"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            lock (DeltaDvpTcpNetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool flag = false;
                string str = "";
                // Name and equipment number must both match; otherwise the flow is the same as the
                // name-only overload.
                var dBItem = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (dBItem == null)
                    return false;
                var address = dBItem.ItemAddress;
                var type = dBItem.ItemDataType;
                try
                {
                    result = Write(address, type, value);
                    flag = result.IsSuccess;
                    str = flag ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + dBItem.ItemDataType + Environment.NewLine + dBItem.Remark + "(" + address + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + str+ Environment.NewLine + "数据类型：" + dBItem.ItemDataType + Environment.NewLine + dBItem.Remark + "(" + address + ")："+ (value != null ? value.ToString() : null), PLCName);
                }
                catch(Exception ex)
                {

                }
                return flag;
            }
        }
        #endregion

        #region 台达数据读写
        /// <summary>
        ///	数组值写入
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type">字符串</param>
        /// <param name="value">写入的值</param>
        /// <returns></returns>
        public HslCommunication.OperateResult WriteArray(string adress, string type, object value)
        {
            // result stays the freshly built OperateResult when the type matches no case or the
            // call throws.
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                // The type match ignores case; a null type throws NullReferenceException, which is
                // caught and logged.
                switch (type.ToLower())
                {
                    case "int":
                        // "int" expects ushort[] and "dint" expects Int32[]; the as cast gives
                        // null for any other runtime type, and that null is passed to the library
                        // as it is.
                        result = DeltaDvpTcpNetClient.Write(adress, (value as ushort[]));
                        break;
                    case "dint":
                        result = DeltaDvpTcpNetClient.Write(adress, (value as Int32[]));
                        break;
                    case "char":
                        // "char" accepts any value, calls ToString and encodes the text with
                        // Encoding.Default, so the bytes written follow the runtime's default
                        // encoding; a null value throws and is logged.
                        String byteString = value.ToString();
                        Byte[] bytes = System.Text.Encoding.Default.GetBytes(byteString);
                        result = DeltaDvpTcpNetClient.Write(adress, bytes);
                        break;
                    case "bool":
                        result = DeltaDvpTcpNetClient.Write(adress, (value as bool[]));
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + (adress + "：") + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }

        /// <summary>
        /// 读数组
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public object ReadArray(string adress, string type, int length)
        {
            // -1 is returned for "byte", for any unknown type, or when an exception is thrown.
            var value = (object)-1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // length goes through Convert.ToUInt16, so 70000 or -1 throws
                        // OverflowException and lands in the catch; Content is taken without
                        // checking IsSuccess, so a failed read returns whatever Content holds.
                        value = (object)DeltaDvpTcpNetClient.ReadUInt16(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "dint":
                        value = (object)DeltaDvpTcpNetClient.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":
                        // Raw bytes are decoded with Encoding.Default and returned as char[],
                        // matching the "char" case of WriteArray.
                        var valueByte = DeltaDvpTcpNetClient.Read(adress, Convert.ToUInt16(length)).Content;
                        value = System.Text.Encoding.Default.GetString(valueByte).ToCharArray();
                        break;
                    case "bool":
                        value = (object)DeltaDvpTcpNetClient.ReadBool(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "byte":
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + (adress + "：") + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return value;
        }

        /// <summary>
        ///	读取数据
        /// </summary>
        /// <param name="adress"></param>
        /// <returns></returns>
        public object Read(string adress, string type)
        {
            // Boxed -1 is the failure answer on every path, including an unknown type, because the
            // default branch throws into the catch below.
            var value = (object)-1;
            try
            {
                // Type names are matched without regard to case: "int" reads an unsigned 16-bit
                // value, "dint" an unsigned 32-bit value, "string" text, and "bool" a single bit.
                switch (type.ToLower())
                {
                    case "int":
                        value = (object)DeltaDvpTcpNetClient.ReadUInt16(adress).SuccessContent();

                        break;
                    case "dint":
                        value = (object)(DeltaDvpTcpNetClient.ReadUInt32(adress)).SuccessContent();
                        break;

                    case "string":
                        // ReadString is called with a length of 20; backslashes, NUL and U+0014
                        // characters are stripped and the rest is trimmed, so a null read becomes
                        // "".
                        var values = DeltaDvpTcpNetClient.ReadString(adress, 20);
                        values.Content = values.SuccessContent()?.Replace("\\", "")?.Replace("\0", "")?.Replace("\u0014", "");
                        value = values.Content == null ? "" : values.Content.Trim();
                        break;
                    case "bool":
                        value = (object)DeltaDvpTcpNetClient.ReadBool(adress).SuccessContent();
                        break;

                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                // Builds one log line per call-stack frame, with method name, line and file, so
                // the log shows which caller asked for the failed read.
                StackFrame[] stackFrames = (new StackTrace()).GetFrames();
                string fileAndLineNumbers = "";
                foreach (StackFrame sf in stackFrames)
                    fileAndLineNumbers = fileAndLineNumbers + "方法名:" + sf.GetMethod().Name + ",行号:" + sf.GetFileLineNumber().ToString() + ",文件名:" + sf.GetFileName() + Environment.NewLine;
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + (adress + "：") + Environment.NewLine + "错误信息：" + ex.Message + "," + fileAndLineNumbers, PLCName);
            }
            return value;
        }

        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        public HslCommunication.OperateResult Write(string adress, string type, object value)
        {
            // As in WriteArray, result stays the new OperateResult when the call throws, including
            // in the unknown-type branch.
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // Convert.ToUInt16 and Convert.ToUInt32 throw OverflowException for
                        // negative or too-large values, for example 70000 for "int"; the write is
                        // then skipped and the error logged.
                        result = DeltaDvpTcpNetClient.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        result = DeltaDvpTcpNetClient.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string":
                        // The address must contain a dot followed by an integer, which is lowered
                        // by 2 before writing: "D100.10" is written at "D100.8", and any further
                        // dotted parts are dropped. An address without a dot makes strs[1] throw,
                        // and that is caught and logged.
                        string[] strs = adress.Split('.');
                        result = DeltaDvpTcpNetClient.Write(strs[0] + "." + (Convert.ToInt32(strs[1]) - 2).ToString(), value.ToString());
                        break;
                    case "bool":
                        // Convert.ToBoolean accepts bools, numbers (non-zero is true) and the
                        // strings "True" and "False"; any other string throws and is logged.
                        result = DeltaDvpTcpNetClient.Write(adress, Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type+ Environment.NewLine + (adress + "：") + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }
        #endregion
    }
}
