/*
 * Returns rows from the VW_TM view through TMModelService, paged and ordered by TMID ascending. It
 * uses the same sequence as the customer controller: load settings, build a ParamQuery, query,
 * then wrap the result in GenRet.Success.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System.Linq;
using System.Web.Http;
using API.Web.Models;

namespace API.Web.Controllers
{
    public class TMController : ApiController
    {
        /// <summary>
        /// 条码规则差异下载
        /// </summary>
        /// <param name="request"></param>
        public object GetDifference(RequestWrapper request)
        {
            // The settings have no where block, so every row of VW_TM can be returned and only
            // paging limits the result; no timestamp filter applies here.
            var setting = "<settings defaultOrderBy='TMID Asc'>" +
                                    "   <select>" +
                                    "       TMID,PROJECT,STATE," +
                                    "       BYZD1" +
                                    "   </select>" +
                                    "   <from>" +
                                    "       VW_TM" +
                                    "   </from>" +
                                    "   " +
                                    "</settings>";
            request.LoadSettingXmlString(setting);
            ParamQuery pQuery = request.ToParamQuery();
            var ret2 = new TMModelService().GetDynamicListWithPaging(pQuery);
            return GenRet.Success("条码规则差异下载", ret2);
        }
    }
}
