/*
 * Request body that carries the task id for an abnormal-state query.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 异常查询请求
    /// </summary>
    public class AbnormalId
    {
        public string taskId { get; set; }
    }
}
