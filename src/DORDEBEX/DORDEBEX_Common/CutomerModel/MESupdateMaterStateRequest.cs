/*
 * Request body that sets the status of the material with one barcode at a device.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// MES更新物料状态请求
    /// </summary>
    public class MESupdateMaterStateRequest
    {
        public string Devid { get; set; }
        public string BarCode { get; set; }
        public string MaterialStatus { get; set; }
    }
}
