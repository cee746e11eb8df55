/*
 * Reads and updates one template row per ID in the WangPu_PFTemplate table through the inherited
 * ServiceBase helpers. Get looks the row up by ID and, if none exists, inserts a default row and
 * reads it again. Edit describes the target table and ID match in an XML settings string and
 * passes the incoming JSON to the inherited Edit.
 */
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Web;

namespace API.Web.Services
{
    public class PFTemplateService : ServiceBase<PFTemplate>
    {
        public PFTemplate Get(int storeCode)
        {
            ParamQuery pq = ParamQuery.Instance().Select("*")
                                                .From("WangPu_PFTemplate")
                                                .AndWhere("ID", storeCode);

            PFTemplate template = this.GetModel(pq);
            // When no row matches, a default row with the title placeholder and empty strings is
            // inserted under this ID, and the same query runs again so the returned object is read
            // back from the database.
            if (template == null)
            {
                string insert = @"INSERT INTO WangPu_PFTemplate(ID,Title,Mobile,TelPhone,WeChatID,Address,AccountName1,AccountNumber1,AccountName2,AccountNumber2,AccountName3,AccountNumber3,AccountName4,AccountNumber4,AccountName5,AccountNumber5,AccountName6,AccountNumber6,Memo) 
                            VALUES(@0,'小票抬头','','','','','','','','','','','','','','','','','')";
                this.db.Sql(insert, storeCode).Execute();
                template = this.GetModel(pq);
            }
            return template;
        }


        public object Edit(JObject data)
        {
            // The where section matches rows whose ID field equals the value supplied for ID.
            string xml = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>WangPu_PFTemplate</table>
                            <where>
                                <field name='ID' cp='equal'></field>
                            </where>
                          </settings>";
            RequestWrapper request = RequestWrapper.Instance()
                                                      .LoadSettingXmlString(xml);
            // The returned count is not used; the reply is built from base.Msg.
            int count = this.Edit(request, null, data);
            return Bralalia.Core.GenRet.Msg(base.Msg, "");
        }

    }
}
