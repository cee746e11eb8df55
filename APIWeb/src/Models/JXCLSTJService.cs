/*
 * Builds a stock-movement ledger for one grid: an opening-quantity row, one row per bill read from
 * the VW_JXCMX_CK_LS view joined to ShangPin, then a closing-quantity row, all returned with a
 * totals footer. GetJXCLSForDJ drives the flow. It calls GetJCSL twice, for the balances before
 * and after the date range, and GetJXCLSForDJData for the bill rows in between. Both queries take
 * their filters from the request's fields and can be narrowed to the user's own brands through
 * UserBreeds. Request values pasted into SQL text go through SqlEscape first.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// 进销存流水统计
    /// </summary>
    public class JXCLSTJService : ServiceBase<JXCLSTJ>
    {
        /// <summary>
        /// Returns an anonymous { rows, footer } object. Rows run as the opening row at RowNo 0,
        /// the bills in query order as RowNo 1..n, then the closing row at RowNo n+1.
        /// </summary>
        public object GetJXCLSForDJ(RequestWrapper request)
        {
            List<JXCLSTJ> ltData = new List<JXCLSTJ>();
            // Opening balance is the sum of SL dated before rq_s, and it seeds the running total
            // carried down the bill rows.
            decimal bq_qc_sl = GetJCSL(request, 0);

            JXCLSTJ qc_row = new JXCLSTJ { RowNo = 0, RQ = "期初", SL = bq_qc_sl };
            ltData.Add(qc_row);
            int i = 1;

            dynamic data = GetJXCLSForDJData(request);
            foreach (var row in data)
            {
                JXCLSTJ gridData = new JXCLSTJ();
                gridData.RowNo = i;
                //列字段
                gridData.RQ = Convert.ToDateTime(row.RQ).ToString("MM-dd");
                gridData.DJBH = row.DJBH;
                gridData.DJXZ = row.DJXZ;
                gridData.DJMC = row.DJMC;
                gridData.DXDM = row.DXDM;
                gridData.DXMC = row.DXMC;
                gridData.BZ = row.BZ;

                gridData.JE = GConvert.ToDecimal(row.JE);
                gridData.BZJE = GConvert.ToDecimal(row.BZJE);

                // qc_row now just points at the new row; the opening row is already in ltData, so
                // it is not overwritten.
                qc_row = gridData;
                // Positive quantities go to SL1, and zero or negative ones go to SL2 as a
                // magnitude. E.g. opening 10, then bills +5 and -3: the first row gets SL1=5 and
                // SL=15, the second gets SL2=3 and SL=12.
                if (row.SL > 0)
                {
                    qc_row.SL1 = GConvert.To<decimal>(row.SL);
                }
                else
                {
                    qc_row.SL2 = Math.Abs(GConvert.To<decimal>(row.SL));
                }

                //累计数
                bq_qc_sl += GConvert.To<decimal>(row.SL);
                qc_row.SL = bq_qc_sl;

                ltData.Add(qc_row);
                i++;
            }

            // The closing balance comes from its own query up to and including rq_e, not from the
            // running total. The two can differ because the bill rows may also be filtered by
            // dxdm, which GetJCSL does not filter on.
            decimal bq_qm_sl = GetJCSL(request, 1);
            qc_row = new JXCLSTJ { RowNo = i, RQ = "期末", SL = bq_qm_sl };
            ltData.Add(qc_row);

            //总计
            var zj = new { SL1 = ltData.Sum(row => row.SL1), SL2 = ltData.Sum(row => row.SL2) };
            // Footer sums SL1 and SL2 over every row, including the opening and closing rows,
            // which set only SL.
            var gd = new { rows = ltData, footer = zj };

            return gd;
        }
        /// <summary>
        /// 进销存数量统计
        /// </summary>
        /// <param name="request"></param>
        /// <param name="flag">是否取期末数据 默认0期初 1期末</param>
        /// <returns></returns>
        private decimal GetJCSL(RequestWrapper request, int flag = 0)
        {
            string xmldata = @"<settings>
                            <select>
                                Sum(SL) AS SL
                            </select>
                            <from>
                                VW_JXCMX_CK_LS A 
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                 <field name='A.ckdm' cp='equal'></field>
                                 <field name='A.qr' cp='equal'></field>
                                 <field name='A.spdm' cp='equal'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(xmldata);
            ParamQuery query = request.ToParamQuery();

            string rq = request["rq_s"];
            if (flag == 1) rq = request["rq_e"];

            // int.Parse throws when rqlx is missing or not a number, and rqlx values other than 0
            // and 1 add no date bound at all.
            int rqlx = int.Parse(request["rqlx"]);
            // The opening stops before rq_s: the bills of rq_s are listed in the period.
            Func<WhereData, string> upTo = cp => string.Format("{0} {1} '{2}'", cp.Column, flag == 0 ? "<" : "<=", SqlEscape(rq));
            if (rqlx == 0)
            {
                query.AndWhere("A.RQ", rq, upTo);
            }
            else if (rqlx == 1)
            {
                query.AndWhere("A.QRRQ", rq, upTo);
            }
            //只查看自己管理的品牌
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                // When allbreeds is "0", keeps only goods whose ShangPin.FJSX1 appears in
                // UserBreeds for the request's usercode.
                query.AndWhere("", "", (cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", SqlEscape(request["usercode"]))));
            }

            // Returns the single Sum(SL) value of the query.
            decimal sl = GetField<decimal>(query);
            return sl;
        }

        private object GetJXCLSForDJData(RequestWrapper request)
        {
            // Lines are grouped per date and bill so that each bill becomes one row, and BZJE sums
            // SL times CKJ. SL1, SL2, JE1 and JE2 are constant zero columns.
            string xmldata = @"<settings defaultOrderBy='A.RQ, A.DJXZ, A.DJBH'>
                            <select>
                                0 AS RowNo, A.RQ, A.DJBH, A.DJXZ, A.DJMC,
                                A.DXDM, A.DXMC, A.BZ,
                                SUM(A.SL) AS SL, SUM(A.JE) AS JE, SUM(A.SL * A.CKJ) AS BZJE,
                                0 AS SL1,0 AS SL2,0 AS JE1,0 AS JE2
                            </select>
                            <from>
                                VW_JXCMX_CK_LS A 
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                 <field name='A.ckdm' cp='equal'></field>
                                 <field name='A.qr' cp='equal'></field>
                                 <field name='A.spdm' cp='equal'></field>
                                 <field name='A.dxdm' cp='equal'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(xmldata);
            ParamQuery query = request.ToParamQuery();


            // BETWEEN includes both ends, which fits the opening's strict < rq_s and the closing's
            // <= rq_e. rqlx "1" selects A.QRRQ, and any other value selects A.RQ.
            query.AndWhere("", "", (cp => string.Format("({2} BETWEEN '{0}' AND '{1}')", SqlEscape(request["rq_s"]), SqlEscape(request["rq_e"]), request["rqlx"] == "1" ? "A.QRRQ" : "A.RQ")));
            //只查看自己管理的品牌
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                query.AndWhere("", "", (cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", SqlEscape(request["usercode"]))));
            }

            query.GroupBy(@"A.RQ, A.DJBH, A.DJXZ, A.DJMC, A.DXDM, A.DXMC, A.BZ");
            var data = GetDynamicList(query);
            return data;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted SQL literal; null becomes an
        /// empty string.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }
}
