/*
 * Entity for a winding outbound binding: an integer key, task and device ids, a barcode plus a
 * barcodes value held in one text column, the material type and a count.
 */
using System.ComponentModel.DataAnnotations;

namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 卷绕出库绑定
    /// </summary>
    public class JROutBind
    {
        [Key]
        public int id { get; set; }
        public string taskid { get; set; }
        public string Devid { get; set; }
        public string barcode { get; set; }
        public string barcodes { get; set; }
        public string materialtype { get; set; }
        public int sum { get; set; }
    }
}
