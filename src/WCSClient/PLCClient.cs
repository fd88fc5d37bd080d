/*
 * Builds one controller connection from a header record and its detail rows, then forwards
 * connect, disconnect, read and write calls to whichever vendor client the header's type string
 * selected. The constructor loads the detail rows whose head id matches the header, turns each row
 * into a DBItemGroup signal item, hands that list to the vendor client it creates, and separately
 * collects the distinct device numbers. Every later method switches on the same PLCType string.
 * That string must therefore be one of the exact labels the constructor knows; otherwise no vendor
 * client exists and the forwarding methods return an empty string, null or false. IsConnected only
 * changes when Connect or Disconnect runs.
 */
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Siemens;
using System;
using System.Collections.Generic;
using System.Linq;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.Repositories;
using TORVOBEX.WCSClient.Delta;
using TORVOBEX.WCSClient.Melsec;
using TORVOBEX.WCSClient.Omron;
using TORVOBEX.WCSClient.Siemens;
using DORDEBEX_Core.Extensions;

namespace TORVOBEX.WCSClient
{
    /// <summary>
    /// One signal item of a controller, built from one detail row. Every text field is trimmed when
    /// it is built. The vendor clients receive these items as their PLCDBItems list and look values
    /// up by item name or by equipment number.
    /// </summary>
    public class DBItemGroup
    {
        /// <summary>
        /// 物料名称
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// 物料地址
        /// </summary>
        public string ItemAddress { get; set; }
        /// <summary>
        /// 物料数据类型
        /// </summary>
        public string ItemDataType { get; set; }
        /// <summary>
        /// 物料操作类型
        /// </summary>
        public string ItemOperatorType { get; set; }
        /// <summary>
        /// 设备号
        /// </summary>
        public string EquipNum { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Remark { get; set; }
    }

    /// <summary>
    /// 信号项所属的设备
    /// </summary>
    public class PLCDevice
    {
        /// <summary>
        /// Device number taken from the detail rows, trimmed. The constructor builds one instance
        /// per distinct value.
        /// </summary>
        public string DeviceCode { get; set; }
    }

    /// <summary>
    /// Wraps one controller connection and routes each call to the vendor client chosen by PLCType.
    /// </summary>
    public class PLCClient
    {
        /// <summary>
        /// The constructor does not set this; the vendor client gets its own name from the header
        /// record.
        /// </summary>
        public string PLCName { get; set; }

        /// <summary>
        /// Holds the exact label given to the constructor. Connect, Disconnect and every read and
        /// write switch on it, so it decides which vendor property is used. It is matched
        /// case-sensitively.
        /// </summary>
        public string PLCType { get; set; }

        /// <summary>
        /// Created only when PLCType is "SiemensPLCClient"; otherwise it stays null. The same holds
        /// for each vendor property below: at most one of them is created, the one whose case
        /// matched.
        /// </summary>
        public SiemensPLCClient SiemensPLCClient { get; set; }

        /// <summary>
        /// Created for the "OmronPLCClient" label. Its item addresses are built as block and value
        /// joined by a dot.
        /// </summary>
        public OmronPLCClient OmronPLCClient { get; set; }
        /// <summary>
        /// Created for the "OmronCIPPLCClient" label. It is the only client whose item addresses
        /// use the block column alone, with no "." and value part.
        /// </summary>
        public OmronCIPPLCClient OmronCIPPLCClient { get; set; }

        /// <summary>
        /// Created for the label spelled "MecselPLCClient", as the switches spell it.
        /// </summary>
        public MelsecPLCClient MelsecPLCClient { get; set; }
        /// <summary>
        /// Created for "MecselPLCClient5010". The 5011 and 5002 properties below follow the same
        /// pattern with their own labels.
        /// </summary>
        public MelsecPLCClient5010 MelsecPLCClient5010 { get; set; }
        public MelsecPLCClient5011 MelsecPLCClient5011 { get; set; }
        public MelsecPLCClient5002 MelsecPLCClient5002 { get; set; }


        /// <summary>
        /// Created for the "DeltaPLCClient" label.
        /// </summary>
        public DeltaPLCClient DeltaPLCClient { get; set; }

        /// <summary>
        /// The constructor does not set this; none of the shown methods read it.
        /// </summary>
        public string EquipType { get; set; }

        public string PLCDescroption { get; set; }

        /// <summary>
        /// The constructor does not set this; none of the shown methods read it.
        /// </summary>
        public string PLCDownLoc { get; set; }

        /// <summary>
        /// Copied from the vendor client right after Connect or Disconnect, so it reflects the
        /// state at that call, not a live check. For an unknown PLCType it keeps its previous
        /// value, which is false on a new instance.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 本PLC信号项所属的设备
        /// </summary>
        public List<PLCDevice> MyDevices { get; set; }

        /// <summary>
        /// Selects and builds a single vendor client from the type label and the header record,
        /// then fills MyDevices. Each case queries the detail repository for rows whose head id
        /// equals the header's id, then copies the header's IP, name and remark into the client.
        /// The rows become DBItemGroup items. Only the operator type column is read with a
        /// null-conditional, so it may be null in a row; the other columns are trimmed directly. An
        /// unrecognized label creates no vendor client, but MyDevices is still filled.
        /// </summary>
        public PLCClient(string type, dt_plcinfohead plcinfohead)
        {
            // Stored before the switch so the forwarding methods can later route on the same label
            // the constructor used here.
            this.PLCType = type;
            switch (type)
            {
                // The Siemens client is always created for the S1200 model; no other Siemens model
                // is chosen here. Address example: block "DB100" and value "0.1" (after trimming)
                // give ItemAddress "DB100.0.1".
                case "SiemensPLCClient":
                    SiemensPLCClient = new SiemensPLCClient(SiemensPLCS.S1200)
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim()+"."+x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark=x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                // Same mapping as the Siemens case, without a model argument. The address is again
                // block + "." + value.
                case "OmronPLCClient":
                    OmronPLCClient = new OmronPLCClient()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim() + "." + x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                // The label is spelled "MecselPLCClient" here and in every switch except one case
                // of the three-argument WriteValue. A header must use this spelling to get a
                // MelsecPLCClient.
                case "MecselPLCClient":
                    MelsecPLCClient = new MelsecPLCClient()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim() + "." + x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                // Delta uses the same row mapping and the same dotted address as the cases above.
                case "DeltaPLCClient":
                    DeltaPLCClient = new DeltaPLCClient()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim() + "." + x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                // Each numbered Melsec variant has its own label and class, but the row mapping is
                // the same as the plain Melsec case.
                case "MecselPLCClient5010":
                    MelsecPLCClient5010 = new MelsecPLCClient5010()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim() + "." + x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                case "MecselPLCClient5011":
                    MelsecPLCClient5011 = new MelsecPLCClient5011()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim() + "." + x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                case "MecselPLCClient5002":
                    MelsecPLCClient5002 = new MelsecPLCClient5002()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim() + "." + x.plcdetail_value.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                // Unlike every other case, ItemAddress is the trimmed block column alone. For
                // block "Tag_A" and value "5", the address is "Tag_A", not "Tag_A.5"; the value
                // column is ignored for this client.
                case "OmronCIPPLCClient":
                    OmronCIPPLCClient = new OmronCIPPLCClient()
                    {
                        PLCIPAddress = plcinfohead.plcinfo_ip,
                        PLCName = plcinfohead.plcinfo_name,
                        PLCDescroption = plcinfohead.plcinfo_remark,
                        PLCDBItems = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id).Select(x => new DBItemGroup()
                        {
                            ItemAddress = x.plcdetail_db.Trim(),
                            ItemDataType = x.plcdetail_valtype.Trim(),
                            ItemName = x.plcdetail_name.Trim(),
                            ItemOperatorType = x.plcdetail_opratortype?.Trim(),
                            EquipNum = x.plcdetail_number.Trim(),
                            Remark = x.plcdetail_remark.Trim()
                        }).ToList(),
                    };
                    break;
                // Unknown label: every vendor property stays null. The later switches reach their
                // default branches and the calls return an empty string, null or false.
                default:
                    break;
            }
            // Runs a second repository query for the same head id and keeps each distinct trimmed
            // device number. For rows numbered "E1 ", "E1" and "E2", trimming gives "E1", "E1",
            // "E2", and Distinct leaves two devices, "E1" and "E2". The comparison is ordinal and
            // case-sensitive, so "e1" and "E1" would become separate devices.
            MyDevices = dt_plcinfodetailRepository.Instance.Find(x => x.plcdetail_headid == plcinfohead.plcinfo_id)
                .Select(x => x.plcdetail_number.Trim()).Distinct().Select(x => new PLCDevice { DeviceCode = x }).ToList();
        }

        /// <summary>
        /// PLC连接
        /// </summary>
        /// <returns></returns>
        public string Connect()
        {
            // Starts as an empty string, so an unknown PLCType returns "" and leaves IsConnected
            // unchanged. For known types the message is whatever the vendor client's Connect
            // returns.
            string connectMsg = "";
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    connectMsg = SiemensPLCClient.Connect();
                    // Connect's message alone does not tell the caller the outcome in a form this
                    // class keeps, so the vendor's IsConnected flag is copied here. Each case
                    // below does the same right after its call.
                    IsConnected = SiemensPLCClient.IsConnected;
                    break;
                case "OmronPLCClient":
                    connectMsg = OmronPLCClient.Connect();
                    IsConnected = OmronPLCClient.IsConnected;
                    break;
                case "MecselPLCClient":
                    connectMsg = MelsecPLCClient.Connect();
                    IsConnected = MelsecPLCClient.IsConnected;
                    break;
                case "DeltaPLCClient":
                    connectMsg = DeltaPLCClient.Connect();
                    IsConnected = DeltaPLCClient.IsConnected;
                    break;
                case "MecselPLCClient5010":
                    connectMsg = MelsecPLCClient5010.Connect();
                    IsConnected = MelsecPLCClient5010.IsConnected;
                    break;
                case "MecselPLCClient5011":
                    connectMsg = MelsecPLCClient5011.Connect();
                    IsConnected = MelsecPLCClient5011.IsConnected;
                    break;
                case "MecselPLCClient5002":
                    connectMsg = MelsecPLCClient5002.Connect();
                    IsConnected = MelsecPLCClient5002.IsConnected;
                    break;
                case "OmronCIPPLCClient":
                    connectMsg = OmronCIPPLCClient.Connect();
                    IsConnected = OmronCIPPLCClient.IsConnected;
                    break;
                // No vendor client exists for an unrecognized label, so nothing is attempted.
                default:
                    break;
            }
            return connectMsg;
        }

        /// <summary>
        /// PLC断开连接
        /// </summary>
        public void Disconnect()
        {
            // Mirrors Connect: each case calls the vendor client's Disconnect, then copies its
            // IsConnected flag. An unknown label does nothing and leaves the flag as it was.
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    SiemensPLCClient.Disconnect();
                    IsConnected = SiemensPLCClient.IsConnected;
                    break;
                case "OmronPLCClient":
                    OmronPLCClient.Disconnect();
                    IsConnected = OmronPLCClient.IsConnected;
                    break;
                case "MecselPLCClient":
                    MelsecPLCClient.Disconnect();
                    IsConnected = MelsecPLCClient.IsConnected;
                    break;
                case "DeltaPLCClient":
                    DeltaPLCClient.Disconnect();
                    IsConnected = DeltaPLCClient.IsConnected;
                    break;
                case "MecselPLCClient5010":
                    MelsecPLCClient5010.Disconnect();
                    IsConnected = MelsecPLCClient5010.IsConnected;
                    break;
                case "MecselPLCClient5011":
                    MelsecPLCClient5011.Disconnect();
                    IsConnected = MelsecPLCClient5011.IsConnected;
                    break;
                case "MecselPLCClient5002":
                    MelsecPLCClient5002.Disconnect();
                    IsConnected = MelsecPLCClient5002.IsConnected;
                    break;
                case "OmronCIPPLCClient":
                    OmronCIPPLCClient.Disconnect();
                    IsConnected = OmronCIPPLCClient.IsConnected;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 读取单个值
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName)
        {
            // Looks up one signal by item name through the selected vendor client. The vendor
            // client's result is passed back unchanged. For an unknown PLCType the result stays
            // null, so null alone cannot tell a missing client apart from a null read.
            object result = null;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.ReadValue(itemName);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.ReadValue(itemName);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.ReadValue(itemName);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.ReadValue(itemName);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.ReadValue(itemName);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.ReadValue(itemName);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.ReadValue(itemName);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.ReadValue(itemName);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 扫描枪
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public virtual object ReadBarcodeValue(string itemName)
        {
            // Only Siemens has a dedicated barcode read. Omron and plain Melsec use their ordinary
            // ReadValue. Every other label, including an unknown one, falls to the default branch.
            object result = null;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.ReadBarcodeValue(itemName);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.ReadValue(itemName);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.ReadValue(itemName);
                    break;
                default:
                    // Calls this class's ReadValue(string), which is virtual. A subclass override
                    // is used here, and for an unknown label the result is null.
                    result = ReadValue(itemName);
                    break;
            }
            return result;
        }
        /// <summary>
        /// 读取单个值
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public virtual object ReadValue(DBItemGroup item)
        {
            // Same routing as ReadValue(string), but it passes an already built DBItemGroup, such
            // as one from the PLCDBItems list, to the vendor client instead of a name. For an
            // unknown label the result is null.
            object result = null;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.ReadValue(item);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.ReadValue(item);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.ReadValue(item);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.ReadValue(item);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.ReadValue(item);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.ReadValue(item);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.ReadValue(item);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.ReadValue(item);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 通过设备号批量读取
        /// </summary>
        /// <param name="equipNum"></param>
        /// <returns></returns>
        public object ReadValues(string equipNum)
        {
            // Batch read of all signals that share one equipment number, matching the EquipNum of
            // the items built in the constructor. The vendor's result is returned as an object
            // without conversion, and it is null for an unknown label.
            object result = null;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.ReadValues(equipNum);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.ReadValues(equipNum);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.ReadValues(equipNum);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.ReadValues(equipNum);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.ReadValues(equipNum);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.ReadValues(equipNum);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.ReadValues(equipNum);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.ReadValues(equipNum);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// 通过ItemName批量读取
        /// </summary>
        /// <param name="itemName"></param>
        /// <returns></returns>
        public string ReadValuesByItemName(string itemName)
        {
            // The vendor client returns the values as JSON text keyed by equipment number.
            object result = null;
            // Batch read of the item with this name across the equipment that defines it. The
            // result is held as object until the final cast.
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.ReadValuesByItemName(itemName);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.ReadValuesByItemName(itemName);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.ReadValuesByItemName(itemName);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.ReadValuesByItemName(itemName);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.ReadValuesByItemName(itemName);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.ReadValuesByItemName(itemName);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.ReadValuesByItemName(itemName);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.ReadValuesByItemName(itemName);
                    break;
                default:
                    break;
            }
            // A null result casts to null, so an unknown label returns null. A non-null result
            // must be a string at run time, or this cast throws InvalidCastException.
            return (string)result;
        }

        /// <summary>
        /// 读取单个值
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="equipNum"></param>
        /// <returns></returns>
        public virtual object ReadValue(string itemName, string equipNum)
        {
            // Reads a single item by name within one device: the pair of item name and equipment
            // number picks the item when the same name exists for several devices. For an unknown
            // label the result is null.
            object result = null;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.ReadValue(itemName, equipNum);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.ReadValue(itemName, equipNum);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.ReadValue(itemName, equipNum);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.ReadValue(itemName, equipNum);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.ReadValue(itemName, equipNum);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.ReadValue(itemName, equipNum);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.ReadValue(itemName, equipNum);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.ReadValue(itemName, equipNum);
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// PLC写入数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, Object value)
        {
            // Writes a value to the item with this name through the selected vendor client and
            // returns that client's success flag. For an unknown label the method returns false
            // without writing anything.
            bool result = false;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.WriteValue(itemName, value);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.WriteValue(itemName, value);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.WriteValue(itemName, value);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.WriteValue(itemName, value);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.WriteValue(itemName, value);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.WriteValue(itemName, value);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.WriteValue(itemName, value);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.WriteValue(itemName, value);
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// PLC写入数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool WriteBarcodeValue(string itemName, Object value)
        {
            // As with reads, only Siemens has a separate barcode write. The other vendors fall
            // back to their ordinary WriteValue.
            bool result = false;
            // The three explicit cases run before the default, so the Omron and plain Melsec
            // writes never pass through this class's virtual WriteValue.
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.WriteBarcodeValue(itemName, value);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.WriteValue(itemName, value);
                    break;
                case "MecselPLCClient":
                    result = MelsecPLCClient.WriteValue(itemName, value);
                    break;
                default:
                    // Calls the virtual WriteValue(string, object) on this instance, so a subclass
                    // override takes effect here. For an unknown label the result is false.
                    result = WriteValue(itemName, value);
                    break;
            }
            return result;
        }
        /// <summary>
        /// PLC写入数据
        /// </summary>
        /// <param name="itemName"></param>
        /// <param name="equipNum"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool WriteValue(string itemName, string equipNum, Object value)
        {
            // Writes to the item identified by item name and equipment number, and returns the
            // vendor client's success flag, or false for an unknown label. The case order here
            // differs from the other switches, but each label still maps to its own client.
            bool result = false;
            switch (PLCType)
            {
                case "SiemensPLCClient":
                    result = SiemensPLCClient.WriteValue(itemName, equipNum, value);
                    break;
                case "OmronPLCClient":
                    result = OmronPLCClient.WriteValue(itemName, equipNum, value);
                    break;
                // This label uses the "Melsec" spelling, while the constructor only builds a
                // Melsec client for "MecselPLCClient". Both labels in this switch route to the
                // same MelsecPLCClient property.
                case "MelsecPLCClient":
                    result = MelsecPLCClient.WriteValue(itemName, equipNum, value);
                    break;
                case "MecselPLCClient5010":
                    result = MelsecPLCClient5010.WriteValue(itemName, equipNum, value);
                    break;
                // The "MecselPLCClient" spelling set by the constructor is handled here, so a
                // client built with that label writes through MelsecPLCClient.
                case "MecselPLCClient":
                    result = MelsecPLCClient.WriteValue(itemName, equipNum, value);
                    break;
                case "DeltaPLCClient":
                    result = DeltaPLCClient.WriteValue(itemName, equipNum, value);
                    break;
                case "MecselPLCClient5011":
                    result = MelsecPLCClient5011.WriteValue(itemName, equipNum, value);
                    break;
                case "MecselPLCClient5002":
                    result = MelsecPLCClient5002.WriteValue(itemName, equipNum, value);
                    break;
                case "OmronCIPPLCClient":
                    result = OmronCIPPLCClient.WriteValue(itemName, equipNum, value);
                    break;
                // An unknown label keeps the initial false.
                default:
                    break;
            }
            return result;
        }
    }
}
