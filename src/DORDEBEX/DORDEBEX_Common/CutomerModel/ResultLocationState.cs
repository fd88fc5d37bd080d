/*
 * Location status reply: a device id with the barcode, type and status of its material.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 货位状态
    /// </summary>
    public class ResultLocationState
    {
        public string Devid { get; set; }
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
        public string MaterialStatus { get; set; }
    }
}
