/*
 * Request body for station status, keyed by a PLC description string.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 工位状态请求
    /// </summary>
    public class LocationworkRequest
    {
        public string PLCDescroption { get; set; }
    }
}
