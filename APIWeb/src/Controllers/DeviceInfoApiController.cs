/*
 * Serves device records through Web API. Get builds a query from an inline XML settings block plus
 * the request's parameters, then returns the matching devices wrapped in a success result. Edit
 * passes the dynamic request unchanged to the device service and returns its result.
 */
using System.Collections.Generic;
using System.Web.Http;

using Bralalia.Core;
using API.Web.Models;

namespace API.Web.Controllers
{
    public class DeviceInfoApiController : ApiController
    {
        public object Get(RequestWrapper request)
        {
            // Selects devices joined to their store's name, and allows filtering only by deviceid
            // with an equality match. The default order is StoreCode ascending, then RegDate
            // newest first.
            string settingXml = @"<settings defaultOrderBy='StoreCode Asc,RegDate Desc'>
                            <select>
                                DeviceInfo.DeviceID,DeviceInfo.StoreCode,Store.StoreName,DeviceInfo.UsePerson,DeviceInfo.UseDate,DeviceInfo.RegDate
                            </select>
                            <from>
                                WangPu_DeviceInfo DeviceInfo
                                inner join WangPu_Store Store on  DeviceInfo.StoreCode = Store.StoreCode 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='deviceid' cp='equal'></field>
                            </where>
                        </settings>";
            // The settings must be loaded before ToParamQuery is called, because the query is
            // built from them.
            request.LoadSettingXmlString(settingXml);
            ParamQuery param = request.ToParamQuery();
            var _mb = new DeviceInfoService();
            List<DeviceInfo> lt = _mb.GetModelList(param);
            return GenRet.Success("设备信息", lt);
        }

        public object Edit(dynamic request)
        {
            var project = new DeviceInfoService();
            return project.Edit(request);
        }
    }
}
