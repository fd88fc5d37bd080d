/*
 * Reads and writes values on a Mitsubishi PLC through an HslCommunication MelsecA1ENet client,
 * addressing each value by a configured item name instead of a raw address. A caller sets
 * PLCIPAddress, Port and PLCName, fills PLCDBItems and calls Connect. The ReadValue and WriteValue
 * overloads then look up a DBItemGroup by ItemName, optionally also by EquipNum, and pass its
 * ItemAddress and ItemDataType to Read or Write, which pick the typed client call by the type
 * string. ReadValues and ReadValuesByItemName gather several reads into a dictionary and return it
 * as JSON. The lookup methods lock on the client object, while Read, Write, ReadArray and
 * WriteArray take no lock of their own.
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
using DORDEBEX_Entity;
using HslCommunication.Profinet.Omron;
using System.Diagnostics;

namespace TORVOBEX.WCSClient.Melsec
{
    public class MelsecPLCClient5010
    {
        /// <summary>
        /// Null until Connect succeeds, then the same object as MelsecMcNetClient, exposed through
        /// the generic read/write interface.
        /// </summary>
        public IReadWriteNet readWriteNet;

        #region 属性
        /// <summary>
        /// 三菱PLC实例
        /// </summary>
        public MelsecA1ENet MelsecMcNetClient { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        public int Port { get; set; } = 5010;
        public ILogNet LogNet { get; set; }

        /// <summary>
        /// Item configuration that every name-based read and write searches; each entry supplies
        /// ItemName, EquipNum, ItemAddress, ItemDataType, and a Remark that appears only in log
        /// text.
        /// </summary>
        public List<DBItemGroup> PLCDBItems { get; set; }
        /// <summary>
        /// PLC名称
        /// </summary>
        public string PLCName { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public string PLCIPAddress { get; set; }

        public string PLCDescroption { get; set; }
        /// <summary>
        /// Only Connect assigns this, true after a successful connect and false after a failed one.
        /// </summary>
        public bool IsConnected { get; set; }
        #endregion

        /// <summary>
        /// The client and an empty item list are created up front, so lookups made before
        /// configuration find nothing instead of hitting null.
        /// </summary>
        public MelsecPLCClient5010()
        {
            this.MelsecMcNetClient = new MelsecA1ENet();
            PLCDBItems = new List<DBItemGroup>();
        }

        #region 方法
        /// <summary>
        /// 连接PLC
        /// </summary>
        /// <returns></returns>
        public string Connect()
        {
            //连接
            this.MelsecMcNetClient.IpAddress = PLCIPAddress;
            // Settings are copied from the properties on every call, so a changed PLCIPAddress or
            // Port takes effect on the next Connect.
            this.MelsecMcNetClient.Port = Port;
            this.MelsecMcNetClient.ConnectTimeOut = 2000;
            // Any earlier session is closed before a new one is opened, so calling Connect again
            // acts as a reconnect.
            this.MelsecMcNetClient?.ConnectClose();
            OperateResult connect = this.MelsecMcNetClient.ConnectServer();
            // On failure the library's message is written to the log and also returned to the
            // caller inside the result text.
            if (!connect.IsSuccess)
            {
                WriteLog.GetLog(PLCName).Write(string.Concat("Error：", this.PLCName, "连接失败", Environment.NewLine, "错误信息：", connect.Message), PLCName);
                IsConnected = false;
                return "连接失败,错误信息：" + connect.Message;
            }
            else
            {
                IsConnected = true;
                // readWriteNet is assigned only on this success path.
                readWriteNet = this.MelsecMcNetClient;
                WriteLog.GetLog(PLCName).Write(string.Concat("Info：", this.PLCName, "连接成功！"), PLCName);
                return "连接成功";
            }

        }
        /// <summary>
        /// 断开
        /// </summary>
        public void Disconnect()
        {
            this.MelsecMcNetClient?.ConnectClose();
            WriteLog.GetLog(PLCName).Write(string.Concat("Info：已断开与", this.PLCName, "的连接！"), PLCName);
        }
        /// <summary>
        /// 根据数据明确的配置ItemName来读取数据（只会读1个，Item必须在PLC的Json的内）
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName)
        {
            // Locking on the client object serialises the lookup-based reads and writes. The lock
            // is re-entrant, so ReadValues can call ReadValue(item) while holding it.
            lock (MelsecMcNetClient)
            {
                object val = null;
                // Matches on ItemName alone, so when several equipment entries share a name, the
                // first one in PLCDBItems order is read.
                DBItemGroup item = this.PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    // A missing entry yields a boxed int -1, the same value Read returns when it
                    // catches an error before assigning its result, so the two cases look alike to
                    // a caller.
                    return -1;
                }
                var address = item.ItemAddress;
                var type = item.ItemDataType;

                try
                {
                    // The address is passed as configured, dot suffix included, unlike the
                    // (itemName, equipNum) overload, which cuts it off.
                    val = Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write(string.Concat("Error：", Environment.NewLine, this.PLCName, "读取数据失败", Environment.NewLine, "数据类型：", item.ItemDataType, "，", item.Remark, "(", address, ")：", Environment.NewLine, "错误信息：", ex.Message), PLCName);//写日志
                }

                return val;
            }
        }


        /// <summary>
        /// 读取值根据item
        /// </summary>
        /// <param name="item">item</param>
        /// <returns></returns>
        public virtual object ReadValue(DBItemGroup item)
        {
            lock (MelsecMcNetClient)
            {
                object val = null;
                if (item == null)
                {
                    // A null item gives the same -1 as an unknown name does in the string
                    // overload.
                    return -1;
                }
                var address = item.ItemAddress;
                var type = item.ItemDataType;

                try
                {
                    val = Read(address, type);
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(PLCName).Write(string.Concat("Error：", Environment.NewLine, this.PLCName, "读取数据失败", Environment.NewLine, "数据类型：", item.ItemDataType, "，", item.Remark, "(", address, ")：", Environment.NewLine, "错误信息：", ex.Message), PLCName);//写日志
                }

                return val;
            }
        }
        /// <summary>
        /// 读取PLC中某一设备的所有数据
        /// </summary>
        /// <returns></returns>
        public object ReadValues(string equipNum)
        {
            lock (MelsecMcNetClient)
            {
                Dictionary<String, Object> items = new Dictionary<string, object>();

                // Reads every item configured for one equipment number and serialises the
                // name-to-value map to a JSON string; an unknown equipment number gives "{}".
                List<DBItemGroup> itemList = this.PLCDBItems.Where(x => x.EquipNum == equipNum).ToList();
                for (int i = 0; i < itemList.Count(); i++)
                {

                    // Duplicate ItemNames within one equipment make Dictionary.Add throw.
                    items.Add(itemList[i].ItemName, this.ReadValue(itemList[i]));

                }

                return JsonConvert.SerializeObject(items);
            }
        }
        /// <summary>
        /// 读取PLC中所有设备的一个状态数据，根据item和编号
        /// </summary>
        /// <returns></returns>
        public string ReadValuesByItemName(string itemName)
        {
            lock (MelsecMcNetClient)
            {
                Dictionary<String, Object> items = new Dictionary<string, object>();

                List<DBItemGroup> itemList = this.PLCDBItems.Where(x => x.ItemName == itemName).ToList();
                for (int i = 0; i < itemList.Count(); i++)
                {
                    // Keyed by EquipNum, so two entries with the same ItemName and EquipNum make
                    // Dictionary.Add throw an ArgumentException, which nothing here catches.
                    items.Add(itemList[i].EquipNum, this.ReadValue(itemList[i]));

                }

                return JsonConvert.SerializeObject(items);
            }
        }
        /// <summary>
        /// 根据数据明确的配置ItemName来读取数据，某一台设备集
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName, string equipNum)
        {
            lock (MelsecMcNetClient)
            {
                object val = null;
                // Both ItemName and EquipNum must match, and the first matching entry is used.
                DBItemGroup item = this.PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    // The log write is wrapped so that a logging failure cannot stop the -1
                    // return.
                    try
                    {
                        WriteLog.GetLog(this.PLCName).Write(string.Concat("Info：", Environment.NewLine, this.PLCName, "读取数据", Environment.NewLine, Environment.NewLine, "(", equipNum, ")：未在协议找到编号" + equipNum + "的地址"), PLCName);//写日志
                    }
                    catch
                    {

                    }
                    return -1;

                }

                // Only the text before the first '.' is used, so "D100.3" is read as "D100"; an
                // address without a dot is unchanged.
                var address = item.ItemAddress.Split(".")[0];
                var type = item.ItemDataType;

                try
                {
                    val = Read(address, type);
                }
                catch (Exception ex)
                {
                    //写日志
                    WriteLog.GetLog(this.PLCName).Write(string.Concat("Error：", Environment.NewLine, this.PLCName, "读取数据失败", Environment.NewLine, "数据类型：", item.ItemDataType, "，", item.Remark, "(", address, ")：", Environment.NewLine, "错误信息：", ex.Message), PLCName);
                }

                return val;
            }
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="value"></param>
        /// <returns>返回是否写入成功</returns>
        public virtual bool WriteValue(string itemName, object value)
        {
            lock (MelsecMcNetClient)
            {
                // Starts as a default OperateResult, so isSuccess stays false if Write throws
                // before a result is assigned.
                OperateResult write = new OperateResult();
                bool isSuccess = false;
                string isSuccessStr = "";

                // As in ReadValue(string), only the first entry with this name is written.
                DBItemGroup item = PLCDBItems.Where(x => x.ItemName == itemName).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }

                var address = item.ItemAddress;
                var type = item.ItemDataType;
                try
                {
                    // Write already catches and logs exceptions from the client call itself, so
                    // this catch is only a second guard.
                    write = Write(address, type, value);
                    isSuccess = write.IsSuccess;
                    isSuccessStr = isSuccess ? "成功" : "失败:" + write.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(this.PLCName).Write(string.Concat("Error：", PLCName, "写入数据失败", Environment.NewLine, "数据类型：", item.ItemDataType, Environment.NewLine, item.Remark, "(", address, ")：", Environment.NewLine, "错误信息：", ex.Message), PLCName);//写日志

                }

                // The outcome line is logged whether the write succeeded or not. isSuccessStr
                // stays empty when the write threw, and logging errors are swallowed so the return
                // value still reaches the caller.
                try
                {
                    WriteLog.GetLog(this.PLCName).Write(string.Concat("Info：", this.PLCName, "写入数据", isSuccessStr, Environment.NewLine, "数据类型：", item.ItemDataType, Environment.NewLine, item.Remark, "(", address, ")：", value?.ToString()), PLCName);//写日志
                }
                catch
                {

                }
                return isSuccess;
            }
        }
        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="equipNum"></param>
        /// <param name="value"></param>
        /// <returns>返回是否写入成功</returns>
        public virtual bool WriteValue(string itemName, string equipNum, object value)
        {
            lock (MelsecMcNetClient)
            {
                OperateResult write = new OperateResult();
                bool isSuccess = false;
                string isSuccessStr = "";

                // Same flow as WriteValue(itemName, value), except that the equipment number must
                // match too. The address is passed whole, and Write itself cuts off the dot suffix
                // for string and bool.
                DBItemGroup item = PLCDBItems.Where(x => x.ItemName == itemName && x.EquipNum == equipNum).FirstOrDefault();
                if (item == null)
                {
                    return false;
                }

                var address = item.ItemAddress;
                var type = item.ItemDataType;
                try
                {
                    write = Write(address, type, value);
                    isSuccess = write.IsSuccess;
                    isSuccessStr = isSuccess ? "成功" : "失败:" + write.Message;
                }
                catch (Exception ex)
                {
                    WriteLog.GetLog(this.PLCName).Write(string.Concat("Error：", this.PLCName, "写入数据失败", Environment.NewLine, "数据类型：", item.ItemDataType, Environment.NewLine, item.Remark, "(", address, ")：", Environment.NewLine, "错误信息：", ex.Message), PLCName);//写日志
                }
                try
                {
                    WriteLog.GetLog(this.PLCName).Write(string.Concat("Info：", this.PLCName, "写入数据", isSuccessStr, Environment.NewLine, "数据类型：", item.ItemDataType, Environment.NewLine, item.Remark, "(", address, ")：", value?.ToString()), PLCName);//写日志
                }
                catch
                {

                }
                return isSuccess;
            }
        }

        #endregion


        /// <summary>
        /// PLC写入数组
        /// </summary>
        /// <param name="adress"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public OperateResult WriteArray(string adress, string type, object value)
        {
            // The value must already be an array of the matching element type, since "as" turns
            // any other type into null before it reaches the client.
            var result = new OperateResult();
            try
            {
                // Types other than the four cases fall to default and return the
                // default-constructed result without sending anything.
                switch (type.ToLower())
                {  
                    case "int":
                        result = MelsecMcNetClient.Write(adress, (value as ushort[]));
                        break;
                    case "dint":
                        result = MelsecMcNetClient.Write(adress, (value as int[]));
                        break;
                    case "char":
                        var str = value.ToString();
                        // Bytes come from Encoding.Default, so how many bytes non-ASCII text
                        // produces depends on the runtime's default encoding.
                        byte[] buffer = Encoding.Default.GetBytes(str);
                        result = MelsecMcNetClient.Write(adress, buffer);
                        break;
                    case "bool":
                        result = MelsecMcNetClient.Write(adress, (value as bool[]));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(this.PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);//写日志
            }



            return result;
        }
        //PLC读取数组
        public object ReadArray(string adress, string type, int length)
        {
            // -1 stays the result for "byte", for unknown types and whenever an exception is
            // caught, including a length outside 0..65535, which makes Convert.ToUInt16 throw an
            // OverflowException.
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        var list1 = MelsecMcNetClient.ReadUInt16(adress, Convert.ToUInt16(length));
                        // Content is taken without checking IsSuccess, so a failed read returns
                        // whatever Content the result holds rather than -1.
                        result = list1.Content;
                        break;
                    case "dint":
                        var list2 = MelsecMcNetClient.ReadUInt32(adress, Convert.ToUInt16(length));
                        result = list2.Content;
                        break;
                    case "char":
                        var list3 = MelsecMcNetClient.Read(adress, Convert.ToUInt16(length));
                        // Raw bytes are decoded with Encoding.Default and split into a char array.
                        result = Encoding.Default.GetString(list3.Content).ToCharArray();
                        break;
                    case "bool":
                        var list4 = MelsecMcNetClient.ReadBool(adress, Convert.ToUInt16(length));
                        result = list4.Content;
                        break;
                    case "byte":
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(this.PLCName).Write("Error：" + Environment.NewLine + this.PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);//写日志
            }
            return result;
        }

        /// <summary>
        /// Central typed read that every ReadValue overload goes through. Type names are matched
        /// case-insensitively ("INT" and "int" both work). It never throws: a failure is logged
        /// together with a full stack dump and the boxed int -1 is returned.
        /// </summary>
        public object Read(string adress, string type)
        {
            object result = -1;
            try
            {
                switch (type.ToLower())
                {
                    case "int":
                        // "int" is read unsigned, as Write sends it as UInt16 and ReadArray reads it.
                        var list1 = MelsecMcNetClient.ReadInt16(adress);
                        // Example: a word holding 0xFFFF reads as the short -1, and the unchecked
                        // cast turns it into 65535.
                        result = (ushort)list1.SuccessContent();
                        break;
                    case "dint":
                        var list2 = MelsecMcNetClient.ReadUInt32(adress);
                        result = list2.SuccessContent();
                        break;
                    case "string":
                        // The length 10 is fixed here, whatever the configured item is.
                        var str = MelsecMcNetClient.ReadString(adress, 10);
                        // Strips backslashes, NUL padding and one control character, then trims,
                        // so "AB\0\0" becomes "AB". A null content becomes "".
                        str.Content = str.SuccessContent()?.Replace("\\", "")?.Replace("\0", "")?.Replace("\u0014", "");
                        result = str.Content == null ? "" : str.Content.Trim();
                        
                        break;
                    case "bool":
                        var bol =  MelsecMcNetClient.ReadBool(adress);
                        result = bol.SuccessContent();
                        break;
                    case "float":
                        var flo = MelsecMcNetClient.ReadFloat(adress);
                        result = flo.SuccessContent();
                        break;
                    default:
                        // An unknown type throws into the catch below, so it is logged and -1 is
                        // returned instead of the exception reaching the caller.
                        throw new Exception("未找到该数据类型:"+type);
                }
            }
            catch (Exception ex)
            {
                // Lists every frame of the current call stack by method name, line and file, and
                // appends the list to the log entry. This StackTrace is built without file
                // information, so line numbers print as 0 and file names print empty; the method
                // names still show the call path.
                StackTrace ss = new StackTrace();
                var tt = ss.GetFrames();
                string s ="";
                foreach (var item in tt)
                {
                    s= s+ "方法名:"+item.GetMethod().Name + ",行号:" + item.GetFileLineNumber()+ ",文件名:" + item.GetFileName()+ Environment.NewLine;

                }
                WriteLog.GetLog(this.PLCName).Write("Error：" + Environment.NewLine + this.PLCName + "读取数据失败" + Environment.NewLine + "数据类型：" + type + "，" + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message +","+s, PLCName);//写日志
            }
            // A successful read returns the value boxed as ushort, uint, string, bool or float,
            // depending on the type string.
            return result;
        }

        /// <summary>
        /// Counterpart to Read. It converts the value to ushort for "int" or uint for "dint", and
        /// for string and bool it writes to the address before the first '.'. Failures are logged
        /// and the result is returned, never thrown.
        /// </summary>
        public OperateResult Write(string adress, string type, object value)
        {
            var result = new OperateResult();
            try
            {
                switch (type.ToLower())
                {                    
                    case "int":
                        // Example: 70000 or -1 makes Convert.ToUInt16 throw an OverflowException,
                        // which is caught below, so the default, unsuccessful result is returned.
                        result = MelsecMcNetClient.Write(adress, Convert.ToUInt16(value));
                        break;
                    case "dint":
                        result = MelsecMcNetClient.Write(adress, Convert.ToUInt32(value));
                        break;
                    case "string": //所有字母直接C#转字节法在部分PLC是不支持的，必须要通过DMS向导去显示的字符串转Ascii在去编写，所以那里不通用，必须特写
                        //不能传C#的中文
                        var strAdress = adress.Split('.');
                        // Writes the value's ToString text through the client's string overload; a
                        // null value throws here and is logged.
                        result = MelsecMcNetClient.Write(strAdress[0], value.ToString());
                        break;
                    case "bool":
                        var boolAdress = adress.Split('.');
                        // Convert.ToBoolean accepts bool, numbers (non-zero is true) and the
                        // strings "True" or "False"; anything else throws and is logged.
                        result = MelsecMcNetClient.Write(boolAdress[0], Convert.ToBoolean(value));
                        break;
                    default:
                        throw new Exception("未找到该数据类型:" + type);
                }
            }
            catch (Exception ex)
            {
                WriteLog.GetLog(this.PLCName).Write("Error：" + PLCName + "写入数据失败" + Environment.NewLine + "数据类型：" + type + Environment.NewLine + adress + "：" + Environment.NewLine + "错误信息：" + ex.Message, PLCName);//写日志
            }

            return result;
        }

    }
}
