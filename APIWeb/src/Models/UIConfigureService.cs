/*
 * Saves client UI captions and visibility: Edit replaces all WangPu_UIConfigure rows of one table
 * name with the rows posted in the list, and UIConfigure is the row model.
 */
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class UIConfigureService : ServiceBase<UIConfigure>
    {
        public object Edit(JObject data)
        {
            string listDataSetXml = @"<settings>
                              <select></select>
                              <table>WangPu_UIConfigure</table>
                              <where>
                                    <field name='TableName' cp='equal'></field>
                                    <field name='NameKey' cp='equal'></field>
                              </where>
                         </settings>";
            // The wrapper turns each posted list item into an insert into WangPu_UIConfigure keyed
            // by TableName and NameKey.
            RequestWrapper listWrapper = RequestWrapper.Instance().LoadSettingXmlString(listDataSetXml);

            Logger("UIConfigure保存", () =>
            {
                db.UseTransaction();

                // Deleting first means keys left out of the request are dropped, e.g. posting two
                // of five keys leaves two rows.
                ParamDelete pd = ParamDelete.Instance().From("WangPu_UIConfigure").AndWhere("TableName", data.Value<string>("tablename"));
                BuilderParse(pd).Execute();

                foreach (JToken jt in data["list"].Children())
                {
                    BuilderParse(listWrapper.SetRequestData(jt).ToParamInsert()).Execute();
                }

                db.Commit();

                Msg.Set(MsgType.SUCCESS, APP.MSG_SAVE_SUCCESS);

            }, e =>
            {
                // Rollback undoes a delete that ran before a failed insert, so the earlier rows
                // survive.
                db.Rollback();
                Msg.Set(MsgType.ERROR, APP.MSG_SAVE_ERROR);
            });


            return GenRet.Msg(Msg);
        }
    }

    public class UIConfigure : ModelBase
    {
        [PrimaryKey]
        public string TableName { get; set; }
        [PrimaryKey]
        public string NameKey { get; set; }
        public string CaptionName { get; set; }
        public int IsVisible { get; set; }
    }
}
