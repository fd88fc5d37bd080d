/*
 * MES reply: a code, a message, and the barcode and material type sent back with it.
 */
namespace DORDEBEX_Services
{
    /// <summary>
    /// MES返回：Code 0 成功
    /// </summary>
    public class MESback
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
    }
}
