/*
 * Defines the warehouse model, keyed by CKDM, and a service whose Edit passes incoming JSON to the
 * inherited Edit. It does so with a setting that matches rows by CKDM and leaves IsNew out of the
 * written columns. It then replies with the base class message and the saved code.
 */
using Bralalia.Core;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// Saves warehouse / store rows (CangKu); a new CKDM inserts a row, a stored one is updated.
    /// </summary>
    public class CangKuService : ServiceBase<CangKu>
    {
        public object Edit(JObject data)
        {
            var settingXml = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>CangKu</table>
                            <columns ignore='IsNew'></columns>
                            <where>
                                <field name='CKDM' cp='equal'></field>
                            </where>
                          </settings>";

            RequestWrapper args = RequestWrapper.Instance().LoadSettingXmlString(settingXml);

            int ret = Edit(args, null, data);

            // CKDM is read from the nested form object, so a payload without form makes this line
            // throw.
            var CKDM = data["form"].Value<string>("CKDM");

            return GenRet.Msg(Msg, CKDM);
        }
    }

    /// <summary>
    /// 仓库 / 门店
    /// </summary>
    public class CangKu : ModelBase
    {
        /// <summary>
        /// Marking CKDM as the primary key ties each model's identity to its warehouse code.
        /// </summary>
        [PrimaryKey]
        public string CKDM { get; set; }
        public string CKMC { get; set; }
    }
}
