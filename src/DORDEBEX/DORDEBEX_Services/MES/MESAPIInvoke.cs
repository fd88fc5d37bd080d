/*
 * Calls MES over HTTP. Each public method builds an anonymous body, and Post serializes it to JSON
 * and sends it synchronously to the configured address plus /api/ and the method name, with a
 * token header. Post turns each reply or failure into a MESback instead of throwing: transport
 * errors, non-success status codes and empty replies become Code 1. Each outcome is logged through
 * GetInterfaceInfo. OutNeedStosk and PreTask pass the reply through Accepted, which gives null
 * unless Code is 0; the other methods return the reply as it is.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using DORDEBEX_Common;
using DORDEBEX_Common.Tools;
using DORDEBEX_Core;
using Newtonsoft.Json;

namespace DORDEBEX_Services
{
    /// <summary>
    /// WCS 调用 MES 的接口：POST JSON 到设置中的 MES 地址，请求头带 token
    /// </summary>
    public static class MESAPIInvoke
    {
        /// <summary>
        /// One client is shared by every call instead of being created per request; the 10 second
        /// timeout makes a stalled MES call end in the catch below as Code 1.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// 出库需求：kind 1 正极，2 负极，3 空托盘/烘箱，4 卷绕；MES 不通过时为 null
        /// </summary>
        public static MESback OutNeedStosk(string taskNum, List<string> areas, int kind, string materialType, string process, string target)
        {
            // Example: a reply with Code 2 makes this return null, and a reply with Code 0 returns
            // that reply object.
            return Accepted(Post("OutNeedStosk", new { TaskNum = taskNum, Areas = areas, Kind = kind, MaterialType = materialType, Process = process, Target = target }));
        }

        /// <summary>
        /// 出库物料移库：物料离开 devid
        /// </summary>
        public static MESback OutStockMaterMove(string devid, string materialType, int kind, int qty)
        {
            // Returns the reply whatever its Code is, so the caller has to check Code itself.
            return Post("OutStockMaterMove", new { Devid = devid, MaterialType = materialType, Kind = kind, Qty = qty });
        }

        /// <summary>
        /// 入库物料绑定：物料放到 devid
        /// </summary>
        public static MESback InStockMaterBind(string devid, string materialType, string barCode, string materialStatus, int kind)
        {
            return Post("InStockMaterBind", new { Devid = devid, MaterialType = materialType, BarCode = barCode, MaterialStatus = materialStatus, Kind = kind });
        }

        /// <summary>
        /// 设备下料
        /// </summary>
        public static MESback EquipUnloading(string devid, string materialType)
        {
            return Post("EquipUnloading", new { Devid = devid, MaterialType = materialType });
        }

        /// <summary>
        /// 烘箱上料绑定
        /// </summary>
        public static MESback BakingFeedingBinding(string devid, List<BakingClass> materials)
        {
            return Post("BakingFeedingBinding", new { Devid = devid, Materials = materials });
        }

        /// <summary>
        /// 预任务申请；MES 不通过时为 null
        /// </summary>
        public static MESback PreTask(MESStationType stationType)
        {
            // Sends the enum member's name, for example "PreProOutPreTask", not its numeric value.
            return Accepted(Post("PreTask", new { StationType = stationType.ToString() }));
        }

        /// <summary>
        /// 记录接口调用
        /// </summary>
        public static void GetInterfaceInfo(string interfaceName, string info, string devid, int code, string message)
        {
            // Writes to the daily file in the Log/Info folder named by this string, using the
            // interface name as the category; Post passes an empty device id.
            WriteLog.Info("MES接口").Write($"接口:{interfaceName}\t{info}\t设备:{devid}\t结果:{code}\t{message}", interfaceName);
        }

        /// <summary>
        /// Reads Code without a null check; the replies come from Post, which always returns a
        /// non-null object.
        /// </summary>
        private static MESback Accepted(MESback back) => back.Code == 0 ? back : null;

        private static MESback Post(string method, object body)
        {
            // The JSON text is kept outside the try so that the same text can be logged after the
            // call.
            string json = JsonConvert.SerializeObject(body);
            MESback back;
            try
            {
                // Trailing slashes on the configured address are trimmed before /api/ is appended;
                // a missing setting makes TrimEnd throw, and the catch reports that as Code 1.
                using var request = new HttpRequestMessage(HttpMethod.Post, AppSetting.MESUrl.TrimEnd('/') + "/api/" + method);
                // A null token is sent as an empty header value, not left out.
                request.Headers.Add("token", DORDEBEX.Helper.Token ?? "");
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                using HttpResponseMessage response = _client.Send(request);
                // The body is read even on a failure status, so that it can go into the error
                // message.
                string answer = response.Content.ReadAsStringAsync().Result;
                // A success status whose body deserializes to null, such as an empty body, gives
                // Code 1 "MES无返回"; a non-success status, for example 500 with body "x", gives Code
                // 1 with the message "MES返回500:x".
                back = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<MESback>(answer) ?? new MESback { Code = 1, Message = "MES无返回" }
                    : new MESback { Code = 1, Message = $"MES返回{(int)response.StatusCode}:{answer}" };
            }
            catch (Exception ex)
            {
                // Timeouts, connection failures, malformed reply JSON and a missing address all
                // end here as Code 1 with the exception message.
                back = new MESback { Code = 1, Message = ex.Message };
            }
            GetInterfaceInfo(method, json, "", back.Code, back.Message);
            return back;
        }
    }
}
