/*
 * Serves a paged list of QuYu rows whose LastChanged, as a bigint, is greater than the request's
 * lasttimestamp, ordered by LastChanged ascending by default, through QuYuService, and wraps it in
 * a success result.
 */
using System.Linq;

using System.Net.Http;

using System.Web.Http;



namespace API.Web.Controllers

{
    public class QuYuApiController : ApiController

    {
        public object GetDifference(Bralalia.Core.RequestWrapper request)
        {
            // Each row carries LastTimeStamp, the same cast value the filter compares, so a client
            // can pass the largest one back as lasttimestamp on its next call.
            string settings=@"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                QYDM,QYMC,XTMR,
                                CAST(LastChanged AS BIGINT) AS LastTimeStamp
                            </select>
                            <from>
                                QuYu
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);

            var paramquery = request.ToParamQuery();

            var svr = new Models.QuYuService();
            var lstResult = svr.GetDynamicListWithPaging(paramquery);
            return Bralalia.Core.GenRet.Success("区域差异下载", lstResult);
        }
    }
}
