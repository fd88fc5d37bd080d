/*
 * One page of grid data: a status code, a message, the total row count and the rows of this page.
 */
using System.Collections.Generic;

namespace DORDEBEX_Core.Utilities
{
    /// <summary>
    /// 表格分页数据
    /// </summary>
    public class PageGridData<T>
    {
        public int status { get; set; }
        public string msg { get; set; }
        public int total { get; set; }
        public List<T> rows { get; set; }
    }
}
