/*
 * Edits rows of table FJSX7 through ServiceBase, matching rows by SXDM. For a form with IsNew set
 * to 1, the before-edit hook first writes an unused three-digit SXDM into the form, derived from
 * the table's row count.
 */
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;


namespace API.Web.Models
{
     public class FJSX7Service : ServiceBase<FJSX7>
     {
          public object Edit(JObject data)
          {
               // Targets table FJSX7, finds an existing row by SXDM equality and lists IsNew as an
               // ignored column.
               var settingXml=@"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FJSX7</table>
                               <columns ignore='IsNew'></columns>
                              <where>
                                     <field name='SXDM' cp='equal'></field>
                              </where>
                         </settings>";
               var requst = RequestWrapper.Instance().LoadSettingXmlString(settingXml);
               var ret = base.Edit(requst,null, data);
               var form = data["form"];
               // Returns base.Msg together with the submitted form, not the value returned by
               // base.Edit.
               return GenRet.Msg(base.Msg,form);

          }
           protected override bool OnBeforEditMaster(EditEventArgs arg)
           {
                if (arg.form.Value<int>("IsNew") == 1)
                {
                     var autoCode = GetAutoCode(arg, 1);
                     arg.form["SXDM"] = autoCode;
                }
                return base.OnBeforEditMaster(arg);
           }
           /// <summary>
           /// The candidate is the row count plus qty, padded with the 000 format. With 7 rows and
           /// qty 1 it is 008. If 008 is taken, the method recurses with qty 2 and tries 009.
           /// Counts of 1000 or more give four digits.
           /// </summary>
           private string GetAutoCode(EditEventArgs arg, int qty)
           {
                var sql = "select count(1) from FJSX7";
                var len = this.db.Sql(sql).QuerySingle<int>();
                len = len + qty;
                string autoCode = len.ToString("000");
                sql = "SELECT TOP 1 1 FROM FJSX7 WHERE SXDM = @0";
                var exist = arg.db.Sql(sql, autoCode).QuerySingle<int>();
                if (exist > 0)
                {
                     return GetAutoCode(arg, qty + 1);
                }
                return autoCode;
           }
     }
     public class FJSX7 : ModelBase
     {
          public string SXDM { get; set; }
          public string SXMC { get; set; }
     }
}
