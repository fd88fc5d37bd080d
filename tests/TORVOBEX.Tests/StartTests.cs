/*
 * Checks that a fresh WcsHost comes up with its SQLite schema and dispatch view in place, and that
 * the repository's transaction helper keeps a row only when its body returns OK.
 */
using System;
using System.Linq;
using DORDEBEX_Core.BaseProvider;
using DORDEBEX_Core.EFDbContext;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.Repositories;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace TORVOBEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void HostComesUpWithSchemaAndDispatchView()
        {
            using var host = new WcsHost();
            // Before StartService the state check fails with the closed message.
            var state = host.Post<WebResponseContent>("/api/WCS/CheckServerState");
            Assert.False(state.Status);
            Assert.Equal("服务已关闭", state.Message);

            host.Add(new dt_equipmentinfo { equipment_name = "正极1号AGV", equipment_type = "AGV", equipment_state = "Normal", job_classname = "TORVOBEX.AGVJob", job_assemblyname = "TORVOBEX" });
            // The dispatch view maps equipment name, type and class to JobName, JobGroup and
            // ClassName.
            var job = VV_DispatchRepository.Instance.FindJobOptions(x => true).Single();
            Assert.Equal(("正极1号AGV", "AGV", "TORVOBEX.AGVJob"), (job.JobName, job.JobGroup, job.ClassName));
            // The AGV task table exists and starts empty.
            Assert.Equal(0, new VOLContext().Set<dt_agvtask>().Count());
        }

        [Fact]
        public void TransactionCommitsOnOkAndRollsBackOnErrorOrException()
        {
            using var host = new WcsHost();
            var repository = new base_ware_locationRepository(new VOLContext());
            // Each Save adds one row, saved at once inside the transaction, then returns whatever
            // the given function yields.
            WebResponseContent Save(string code, Func<WebResponseContent> result) => repository.DbContextBeginTransaction(() =>
            {
                repository.Add(new base_ware_location { upper_code = code }, true);
                return result();
            });

            Assert.True(Save("ok", () => WebResponseContent.Instance.OK()).Status);
            Assert.False(Save("error", () => WebResponseContent.Instance.Error("失败")).Status);
            // A throw inside the body comes back as an error response carrying the exception's
            // message, not as an exception.
            var thrown = Save("thrown", () => throw new InvalidOperationException("异常"));

            Assert.Equal("异常", thrown.Message);
            // A separate repository instance reads the database, so only committed rows show; the
            // error and thrown rows were rolled back.
            Assert.Equal(new[] { "ok" }, base_ware_locationRepository.Instance.Find(x => true).Select(x => x.upper_code));
        }
    }
}
