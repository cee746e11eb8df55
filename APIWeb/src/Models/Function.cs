/*
 * Rewrites the function table from posted data: Edit starts a transaction, deletes every existing
 * row through OnBeforeSave, runs the base edit with a FuncCode lookup built from settings XML,
 * then commits.
 */
using System.Linq;
using Bralalia.Core;
using Newtonsoft.Json;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class FunctionService:ServiceBase<Function>
    {
        /*编辑功能*/
        public object Edit(JObject data)
        {
            // The where clause matches rows whose FuncCode equals the incoming value.
            var settingXml = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>WangPu_Function</table>
                            <where>
                                <field name='FuncCode' cp='equal'></field>
                            </where>
                          </settings>";
            
            var requst = RequestWrapper.Instance().LoadSettingXmlString(settingXml);

            // Started before the delete so the removal and the save commit together.
            db.UseTransaction();
            OnBeforeSave();
            var ret = base.Edit(null, requst, data);
            db.Commit();
            return GenRet.Msg(base.Msg, "");
        }
        private void OnBeforeSave()
        {
            // There is no where clause, so every row in the table is removed.
            var sql = "delete from WangPu_Function";
            this.db.Sql(sql).Execute();
        }
    }
    public class Function:ModelBase
    {
        public string FuncCode { get; set; }
    }
}
