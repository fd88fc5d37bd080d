/*
 * Drives the scheduling service end to end through WcsHost. Helpers build equipment jobs, Siemens
 * PLC heads, their items, and pause requests. The first test starts a MES app on a free port,
 * hands its URL to the host, starts the service and waits for AGVJob to write a pending task into
 * the AGV's task block. It then toggles pause, runs a job at once and closes the service. The
 * second test checks what StartService and PauseOrResumeJob answer when configuration is missing.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DORDEBEX_Common.CutomerModel;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.Repositories;
using MesServer;
using Xunit;

namespace TORVOBEX.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Trigger type 1 with a one-second interval; the begin and end times place now inside the
        /// job's window.
        /// </summary>
        private static dt_equipmentinfo Job(string name, string type, string className) => new dt_equipmentinfo
        {
            equipment_name = name, equipment_type = type, equipment_state = "Normal", job_assemblyname = "TORVOBEX", job_classname = className,
            job_triggertype = 1, job_intervalsecond = 1, job_begintime = DateTime.Now.AddDays(-1), job_endtime = DateTime.Now.AddDays(1)
        };

        /// <summary>
        /// plcinfo_id is set by hand so Item rows can name their head before anything is saved; the
        /// remark repeats the name.
        /// </summary>
        private static dt_plcinfohead Plc(int id, string name, string ip) => new dt_plcinfohead
        {
            plcinfo_id = id, plcinfo_name = name, plcinfo_type = "SiemensPLCClient", plcinfo_ip = ip, plcinfo_remark = name, plcinfo_down = ""
        };

        /// <summary>
        /// The address splits at the first dot only: "DB1001.0.1" gives db DB1001 and value "0.1",
        /// and "DB1001.12" gives DB1001 and "12".
        /// </summary>
        private static dt_plcinfodetail Item(int head, string name, string address, string type) => new dt_plcinfodetail
        {
            plcdetail_headid = head, plcdetail_name = name, plcdetail_db = address.Split('.', 2)[0], plcdetail_value = address.Split('.', 2)[1],
            plcdetail_valtype = type, plcdetail_number = "AGV", plcdetail_remark = "", plcdetail_opratortype = ""
        };

        /// <summary>
        /// equipStatus carries the equipment's current state, which PauseOrResumeJob flips, as the
        /// Normal-then-Stop calls below show.
        /// </summary>
        private static SaveModel Pause(string equipNum, string equipStatus) => new SaveModel
        {
            MainData = new() { ["equipNum"] = equipNum, ["equipStatus"] = equipStatus }
        };

        [Fact]
        public async Task ServiceRunsScheduledJobsAndAnswersControlCalls()
        {
            // Port 0 lets the OS choose a free port; mes.Urls then holds the bound address passed
            // to WcsHost as MES:Url.
            var mes = MesApp.Build("--urls", "http://127.0.4.1:0");
            await mes.StartAsync();
            using var host = new WcsHost(mes.Urls.Single());
            var agv = host.StartPlc("127.0.4.2:102");
            host.Add(Plc(1, "正极1号AGV", "127.0.4.2"), Plc(2, "负极1号AGV", "127.0.4.3"),
                Item(1, "IsTestRequest", "DB1001.0.0", "bool"), Item(1, "IsRequest", "DB1001.0.1", "bool"),
                Item(1, "IsTaskComplete", "DB1001.0.2", "bool"), Item(1, "IsStop", "DB1001.0.3", "bool"), Item(1, "TaskTarget", "DB1001.12", "string"),
                Job("正极1号AGV", "AGV", "TORVOBEX.AGVJob"), Job("负极1号AGV", "AGV", "TORVOBEX.AGVJob"),
                new dt_agvtask { agv_id = Guid.NewGuid(), agv_tasknum = "KH-0001", agv_code = "正极1号AGV", agv_taskstate = "NoStart", agv_tasktype = "AGVFORK", agv_fromaddress = "A", agv_toaddress = "B", agv_createtime = DateTime.Now });

            Assert.True(host.Post<WebResponseContent>("/api/WCS/StartService").Status);
            Assert.False(string.IsNullOrEmpty(DORDEBEX.Helper.Token));
            Assert.True(host.Post<WebResponseContent>("/api/WCS/CheckServerState").Status);
            var rows = host.Post<PageGridData<TaskInfoDto>>("/api/WCS/GetPageData").rows;
            // A trigger reads 阻塞 (blocked) while its run is under way.
            var running = new[] { "正常", "阻塞" };
            Assert.Contains(rows.Single(r => r.JobId == "正极1号AGV").TriggerStatus, running);
            Assert.True(rows.Single(r => r.JobId == "正极1号AGV").IsConnected);
            Assert.Contains("连接成功", rows.Single(r => r.JobId == "正极1号AGV").PLCConnetState);
            Assert.False(rows.Single(r => r.JobId == "负极1号AGV").IsConnected);

            // AGVJob runs with its PLC client: the waiting task is written to the AGV's task block.
            for (int i = 0; i < 100 && !Encoding.ASCII.GetString(agv.Memory.Read("DB1000", 0, 40)).Contains("KH-0001"); i++) Thread.Sleep(100);
            // The loop above polls up to 100 times at 100 ms, about 10 s, for the task number in
            // the first 40 bytes of DB1000.
            Assert.Contains("KH-0001", Encoding.ASCII.GetString(agv.Memory.Read("DB1000", 0, 40)));

            string State() => dt_equipmentinfoRepository.Instance.FindFirst(x => x.equipment_name == "正极1号AGV").equipment_state;
            string Trigger() => host.Post<PageGridData<TaskInfoDto>>("/api/WCS/GetPageData").rows.Single(r => r.JobId == "正极1号AGV").TriggerStatus;
            // Sending the current state Normal pauses: the equipment row becomes Stop and the
            // trigger shows 暂停.
            Assert.True(host.Post<WebResponseContent>("/api/WCS/PauseOrResumeJob", Pause("正极1号AGV", "Normal")).Status);
            Assert.Equal(("Stop", "暂停"), (State(), Trigger()));
            // Sending Stop resumes, restoring Normal and a running trigger.
            Assert.True(host.Post<WebResponseContent>("/api/WCS/PauseOrResumeJob", Pause("正极1号AGV", "Stop")).Status);
            Assert.Equal("Normal", State());
            Assert.Contains(Trigger(), running);

            Assert.Equal("立即执行计划任务:【正极1号AGV】成功", host.Post<WebResponseContent>("/api/WCS/ExecuteJobAsync", "正极1号AGV").Message);
            // A second StartService is answered with the already-started message instead of
            // starting again.
            Assert.Equal("服务已开启", host.Post<WebResponseContent>("/api/WCS/StartService").Message);
            Assert.True(host.Post<WebResponseContent>("/api/WCS/CloseService").Status);
            Assert.Equal("服务已关闭", host.Post<WebResponseContent>("/api/WCS/CheckServerState").Message);
            // After CloseService the first row's trigger reads 不存在.
            Assert.Equal("不存在", host.Post<PageGridData<TaskInfoDto>>("/api/WCS/GetPageData").rows.First().TriggerStatus);
            await mes.StopAsync();
        }

        [Fact]
        public void StartRefusesWithoutPlcOrJobAndPauseRefusesUnknownEquipment()
        {
            using var host = new WcsHost();
            // With no PLC rows at all, StartService refuses at once.
            Assert.Equal("当前无PLC连接配置或设备被禁用", host.Post<WebResponseContent>("/api/WCS/StartService").Message);

            host.StartPlc("127.0.4.4:102");
            host.Add(Plc(1, "堆垛机", "127.0.4.4"), Job("堆垛机", "EquipmentType_Stacker", "TORVOBEX.StackerDispatchJob"));
            // A PLC and a stacker job alone still get a refusal, given before any client is built,
            // so Clients stays null.
            Assert.Equal("当前未配置调度", host.Post<WebResponseContent>("/api/WCS/StartService").Message);
            Assert.Null(WCSService.Clients);

            // The message echoes the unknown equipment number in brackets.
            Assert.Equal("未找到该设备【无此设备】", host.Post<WebResponseContent>("/api/WCS/PauseOrResumeJob", Pause("无此设备", "Normal")).Message);
        }
    }
}
