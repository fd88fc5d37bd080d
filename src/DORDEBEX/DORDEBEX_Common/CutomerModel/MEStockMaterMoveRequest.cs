/*
 * Request body for moving stocked material of one type away from a device.
 */
namespace DORDEBEX_Common.CutomerModel
{
    /// <summary>
    /// 入库物料移库请求
    /// </summary>
    public class MEStockMaterMoveRequest
    {
        public string Devid { get; set; }
        public string MaterialType { get; set; }
    }
}
