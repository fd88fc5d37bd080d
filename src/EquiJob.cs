/*
 * Quartz job whose Run steps through a fixed sequence of EquipmentExecutor calls on the calling
 * thread, with DisallowConcurrentExecution keeping runs of the same job from overlapping. Many
 * calls sit inside a lock on one of three static objects shared by every EquiJob instance, while
 * the rest run unlocked. Run has no catch of its own: a throw ends the run at the failing step,
 * and Execute swallows it, so the later steps wait for the next firing.
 */
using Quartz;
using System;
using System.Threading.Tasks;
using TORVOBEX.Jobs;

namespace TORVOBEX
{
    [DisallowConcurrentExecution]
    public class EquiJob : JobBase, IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            try
            {
                ExecuteJob(context, () => Run(context));
            }
            catch (Exception)
            {
            }

            return Task.FromResult(string.Empty);
        }
        /// <summary>
        /// Lock object for Z_ZZLJ_Task and ZF_WLX_DownTask; being static, it is one object across
        /// all instances and threads.
        /// </summary>
        public static object request = new object();
        /// <summary>
        /// Zrequest and Frequest are public and static, so the exclusion reaches any code that
        /// locks the same objects.
        /// </summary>
        public static object Zrequest = new object();
        public static object Frequest = new object();
        /// <summary>
        /// A lock statement releases its object even when the step inside throws, so a failed step
        /// leaves no lock held for later runs.
        /// </summary>
        public string Run(IJobExecutionContext context)
        {
            // Each F step runs under Frequest and each Z step under Zrequest, so work on the same
            // side never interleaves with other holders of that lock.
            // PDA组盘记录
            lock (Frequest)
            {
                EquipmentExecutor.CBJtask();
            }
            lock (Zrequest)
            {
                EquipmentExecutor.Z_CBJtask();
            }
            lock (Frequest)
            {
                //执行出入库的地面任务
                EquipmentExecutor.F_InOut_Djjk();
            }
            // This block and the next Zrequest block take the lock separately, so another holder
            // of Zrequest can run between ZF_InOut_Djjk and Z_TBSB_UpTask.
            lock (Zrequest)
            {
                //执行出入库的层任务
                EquipmentExecutor.ZF_InOut_Djjk();
            }        
            //堆垛机的提升机入库任务
            lock (Zrequest)
            {
                EquipmentExecutor.Z_TBSB_UpTask();
            }
            lock (Frequest)
            {
                EquipmentExecutor.TBSB_UpTask();
            }
            //堆垛机的共亿科技上的入库任务
            lock (Zrequest)
            {
                EquipmentExecutor.Z_GYSB_UpTask();
            }
            //共辉科技的入库任务
            lock (Frequest)
            {
                EquipmentExecutor.F_GYSB_UpTask();
            }
            //堆垛机的犯区上滑的入库任务
            lock (Zrequest)
            {
                EquipmentExecutor.Z_FQSB_UpTask();
            }
            //犯区上滑的任务
            lock (Frequest)
            {
                EquipmentExecutor.F_FQSB_UpTask();
            }
            //堆垛机的货空的任务
            EquipmentExecutor.Z_HKSB_UpTask();

            //堆垛机的提升机的出库的任务
            EquipmentExecutor.Z_TBSB_DownTask();
            // From here up to GMHKSB_UpTask, calls run with no lock, apart from the two request
            // blocks.
            EquipmentExecutor.F_TBSB_DownTask();
            //堆垛机的共亿科技的出库任务
            EquipmentExecutor.Z_GYSB_DownTask();
            //堆垛机的犯区下滑的任务
            EquipmentExecutor.Z_FQSB_DownTask();
            // 清洗机下料
            EquipmentExecutor.Z_QXSB_DownTask();
          

            //犯区下滑的任务
            EquipmentExecutor.F_FQSB_DownTask();
            //共亿科技的出库任务
            EquipmentExecutor.F_GYSB_DownTask();
            EquipmentExecutor.F_QXSB_DownTask();
            //堆垛机的通知接驳台的任务
            EquipmentExecutor.Z_TSJ_DownTask();       
            //堆垛机的顺入分出的任务
            EquipmentExecutor.ZF_XJJK_DownTask();
            // 空托盘下线
            EquipmentExecutor.ZF_KPHLX_DownTask();
            //堆垛机的最终离开的任务
            lock (request)
            {
                // The request lock is likewise dropped between Z_ZZLJ_Task and ZF_WLX_DownTask.
                EquipmentExecutor.Z_ZZLJ_Task();
            }
            lock (request)
            {
                EquipmentExecutor.ZF_WLX_DownTask();
            }
            // 十六层上的任务
            EquipmentExecutor.JRSB_UpTask();
            // 换层绑定
            EquipmentExecutor.JROutBind();
            // 盖膜换空的任务
            EquipmentExecutor.GMHKSB_UpTask();
            // 清洗机上料: last, so that a throw there skips no other step
            lock (Zrequest)
            {
                EquipmentExecutor.Z_QXSB_UpTask();
            }
            lock (Frequest)
            {
                EquipmentExecutor.F_QXSB_UpTask();
            }
            return "";
        }
    }
}
