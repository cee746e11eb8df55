/*
 * Exposes store records over Web API. Get describes a query over WangPu_Store as XML settings,
 * turns the request into a ParamQuery from those settings and wraps the service's list in a
 * success envelope. Edit hands its dynamic payload to StoreService and returns the service's
 * result as-is.
 */
using Bralalia.Core;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using API.Web.Models;

namespace API.Web.Controllers
{
    /// <summary>
    /// 调用实例：http://localhost:10390/api/StoreApi?storecode=05&pageindex=0&pagesize=8
    /// </summary>
    public class StoreApiController : ApiController
    {
        /// <summary>
        /// GetModelList
        /// </summary>
        /// <param name="request">门店编码</param>
        /// <returns>Model List</returns>
        public dynamic Get(RequestWrapper request)
        {
            // The settings must be loaded before ToParamQuery is called, because the query is
            // built from them. The only filter is storecode, compared for equality, and rows are
            // ordered by StoreCode.
            request.LoadSettingXmlString(
                        @"<settings defaultOrderBy='StoreCode Asc'>
                            <select>
                                StoreCode,StoreName
                            </select>
                            <from>
                                WangPu_Store
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='storecode' cp='equal'></field>
                            </where>
                        </settings>");
            ParamQuery query = request.ToParamQuery();
            StoreService service = new StoreService();
            var models = service.GetModelList(query);
            return GenRet.Success("门店信息", models);
        }

        public dynamic Edit(dynamic request)
        {
            StoreService service = new StoreService();
            // The service result is returned directly rather than wrapped by GenRet.
            dynamic result = service.Edit(request);
            return result;
        }
    }
}
