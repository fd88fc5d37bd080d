/*
 * Example: the integer 5 gives "5"; a value whose ToString returns null also gives an empty
 * string.
 */
namespace DORDEBEX_Core.Utilities
{
    public static class Extension
    {
        /// <summary>
        /// 转为字符串，null 转为空字符串
        /// </summary>
        public static string ObjToString(this object value)
        {
            return value?.ToString() ?? "";
        }
    }
}
