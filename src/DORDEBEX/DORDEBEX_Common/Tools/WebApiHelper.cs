/*
 * Turns a JSON string into a T through Newtonsoft.Json's JsonConvert.
 */
using Newtonsoft.Json;

namespace DORDEBEX_Common.Tools
{
    public static class WebApiHelper
    {
        public static T ParseFromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
