/*
 * One material entry, a barcode and a type, sent in a list by BakingFeedingBinding.
 */
namespace DORDEBEX_Services
{
    /// <summary>
    /// 烘烤物料
    /// </summary>
    public class BakingClass
    {
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
    }
}
