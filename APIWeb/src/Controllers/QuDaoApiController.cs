/*
 * Serves a paged list of QuDao rows changed after a client timestamp: XML settings give the
 * columns, table, LastChanged order and filter, the request becomes a query with two fixed
 * conditions, and QuDaoService runs it.
 */
using System.Linq;

using System.Net.Http;

using System.Web.Http;



namespace API.Web.Controllers

{
    public class QuDaoApiController : ApiController

    {
        public object GetDifference(Bralalia.Core.RequestWrapper request)
        {
            // LastChanged is cast to bigint so it compares numerically with lasttimestamp and
            // comes back as LastTimeStamp.
            string settings=@"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                QDDM,QDMC,Isnull(SJQD,'') AS SJQD,Isnull(DH2,'') AS DH2,Isnull(QDXZ,'0') AS QDXZ,
                                CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                QuDao
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settings);

            var paramquery = request.ToParamQuery();
            // Fixed filters added on top of the request's own: QDXZ equal to 0 and SJQD equal to
            // 000.
            paramquery.AndWhere("QDXZ", "0");
            paramquery.AndWhere("SJQD", "000");

            var svr = new Models.QuDaoService();
            var lstResult = svr.GetDynamicListWithPaging(paramquery);
            return Bralalia.Core.GenRet.Success("渠道差异下载", lstResult);
        }
    }
}
