/*
 * HTTP entry points through which MES calls the WCS. Every action is a POST at api/MES/{action}:
 * it binds the JSON body, hands it to the WCSService method of the same name and returns that
 * method's result as JSON. No logic of its own lives here.
 */
using System.Collections.Generic;
using DORDEBEX_Common.CutomerModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace TORVOBEX.WCSController
{
    /// <summary>
    /// MES 调用 WCS 的接口
    /// </summary>
    [ApiController]
    [Route("api/MES/[action]")]
    public class MESController : ControllerBase
    {
        /// <summary>
        /// With [ApiController], a body that fails model binding or validation gets an automatic
        /// 400 response, and WCSService is not called.
        /// </summary>
        [HttpPost]
        public ResultMaterstateUp Updatestockstate([FromBody] MESupdateMaterStateRequest request) => WCSService.Updatestockstate(request);

        /// <summary>
        /// The body must be a quoted JSON string. Allowing an empty body passes a null Devid to
        /// WCSService instead of rejecting the request with 400.
        /// </summary>
        [HttpPost]
        public List<ResultLocationState> GetLocationState([FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)] string Devid) => WCSService.GetLocationState(Devid);

        [HttpPost]
        public ResultMaterstateUp Uprequest([FromBody] UpThreerequest request) => WCSService.Uprequest(request);

        [HttpPost]
        public ResultMaterstateUp InStockMaterMove([FromBody] MEStockMaterMoveRequest request) => WCSService.InStockMaterMove(request);

        [HttpPost]
        public ResultMaterstateUp OutStockMaterBind([FromBody] MEStockMaterBindRequest request) => WCSService.OutStockMaterBind(request);

        /// <summary>
        /// The task-state update takes the same MEStockMaterBindRequest body as OutStockMaterBind,
        /// so both read the fields of that one type.
        /// </summary>
        [HttpPost]
        public ResultMaterstateUp UpdateAGVTaskState([FromBody] MEStockMaterBindRequest request) => WCSService.UpdateAGVTaskState(request);

        /// <summary>
        /// The delete also reuses MEStockMaterBindRequest rather than MESDeleteRequest, which
        /// DeleteTask below takes.
        /// </summary>
        [HttpPost]
        public ResultMaterstateUp DeleteAGVTaskState([FromBody] MEStockMaterBindRequest request) => WCSService.DeleteAGVTaskState(request);

        [HttpPost]
        public ResulAbnormalState GetAbnormalState([FromBody] AbnormalId abnormalId) => WCSService.GetAbnormalState(abnormalId);

        [HttpPost]
        public List<LocationInfo> Getlocationwork([FromBody] LocationworkRequest request) => WCSService.Getlocationwork(request);

        [HttpPost]
        public ResultMaterstateUp DeleteTask([FromBody] MESDeleteRequest request) => WCSService.DeleteTask(request);

        /// <summary>
        /// Both barcode clears take no body; a POST to the route alone triggers them.
        /// </summary>
        [HttpPost]
        public ResultMaterstateUp DeleteZHXBarCode() => WCSService.DeleteZHXBarCode();

        [HttpPost]
        public ResultMaterstateUp DeleteFHXBarCode() => WCSService.DeleteFHXBarCode();
    }
}
