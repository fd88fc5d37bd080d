/*
 * Request body that names the task id of the task to delete.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 删除任务请求
    /// </summary>
    public class MESDeleteRequest
    {
        public string taskid { get; set; }
    }
}
