/*
 * Describes a supplier record and a service that inserts or updates it in the GongHuoShang table.
 * Edit builds XML settings that match rows by GHSDM and passes them, with the incoming JSON form,
 * to the base Edit. In the OnBeforEditMaster hook, a form whose IsNew field is 1 is first checked
 * for a duplicate GHSDM, and any match stops the save. For a new form, the hook then fills empty
 * attribute fields from GHSSX rows and sets fixed defaults on several numeric fields. After these
 * steps it defers to the base hook.
 */
using System;
using System.Linq;
using System.Web;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// 厂商资料
    /// </summary>
    public class Supplier
    {
        /// <summary>
        /// 厂商编号
        /// </summary>
        public string GHSDM { get; set; }

        /// <summary>
        /// 厂商名称
        /// </summary>
        public string GHSMC { get; set; }

        /// <summary>
        /// 助记符
        /// </summary>
        public string ZJF { get; set; }

        /// <summary>
        /// //渠道代码
        /// </summary>
        public string QDDM { get; set; }

        /// <summary>
        /// //行政地区代码
        /// </summary>
        public int XZDM { get; set; }

        /// <summary>
        /// //属性1
        /// </summary>
        public int TZSY { get; set; }

        /// <summary>
        /// //信用等级
        /// </summary>
        public int BYZD1 { get; set; }

        /// <summary>
        /// //服务满意度
        /// </summary>
        public int BYZD2 { get; set; }

        /// <summary>
        /// //专属客服
        /// </summary>
        public string BYZD3 { get; set; }

        /// <summary>
        /// //年供应额
        /// </summary>
        public decimal? BYZD11 { get; set; }

        /// <summary>
        /// //经营类别(枚举类型)
        /// </summary>
        public string LBDM { get; set; }

        /// <summary>
        /// //厂商性质(枚举类型)
        /// </summary>
        public string QYDM { get; set; }

        /// <summary>
        /// //业务员
        /// </summary>
        public string YGDM { get; set; }

        /// <summary>
        /// //送货地点
        /// </summary>
        public string DZ { get; set; }

        /// <summary>
        /// //联系人
        /// </summary>
        public string LXR { get; set; }

        /// <summary>
        /// //总经理
        /// </summary>
        public string FZR { get; set; }

        /// <summary>
        /// //邮编
        /// </summary>
        public string YB { get; set; }

        /// <summary>
        /// //电话1
        /// </summary>
        public string DH1 { get; set; }

        /// <summary>
        /// //电话2
        /// </summary>
        public string DH2 { get; set; }

        /// <summary>
        /// //电话3
        /// </summary>
        public string DH3 { get; set; }

        /// <summary>
        /// //手机
        /// </summary>
        public string SJ { get; set; }

        /// <summary>
        /// //传真
        /// </summary>
        public string CZ { get; set; }

        /// <summary>
        /// //仓号
        /// </summary>
        public string CH { get; set; }

        /// <summary>
        /// //电子邮件
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// //公司网址
        /// </summary>
        public string WEB { get; set; }

        /// <summary>
        /// //账号户名
        /// </summary>
        public string KHH { get; set; }

        /// <summary>
        /// //账号
        /// </summary>
        public string ZH { get; set; }

        /// <summary>
        /// //税号
        /// </summary>
        public string SH { get; set; }

        /// <summary>
        /// //纳税人资格(枚举类型)
        /// </summary>
        public string FR { get; set; }

        /// <summary>
        /// //会计科目
        /// </summary>
        public string HJKM { get; set; }

        /// <summary>
        /// //自定义6
        /// </summary>
        public string vDefine6 { get; set; }

        /// <summary>
        /// //自定义7
        /// </summary>
        public string vDefine7 { get; set; }

        /// <summary>
        /// //自定义8
        /// </summary>
        public string vDefine8 { get; set; }

        /// <summary>
        /// //自定义9
        /// </summary>
        public string vDefine9 { get; set; }

        /// <summary>
        /// //自定义10
        /// </summary>
        public string vDefine10 { get; set; }

        /// <summary>
        /// //ABC类标识
        /// </summary>
        public int ABC { get; set; }

        /// <summary>
        /// //结算手段
        /// </summary>
        public string JGSD { get; set; }

        /// <summary>
        /// //折扣率
        /// </summary>
        public decimal? ZK { get; set; }

        /// <summary>
        /// //自定义字段
        /// </summary>
        public int cDefine1 { get; set; }

        /// <summary>
        /// //行业
        /// </summary>
        public string HY { get; set; }

        /// <summary>
        /// //成立时间
        /// </summary>
        public DateTime? SR { get; set; }

        /// <summary>
        /// //证件号码
        /// </summary>
        public string SFZ { get; set; }

        /// <summary>
        /// //结清时间
        /// </summary>
        public DateTime? JDRQ { get; set; }

        /// <summary>
        /// //备注
        /// </summary>
        public string BZ { get; set; }
    }

    /// <summary>
    /// The service is typed on ModelBase rather than Supplier; the Supplier class is not used by
    /// any of its code.
    /// </summary>
    public class SupplierService:ServiceBase<ModelBase>
    {

        public object Edit(JObject data)
        {
            // The columns element marks IsNew as ignored. OnBeforEditMaster reads that same flag
            // from the form.
            string whereStr = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>GongHuoShang</table>
                            <columns ignore='IsNew'></columns>
                            <where>
                                <field name='GHSDM' cp='equal'></field>
                            </where>
                        </settings>";
            var settings = RequestWrapper.Instance().LoadSettingXmlString(whereStr);

            var ret = this.Edit(settings, null, data);

            // The reply comes from this.Msg, which carries the duplicate-code error text when the
            // hook refuses the save.
            return GenRet.Msg(this.Msg, "");
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {

            // The duplicate check keys on the form's own IsNew field, not on arg.formIsNew, which
            // the default-filling step below tests instead.
            if (arg.form.Value<int>("IsNew") == 1)
            {
                bool y = this.VerifyUniqueForInsert(arg);
                if (!y)
                {
                    return false;
                }
            }
            if (arg.formIsNew)
            {
                // Loads SXDM and SXLX from the GHSSX rows whose XTMR equals 1, so only those rows
                // supply attribute defaults.
                var pq = ParamQuery.Instance().Select("SXDM,SXLX").From("GHSSX").AndWhere("XTMR", 1);
                var list = (new GHSSXService()).GetModelList(pq);
                if (list != null)
                {
                    foreach (var o in list)
                    {
                        string _key = "";
                        // SXLX 1 to 5 map in order onto vDefine6 to vDefine10. For example, a row
                        // with SXLX 3 fills vDefine8 with its SXDM.
                        switch (o.SXLX)
                        {
                            case 1:
                                _key = "vDefine6"; break;
                            case 2:
                                _key = "vDefine7"; break;
                            case 3:
                                _key = "vDefine8"; break;
                            case 4:
                                _key = "vDefine9"; break;
                            case 5:
                                _key = "vDefine10"; break;
                            default:
                                // Any other SXLX skips the row, leaving no field to set.
                                continue;
                        }
                        // Only an empty field takes the default, so a value the user entered wins
                        // over the GHSSX default. If two rows share an SXLX, the first one listed
                        // fills the field.
                        SetDefaultValue(arg.form, _key, o.SXDM);
                    }

                }

                // Fixed defaults for new suppliers. ZK and BYZD3 default to 1; the other fields
                // listed here default to 0.
                SetDefaultValue(arg.form, "ABC", 0);
                SetDefaultValue(arg.form, "ZK", 1);
                SetDefaultValue(arg.form, "cDefine1", 0);
                SetDefaultValue(arg.form, "BYZD2", 0);
                SetDefaultValue(arg.form, "BYZD3", 1);

                SetDefaultValue(arg.form, "BYZD11", 0);
                SetDefaultValue(arg.form, "TZSY", 0);
            }

            return base.OnBeforEditMaster(arg);
        }
        /// <summary>
        /// 设置默认值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="field"></param>
        /// <param name="defaultValue"></param>
        private void SetDefaultValue(JToken obj, string field, object defaultValue)
        {
            // Value<string> gives null for a missing key, so both missing and empty-string fields
            // are replaced. For example, {"ZK":""} becomes ZK 1, while {"ZK":"0.9"} or a numeric 0
            // is kept.
            if (string.IsNullOrEmpty(obj.Value<string>(field)))
                obj[field] = JToken.FromObject(defaultValue);
        }
        /// <summary>
        /// 验证供应商代码是否已存在,插入操作
        /// </summary>
        /// <returns></returns>
        private bool VerifyUniqueForInsert(EditEventArgs arg)
        {
            var code = arg.form.Value<string>("GHSDM");
            // The match is exact on GHSDM alone, with no exclusion of the record's own row, so
            // this check fits inserts only.
            string s = "SELECT TOP 1 1 FROM dbo.GongHuoShang WHERE GHSDM = @0";

            var ret = arg.db.Sql(s, code).QuerySingle<int>();
            // QuerySingle returns 1 when the code exists, so any positive value blocks the insert
            // and records an error naming the code.
            if (ret > 0)
            {
                var msg = string.Format("对不起,厂商:{0} 已存在,请重新输入", code);
                this.Msg.Set(MsgType.Error, msg);
                return false;
            }

            return true;
        }

    }
}
