// Stand-in MES (see README.md): a small HTTP server on loopback with the endpoints that the WCS's
// MESAPIInvoke and DORDEBEX.Helper.GetToken call. It is not the plant's MES: it keeps what it is told
// in memory (MesStore) and answers from that.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace MesServer
{
    public static class MesApp
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// Builds the stand-in for the given arguments (e.g. "--urls", "http://127.0.0.1:5100"); a
        /// test StartAsync's it and reads Store(app).
        /// </summary>
        public static WebApplication Build(params string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            // Names as declared: the WCS reads the token as "Token".
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton<MesStore>();
            WebApplication app = builder.Build();
            MesStore store = Store(app);
            app.MapPost("/api/GetToken", () => new { Token = store.IssueToken() });
            Map<OutNeedStoskRequest>(app, "OutNeedStosk", store.OutNeedStosk);
            Map<OutStockMaterMoveRequest>(app, "OutStockMaterMove", store.OutStockMaterMove);
            Map<InStockMaterBindRequest>(app, "InStockMaterBind", store.InStockMaterBind);
            Map<EquipUnloadingRequest>(app, "EquipUnloading", store.EquipUnloading);
            Map<BakingFeedingBindingRequest>(app, "BakingFeedingBinding", store.BakingFeedingBinding);
            Map<PreTaskRequest>(app, "PreTask", store.PreTask);
            return app;
        }

        public static MesStore Store(WebApplication app) => app.Services.GetRequiredService<MesStore>();

        /// <summary>POST /api/{method}: the header "token" must be one this MES issued.</summary>
        private static void Map<T>(WebApplication app, string method, Func<T, MesAnswer> handle)
        {
            MesStore store = Store(app);
            app.MapPost("/api/" + method, (HttpRequest http, T request) =>
                store.KnowsToken(http.Headers["token"]) ? handle(request) : new MesAnswer { Code = 1, Message = "token无效" });
        }
    }
}
