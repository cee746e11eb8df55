/*
 * Builds a paged receipt report with one summed amount column per enabled bank account, plus a
 * summary row. GetSKLSZ loads the XML query settings, then GetYHZH fetches the accounts. GenSql
 * and GenSumSql walk that same list to emit matching YHZH_n columns, one set for the grouped rows
 * and one for the summary. Both generators must skip the same accounts in the same order, or the
 * summary would name columns the select never produced. Optional request flags limit rows to the
 * areas and customers linked to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bralalia.Data;
using Bralalia.Core;
using Bralalia.Utils;

namespace API.Web.Models
{
    public class SKLSZService : ServiceBase<ModelBase>
    {
        public object GetSKLSZ(RequestWrapper request)
        {
           
            // The ',SKCOL' token in the select is a placeholder, swapped below for the bank
            // columns. The INNER JOIN on YHZH keeps only detail lines posted to a listed account,
            // while the LEFT JOIN keeps receipts that have no employee.
            string setting = @"<settings defaultOrderBy='XHSKD.RQ,XHSKD.DM1'>
                            <select>
                                 XHSKD.RQ,XHSKD.DM1 AS KHDM,KEHU.KHMC,SFKFS.FSMC,SKCOL,SUM(XHSKDMX1.JE) AS JE,YuanGong.YGMC 
                            </select>
                            <from>
                                XHSKD WITH (NOLOCK)
                                INNER JOIN XHSKDMX1 WITH (NOLOCK) ON XHSKD.DJBH=XHSKDMX1.DJBH 
                                INNER JOIN YHZH ON XHSKDMX1.KMDM=YHZH.ZHDM 
                                INNER JOIN KEHU ON KEHU.KHDM=XHSKD.DM1 
                                INNER JOIN SFKFS ON SFKFS.FSDM=XHSKD.DM2 
                                LEFT JOIN YuanGong ON YuanGong.YGDM=XHSKD.YGDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                    <field name='KEHU.qddm' cp='equal'></field>
                                    <field name='XHSKD.dm1' cp='equal'></field>
                                    <field name='XHSKD.ygdm' cp='equal'></field>
                                    <field name='XHSKD.rq' cp='daterange'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(setting);
            ParamQuery query = request.ToParamQuery();


            List<YHZH> yhzhList = this.GetYHZH();

            //生成银行账户列
            string col = this.GenSql(yhzhList);
            // Replacing ',SKCOL' together with its comma means that, with no enabled accounts, the
            // token just disappears and the select stays valid.
            query.GetData().Select  = query.GetData().Select.Replace(",SKCOL", col);

            //按用户区域和客户权限过滤
            string userCode = (request["usercode"] ?? "").Replace("'", "''");
            // userCode has its single quotes doubled because it is pasted straight into the SQL
            // text of the EXISTS clauses. Only the literal "0" turns the area restriction on; any
            // other value leaves all areas visible.
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"] == "0")
                query.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserAreas where UserAreas.vUserCode='{0}' and UserAreas.QYDM=KEHU.QYDM)", userCode));

            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
                query.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode='{0}' and UserCustomers.KHDM=KEHU.KHDM)", userCode));

            // Grouping by every non-aggregated column collapses all detail lines that share a
            // date, customer, payment method and employee into one row.
            query.GroupBy("XHSKD.RQ,XHSKD.DM1,KEHU.KHMC,SFKFS.FSMC,YuanGong.YGMC");
            string sumCol = this.GenSumSql(yhzhList);
            // The summary re-sums the aliased output columns. Two enabled accounts give
            // "isnull(sum(JE),0) as JE,isnull(sum(YHZH_1),0) as [YHZH_1],isnull(sum(YHZH_2),0) as
            // [YHZH_2]".
            string sumSql = "isnull(sum(JE),0) as JE" + sumCol;
            query.Summary(sumSql);

            //取结果集
            object result = base.GetDynamicListWithPaging(query);

            return result;
        }


        /// <summary>
        /// 读取所有银行帐号，并初始化银行帐户情况
        /// </summary>
        private List<YHZH> GetYHZH()
        {
            ParamQuery query = ParamQuery.Instance()
                .Select("ZHDM,ZHMC,1 AS IsEnable")
                .From("YHZH");

            YHZHService yhzhService = new YHZHService();
            List<YHZH> list = yhzhService.GetModelList(query);


            //添加是否可用的列
            yhzhService.SetBankEnable(list);
            return list;
        }


        /// <summary>
        /// 根据查询的银行帐户，生成SQL
        /// </summary>
        private string GenSql(List<YHZH> yhzhList)
        {
            StringBuilder sb = new StringBuilder();
            int col = 1;
            foreach (YHZH item in yhzhList)
            {
                // Numbering counts only enabled accounts. Accounts A (enabled), B (disabled) and C
                // (enabled) give YHZH_1 for A and YHZH_2 for C.
                if (item.IsEnable == 0)
                    continue;

                sb.Append(",");
                sb.AppendFormat("SUM(CASE XHSKDMX1.KMDM WHEN '{0}' THEN XHSKDMX1.JE END) AS [YHZH_{1}]", (item.ZHDM ?? "").Replace("'", "''"), col);
                col++;
            }
            return sb.ToString();
        }



        private string GenSumSql( List<YHZH> yhzhList)
        {
           

            StringBuilder sb = new StringBuilder();
            int col = 1;
            foreach (YHZH item in yhzhList)
            {
                if (item.IsEnable == 0)
                    continue;
                sb.AppendFormat(",isnull(sum(YHZH_{0}),0) as [YHZH_{0}]", col);
                col++;
            }
            return sb.ToString();
        }

    }
}
