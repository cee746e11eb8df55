/*
 * Saves FJSX1 rows from posted JSON: Edit describes the table and its SXDM match field in settings
 * XML, passes it with the data to the base Edit, and returns the base message with the submitted
 * form. For new forms, the OnBeforEditMaster override sets SXDM to a GetAutoCode result before
 * calling the base hook.
 */
using System.Linq;
using Bralalia.Core;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace API.Web.Models
{
    public class FJSX1Service : ServiceBase<FJSX1>
    {
        public object Edit(JObject data)
        {
            string settingXmlStr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FJSX1</table>
                               <columns ignore='IsNew'></columns>
                              <where>
                                     <field name='SXDM' cp='equal'></field>
                              </where>
                         </settings>";

            RequestWrapper req =RequestWrapper.Instance().LoadSettingXmlString(settingXmlStr);
            int ret = base.Edit(req,null,data);
            JToken form = data["form"];
            return GenRet.Msg(base.Msg, form);
            
        }
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // IsNew is read as an integer, and only the value 1 triggers code generation.
            if (arg.form.Value<int>("IsNew") == 1)
            {
                string code = GetAutoCode(arg);
                arg.form["SXDM"] = code;
            }
            return base.OnBeforEditMaster(arg);
        }
        private string GetAutoCode(EditEventArgs arg,int qty = 1)
        {
            string sql = "select count(1) from FJSX1";
            int s = db.Sql(sql).QuerySingle<int>();
            // The candidate code is the row count plus qty, padded to three digits: 5 rows with
            // qty 1 gives "006", and a sum of 1000 or more gives four or more digits.
            int num = s + qty;
            string retCode = num.ToString("000");
            // exists???
            sql = "SELECT TOP 1 1 FROM FJSX1 WHERE SXDM = @0";
            int ss = arg.db.Sql(sql, new object[]{retCode}).QuerySingle<int>();
            // When the code is taken, the method retries with qty one higher, so if "006" is in
            // use it moves on to "007".
            if (ss > 0)
            {
                return GetAutoCode(arg,qty + 1);
            }
            else
                return retCode;

        }
    }
}
