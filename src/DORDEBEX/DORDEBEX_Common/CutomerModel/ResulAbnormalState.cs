/*
 * Abnormal-state reply, made of a numeric code and a message text.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 异常状态
    /// </summary>
    public class ResulAbnormalState
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}
