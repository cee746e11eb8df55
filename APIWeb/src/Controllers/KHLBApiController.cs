/*
 * Serves an incremental download of the KHLB table. An XML query description is loaded into the
 * request wrapper and turned into a ParamQuery. KHLBService runs it as a paged list, and the list
 * is wrapped in a success result.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralalia.Data;

namespace API.Web.Controllers
{
    public class KHLBApiController : ApiController
    {

        /// <summary>
        /// 获取对象版本的差异
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDifference(RequestWrapper request)
        {
            // Rows are sorted by LastChanged ascending, and each one carries LastChanged cast to
            // BIGINT as LastTimeStamp. The single where field compares that same cast against the
            // request variable lasttimestamp, using the greaterofnumber comparison.
            string xmlString = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                LBDM,LBMC,XTMR,
                                CAST(LastChanged AS BIGINT) AS LastTimeStamp
                            </select>
                            <from>
                                KHLB
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(xmlString);
            // Called after LoadSettingXmlString so that the query is built from the settings just
            // loaded.
            ParamQuery param = request.ToParamQuery();
            KHLBService service = new KHLBService();
            dynamic data = service.GetDynamicListWithPaging(param);
            return GenRet.Success("客户类别差异下载", data);
        }





    }
}
