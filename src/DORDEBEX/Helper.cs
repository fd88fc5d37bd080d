/*
 * Keeps the token for MES calls in the static Token property. GetToken returns it while it is
 * non-empty; otherwise it posts an empty body to the token endpoint under AppSetting.MESUrl and
 * stores the JSON "Token" field. A failure is only logged, so the result can be null or empty.
 */
using System;
using System.Net.Http;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using Newtonsoft.Json.Linq;

namespace DORDEBEX
{
    public static class Helper
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// 调用 MES 接口所带的 token
        /// </summary>
        public static string Token { get; set; }

        /// <summary>
        /// token 为空时从 MES 获取，失败只记录日志
        /// </summary>
        public static string GetToken()
        {
            if (!string.IsNullOrEmpty(Token))
            {
                return Token;
            }
            try
            {
                // TrimEnd keeps a configured trailing slash from doubling the separator. The call
                // blocks on .Result, a non-success status throws from EnsureSuccessStatusCode, and
                // the client's 10-second timeout also ends in the catch below.
                string answer = _client.PostAsync(AppSetting.MESUrl.TrimEnd('/') + "/api/GetToken", null).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
                // A reply without a Token field leaves Token null, so the next call asks MES
                // again.
                Token = JObject.Parse(answer)["Token"]?.ToString();
            }
            catch (Exception ex)
            {
                WriteLog.Info("GetToken").Write("获取token失败:" + ex.Message, "GetToken");
            }
            return Token;
        }
    }
}
