/*
 * Extension method that turns any object into a JSON string using Newtonsoft.Json's default
 * settings.
 */
using Newtonsoft.Json;

namespace DORDEBEX_Core.Extensions
{
    public static class ObjectExtension
    {
        /// <summary>
        /// 序列化为 JSON 字符串
        /// </summary>
        public static string Serialize(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
