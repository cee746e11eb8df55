/*
 * Saves a customer record through ServiceBase's edit pipeline and adds customer-specific rules
 * around it. Edit builds a settings XML that names the KeHu table and its KHDM key, runs the base
 * Edit, and returns the message together with KHDM. Before the master row is written,
 * OnBeforEditMaster may assign an automatic code, check uniqueness for new rows, stamp dates, and
 * default MRCK and ZJF. On a failed check it returns false and leaves a failure message in Msg.
 * After the write, OnAfterEditMaster inserts or updates a matching CangKu row for records whose
 * XZDM is 2.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Web;

namespace API.Web.Models
{
    public class KeHuService : ServiceBase<KeHu>
    {
        public object Edit(JObject data)
        {
            // The ignore list keeps the IsNew and AutoCodeFlag form flags out of the column
            // mapping, and KHDM is the match field for the row.
            var settingXml = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>KeHu</table>
                            <columns ignore='IsNew,AutoCodeFlag'></columns>
                            <where>
                                <field name='KHDM' cp='equal'></field>
                            </where>
                          </settings>";

            RequestWrapper args = RequestWrapper.Instance().LoadSettingXmlString(settingXml);

            int ret = Edit(args, null, data);

            // KHDM is read from the request form after the edit finishes.
            var KHDM = data["form"].Value<string>("KHDM");

            return GenRet.Msg( Msg,KHDM);
        }
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // AutoCodeFlag 1 means KHDM is generated, and 0 means the user supplies it; the
            // uniqueness check below depends on this flag.
            var AutoCodeFlag = arg.form.Value<int>("AutoCodeFlag");
            var newCode = arg.form.Value<string>("KHDM");
            //添加新代码时自动增加编码
            if (AutoCodeFlag ==1&& string.IsNullOrEmpty(newCode) && arg.form.Value<int>("IsNew") == 1)
            {
                // A code is generated only when the flag is 1, KHDM is empty and IsNew is 1, so a
                // code the user typed is kept.
                string sCode = GetAutoCode(arg, 1);
                arg.form["KHDM"] = sCode;
            }
            if (arg.form.Value<int>("IsNew") == 1)
            {
                //用于检查编码和名称的唯一性
                bool r = VerifyUniqueForInsert(arg, AutoCodeFlag);
                if (!r)return false;
            }
            // Dates and the default MRCK are set only for new forms, so editing a record keeps its
            // original dates.
            if (arg.formIsNew)
            {
                arg.form["BYZD14"] = GDateTime.GetDate();
                arg.form["BYZD15"] = GDateTime.GetDate();
                arg.form["BYZD16"] = GDateTime.GetDate();
                // When XZDM is 2, MRCK is set to the customer's own code, which is also the code
                // AutoCreateCangKu gives the CangKu row.
                if (arg.form.Value<int>("XZDM") == 2)arg.form["MRCK"] = arg.form.Value<string>("KHDM");
            }
            //助记符由系统自动生成，来自“客户名称的拼音首写字母
            if (string.IsNullOrEmpty( arg.form.Value<string>("ZJF")  )) arg.form["ZJF"] = ConvertPinYin(arg.form.Value<string>("KHMC"));
            return base.OnBeforEditMaster(arg);
        }
        /// <summary>
        /// This runs after the master row is written, so the SQL in AutoCreateCangKu reads the
        /// saved KeHu values.
        /// </summary>
        protected override void OnAfterEditMaster(EditEventArgs arg)
        {
            AutoCreateCangKu(arg);
        }
        #region 自己
        /// <summary>
        /// Returns true when no clash is found. On a clash it sets a FAIL message naming the field
        /// and the value.
        /// </summary>
        private bool VerifyUniqueForInsert(EditEventArgs arg, int autoCodeFlag)
        {
            //如果代码是自动编码，则检查名称是否已存在，否则检查代码是否已存在
            string checkValue =  autoCodeFlag == 0 ? arg.form.Value<string>("KHDM"):arg.form.Value<string>("KHMC"); 
            int ret = 0;
            string sql = "";
            // A manual code must be unique across the table, while with an automatic code the name
            // must be unique within the same QYDM.
            if (autoCodeFlag == 0)
            {
                sql = "SELECT TOP 1 1 FROM dbo.KeHu WHERE KHDM = @0";
                ret = arg.db.Sql(sql, checkValue).QuerySingle<int>();
            }
            else
            {
                sql = "SELECT TOP 1 1 FROM dbo.KeHu WHERE KHMC = @0 and QYDM = @1";
                ret = arg.db.Sql(sql, checkValue, arg.form.Value<string>("QYDM")).QuerySingle<int>();
            }
            if (ret > 0)
            {
                string msgTitle =  autoCodeFlag == 0 ? "代码":"名称" ;
                string msg = string.Format("对不起,{0}:{1} 已存在,请重新输入", msgTitle, checkValue);
                Msg.Set(MsgType.FAIL, msg);
                return false;
            }

            return true;
        }

        private void AutoCreateCangKu(EditEventArgs arg)
        {
            var XZDM = arg.form.Value<int>("XZDM");
            // Only customers with XZDM 2 get a linked CangKu row.
            if (XZDM != 2) return;

            // The insert copies the saved KeHu row into CangKu, using KHDM as CKDM with LBDM fixed
            // to '000' and XZDM fixed to 1.
            string sql = @"insert into dbo.CangKu(CKDM,CKMC,ZJF,QDDM,LBDM,QYDM,YGDM,XZDM,JGSD,ZK,TZSY,XTMR,BYZD8,BYZD4,DtYjRq,BYZD15,BZ,SJ,DH1) 
                        SELECT KHDM AS CKDM,KHMC AS CKMC,ZJF,QDDM,'000' AS LBDM,QYDM,YGDM,1 AS XZDM,JGSD,ZK,TZSY,XTMR,1 AS BYZD8,1 AS BYZD4,BYZD14 AS DtYjRq, BYZD15,'' AS BZ,SJ,DH1 FROM dbo.KeHu WHERE KHDM = @0";
            if (!arg.formIsNew)
            {
                // The update rewrites the CangKu row whose CKDM equals KHDM but keeps its existing
                // LBDM.
                sql = @"update dbo.CangKu set CKMC= B.KHMC,ZJF = B.ZJF,QDDM=B.QDDM,LBDM = A.LBDM,QYDM = B.QYDM,YGDM = B.YGDM,JGSD = B.JGSD,ZK = B.ZK,TZSY = B.TZSY,XTMR = B.XTMR,BYZD8 = '1',BYZD4 = '1',DtYjRq = B.BYZD14,BYZD15 = b.BYZD15,BZ = b.BZ, SJ = B.SJ, DH1 = B.DH1 from dbo.CangKu A,dbo.KeHu B WHERE B.KHDM = @0 and A.CKDM = B.KHDM";
            }
            db.Sql(sql, arg.form.Value<string>("KHDM")).Execute();
        }

        /// <summary>
        /// The candidate is the row count plus qty, padded to six digits. For example, 41 rows and
        /// qty 1 give "000042". If "000042" already exists, the method calls itself with qty 2 and
        /// tries "000043", and so on until it finds a free code.
        /// </summary>
        private string GetAutoCode(EditEventArgs arg, int qty)
        {
            string sSql = "select count(1) from KeHu";
            int count  = db.Sql(sSql).QuerySingle<int>();
            int nextCount = count + qty;
            var noBilNoPrex = nextCount.ToString("000000");
            sSql = "SELECT TOP 1 1 FROM KeHu WHERE KHDM = @0";
            var ret = arg.db.Sql(sSql, noBilNoPrex).QuerySingle<int>();
            if (ret > 0)
            {
                return GetAutoCode(arg, qty + 1);
            }
            return noBilNoPrex;
        }
        #endregion

    }
}
