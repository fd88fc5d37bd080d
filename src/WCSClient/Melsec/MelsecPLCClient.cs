/*
 * Wraps an HslCommunication MelsecA1ENet connection to a Mitsubishi PLC and reads or writes named
 * points listed in the PLCDBItems table. Callers set PLCIPAddress, Port and PLCName, then call
 * Connect; the name also selects the log that each method writes to through WriteLog.GetLog. The
 * public ReadValue, ReadValues and WriteValue overloads find a DBItemGroup by ItemName, and in
 * some overloads also by EquipNum. They lock on the client and pass the item's address and
 * data-type string to Read or Write. Read, Write, ReadArray and WriteArray switch on the
 * lower-cased type string, log their own exceptions and return a fallback value instead of
 * throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DORDEBEX_Common.Tools;

namespace TORVOBEX.WCSClient.Melsec
{
    /// <summary>
    /// 三菱PLC客户端
    /// </summary>
    public class MelsecPLCClient
    {
        /// <summary>
        /// Created in the constructor and used as the lock object by the public ReadValue,
        /// ReadValues and WriteValue overloads; those calls are serialized only while they all see
        /// the same instance.
        /// </summary>
        public HslCommunication.Profinet.Melsec.MelsecA1ENet MelsecMcNetClient { get; set; }

        /// <summary>
        /// Assigned the same client object when Connect succeeds.
        /// </summary>
        public HslCommunication.Core.IReadWriteNet readWriteNet;
        // 建立日志接口
        public HslCommunication.LogNet.ILogNet LogNet { get; set; }

        /// <summary>
        /// 存储点表地址
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }

        /// <summary>
        /// 端口地址
        /// </summary>
        public int Port { get; set; } = 5001;

        /// <summary>
        /// Passed to WriteLog.GetLog and put into log messages, so it should be set before Connect
        /// or any read or write.
        /// </summary>
        public string PLCName { get; set; }
        /// <summary>
        /// PLCIP地址
        /// </summary>
        public string PLCIPAddress { get; set; }
        /// <summary>
        /// PLC注释
        /// </summary>
        public string PLCDescroption { get; set; }

        /// <summary>
        /// Set only by Connect: true after ConnectServer succeeds, false after it fails.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 构造方法：初始化三菱客户端类的新实例
        /// </summary>
        public MelsecPLCClient()
        {
            MelsecMcNetClient = new HslCommunication.Profinet.Melsec.MelsecA1ENet();
            PLCDBItems = new List<DBItemGroup>();
        }
        /// <summary>
        /// Returns a status text rather than throwing; the failure text includes the library's
        /// error message, which is also logged.
        /// </summary>
        public string Connect()
        {
            MelsecMcNetClient.IpAddress = PLCIPAddress;
            MelsecMcNetClient.Port = Port;
            // The library takes this timeout in milliseconds, so opening the connection waits at
            // most two seconds.
            MelsecMcNetClient.ConnectTimeOut = 2000;
            // Closing first makes a repeated Connect drop any existing connection before opening a
            // new one with the address and port just assigned.
            MelsecMcNetClient?.ConnectClose();
            HslCommunication.OperateResult connect = MelsecMcNetClient.ConnectServer();
            if (!connect.IsSuccess)
            {
                WriteLog.GetLog(PLCName).Write($"Error：{PLCName}" + $"连接失败" + Environment.NewLine + "错误信息：" + $"{connect.Message}", $"{PLCName}");
                IsConnected = false;
                return "连接失败,错误信息：" + connect.Message;
            }
            else
            {
                IsConnected = true;
                readWriteNet = MelsecMcNetClient;
                WriteLog.GetLog(PLCName).Write("Info：" + $"{PLCName}" + $"连接成功！", $"{PLCName}");
                return "连接成功";
            }
        }
        /// <summary>
        /// Closes the connection and logs it; IsConnected keeps its last value.
        /// </summary>
        public void Disconnect()
        {
            MelsecMcNetClient?.ConnectClose();
            WriteLog.GetLog(PLCName).Write("Info：" + $"已断开与{PLCName}的连接！", $"{PLCName}");
        }


        /// <summary>
        /// 读取数据
        /// </summary>
        public virtual object ReadValue(string itemName)
        {
            // Takes the first item with this name, whatever its EquipNum. A missing name returns
            // -1 boxed as int, the same value Read returns on a failed read, so both cases give
            // -1.
            lock (MelsecMcNetClient)
            {
                object obj = null;

                DBItemGroup? item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return -1;
                }
                string adress = item.ItemAddress;

                string type = item.ItemDataType;
                try
                {

                    // Read logs and returns -1 itself on failure. This catch only sees exceptions
                    // that escape Read's own handler, and in that case null is returned.
                    obj = Read(adress, type);
                }
                catch (Exception ex)
                {

                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + $"{PLCName}读取数据失败" + Environment.NewLine + "数据类型：" + $"{item.ItemDataType}" + $"，" + item.Remark + $"({adress})：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
                }

                return obj;
            }
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        public virtual object ReadValue(DBItemGroup item)
        {
            // Works like the name-lookup overload but takes the item directly. ReadValues and
            // ReadValuesByItemName call it while already holding this lock, which Monitor allows
            // on the same thread.
            lock (MelsecMcNetClient)
            {

                object obj = null;
                if (item == null)
                {
                    return -1;
                }
                string adress = item.ItemAddress;

                string type = item.ItemDataType;
                try
                {

                    obj = Read(adress, type);
                }
                catch (Exception ex)
                {

                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + $"{PLCName}读取数据失败" + Environment.NewLine + "数据类型：" + $"{item.ItemDataType}" + $"，" + item.Remark + $"({adress})：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
                }

                return obj;
            }
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        public object ReadValues(string equipNum)
        {
            lock (MelsecMcNetClient)
            {
                Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                // Each item of the equipment becomes one JSON property. For example, items Speed
                // and Pos on equipment E1 give {"Speed":12,"Pos":-1} when the second read fails.
                // An equipment number with no items gives "{}", and the object returned is that
                // string.
                List<DBItemGroup> items = PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();
                for (int i = 0; i < items.Count(); i++)
                {
                    // A duplicate item name within one equipment makes Add throw.
                    keyValuePairs.Add(items[i].ItemName, ReadValue(items[i]));
                }
                return JsonConvert.SerializeObject(keyValuePairs);
            }
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        public string ReadValuesByItemName(string itemName)
        {
            lock (MelsecMcNetClient)
            {
                Dictionary<string, object> keyValuePairs = new Dictionary<string, object>();
                // Here the dictionary is keyed by EquipNum, so two items sharing both this name
                // and one EquipNum make Add throw.
                List<DBItemGroup> items = PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < items.Count(); i++)
                {
                    keyValuePairs.Add(items[i].EquipNum, ReadValue(items[i]));
                }
                return JsonConvert.SerializeObject(keyValuePairs);
            }
        }

        public virtual object ReadValue(string itemName, string equipNum)
        {
            lock (MelsecMcNetClient)
            {

                object obj = null;

                // Unlike the single-name overload, this one logs a missing item before returning
                // -1.
                DBItemGroup? item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    // The log call sits in an empty catch so a logging failure cannot stop the -1
                    // return.
                    try
                    {
                        WriteLog.GetLog(PLCName).Write(("Info：") + Environment.NewLine + $"{PLCName}读取数据" + Environment.NewLine + Environment.NewLine + $"({equipNum})：未在协议找到编号" + equipNum + "的地址", $"{PLCName}");
                    }
                    catch { }
                    return -1;
                }


                string adress = item.ItemAddress;

                string type = item.ItemDataType;
                try
                {

                    obj = Read(adress, type);
                }
                catch (Exception ex)
                {

                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + $"{PLCName}读取数据失败" + Environment.NewLine + "数据类型：" + $"{item.ItemDataType}" + $"，" + item.Remark + $"({adress})：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
                }

                return obj;
            }
        }


        /// <summary>
        /// 写入数据
        /// </summary>
        public virtual bool WriteValue(string itemName, object value)
        {
            lock (MelsecMcNetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool CG = false;
                string CGFlag = "";
                // Takes the first item with this name and ignores EquipNum; a missing name returns
                // false without logging.
                DBItemGroup? item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    // Write catches its own exceptions and returns a result. CG therefore normally
                    // comes from result.IsSuccess, and on failure CGFlag carries the library's
                    // message.
                    result = Write(adress, type, value);
                    CG = result.IsSuccess;
                    CGFlag = CG ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + $"{PLCName}写入数据失败" + Environment.NewLine + "数据类型：" + $"{item.ItemDataType}" + Environment.NewLine + $"{item.Remark}({adress})：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
                }
                try
                {
                    // The outcome and the value are logged on each path that found the item. If
                    // the catch above ran, CGFlag is still empty. Any logging error is swallowed
                    // so the return value still reaches the caller.
                    WriteLog.GetLog(PLCName).Write($"Info：{PLCName}写入数据{CGFlag}" + Environment.NewLine + $"数据类型：{item.ItemDataType}" + Environment.NewLine + $"{item.Remark}({adress})：" + value, $"{PLCName}");
                }
                catch { }
                return CG;
            }
        }


        /// <summary>
        /// 写入数据
        /// </summary>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            lock (MelsecMcNetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool CG = false;
                string CGFlag = "";
                // The match uses both name and equipment number.
                DBItemGroup? item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    // Same flow as the name-only overload: CG is false when the item's write fails
                    // or throws.
                    result = Write(adress, type, value);
                    CG = result.IsSuccess;
                    CGFlag = CG ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + $"{PLCName}写入数据失败" + Environment.NewLine + "数据类型：" + $"{item.ItemDataType}" + Environment.NewLine + $"{item.Remark}({adress})：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write($"Info：{PLCName}写入数据{CGFlag}" + Environment.NewLine + $"数据类型：{item.ItemDataType}" + Environment.NewLine + $"{item.Remark}({adress})：" + value, $"{PLCName}");
                }
                catch { }
                return CG;
            }
        }

        /// <summary>
        /// An unrecognised type matches no case and returns the freshly created result without
        /// writing. The int, dint and bool cases cast value with as, so value must already be a
        /// ushort[], int[] or bool[]; any other type becomes null.
        /// </summary>
        public HslCommunication.OperateResult WriteArray(string adress,  string type, object value)
        {
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        result = MelsecMcNetClient.Write(adress, value as ushort[]);
                        break;
                    case "dint":
                        result = MelsecMcNetClient.Write(adress, value as int[]);
                        break;
                    case "char":
                        // Converts value with ToString and encodes it with Encoding.Default; the
                        // resulting bytes are written starting at the address.
                        string lad = value.ToString();
                        byte[] v = System.Text.Encoding.Default.GetBytes(lad);
                        result = MelsecMcNetClient.Write(adress, v);
                        break;
                    case "bool":
                        result = MelsecMcNetClient.Write(adress, value as bool[]);
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + $"{PLCName}写入数据失败" + Environment.NewLine + "数据类型：" + $"{type}"+ Environment.NewLine + $"{adress}：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
            }
            return result;
        }
        /// <summary>
        /// Leaves -1 for "byte", for any unknown type and after an exception. Convert.ToUInt16
        /// throws OverflowException for a length below 0 or above 65535, which the catch logs.
        /// </summary>
        public object ReadArray(string adress, string type,int length)
        {
            object obj = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int"://WORD类型
                        // Content is taken without checking IsSuccess, so a failed read can return
                        // the library's default content instead of -1.
                        obj = MelsecMcNetClient.ReadUInt16(adress,Convert.ToUInt16( length)).Content;
                        break;
                    case "dint":
                        obj = MelsecMcNetClient.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":
                        // If Content is null, GetString throws ArgumentNullException; the catch
                        // logs it and -1 is returned.
                        byte[] bytes = MelsecMcNetClient.Read(adress, Convert.ToUInt16(length)).Content;
                        obj = System.Text.Encoding.Default.GetString(bytes).ToCharArray();
                        break;
                    case "bool":
                        obj = MelsecMcNetClient.ReadBool(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "byte":
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + $"{PLCName}读取数据失败" + Environment.NewLine + "数据类型：" + $"{ type}，" + $"{adress}：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
            }
            return obj;
        }

        /// <summary>
        /// Returns a boxed ushort, uint, string or bool for the four known type strings, which are
        /// matched case-insensitively through ToLower.
        /// </summary>
        public object Read(string adress, string type)
        {
            // -1 is returned when the read fails or throws, including an unknown type.
            object obj = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int"://WORD类型
                        // A WORD is read unsigned, as Write and ReadArray take the same "int" type.
                        obj = (ushort)MelsecMcNetClient.ReadInt16(adress).SuccessContent();
                        break;
                    case "dint":
                        // The dint value is read as unsigned 32-bit, matching the Convert.ToUInt32
                        // that Write applies to the same type.
                        obj = MelsecMcNetClient.ReadUInt32(adress).SuccessContent();
                        break;
                    case "string":
                        // Reads with a length of 20, then removes each backslash, NUL and U+0014
                        // character and trims. If SuccessContent yields null, the ?. chain stays
                        // null and an empty string is returned.
                        HslCommunication.OperateResult<string> strs = MelsecMcNetClient.ReadString(adress, 20);
                        strs.Content = strs.SuccessContent()?.Replace("\\", "")?.Replace("\0", "")?.Replace("\u0014", "");
                        obj = strs.Content == null ? "" : strs.Content.Trim();
                        break;
                    case "bool":
                        obj = MelsecMcNetClient.ReadBool(adress).SuccessContent();
                        break;
                    default:
                        // Unknown types throw here, so the catch below logs them with the call
                        // stack and -1 is returned.
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                //获取当前调用栈的状态
                StackFrame[] callStack = (new StackTrace()).GetFrames();
                // Each frame of the current call stack is appended as its method name, line and
                // file. Without debugging symbols the line is 0 and the file name is empty.
                String methodStack = "";
                foreach (StackFrame methodStackFrame in callStack)
                {
                    methodStack += "方法名:" + methodStackFrame.GetMethod().Name + ",行号:" + methodStackFrame.GetFileLineNumber() + ",文件名:" + methodStackFrame.GetFileName() + Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + $"{PLCName}读取数据失败" + Environment.NewLine + "数据类型：" + $"{type}，" + $"{adress}：" + Environment.NewLine + "错误信息：" + $"{ex.Message}," + methodStack, $"{PLCName}");
            }
            return obj;
        }

        /// <summary>
        /// Returns the library's OperateResult. On any exception, including an unknown type or a
        /// value Convert cannot turn into the target type, it logs and returns the OperateResult
        /// created first. For example, "int" with 70000 overflows ToUInt16 and ends up in that
        /// catch.
        /// </summary>
        public HslCommunication.OperateResult Write(string adress, string type, object value)
        {
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        result = MelsecMcNetClient.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        result = MelsecMcNetClient.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string":
                        // String addresses must contain a dot, and the number after it is lowered
                        // by 2 before writing: D100.5 is written as D100.3. An address without a
                        // dot makes splits[1] throw IndexOutOfRangeException, which the catch
                        // logs.
                        string[] splits = adress.Split('.');
                        result = MelsecMcNetClient.Write(splits[0] + "." + (Convert.ToInt32(splits[1])-2).ToString(), value.ToString());
                        break;
                    case "bool":
                        // Only the part before the first dot is used, so M10.3 is written as M10,
                        // and an address without a dot is used whole.
                        string[] splits2 = adress.Split('.');
                        result = MelsecMcNetClient.Write(splits2[0], Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + $"{PLCName}写入数据失败" + Environment.NewLine + "数据类型：" + $"{type}" + Environment.NewLine + $"{adress}：" + Environment.NewLine + "错误信息：" + $"{ex.Message}", $"{PLCName}");
            }
            return result;
        }

    }
}
