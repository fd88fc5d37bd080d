/*
 * Static entry points for line inbound work; each hands the PLC client's name and a delegate to
 * the base class's SendTask or TaskCompleted and returns that call's WebResponseContent.
 */
using System;
using DORDEBEX_Common;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using TORVOBEX.Jobs;

namespace TORVOBEX
{
    public class LineInboundExecutor: SchedulerExecuteBase
    {
        public static WebResponseContent SendLineInboundTask(WCSClient.PLCClient client)
        {
            WebResponseContent Response = new WebResponseContent();

            // A null client throws NullReferenceException here, before SendTask is reached.
            return SendTask(client.PLCName, () =>
            {
                throw new Exception();
            });
        }

        public static WebResponseContent LineInboundTaskCompleted(WCSClient.PLCClient client)
        {
            WebResponseContent Response = new WebResponseContent();

            return TaskCompleted(client.PLCName, () =>
            {
                throw new Exception();
            });
        }

    }
}
