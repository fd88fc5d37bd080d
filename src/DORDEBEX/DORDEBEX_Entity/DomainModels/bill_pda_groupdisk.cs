/*
 * PDA grouping entity: an integer key, device id, barcode, material type and status, two remarks
 * and an integer ishandle flag.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// PDA组盘记录
    /// </summary>
    public class bill_pda_groupdisk
    {
        [Key]
        public int id { get; set; }
        public string Devid { get; set; }
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
        public string MaterialStatus { get; set; }
        public string Remark2 { get; set; }
        public string Remark3 { get; set; }
        public int ishandle { get; set; }
    }
}
