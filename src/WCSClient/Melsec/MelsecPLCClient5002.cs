/*
 * Wraps one HslCommunication MelsecA1ENet connection to a Mitsubishi PLC and reads and writes its
 * points by configured name. Callers fill PLCIPAddress, PLCName and the PLCDBItems table, then
 * call Connect before any read or write. The name-based methods look up a DBItemGroup to get its
 * address and data-type string, then pass them to Read or Write, which switch on that type to
 * choose the library call. Every name-based method locks on the client object, so calls from
 * several threads reach the PLC one at a time. Outcomes and failures go to a per-PLC log instead
 * of being thrown.
 */
using HslCommunication.Profinet.Melsec;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DORDEBEX_Common.Tools;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.LogNet;
using System.Diagnostics;

namespace TORVOBEX.WCSClient.Melsec
{
    /// <summary>
    /// Failures inside this class are logged under PLCName and turned into return values (-1, null,
    /// false or a default OperateResult), so callers must check those values rather than catch
    /// exceptions.
    /// </summary>
    public class MelsecPLCClient5002
    {
        /// <summary>
        /// 连接状态
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// The TCP port used by Connect; it defaults to 5002 and can be changed before connecting.
        /// </summary>
        public int Port { get; set; } = 5002; 
        /// <summary>
        /// PLC通讯
        /// </summary>
        public MelsecA1ENet MelsecMcNetClient5002 { get; set; }
        /// <summary>
        /// Set by callers; the code below logs through WriteLog.GetLog(PLCName) instead.
        /// </summary>
        public ILogNet LogNet { get; set; }
        /// <summary>
        /// The point table that the name-based methods search by ItemName and EquipNum; when
        /// several entries match, the first one in list order wins.
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }

        /// <summary>
        /// Assigned only after a successful Connect and left unchanged when a connect attempt
        /// fails.
        /// </summary>
        public IReadWriteNet readWriteNet;

        /// <summary>
        /// PLC名称
        /// </summary>
        public string PLCName { get; set; }

        /// <summary>
        /// PLCIP地址
        /// </summary>
        public string PLCIPAddress { get; set; }
        /// <summary>
        /// PLC描述
        /// </summary>
        public string PLCDescroption { get; set; }

        /// <summary>
        /// Creates the client object at once because every read and write method locks on it, even
        /// before Connect has been called.
        /// </summary>
        public MelsecPLCClient5002()
        {
            MelsecMcNetClient5002 = new MelsecA1ENet();
            PLCDBItems = new List<DBItemGroup>();
        }

        /// <summary>
        /// 连接PLC
        /// </summary>
        public string Connect()
        {

            // Address, port and a 2000 ms connect timeout are applied to the client before the
            // socket is opened.
            MelsecMcNetClient5002.IpAddress = PLCIPAddress;
            MelsecMcNetClient5002.Port = Port;
            MelsecMcNetClient5002.ConnectTimeOut = 2000;
            // Any open connection is closed first, so calling Connect again reconnects with the
            // current IP address and port.
            MelsecMcNetClient5002?.ConnectClose();
            OperateResult result = MelsecMcNetClient5002.ConnectServer();

            // On failure IsConnected is set to false and the library's error message is returned
            // inside the text, so the caller gets a status string rather than an exception.
            if (!result.IsSuccess)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "连接失败" + Environment.NewLine + "错误信息：" + result.Message, PLCName);
                IsConnected = false;
                return "连接失败,错误信息：" + result.Message;
            }

            IsConnected = true;
            readWriteNet = MelsecMcNetClient5002;
            WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "连接成功！", PLCName);
            return "连接成功";
        }

        /// <summary>
        /// Closes the socket and logs the disconnect.
        /// </summary>
        public void Disconnect()
        {
            MelsecMcNetClient5002?.ConnectClose();
            WriteLog.GetLog(PLCName).Write("Info：已断开与" + PLCName + "的连接！", PLCName);
        }
        
        /// <summary>
        /// 读取PLC值
        /// </summary> 
        public virtual object ReadValue(string itemName)
        {
            // Returns a boxed int -1 when no item has this name. Read logs its own failures and
            // also returns -1 in that case, so a caller cannot tell a missing item from a failed
            // read by the value alone.
            lock (MelsecMcNetClient5002)
            {
                object value = null;
                DBItemGroup item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return -1;
                }

                string adress = item.ItemAddress;
                string type = item.ItemDataType;

                try
                {
                    value = Read(adress,type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine
                        + PLCName + "读取数据失败" + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine
                        + "错误信息：" + ex.Message, PLCName);
                }
                
                return value;
            }
        }
        /// <summary>
        /// 读取PLC值
        /// </summary> 
        public virtual object ReadValue(DBItemGroup item)
        {
            // Takes an entry that is already resolved, so the list search is skipped; a null item
            // gives -1.
            lock (MelsecMcNetClient5002)
            {
                object value = null;


                if (item == null)
                {
                    return -1;
                }

                string adress = item.ItemAddress;
                string type = item.ItemDataType;

                try
                {
                    value = Read(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine
                        + PLCName + "读取数据失败" + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine
                        + "错误信息：" + ex.Message, PLCName);
                }

                return value;
            }
        }

        /// <summary>
        /// Reads every item whose EquipNum matches and returns them as a JSON object keyed by
        /// ItemName, for example {"Speed":12,"Alarm":false}. ReadValue takes the same lock again on
        /// the same thread, which C# Monitor locks allow.
        /// </summary>
        public object ReadValues(string equipNum)
        {
            lock (MelsecMcNetClient5002)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                List<DBItemGroup> items = PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();

                // Dictionary.Add throws ArgumentException if two entries for the same equipment
                // share an ItemName. No matches give the JSON text "{}".
                for (int i = 0; i < items.Count(); i++)
                {
                    dic.Add(items[i].ItemName, ReadValue(items[i]));
                }

                return JsonConvert.SerializeObject(dic);
            }
        }

        /// <summary>
        /// The counterpart of ReadValues, keyed by EquipNum: it reads one named point on every
        /// piece of equipment that defines it.
        /// </summary>
        public string ReadValuesByItemName(string itemName)
        {
            lock (MelsecMcNetClient5002)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                List<DBItemGroup> items = PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < items.Count(); i++)
                {
                    dic.Add(items[i].EquipNum, ReadValue(items[i]));
                }

                return JsonConvert.SerializeObject(dic);
            }
        }

        /// <summary>
        /// 读取PLC值
        /// </summary>
        public virtual object ReadValue(string itemName,string equipNum)
        {
            // Needs both ItemName and EquipNum to match, so one point name can exist on several
            // machines.
            lock (MelsecMcNetClient5002)
            {
                object value = null;
                DBItemGroup item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    // The not-found message is logged at Info level, and any exception from the
                    // logger is swallowed so the caller still gets -1.
                    try
                    {
                        WriteLog.GetLog(PLCName).Write("Info：" + Environment.NewLine
                      + PLCName + "读取数据" + Environment.NewLine + Environment.NewLine + "(" + equipNum + ")：" + "未在协议找到编号" + equipNum + "的地址", PLCName);
                    }
                    catch (Exception)
                    {


                    }
                    return -1;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;

                try
                {
                    value = Read(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine
                        + PLCName + "读取数据失败" + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine
                        + "错误信息：" + ex.Message, PLCName);
                }

                return value;
            }
        }


        /// <summary>
        /// 写入数据
        /// </summary>
        public virtual bool WriteValue(string itemName, object value)
        {
            // Returns the IsSuccess of the library write. It returns false when the name is
            // unknown, when the write fails, or when Write throws.
            lock (MelsecMcNetClient5002)
            {
                OperateResult result = new OperateResult();
                bool success = false;
                string str = "";
                DBItemGroup item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();

                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;

                try
                {
                    // str holds the outcome text for the Info log below: "成功" on success, or "失败:"
                    // followed by the library message. It stays empty if an exception is thrown
                    // here.
                    result = Write(adress, type, value);
                    success = result.IsSuccess;
                    str = success ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + Environment.NewLine
                        + item.Remark + "(" + adress + ")：" + Environment.NewLine
                        + "错误信息：" + ex.Message, PLCName);
                }

                // The Info entry, with the value that was written, is logged on both success and
                // failure, and a failing logger cannot change the returned result.
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + str + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + Environment.NewLine
                        + item.Remark + "(" + adress + ")：" + value, PLCName);
                }
                catch (Exception ex)
                {

                }
                return success;
            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            // Works like the name-only WriteValue, but the entry must also match EquipNum.
            lock (MelsecMcNetClient5002)
            {
                OperateResult result = new OperateResult();
                bool success = false;
                string str = "";

                DBItemGroup item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {                    
                    result = Write(adress, type, value);
                    success = result.IsSuccess;
                    str = success ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + Environment.NewLine
                        + item.Remark + "(" + adress + ")：" + Environment.NewLine
                        + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + str + Environment.NewLine
                        + "数据类型：" + item.ItemDataType + Environment.NewLine
                        + item.Remark + "(" + adress + ")：" + value, PLCName);
                }
                catch (Exception ex)
                {

                }
                return success;
            }
        }

        #region 读写方法


        /// <summary>
        /// 写字符
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public OperateResult WriteArray(string adress, string type, object value)
        {
            // Writes a whole array in one request. value must already be the array type that the
            // type string names, because as yields null for any other type.
            OperateResult result = new OperateResult();
            try
            {
                switch (type.ToLower())
                {                    
                    case "int":
                        result = MelsecMcNetClient5002.Write(adress, value as UInt16[]);
                        break;
                    case "dint":
                        result = MelsecMcNetClient5002.Write(adress, value as int[]);
                        break;
                    case "char":
                        // For "char", value is turned into text and encoded with the system
                        // default encoding, so the byte count depends on that encoding.
                        string str = value.ToString();                        
                        byte[] strbyte = Encoding.Default.GetBytes(str);                       
                        result = MelsecMcNetClient5002.Write(adress, strbyte);
                        break;
                    case "bool":
                        result = MelsecMcNetClient5002.Write(adress, value as bool[]);
                        break;                 
                    // Type strings with no case here send nothing and return the freshly built
                    // OperateResult.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine
                    + "数据类型：" + type + Environment.NewLine
                    + adress + "：" + Environment.NewLine
                    + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }

        /// <summary>
        /// 读字符
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public object ReadArray(string adress, string type, int length)
        {
            // Returns a typed array from the result's Content. "byte" and unknown types leave the
            // value at -1.
            object value = -1;
            try
            {
                switch (type.ToLower())
                {                   
                    case "int":
                        // length is converted to UInt16, so a negative length or one above 65535
                        // throws OverflowException; the catch logs it and -1 is returned.
                        value = MelsecMcNetClient5002.ReadUInt16(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "dint":
                        value = MelsecMcNetClient5002.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":                        
                        byte[] str = MelsecMcNetClient5002.Read(adress, Convert.ToUInt16(length)).Content;
                        // Raw bytes are decoded with the system default encoding and returned as a
                        // char[] rather than a string.
                        value = Encoding.Default.GetString(str).ToCharArray();
                        break;
                    case "bool":
                        value = MelsecMcNetClient5002.ReadBool(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "byte":

                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine
                                + PLCName + "读取数据失败" + Environment.NewLine
                                + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine
                                + "错误信息：" + ex.Message, PLCName);
            }

            return value;
        }

        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <returns>结果对象</returns>
        public object Read(string adress, string type)
        {
            // Returns -1 when the type is unknown or when any step throws, because value is set
            // only at the end of each successful case. Type matching ignores case, so "DINT" and
            // "dint" behave the same.
            object value = -1;
            try
            {
                switch (type.ToLower())
                {                    
                    case "int":
                        // "int" is read as an unsigned 16-bit value, as Write sends it.
                        value = (ushort)MelsecMcNetClient5002.ReadInt16(adress).SuccessContent();
                        break;
                    case "dint":
                        // "dint" is read as an unsigned 32-bit value, which matches the
                        // Convert.ToUInt32 used in Write.
                        value = MelsecMcNetClient5002.ReadUInt32(adress).SuccessContent();
                        break;
                    case "string":
                        // A string is read with a fixed length of 20. Backslashes, NUL characters
                        // and \x14 are removed and the text is trimmed, so padded PLC text comes
                        // back without its filler, and a null result becomes "".
                        OperateResult<string> result = MelsecMcNetClient5002.ReadString(adress, (ushort)20);
                        result.Content = result.SuccessContent()?.Replace("\\", "")?.Replace("\0", "")?.Replace("\x14", "");
                        value = result.Content == null ? "" : result.Content.Trim();
                        break;
                    case "bool":
                        value = MelsecMcNetClient5002.ReadBool(adress).SuccessContent();
                        break;
                    
                    default:
                        // An unknown type string is thrown here only so that the catch below logs
                        // it the same way as a communication failure.
                        throw new Exception("未找到该数据类型:" + type);
                        break;
                }
            }
            catch (Exception ex)
            {
                // This captures the current call stack, not the exception's own trace, so the log
                // shows who called Read. File names and line numbers appear only when debug
                // symbols are present; otherwise the line is 0.
                StackFrame[] stackTrace = new StackTrace().GetFrames();
                string lineData = "";
                foreach (var sf1 in stackTrace)
                {
                    lineData += "方法名:" + sf1.GetMethod().Name +
                                ",行号:" + sf1.GetFileLineNumber() +
                                ",文件名:" + sf1.GetFileName() + Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine
                                + PLCName + "读取数据失败" + Environment.NewLine
                                + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine
                                + "错误信息：" + ex.Message + "," + lineData, PLCName);
            }
            return value;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public OperateResult Write(string adress, string type, object value)
        {
            // If a case throws, for example through conversion overflow or a bad address, the
            // OperateResult built here is returned unchanged after the error is logged.
            OperateResult result = new OperateResult();
            try
            {
                switch (type.ToLower())
                {                   
                    case "int":
                        // Convert.ToUInt16 accepts 0 to 65535. For example, 70000 throws
                        // OverflowException, which is logged, and nothing is sent.
                        result = MelsecMcNetClient5002.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        result = MelsecMcNetClient5002.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string":
                        // A string address must have the form "device.number", and the write goes
                        // to the number minus 2. For example, "D100.4" is written at "D100.2". An
                        // address without a '.' throws IndexOutOfRangeException, which the catch
                        // logs.
                        string[] addrString = adress.Split('.');
                        result = MelsecMcNetClient5002.Write(addrString[0] + "." + (Convert.ToInt32(addrString[1]) - 2).ToString(), value.ToString());
                        break;
                    case "bool":
                        // Only the part before the first '.' is used, so "M10.3" writes to "M10".
                        // An address with no '.' is used whole.
                        string[] addrbool = adress.Split('.');
                        result = MelsecMcNetClient5002.Write(addrbool[0], Convert.ToBoolean(value));
                        break;

                    default:
                        // Unknown types throw here so the catch below logs them, and the default
                        // result is returned.
                        throw new Exception("未找到该数据类型:" + type);
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine
                    + "数据类型：" + type + Environment.NewLine
                    + adress + "：" + Environment.NewLine
                    + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }
        #endregion
    }
}
