/*
 * Supplies the database connection string and the MES address from one configuration. That
 * configuration is either passed in through Init, or built lazily on the first read from
 * appsettings.json in the program directory plus environment variables.
 */
using System;
using Microsoft.Extensions.Configuration;

namespace DORDEBEX_Core
{
    /// <summary>
    /// 程序设置：Program 启动时传入；未传入时读取程序目录下的 appsettings.json
    /// </summary>
    public static class AppSetting
    {
        private static IConfiguration _configuration;

        public static void Init(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The JSON file is optional, so a missing file gives null settings instead of an error;
        /// environment variables are added last and override the file. A later Init replaces even a
        /// configuration built here.
        /// </summary>
        private static IConfiguration Configuration => _configuration ??= new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", true).AddEnvironmentVariables().Build();

        public static string DbConnectionString => Configuration.GetConnectionString("DefaultConnection");

        /// <summary>
        /// Reads the key Url under the section MES; as an environment variable this is MES__Url.
        /// </summary>
        public static string MESUrl => Configuration["MES:Url"];
    }
}
