/*
 * Request body for binding material to a device: task and device ids, a cache device, one barcode
 * or a list of barcodes, material type, status and a count.
 */
using System.Collections.Generic;

namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 物料绑定请求
    /// </summary>
    public class MEStockMaterBindRequest
    {
        public string TaskID { get; set; }
        public string Devid { get; set; }
        public string CacheDevid { get; set; }
        public string BarCode { get; set; }
        public List<string> BarCodes { get; set; }
        public string MaterialType { get; set; }
        public string MaterialStatus { get; set; }
        public int sum { get; set; }
    }
}
