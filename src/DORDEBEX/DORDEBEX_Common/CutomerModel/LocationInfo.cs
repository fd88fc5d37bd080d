/*
 * Station status row, with a name, a device id and a work flag, all held as text.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 工位状态
    /// </summary>
    public class LocationInfo
    {
        public string name { get; set; }
        public string Devid { get; set; }
        public string iswork { get; set; }
    }
}
