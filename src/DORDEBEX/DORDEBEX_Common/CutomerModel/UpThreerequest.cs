/*
 * Feeding request body with an equipment number, a batch number and a request value, all as text.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 上料请求
    /// </summary>
    public class UpThreerequest
    {
        public string UpequipNo { get; set; }
        public string UpbatchNo { get; set; }
        public string Uprequest { get; set; }
    }
}
