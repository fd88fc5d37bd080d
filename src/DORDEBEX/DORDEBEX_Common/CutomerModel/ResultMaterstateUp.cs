/*
 * Reply to a material-state update, with code, message, barcode and material type; it has the same
 * four fields as MESback.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 返回MES的结果：Code 0 成功
    /// </summary>
    public class ResultMaterstateUp
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string BarCode { get; set; }
        public string MaterialType { get; set; }
    }
}
