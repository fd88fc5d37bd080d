/*
 * Starts the WCS web host with its content root at the application directory, loads AppSetting
 * from configuration and registers controllers with Newtonsoft JSON. Before the host is built it
 * makes sure the database and the VV_Dispatch view exist, so the first request already finds them.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.EFDbContext;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Serialization;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = System.AppContext.BaseDirectory });
AppSetting.Init(builder.Configuration);
// Keeping the Async suffix makes WCSController.ExecuteJobAsync reachable at
// api/WCS/ExecuteJobAsync. DefaultContractResolver keeps property names as declared instead of
// camel-casing them.
builder.Services.AddControllers(options => options.SuppressAsyncSuffixInActionNames = false).AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());

using (VOLContext context = new VOLContext())
{
    context.Database.EnsureCreated();
    // The view renames dt_equipmentinfo columns to the names VV_DispatchRepository copies into
    // JobOptions. IF NOT EXISTS leaves an existing view alone, so a change to this SELECT does not
    // reach a database that already has it.
    context.Database.ExecuteSqlRaw(@"CREATE VIEW IF NOT EXISTS VV_Dispatch AS
        SELECT equipment_name AS JobName, equipment_type AS JobGroup, equipment_state AS Enable,
               job_assemblyname AS AssemblyName, job_classname AS ClassName, job_triggertype AS TriggerType,
               job_intervalsecond AS IntervalSecond, job_cycleruntimes AS CycleRunTimes, job_cron AS Cron,
               job_begintime AS BeginTime, job_endtime AS EndTime
        FROM dt_equipmentinfo");
}

var app = builder.Build();
app.MapControllers();
app.Run();

public partial class Program { }
