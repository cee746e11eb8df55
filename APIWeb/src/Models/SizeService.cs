/*
 * Reads and saves size codes in the GuiGe2 table and builds SQL fragments that spread quantities
 * into one column per size position (GGWZ2). GetDynamicList returns the GPDM/GGDM pairs stored in
 * GPGG2 for one GPDM. GenSql and GenSumSql take a column count like the one GetMaxCol returns and
 * emit matching aliases. Edit saves through base.Edit, and the OnBeforEditMaster override refuses
 * new records whose GGDM already exists.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Text;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class SizeService : ServiceBase<Size>
    {

        public object GetGPGG(string gpdm)
        {
            ParamQuery q = ParamQuery.Instance()
                .Select("GPDM,GGDM")
                .From("GPGG2")
                .AndWhere("GPDM", gpdm);
            List<object> list = this.GetDynamicList(q);
            return list;

        }


        public string GenSql(int maxcol, string table, string column = "SL", string alias = "Col_")
        {
            // A count of zero or less yields an empty string, so no columns are appended.
            if (maxcol < 1)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= maxcol; i++)
            {
                // Each fragment starts with a comma so it can follow existing select columns; for
                // maxcol 2 and table T it gives ",SUM(CASE GUIGE2.GGWZ2 WHEN 1 THEN T.SL END) AS
                // Col_1,SUM(CASE GUIGE2.GGWZ2 WHEN 2 THEN T.SL END) AS Col_2".
                sb.AppendFormat(",SUM(CASE GUIGE2.GGWZ2 WHEN {0} THEN {1}.{2} END) AS {3}{0}", i, table, column, alias);
            }
            return sb.ToString();
        }


        public string GenSumSql(int maxcol, string alias = "Col_")
        {
            if (maxcol < 1)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= maxcol; i++)
            {
                // Uses the same aliases as GenSql, and isnull turns a column sum with no values
                // into 0.
                sb.AppendFormat(",isnull(sum({1}{0}),0) as {1}{0}", i, alias);
            }
            return sb.ToString();
        }

        public int GetMaxCol()
        {
            string sql = @"SELECT MAX(GGWZ2) FROM dbo.GuiGe2";
            int count = db.Sql(sql).QuerySingle<int>();
            return count;
        }


        public object Edit(JObject data)
        {
            string settings = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>GuiGe2</table>
                              <where>
                                     <field name='GGDM' cp='equal'></field>
                              </where>
                         </settings>";

            RequestWrapper request = RequestWrapper.Instance();
            // The settings select "top 1 1" from GuiGe2, matching rows on GGDM equality.
            request.LoadSettingXmlString(settings);

            int result = base.Edit(request, null, data);

            string key = data["form"].Value<string>("GGDM");

            return GenRet.Msg(base.Msg, key);
        }

        /// <summary>
        /// 编辑前
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            bool result = VerifyUniqueForInsert(arg);
            // Returning false here ends the hook before the base check runs.
            if (!result)
                return false;
            return base.OnBeforEditMaster(arg);
        }

        private bool VerifyUniqueForInsert(EditEventArgs arg)
        {
            //新增时，检查代码是否有重复
            //插入,则判断代码是否存在
            if (!arg.formIsNew) return true;
            string ggdm = arg.form.Value<string>("GGDM");
            string sql;
            sql = @"SELECT TOP 1 1 FROM dbo.GuiGe2 WHERE GGDM = @0";
            // The query returns 1 when a row with this code exists.
            int count = arg.db.Sql(sql, ggdm).QuerySingle<int>();
            if (count > 0)
            {
                string msg = string.Format("对不起,代码:{0} 已存在,请重新输入", ggdm);
                base.Msg.Set(MsgType.error, msg);
                return false;
            }
            return true;
        }

    }
}
