namespace DORDEBEX_Entity.DomainModels
{
    /// <summary>
    /// 任务号：每种编号 (taskno) 一行
    /// </summary>
    public class dt_task_number
    {
        public int id { get; set; }
        public int taskno { get; set; }
        /// <summary>
        /// 当前序号
        /// </summary>
        public int tasknum { get; set; }
        /// <summary>
        /// 缓存的条码列表，以 ";" 结尾
        /// </summary>
        public string numtype { get; set; }
    }
}
