/*
 * Result carrier with fluent setters: OK and Error change this instance and return it, so calls
 * can be chained.
 */
namespace DORDEBEX_Core.Utilities
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class WebResponseContent
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }

        /// <summary>
        /// Every read returns a new object, so two results never share state.
        /// </summary>
        public static WebResponseContent Instance => new WebResponseContent();

        public WebResponseContent OK(string message = null, object data = null)
        {
            Status = true;
            Message = message;
            Data = data;
            return this;
        }

        /// <summary>
        /// Error leaves Data as it was.
        /// </summary>
        public WebResponseContent Error(string message = null)
        {
            Status = false;
            Message = message;
            return this;
        }
    }
}
