/*
 * Exposes warehouse (CangKu) records over Web API. GetDifference describes its query as an XML
 * settings string, loads it into the request, turns it into a ParamQuery, and returns a paged list
 * from CangKuService. Edit hands the dynamic request to CangKuService.Edit.
 */
using System.Linq;
using System.Web;
using Bralalia.Core;
using Bralalia.Utils;
using System.Web.Http;
using API.Web.Models;  

namespace API.Web.Controllers
{
    /// <summary>
    /// 门店相关的类
    /// </summary>
    public class CangKuApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// 仓库查询功能
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDifference(RequestWrapper request)
        {
            // Only rows whose LastChanged, cast to bigint, is numerically greater than the
            // request's lasttimestamp variable are selected. The same value is returned as
            // LastTimeStamp. TZSY and BYZD2 come back as '0' when they are null.
            var settingXmlString = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                CKDM,CKMC,ZJF,XZDM,QDDM,
                                YGDM,JGSD,ZK,SJ,DH1,QYDM,
                                isnull(TZSY, '0') as TZSY,isnull(BYZD2,'0') as BYZD2,
                                CAST(LastChanged AS bigint) AS LastTimeStamp
                            </select>
                            <from>
                                CangKu
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>";
            // The settings are loaded first so that ToParamQuery below can build the query from
            // them.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery paramObj = request.ToParamQuery();

            CangKuService service = new CangKuService();
            var retObj = service.GetDynamicListWithPaging(paramObj);
            // The paged result is wrapped in a success response with the label "仓库差异下载".
            return GenRet.Success("仓库差异下载", retObj);
        }

        #region 编辑门店信息
        /// <summary>
        /// 编辑门店信息
        /// </summary>
        /// <param name="request">
        ///     CKID,Hz
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public object Edit(dynamic request)
        {
            // The request is passed through unchecked, and whatever the service returns is sent
            // back as is.
            dynamic retObj = new CangKuService().Edit(request); 
            return retObj;
        }

        #endregion

    }
}
