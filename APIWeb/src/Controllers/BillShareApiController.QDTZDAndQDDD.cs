/*
 * Builds bill-sharing responses for two bill types and a text summary of receipts. Each bill
 * method fills XML query templates with a cleaned table name and runs a header query and a detail
 * query. The detail query is grouped at a depth set by request["level"]. The method then copies JE
 * into YSJE and wraps both results in a GenRet success value. GetSKInfo reads the bill's payment
 * rows and joins account name and amount into one string. The same RequestWrapper is reused, so
 * each ToParamQuery call comes right after loading the template it should run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;

using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;


using API.Web.Models;
using System.Data;


namespace API.Web.Controllers
{
    //门户-单据共享
    public partial class BillShareApiController : ApiController
    {
        /// <summary>
        /// Returns the header and grouped detail lines of a channel notice bill, read through
        /// JSENDService.
        /// </summary>
        private dynamic GetBillInfoForQDTZD(RequestWrapper request)
        {
            // Both CANGKU joins are inner joins, so the header row comes back only when both DM2
            // and DM1 match a warehouse code. YUANGONG is left-joined, so a bill with no employee
            // still comes back.
            string xmlForMain = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, B.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join CANGKU B on A.DM1 = B.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            // The detail table is the header table name plus "MX". IMG takes the first SPTPK row
            // by ID with ".jpg" appended. SL and JE are summed, so the query needs the GroupBy set
            // below.
            string xmlForItem = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                                <select>
                                    A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    {0}MX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            // Both templates use the same cleaned name, so the header and detail tables always
            // pair up. For example, "qd-tzd" becomes "QDTZD" and "QDTZDMX".
            xmlForMain = string.Format(xmlForMain, SafeTableName(request["table"]));
            xmlForItem = string.Format(xmlForItem, SafeTableName(request["table"]));

            var service = new JSENDService();
            #region 按级别查询单据明细
            // "0" groups by product only and "1" adds the first spec. Any other value, including a
            // missing one, groups by both specs.
            string level = request["level"];
            string groupby = "";
            string orderby = "";
            if (level == "0")
            {
                // This text must match the template's select list exactly. If it doesn't, the spec
                // columns stay selected but are not grouped, and SQL rejects the query.
                xmlForItem = xmlForItem.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                // DJBH and HH are in the grouping, so one product on two different lines stays as
                // two rows. Only repeated spec rows within a line are summed.
                groupby = @"A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderby = @"A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                xmlForItem = xmlForItem.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupby = @"A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderby = @"A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupby = @"A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderby = @"A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            #endregion

            // The header is loaded and queried before the item template replaces the settings on
            // the request.
            request.LoadSettingXmlString(xmlForMain);
            ParamQuery p = request.ToParamQuery();
            dynamic dy_bill = service.GetDynamic(p);

            request.LoadSettingXmlString(xmlForItem);
            p = request.ToParamQuery();
            // The grouping and ordering are applied after ToParamQuery and replace the template's
            // defaultOrderBy with the order for the chosen level.
            p.GroupBy(groupby);
            p.OrderBy(orderby);
            List<dynamic> dy_list_bill_detail = service.GetDynamicList(p);


            // YSJE is added to the header as the bill amount JE converted to decimal.
            dy_bill.YSJE = GConvert.ToDecimal(dy_bill.JE);


            var obj = new
            {
                Bill = dy_bill,
                BillDetail = dy_list_bill_detail
            };

            return GenRet.Success("渠道通知单信息", obj);
        }



        /// <summary>
        /// Returns a distribution order bill, read through PFJRDService. LJQKJE is a constant 0.00
        /// column in the header select.
        /// </summary>
        private dynamic GetBillInfoForQDDD(RequestWrapper request)
        {
            // As for channel notices, DM1 is the receiving warehouse; SCQK is added. The item
            // template is the same.
            string xmlForMain = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, B.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ, A.SCQK, 0.00 AS LJQKJE
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join CANGKU B on A.DM1 = B.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            string xmlForItem = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                                <select>
                                    A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    {0}MX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            xmlForMain = string.Format(xmlForMain, SafeTableName(request["table"]));
            // Cleaned the same way as in the channel notice method, so the detail table is the
            // cleaned name plus "MX".
            xmlForItem = string.Format(xmlForItem, SafeTableName(request["table"]));

            var service = new PFJRDService();
            #region 按级别查询单据明细
            // The level rules match the channel notice method: "0" gives product rows, "1" adds
            // spec 1, and anything else adds both specs.
            string level = request["level"];
            string groupby = "";
            string orderby = "";
            if (level == "0")
            {
                // This must match the select text character for character, or the removed columns
                // stay ungrouped.
                xmlForItem = xmlForItem.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupby = @"A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderby = @"A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                xmlForItem = xmlForItem.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupby = @"A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderby = @"A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupby = @"A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderby = @"A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            #endregion

            // The header query has to run before the item settings are loaded onto the same
            // request.
            request.LoadSettingXmlString(xmlForMain);
            ParamQuery p = request.ToParamQuery();
            dynamic dy_bill = service.GetDynamic(p);

            request.LoadSettingXmlString(xmlForItem);
            p = request.ToParamQuery();
            // The grouping keeps DJBH and HH, so each bill line stays distinct while its spec rows
            // are summed.
            p.GroupBy(groupby);
            p.OrderBy(orderby);
            List<dynamic> dy_list_bill_detail = service.GetDynamicList(p);


            // As for channel notices, YSJE is taken from the header JE.
            dy_bill.YSJE = GConvert.ToDecimal(dy_bill.JE);


            var obj = new
            {
                Bill = dy_bill,
                BillDetail = dy_list_bill_detail
            };

            return GenRet.Success("配货订单信息", obj);
        }

        /// <summary>
        /// 获取收款明细文本简要信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string GetSKInfo(RequestWrapper request)
        {
            // The raw table value is used for the branch test, and SafeTableName is applied only
            // in the else branch.
            var table = request["table"];
            string xmlForItem = @"<settings defaultOrderBy='SK.MXBH'>
                                <select>
                                    YHZH.ZHMC,SK.JE
                                </select>
                                <from>
                                    {0}_SK AS SK
                                    INNER JOIN dbo.YHZH ON SK.KMDM = YHZH.ZHDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='SK.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            // The comparison is case-sensitive, so "sdphd" and "sdthd" read WangPuPH_SK. A value
            // such as "SDPHD" goes to the else branch and becomes "SDPHD_SK".
            if (table.Equals("sdphd") || table.Equals("sdthd"))
            {
                xmlForItem = string.Format(xmlForItem, "WangPuPH");
            }
            else
            {
                xmlForItem = string.Format(xmlForItem, SafeTableName(request["table"]));
            }

            // Rows come back in MXBH order and are filtered on djbh. Each payment row is joined to
            // its bank account name through KMDM.
            request.LoadSettingXmlString(xmlForItem);
            ParamQuery p = request.ToParamQuery();
            var service = new Bralalia.Core.ServiceBase<Bralalia.Core.ModelBase>();
            List<dynamic> dy_item_list = service.GetDynamicList(p);
            string result = string.Empty;
            // Entries are comma-separated as name:amount. Two rows give
            // "name1:amount1,name2:amount2", and no rows give an empty string.
            foreach (var item in dy_item_list)
            {
                if (!string.IsNullOrEmpty(result)) result += ",";
                result += string.Format("{0}:{1}", item.ZHMC, GConvert.ToDecimal(item.JE));
            }

            return result;
        }

        /// <summary>
        /// 表名只保留字母、数字和下划线
        /// </summary>
        private static string SafeTableName(string table)
        {
            // Every character outside ASCII letters, digits and underscore is removed and the rest
            // is upper-cased. For example, "qd tzd.1" gives "QDTZD1", and an input made only of
            // removed characters gives an empty name.
            return Regex.Replace(table, @"[^A-Za-z0-9_]", "").ToUpper();
        }
    }
}
