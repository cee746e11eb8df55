/*
 * Answers a barcode lookup. It checks the request's parameters, resolves the barcode through
 * TMService and writes the resulting goods code into the request as spdm. It then gathers price
 * and inventory for that code and returns them with the lookup result.
 */
using System;
using System.Web;
using System.Web.Http;
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace API.Web.Controllers {
    public class BarCodeApiController : ApiController {

        public Object GetInfo(RequestWrapper request) {

            Tuple<bool, string> check = CheckArgumentForGetInfo( request);
            if (!check.Item1) return GenRet.Error(check.Item2, "");

            
            //根据条码获得商品编码
            dynamic tmInfo = new TMService().BarCodeDiscern(request["barcode"]);
            // spdm gets the goods code only when Result converts to 0; otherwise it is an empty
            // string, which the later price and inventory lookups then receive.
            request.SetRequestData("spdm", GConvert.To<int>(tmInfo.Result, 0) == 0 ? tmInfo.GoodsCode : string.Empty);

            dynamic barcodeResult = tmInfo.Result;
            var spInfo = new { GoodsCode = tmInfo.GoodsCode, ColorCode = tmInfo.ColorCode, SizeCode = tmInfo.SizeCode };
            // Runs after spdm is written, so the request it receives already carries the resolved
            // goods code.
            Object price = new ShangPinService().GetPriceInfo( request);
            var result = new {
                Result = barcodeResult,
                GoodsInfo = spInfo,
                Price = price,
                Inventory = new SPKCBService().GetInventoryForMX(request["ckdm"].ToString(), request["spdm"].ToString(), tmInfo.ColorCode.ToString(), tmInfo.SizeCode.ToString())
            };

            return GenRet.Success("条码识别", result);
        }

        /// <summary>
        /// qddm and khdm are required. A missing pricekind is set to BZSJ and passes at once, so
        /// rebate and adjustprice are demanded only when pricekind is given.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetInfo(RequestWrapper request) {
            string qddm = request["qddm"];
            string khdm = request["khdm"];
            string pricekind = request["pricekind"];
            string rebate = request["rebate"];
            string adjustprice = request["adjustprice"];
            if (String.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            if (String.IsNullOrEmpty(khdm)) return Tuple.Create(false, "对不起,缺少参数khdm");
            if (String.IsNullOrEmpty(pricekind)) {
                request["pricekind"] = "BZSJ";
                return Tuple.Create(true, "");
            }
           
            if (String.IsNullOrEmpty(rebate)) return Tuple.Create(false, "对不起,缺少参数rebate");
            if (String.IsNullOrEmpty(adjustprice)) return Tuple.Create(false, "对不起,缺少参数adjustprice");
            return Tuple.Create(true, "");
        }
    }
}
