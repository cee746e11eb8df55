/*
 * Finds or registers devices in WangPu_DeviceInfo and saves device edits. Get returns null for an
 * empty id. An unknown id is inserted with StoreCode 1 and both dates set to now. A known id has
 * its UsePerson and UseDate refreshed. Edit saves one header row through base.Edit, with no detail
 * settings.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Utils;
    using Newtonsoft.Json.Linq;

    public class DeviceInfoService : ServiceBase<DeviceInfo>
    {
        public DeviceInfo Get(string deviceID, string userName)
        {
            if (string.IsNullOrEmpty(deviceID)) return null;

            // Only DeviceID and StoreCode are selected, so the returned model leaves the other
            // properties unset.
            var q = ParamQuery.Instance()
                .Select("DeviceID,StoreCode")
                .From("WangPu_DeviceInfo")
                .AndWhere("DeviceID", deviceID);

            var model = GetModel(q);
            if (model == null)
            {
                //注册设备
                var insert = ParamInsert.Instance()
                    .Insert("WangPu_DeviceInfo")
                    .Column("DeviceID", deviceID)
                    .Column("StoreCode", 1)
                    .Column("UsePerson", userName)
                    .Column("UseDate", GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"))
                    .Column("RegDate", GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"));

                int result = Insert(insert);

                // This model is built from the inserted values rather than read back. Like the
                // lookup, it carries only DeviceID and StoreCode.
                model = new DeviceInfo() { DeviceID = deviceID, StoreCode = 1 };
            }
            else
            {
                // A known device keeps its StoreCode and RegDate; only the user and last-use time
                // change.
                var update = ParamUpdate.Instance()
                    .Update("WangPu_DeviceInfo")
                    .Column("UsePerson", userName)
                    .Column("UseDate", GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"))
                    .AndWhere("DeviceID", deviceID);

                Update(update);
            }

            return model;
        }

        /// <summary>
        /// 保存设备信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public object Edit(JObject data)
        {
            string xmlMain = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>WangPu_DeviceInfo</table>
                            <where>
                                <field name='DeviceID' cp='equal'></field>
                            </where>
                          </settings>";
            var request1 = RequestWrapper.Instance().LoadSettingXmlString(xmlMain);
            // Passing null for the detail settings saves only the WangPu_DeviceInfo row matched by
            // DeviceID.
            int n = base.Edit(request1, null, data);

            return GenRet.Msg(Msg, "");
        }
    }
}
