/*
 * Reads and edits stored parameter settings. Get describes a query over WangPu_ParamSetting in
 * XML, converts it to a ParamQuery and asks ParamSettingService for a single model, wrapped in a
 * success result. Edit and EditFunction hand the dynamic request body to ParamSettingService and
 * FunctionService respectively and return their results as is.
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
    public class ParamSettingApiController : ApiController
    {
        #region--参数设置--
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(RequestWrapper request)
        {
            // Selects every column, and the where block declares no fields, so this query sets no
            // filter conditions of its own.
            string xmlString = @"<settings>
                            <select>
                                 *
                            </select>
                            <from>
                                 WangPu_ParamSetting
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                               
                            </where>
                        </settings>";
            request.LoadSettingXmlString(xmlString);
            ParamQuery param = request.ToParamQuery();
            ParamSettingService service = new ParamSettingService();
            // GetModel returns one ParamSetting rather than a list, unlike the paged queries in
            // the other controllers.
            ParamSetting model = service.GetModel(param);
            return GenRet.Success("参数信息", model);
        }



        /// <summary>
        /// 编辑参数设置
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Edit(dynamic request)
        {
            ParamSettingService service = new ParamSettingService();
            // The service result is returned directly, unlike Get, which wraps its value with
            // GenRet.Success.
            return service.Edit(request);
        }


        /// <summary>
        /// 编辑功能设置
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditFunction(dynamic request)
        {
            FunctionService service = new FunctionService();
            return service.Edit(request);
        }
        #endregion


    }
}
