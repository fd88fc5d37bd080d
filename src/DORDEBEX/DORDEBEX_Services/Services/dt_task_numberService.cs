/*
 * Hands out task numbers made of the current date as yyyyMMdd and a per-taskno counter. The
 * counter lives in the matching dt_task_number row: it is found or created, incremented, saved,
 * then formatted. The constructor ignores its repository, so the caller passes one into each call.
 */
using System;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;

namespace DORDEBEX_Services.Services
{
    /// <summary>
    /// 任务号：dt_task_number 中按日期递增的序号
    /// </summary>
    public class dt_task_numberService
    {
        private static readonly object _lock = new object();
        public dt_task_numberService(Idt_task_numberRepository repository) { }

        /// <summary>
        /// 取 taskno 为 type 的下一个任务号：日期 + 四位序号
        /// </summary>
        public string GetTaskNumber(Idt_task_numberRepository repository, int type)
        {
            // The static lock serializes callers within this process only, so two calls for one
            // type cannot both read the same counter before either saves it.
            lock (_lock)
            {
                dt_task_number number = repository.FindFirst(x => x.taskno == type);
                if (number == null)
                {
                    number = new dt_task_number { taskno = type, numtype = "" };
                    repository.Add(number, true);
                }
                number.tasknum++;
                repository.Update(number, true);
                // The counter is never reset by date here, and D4 only pads: 41 becomes 42 and
                // gives the date followed by 0042, while from 10000 on the suffix has five digits.
                return DateTime.Now.ToString("yyyyMMdd") + number.tasknum.ToString("D4");
            }
        }
    }
}
