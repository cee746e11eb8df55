/*
 * Serves supplier data to clients. Every read action follows the same order: load an XML settings
 * block that names the columns, tables, filters and default ordering, convert the request into a
 * ParamQuery, query through a new SupplierService, then wrap the result with GenRet.Success. The
 * two difference actions support incremental sync by filtering and ordering on LastChanged and
 * returning it as a numeric LastTimeStamp. Get and GetDetails join GongHuoShang to its category,
 * channel, region and employee tables for display. Edit bypasses the settings step and returns the
 * service's result unwrapped.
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
    /// 调用实例：http://localhost:10390/api/SupplierApi?ghsdm=&ghsmc=&sj=&dz=&pageindex=0&pagesize=10
    /// </summary>
    public class SupplierApiController : ApiController
    {
        /// <summary>
        /// GetModelList
        /// </summary>
        /// <remarks>服务器支持差异化下载。当远程移动单元上传TimeStamp,
        /// 服务器返回该TimeStamp之后有变更的、要该移动设备同步的Model。</remarks>
        /// <param name="request">LastTimeStamp</param>
        /// <returns>Model List</returns>
        public dynamic GetDifference(RequestWrapper request)
        {
            // Rows come back in ascending LastChanged order and each carries LastChanged cast to
            // BIGINT as LastTimeStamp. A client can therefore send the last row's LastTimeStamp as
            // lasttimestamp on its next call. ISNULL turns null TZSY and BYZD3 values into '0',
            // and BYZD3 is returned under the name AllBreeds.
            request.LoadSettingXmlString(
                        @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                GHSDM,GHSMC,ZJF,XZDM,
                                QYDM,QDDM,YGDM,JGSD,ZK,
                                ISNULL(TZSY,'0') AS TZSY,
                                ISNULL(BYZD3,'0') AS AllBreeds,
                                CAST(LastChanged AS BIGINT) AS LastTimeStamp
                            </select>
                            <from>
                                GongHuoShang
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>");
            ParamQuery query = request.ToParamQuery();
            // The paged call is used, so pageindex and pagesize in the request set which slice of
            // the changed rows is returned.
            var models = new SupplierService().GetDynamicListWithPaging(query);
            return GenRet.Success("供货商差异下载", models);
        }

        /// <summary>
        /// Same incremental pattern as GetDifference, but it reads the supplier-to-PPDM link table
        /// GHSPP.
        /// </summary>
        public dynamic GetDifferenceOfGHSPP(RequestWrapper request)
        {
            // The lasttimestamp filter and LastTimeStamp column match GetDifference, so one
            // timestamp scheme serves both tables.
            request.LoadSettingXmlString(
                        @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                GHSDM,PPDM,
                                CAST(LastChanged AS BIGINT) AS LastTimeStamp
                            </select>
                            <from>
                                GHSPP
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>");
            ParamQuery query = request.ToParamQuery();
            var models = new SupplierService().GetDynamicListWithPaging(query);
            // The message text is the same as in GetDifference, so callers cannot tell the two
            // results apart by the message.
            return GenRet.Success("供货商差异下载", models);
        }

        public dynamic Get(RequestWrapper request)
        {
            // The joins are INNER JOINs, so a supplier lacking a matching row in ghslb, qudao,
            // QuYu or YuanGong is left out of the list. All four filters use like against GHSDM,
            // GHSMC, SJ and DZ.
            request.LoadSettingXmlString(
                        @"<settings defaultOrderBy='s.LastChanged Asc'>
                            <select>
                                GHSDM,GHSMC,g.LBMC,s.XZDM,q.QDMC,y.QYMC,yg.YGMC,s.SJ,s.DH1,s.DZ
                            </select>
                            <from>
                                GongHuoShang s WITH (NOLOCK)
                                INNER JOIN ghslb g ON g.LBDM = s.LBDM
                                INNER JOIN qudao q ON q.QDDM = s.QDDM
                                INNER JOIN QuYu y ON y.QYDM = s.QYDM
                                INNER JOIN YuanGong yg ON yg.YGDM=s.YGDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='s.GHSDM' cp='like'></field>
                                <field name='s.GHSMC' cp='like'></field>
                                <field name='s.SJ' cp='like'></field>
                                <field name='s.DZ' cp='like'></field>
                            </where>
                        </settings>");
            ParamQuery query = request.ToParamQuery();
            var models = new SupplierService().GetDynamicListWithPaging(query);
            return GenRet.Success("厂商列表", models);
        }

        /// <summary>
        /// 显示厂商详情
        /// </summary>
        /// <param name="request">厂商代码</param>
        public dynamic GetDetails(RequestWrapper request)
        {
            // Unlike the list query, defaultIgnoreEmpty is false here and the only filter is an
            // equality match on GHSDM. Extra code columns such as LBDM, QDDM, QYDM and YGDM are
            // selected alongside their names.
            request.LoadSettingXmlString(
                        @"<settings defaultOrderBy='s.LastChanged Asc'>
                            <select>
                                GHSDM,GHSMC,g.LBDM,g.LBMC,s.XZDM,q.QDDM,q.QDMC,y.QYDM,y.QYMC,yg.YGDM,yg.YGMC,s.JGSD,s.ZK,s.BYZD1,s.LXR,s.SJ,s.DH1,s.DZ,s.BZ
                            </select>
                            <from>
                                GongHuoShang s WITH (NOLOCK)
                                INNER JOIN ghslb g ON g.LBDM = s.LBDM
                                INNER JOIN qudao q ON q.QDDM = s.QDDM
                                INNER JOIN QuYu y ON y.QYDM = s.QYDM
                                INNER JOIN YuanGong yg ON yg.YGDM=s.YGDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='false' >
                                <field name='s.GHSDM' cp='equal'></field>
                            </where>
                        </settings>");
            ParamQuery query = request.ToParamQuery();
            // GetDynamic is used instead of the paged list call, as this action looks up one
            // supplier by code.
            dynamic details = new SupplierService().GetDynamic(query);
            return GenRet.Success("厂商详情", details);
        }

        /// <summary>
        /// 插入、更新厂商信息
        /// </summary>
        [HttpPost]
        public dynamic Edit(dynamic request)
        {
            // The dynamic body goes straight to the service, and whatever the service returns is
            // sent back without a GenRet envelope.
            dynamic result = new SupplierService().Edit(request);
            return result;
        }
    }
}
