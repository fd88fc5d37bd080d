/*
 * Wraps one Siemens S7 PLC connection and maps configured data items (name, line number, address,
 * data type) onto typed reads and writes. Callers set the connection properties and fill
 * PLCDBItems, call Connect to open the session and arm the monitoring loop, and may call Start to
 * run a background thread that pings the PLC, invokes a callback while it answers and tries to
 * reconnect when it does not. The item-level ReadValue, WriteValue and Barcode methods look up an
 * item, lock the S7 client and dispatch by data-type string to the basic Read, Write, ReadBarcode
 * and WriteBarcode methods, which catch and log their own failures. Callers mostly see -1, false
 * or a JSON string rather than exceptions.
 */
using HslCommunication.Profinet.Siemens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DORDEBEX_Common.Tools;

namespace TORVOBEX.WCSClient.Siemens
{
    /// <summary>
    /// The item-level methods use the SiemensS7NetClient instance itself as the lock object, so
    /// calls from different threads on one client run one at a time. The basic methods in the lower
    /// region take no lock of their own and rely on their callers for that.
    /// </summary>
    public class SiemensPLCClient
    {
        /// <summary>
        /// 与PLC通信的client
        /// </summary>
        public SiemensS7Net SiemensS7NetClient { get; set; }
        /// <summary>
        /// PLC对应的DB块信息的集合
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }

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
        /// 端口
        /// </summary>

        public int Port { get; set; } = 102;
        /// <summary>
        /// RACK
        /// </summary>
        public byte Rack { get; set; }
        /// <summary>
        /// 卡槽
        /// </summary>
        public byte Slot { get; set; }

        /// <summary>
        /// 是否已连接
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// 连接信息
        /// </summary>
        public string ConnectionMessage { get; set; }

        /// <summary>
        /// Plc客户端构造函数
        /// </summary>
        /// <param name="siemensPLCS"></param>
        public SiemensPLCClient(SiemensPLCS siemensPLCS = SiemensPLCS.S1200)
        {
            // The PLC model chosen here is fixed at construction, but address, port, rack, slot
            // and timeout are copied onto the client only in Connect, so they can still be set
            // after construction.
            SiemensS7NetClient = new SiemensS7Net(siemensPLCS);
            // Starting with an empty list means any lookup before configuration finds nothing and
            // takes the not-found path, returning -1 or false.
            PLCDBItems = new List<DBItemGroup>();
        }


        #region 连接PLC

        /// <summary>
        /// The loop in Start compares itself against this property, so assigning a new thread here
        /// is what ends the previous loop.
        /// </summary>
        private Thread Thread { get; set; }
        /// <summary>
        /// 线程连接是否可以运行
        /// </summary>
        private bool isRun { get; set; }
        /// <summary>
        /// 与具有Ping功能的设备建立Socket通信
        /// </summary>
        public void Start(Action action)
        {
            // A background loop that runs until Start is called again, which ends it in favour of
            // the new one; it does not keep the process alive. Disconnect only sets isRun to
            // false, which pauses the work but keeps the thread polling every 100 ms.
            Thread = new Thread(new ThreadStart(delegate
            {
                while (Thread == Thread.CurrentThread)
                {
                    // isRun is set true by Connect and false by Disconnect, so a loop started
                    // before Connect idles until Connect runs.
                    if (isRun)
                    {
                        // A successful ping counts as healthy: ConnectionMessage takes the status
                        // text and the callback runs on this background thread about every 100 ms,
                        // so it should be quick and do its own marshalling. IsConnected is not
                        // changed on this path.
                        var pingStatus = SiemensS7NetClient.IpAddressPing();
                        if (pingStatus == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            ConnectionMessage = pingStatus.ToString();
                            if (action != null)
                            {
                                action.Invoke();
                            }
                        }
                        else
                        {
                            // On a failed ping the client is marked disconnected and one reconnect
                            // attempt is made per pass. IsConnected goes true again only if that
                            // attempt succeeds. This path does not take the lock that the read and
                            // write methods hold.
                            IsConnected = false;
                            var result = SiemensS7NetClient.ConnectServer();
                            if (result.IsSuccess)
                            {
                                IsConnected = true;
                            }
                        }
                    }
                    Thread.Sleep(100);
                }
            })) { IsBackground = true };
            Thread.Start();
        }

        /// <summary>
        /// Copies the configured settings onto the S7 client, closes any existing session and opens
        /// a new one with a 2000 ms timeout, then returns a status text for display.
        /// </summary>
        public string Connect()
        {
            SiemensS7NetClient.IpAddress = PLCIPAddress;
            SiemensS7NetClient.Port = Port;
            SiemensS7NetClient.Rack = Rack;
            SiemensS7NetClient.Slot = Slot;
            SiemensS7NetClient.ConnectTimeOut = 2000;
            // Closing first means a repeated Connect replaces the current session instead of
            // opening a second one on top of it.
            SiemensS7NetClient?.ConnectClose();
            var result = SiemensS7NetClient.ConnectServer();
            // isRun is set before the result is checked, so even a failed connect arms the
            // background loop, which then keeps retrying.
            isRun = true;
            if (!result.IsSuccess)
            {
                // On failure the library message is both logged and returned, so the caller can
                // show it.
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "连接失败" + Environment.NewLine + "错误信息：" + result.Message, PLCName);
                IsConnected = false;
                return "连接失败,错误信息：" + result.Message;
            }
            IsConnected = true;
            WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "连接成功！", PLCName);
            return "连接成功";
        }

        /// <summary>
        /// Closes the session and pauses the loop's work, while the thread itself keeps running. A
        /// later Connect sets isRun again and resumes it.
        /// </summary>
        public void Disconnect()
        {
            SiemensS7NetClient?.ConnectClose();
            isRun = false;
            WriteLog.GetLog(PLCName).Write("Info：已断开与" + PLCName + "的连接！", PLCName);
        }
        #endregion


        /// <summary>
        /// 根据配置的数据项读取值
        /// </summary>
        /// <param name="itemName">数据项名</param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName)
        {
            // Takes the first item with this name regardless of line number, so when several lines
            // share an item name only the first configured one is read. A missing item returns
            // boxed -1, the same value Read returns when it catches an error, so the result alone
            // does not tell the two cases apart.
            lock (SiemensS7NetClient)
            {
                object result = null;
                var item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return -1;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    // Read logs and swallows its own errors, so this catch only sees exceptions
                    // raised outside Read's try, such as in its logging.
                    result = Read(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine
                               + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }

        }

        /// <summary>
        /// Same lookup, lock and -1 on a missing item as ReadValue(string), but it dispatches to
        /// ReadBarcode instead of Read.
        /// </summary>
        public virtual object ReadBarcodeValue(string itemName)
        {
            lock (SiemensS7NetClient)
            {
                object result = null;
                var item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return -1;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    result = ReadBarcode(adress, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine
                                     + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }
        }


        /// <summary>
        /// 根据配置的数据项读取值
        /// </summary>
        /// <param name="item">数据项</param>
        /// <returns></returns>
        public virtual object ReadValue(DBItemGroup item)
        {
            // Overload for callers that already hold the item; ReadValues and ReadValuesByItemName
            // call it once per item. A null item returns -1.
            lock (SiemensS7NetClient)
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
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine
                               + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }

        }


        /// <summary>
        /// 根据线路读取该线路下对应的数据
        /// </summary>
        /// <param name="equipNum"></param>
        /// <returns></returns>
        public object ReadValues(string equipNum)
        {
            // Builds a JSON object of item name to value for every item on this line; for example,
            // items A (int) and B (string) give {"A":12,"B":"X1"}. The return type is object, but
            // the value is always that string. Two items with the same name on one line make
            // Dictionary.Add throw ArgumentException. The nested ReadValue takes the same lock
            // again, which a C# lock allows on the same thread.
            lock (SiemensS7NetClient)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                var itemGroup = PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();
                for (int i = 0; i < itemGroup.Count(); i++)
                {
                    dic.Add(itemGroup[i].ItemName, ReadValue(itemGroup[i]));
                }
                return JsonConvert.SerializeObject(dic);
            }
        }

        /// <summary>
        /// 根据配置的数据项名获取所有的值
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public string ReadValuesByItemName(string itemName)
        {
            // Keys the JSON by line number instead, with one entry for each line that defines this
            // item name, for example {"L1":0,"L2":1}. Two items with the same line number make
            // Dictionary.Add throw ArgumentException, and a null line number throws
            // ArgumentNullException.
            lock (SiemensS7NetClient)
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                var itemGroup = PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < itemGroup.Count(); i++)
                {
                    dic.Add(itemGroup[i].EquipNum, ReadValue(itemGroup[i]));
                }
                return JsonConvert.SerializeObject(dic);
            }
        }




        /// <summary>
        /// 根据配置的数据项读值
        /// </summary>
        /// <param name="itemName">数据项名</param>
        /// <param name="equipNum">线路</param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName, string equipNum)
        {
            // Matches on both item name and line number. When nothing matches, it logs the miss
            // and returns -1. That logging sits in its own try, so a logging failure cannot
            // replace the -1 with an exception.
            lock (SiemensS7NetClient)
            {
                object result = null;
                var item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    try
                    {
                        WriteLog.GetLog(PLCName).Write("Info：" + Environment.NewLine + PLCName + "读取数据" + Environment.NewLine
                                + Environment.NewLine + "(" + equipNum + ")：未在协议找到编号" + equipNum + "的地址", PLCName);
                    }
                    catch
                    {

                    }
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
                    WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine
                               + "数据类型：" + item.ItemDataType + "，" + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                return result;
            }

        }


        /// <summary>
        /// 根据配置的数据项写值
        /// </summary>
        /// <param name="itemName">数据项名</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, object value)
        {
            // Writes to the first item with this name and returns true only when Write reports
            // success. A missing item returns false without any log entry. After every attempt, an
            // info line records the outcome text, the item and the value. That logging is guarded,
            // so it cannot change the return value.
            lock (SiemensS7NetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool isSuccess = false;
                string msg = "";
                var item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    result = Write(adress, type, value);
                    isSuccess = result.IsSuccess;
                    msg = isSuccess ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + Environment.NewLine
                                  + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + msg + Environment.NewLine + "数据类型：" + item.ItemDataType + Environment.NewLine
                                  + item.Remark + "(" + adress + ")：" + value?.ToString(), PLCName);
                }
                catch
                {

                }
                return isSuccess;
            }
        }


        /// <summary>
        /// Same flow as WriteValue(string, object), but it dispatches to WriteBarcode.
        /// </summary>
        public virtual bool WriteBarcodeValue(string itemName, object value)
        {
            lock (SiemensS7NetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool isSuccess = false;
                string msg = "";
                var item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    result = WriteBarcode(adress, type, value);
                    isSuccess = result.IsSuccess;
                    msg = isSuccess ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + Environment.NewLine
                                  + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + msg + Environment.NewLine + "数据类型：" + item.ItemDataType + Environment.NewLine
                                  + item.Remark + "(" + adress + ")：" + value?.ToString(), PLCName);
                }
                catch
                {

                }
                return isSuccess;
            }
        }


        /// <summary>
        /// 根据配置的数据项名和线路写值
        /// </summary>
        /// <param name="itemName">数据项名</param>
        /// <param name="equipNum">线路</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            // Like the name-only WriteValue, except the item must match both name and line number.
            // When several lines share an item name, this is the overload that picks a specific
            // one.
            lock (SiemensS7NetClient)
            {
                HslCommunication.OperateResult result = new HslCommunication.OperateResult();
                bool isSuccess = false;
                string msg = "";
                var item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                string adress = item.ItemAddress;
                string type = item.ItemDataType;
                try
                {
                    result = Write(adress, type, value);
                    isSuccess = result.IsSuccess;
                    msg = isSuccess ? "成功" : "失败:" + result.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + item.ItemDataType + Environment.NewLine
                                  + item.Remark + "(" + adress + ")：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
                }
                try
                {
                    WriteLog.GetLog(PLCName).Write("Info：" + PLCName + "写入数据" + msg + Environment.NewLine + "数据类型：" + item.ItemDataType + Environment.NewLine
                                  + item.Remark + "(" + adress + ")：" + value?.ToString(), PLCName);
                }
                catch
                {

                }
                return isSuccess;
            }

        }

        #region 基础方法

        /// <summary>
        /// 写入数组数据
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public HslCommunication.OperateResult WriteArray(string adress, string type, object value)
        {
            // Writes a whole array in one call. The value must already be an array of the matching
            // element type (ushort[] for int, int[] for dint, bool[] for bool), since as turns any
            // other type into null. An unrecognised type leaves the freshly created result
            // untouched instead of throwing as Write does.
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":

                        result = SiemensS7NetClient.Write(adress, value as ushort[]);

                        break;
                    case "dint":

                        result = SiemensS7NetClient.Write(adress, value as int[]);

                        break;
                    case "char":
                        // char writes the text's bytes in the system default encoding as raw
                        // bytes. Under an ASCII-compatible encoding, "AB" becomes the two bytes
                        // 0x41 0x42.
                        string s0 = value.ToString();
                        byte[] s1 = System.Text.Encoding.Default.GetBytes(s0);

                        result = SiemensS7NetClient.Write(adress, s1);
                        break;
                    case "bool":

                        result = SiemensS7NetClient.Write(adress, value as bool[]);
                        break;

                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }

        /// <summary>
        /// 读PLC块
        /// </summary>
        /// <param name="adress">地址</param>
        /// <param name="type">数据类型</param>
        /// <param name="length">长度</param>
        /// <returns></returns>
        public object ReadArray(string adress, string type, int length)
        {
            // Reads length consecutive values from the start address and returns the array. It
            // returns -1 when the type is byte or unknown, or when an exception was caught and
            // logged. length goes through Convert.ToUInt16, so a negative value or one above 65535
            // throws OverflowException, which lands in the catch and yields -1.
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":

                        result = SiemensS7NetClient.ReadUInt16(adress, Convert.ToUInt16(length)).Content;

                        break;
                    case "dint":
                        result = SiemensS7NetClient.ReadUInt32(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "char":
                        // char reads length raw bytes and decodes them with the default encoding
                        // into a char array. With a single-byte encoding, 10 bytes give 10 chars.
                        byte[] read = SiemensS7NetClient.Read(adress, Convert.ToUInt16(length)).Content;

                        result = System.Text.Encoding.Default.GetString(read).ToCharArray();
                        break;
                    case "bool":

                        result = SiemensS7NetClient.ReadBool(adress, Convert.ToUInt16(length)).Content;
                        break;
                    case "byte":

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine
                               + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);

            }
            return result;
        }

        /// <summary>
        /// 读取一定数量的数据
        /// </summary>
        /// <param name="itemName">数据项名</param>
        /// <param name="length">数量</param>
        /// <param name="equipNum">线路</param>
        /// <returns></returns>
        public HslCommunication.OperateResult<bool[]> ReadBool(string itemName, ushort length, string equipNum)
        {

            // Reads length consecutive bits starting at the item's address. AddressStart from
            // ParseFrom is treated as a bit offset (byte times 8 plus bit), which is why the code
            // below divides by 8 and takes the remainder by 8.
            var itemGroup = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
            var item = S7AddressData.ParseFrom(itemGroup.ItemAddress);
            if (!item.IsSuccess)
                return HslCommunication.OperateResult.CreateFailedResult<bool[]>(item);


            // 第一步，先确定实际读取的起始地址
            ushort alength = (ushort)(((item.Content.AddressStart + length - 1) / 8) - (item.Content.AddressStart / 8) + 1);
            // Worked example: AddressStart 13 (byte 1, bit 5) and length 10 give alength = 22/8 -
            // 13/8 + 1 = 2 bytes and start = 5. The read then begins at bit 8 and covers bits 8 to
            // 23.
            int start = item.Content.AddressStart % 8;
            item.Content.AddressStart = item.Content.AddressStart - start;
            item.Content.Length = alength;

            var read = SiemensS7NetClient.Read(new S7AddressData[] { item.Content });
            if (!read.IsSuccess)
                return HslCommunication.OperateResult.CreateFailedResult<bool[]>(read);
            // Expanding the bytes to bits, skipping start and taking length leaves exactly the
            // requested bits, which are 13 to 22 in the example above.
            return HslCommunication.OperateResult.CreateSuccessResult(HslCommunication.BasicFramework.SoftBasic.ByteToBoolArray(read.Content).Skip(start).Take(length).ToArray());
        }


        /// <summary>
        /// 读PLC小字节
        /// </summary>
        /// <param name="adress">地址</param>
        /// <param name="type">数据类型</param>
        /// <returns></returns>
        public object Read(string adress, string type)
        {
            // -1 is the default result, so an unknown type, a failed or thrown read, all logged by
            // the catch, return -1 rather than null.
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":

                        // int reads an unsigned 16-bit word and dint an unsigned 32-bit value, so
                        // a negative value in the PLC shows up as a large positive one; for
                        // example, INT -1 reads as 65535.
                        result = SiemensS7NetClient.ReadUInt16(adress).SuccessContent();

                        break;
                    case "dint":

                        result = SiemensS7NetClient.ReadUInt32(adress).SuccessContent();

                        break;
                    case "string":
                        HslCommunication.OperateResult<string> s = SiemensS7NetClient.ReadString(adress);
                        // Removes backslashes and several control characters, then the text
                        // emptyID and each shorter tail of it down to ID. As a result, any ID
                        // anywhere in the value is also removed, so "AID7" becomes "A7". The order
                        // matters: emptyID goes first, so it is removed whole instead of leaving
                        // "empty" behind once ID is stripped.
                        s.Content = s.SuccessContent()?.Replace(@"\", "")?.Replace("\0", "")?.Replace("\u0004", "")?.Replace('\u0003'.ToString(), "")?.Replace('\u0014'.ToString(), "")?.Replace("\u001E", "")?.Replace("\u0006", "")?.Replace("emptyID", "")?.Replace("mptyID", "")?.Replace("ptyID", "")?.Replace("tyID", "")?.Replace("yID", "")?.Replace("ID", "")?.Replace("\u0007", "");

                        // Null content becomes an empty string rather than -1, so a string item
                        // never returns null from here; other text is trimmed.
                        result = s.Content == null ? "" : s.Content.Trim();
                        break;
                    case "bool":

                        result = SiemensS7NetClient.ReadBool(adress).SuccessContent();
                        WriteLog.Info("HX").Write(SiemensS7NetClient.ReadBool(adress).Content.ToString() + DateTime.Now.ToString(), "烘箱");
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type + "");
                }

            }
            catch (Exception ex)
            {
                // The stack trace is taken inside the catch, so it lists the chain of callers that
                // led into Read, not frames inside the library that failed.
                System.Diagnostics.StackFrame[] sfs = new System.Diagnostics.StackTrace().GetFrames();
                string fs = "";
                foreach (var item in sfs)
                {
                    fs += "方法名:" + item.GetMethod().Name + ",行号:" + item.GetFileLineNumber().ToString() + ",文件名:" + item.GetFileName() + Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message + "," + fs, PLCName);
            }
            return result;
        }

        /// <summary>
        /// Has the same cases and text cleanup as Read. It differs only in passing an explicit
        /// length of 0 to ReadString and in writing no extra log line for bool reads.
        /// </summary>
        public object ReadBarcode(string adress, string type)
        {
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":

                        result = SiemensS7NetClient.ReadUInt16(adress).SuccessContent();

                        break;
                    case "dint":

                        result = SiemensS7NetClient.ReadUInt32(adress).SuccessContent();

                        break;
                    case "string":
                        HslCommunication.OperateResult<string> s = SiemensS7NetClient.ReadString(adress, 0);
                        s.Content = s.SuccessContent()?.Replace(@"\", "")?.Replace("\0", "")?.Replace("\u0004", "")?.Replace('\u0003'.ToString(), "")?.Replace('\u0014'.ToString(), "")?.Replace("\u001E", "")?.Replace("\u0006", "")?.Replace("emptyID", "")?.Replace("mptyID", "")?.Replace("ptyID", "")?.Replace("tyID", "")?.Replace("yID", "")?.Replace("ID", "")?.Replace("\u0007", "");

                        result = s.Content == null ? "" : s.Content.Trim();
                        break;
                    case "bool":

                        result = SiemensS7NetClient.ReadBool(adress).SuccessContent();
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type + "");
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.StackFrame[] sfs = new System.Diagnostics.StackTrace().GetFrames();
                string fs = "";
                foreach (var item in sfs)
                {
                    fs += "方法名:" + item.GetMethod().Name + ",行号:" + item.GetFileLineNumber().ToString() + ",文件名:" + item.GetFileName() + Environment.NewLine;
                }
                WriteLog.GetLog(PLCName).Write("Error：" + Environment.NewLine + PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message + "," + fs, PLCName);
            }
            return result;
        }

        /// <summary>
        /// 写PLC块
        /// </summary>
        /// <param name="adress">地址</param>
        /// <param name="type">类型</param>
        /// <param name="value">值</param>
        /// <returns></returns>
        public HslCommunication.OperateResult Write(string adress, string type, object value)
        {
            // Converts value to the configured type before writing. int goes through
            // Convert.ToUInt16, so 70000 or -1 throws OverflowException, and dint goes through
            // Convert.ToUInt32. bool goes through Convert.ToBoolean, which accepts "true"/"false"
            // strings and numbers (non-zero is true) but throws FormatException on a string such
            // as "1". Conversion errors and unknown types are logged and return the freshly
            // created result.
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":

                        result = SiemensS7NetClient.Write(adress, Convert.ToUInt16(value));

                        break;
                    case "dint":

                        result = SiemensS7NetClient.Write(adress, Convert.ToUInt32(value));

                        break;
                    case "string":
                        // Splits the address on dots and rebuilds it from the first two parts,
                        // with the offset parsed as an integer. So "DB1.010" is written as
                        // "DB1.10", and any further parts are dropped.
                        string[] StringAdress = adress.Split('.');

                        // The address must be "block.offset" with a numeric second part, or the
                        // parse throws and the throw is logged.
                        result = SiemensS7NetClient.Write(StringAdress[0] + "." + (Convert.ToInt32(StringAdress[1])).ToString(), value.ToString());
                        break;
                    case "bool":

                        result = SiemensS7NetClient.Write(adress, Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type + "");
                }
            }
            catch (Exception ex)
            {

                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }


        /// <summary>
        /// Has the same four cases and conversions as Write, so the Barcode pair of item-level
        /// write methods behaves like the plain pair.
        /// </summary>
        public HslCommunication.OperateResult WriteBarcode(string adress, string type, object value)
        {
            HslCommunication.OperateResult result = new HslCommunication.OperateResult();
            try
            {
                switch (type.ToLower())
                {
                    case "int":

                        result = SiemensS7NetClient.Write(adress, Convert.ToUInt16(value));

                        break;
                    case "dint":

                        result = SiemensS7NetClient.Write(adress, Convert.ToUInt32(value));

                        break;
                    case "string":
                        string[] StringAdress = adress.Split('.');

                        // Like Write, the barcode path writes a string at the configured offset.
                        result = SiemensS7NetClient.Write(StringAdress[0] + "." + (Convert.ToInt32(StringAdress[1])).ToString(), value.ToString());
                        break;
                    case "bool":

                        result = SiemensS7NetClient.Write(adress, Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type + "");
                }
            }
            catch (Exception ex)
            {

                WriteLog.GetLog(PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);
            }
            return result;
        }
        #endregion

    }
}
