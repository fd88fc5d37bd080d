/*
 * Wraps the submitted main form data as pairs of field name and value.
 */
using System.Collections.Generic;

namespace DORDEBEX_Core.Utilities
{
    /// <summary>
    /// 前端提交的数据
    /// </summary>
    public class SaveModel
    {
        public Dictionary<string, object> MainData { get; set; }
    }
}
