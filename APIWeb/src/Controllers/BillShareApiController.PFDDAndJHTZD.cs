/*
 * Builds the data for one bill of two kinds, a wholesale order and a stock-in notice, by querying
 * the bill's header row and its grouped line rows and returning both in a success result. Each
 * method puts a cleaned table name from the request into two XML query settings, one for the
 * header and one for the lines. It chooses how finely to group the lines from the request's
 * "level" value, then runs the header query and the line query in that order on the same
 * RequestWrapper. Each ToParamQuery call comes right after the settings it must use are loaded.
 * The order method also works out receivable and running-debt totals on the header.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Http;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bralalia.Core;
using Bralalia.Utils;
using API.Web.Models;


namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        /// <summary>
        /// 生成批发订单信息
        /// </summary>
        private object GetBillInfoForPFDD(RequestWrapper request)
        {
            #region 设置主输出表
            // The header query returns bill fields with warehouse, customer and staff names.
            // Warehouse and customer use inner joins, so a bill whose codes have no match returns
            // no header. Staff uses a left join, so a bill with no staff still comes back. LJQKJE
            // and SSJE start as 0.00 here so the totals below have values to work on.
            string mastersetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ, A.SCQK AS SCQKJE, 0.00 AS LJQKJE, 0.00 AS SSJE
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            #endregion

            #region 设置详细输出表
            // The line table is the header table's name with "MX" added. SL and JE are summed, so
            // rows that share every grouped column become one row. IMG is the first SPTPK picture
            // name by ID with ".jpg" added, and it is null when a product has no picture.
            string detailsetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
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
            #endregion

            #region 替换SQL表名

            // Every character that is not a letter, digit or underscore is removed before the name
            // goes into the FROM clause, and the result is uppercased. For example, "pfdd;x"
            // becomes "PFDDX".
            mastersetting = string.Format(mastersetting, Regex.Replace(request["table"], "[^A-Za-z0-9_]", "").ToUpper());

            // The line query uses the same cleaned name, so its table becomes, for example,
            // PFDDXMX.
            detailsetting = string.Format(detailsetting, Regex.Replace(request["table"], "[^A-Za-z0-9_]", "").ToUpper());

            #endregion

            PFJRDService servicemaster = new PFJRDService();
            #region 查询订单信息
            // "0" groups lines by product only and "1" also groups by the first spec code. Any
            // other value, including a missing one, groups by both spec codes.
            var level = request["level"];

            string groupfield = "";
            string orderfield = "";

            if (level == "0")
            {
                // The spec columns must be removed from the select when they are left out of the
                // grouping, because SQL rejects a selected column that is neither aggregated nor
                // grouped. This text must match the select exactly, including spaces, or nothing
                // is removed.
                detailsetting = detailsetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupfield = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderfield = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                detailsetting = detailsetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupfield = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderfield = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupfield = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderfield = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }


            // The header query is built from the header settings before the line settings are
            // loaded.
            request.LoadSettingXmlString(mastersetting);
            ParamQuery query = request.ToParamQuery();

            // GetDynamic returns a single dynamic row, and the lines below add fields to it.
            dynamic masterdata = servicemaster.GetDynamic(query);

            // The grouping and ordering are added only to the line query, after its settings are
            // loaded.
            request.LoadSettingXmlString(detailsetting);
            query = request.ToParamQuery();
            query.GroupBy(groupfield);
            // The order has the same depth as the grouping, so lines follow line number HH, then
            // product, then the spec codes that are kept.
            query.OrderBy(orderfield);

            List<object> detaildatalist = servicemaster.GetDynamicList(query);

            /*计算应收金额*/
            masterdata.YSJE = ((Bralalia.Utils.GConvert.ToDecimal(masterdata.JE)));
            /*累计欠款金额 = 上次欠款金额 + (应收金额 - 实收金额)*/
            masterdata.LJQKJE = Bralalia.Utils.GConvert.ToDecimal(masterdata.SCQKJE) + (Bralalia.Utils.GConvert.ToDecimal(masterdata.YSJE) - Bralalia.Utils.GConvert.ToDecimal(masterdata.SSJE));

            // LJQKJE has already been set to SCQKJE + YSJE − SSJE. SSJE is always 0.00 from the
            // select, so with SCQKJE 100 and JE 250 the running debt is 350.
            var billinfo = new
            {
                master = masterdata,
                detail = detaildatalist
            };

            #endregion
            // The result pairs the header row with the list of line rows under the label below.
            return GenRet.Success("订单信息", billinfo);
        }

        /// <summary>
        /// 生成进货通知单信息
        /// </summary>
        private object GetBillInfoForJHTZD(RequestWrapper request)
        {
            #region 设置主输出表
            // This works like the order header, but DM1 is looked up in the supplier table
            // GONGHUOSHANG. The name is still returned as KHMC, so both bill types use the same
            // column names. No debt columns are selected.
            string mastersetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, GONGHUOSHANG.GHSMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join GONGHUOSHANG on A.DM1 = GONGHUOSHANG.GHSDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            #endregion

            #region 设置详细输出表
            // The line settings are the same as for orders, with "MX" added to the table name,
            // summed quantity and amount, and the first picture per product.
            string detailsetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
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
            #endregion

            #region 替换SQL表名

            mastersetting = string.Format(mastersetting, Regex.Replace(request["table"], "[^A-Za-z0-9_]", "").ToUpper());

            detailsetting = string.Format(detailsetting, Regex.Replace(request["table"], "[^A-Za-z0-9_]", "").ToUpper());

            #endregion

            // JSENDService runs both the header query and the line query for this bill type.
            JSENDService servicemaster = new JSENDService();
            #region 查询订单信息
            var level = request["level"];

            string groupfield = "";
            string orderfield = "";

            // The levels have the same meaning as for orders. Removing columns from the select
            // must stay in step with the grouping list.
            if (level == "0")
            {
                detailsetting = detailsetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupfield = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderfield = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                detailsetting = detailsetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupfield = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderfield = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupfield = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderfield = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }


            // The header query is built before the line settings are loaded, as in the order
            // method.
            request.LoadSettingXmlString(mastersetting);
            ParamQuery query = request.ToParamQuery();
            dynamic masterdata = servicemaster.GetDynamic(query);



            request.LoadSettingXmlString(detailsetting);
            query = request.ToParamQuery();
            query.GroupBy(groupfield);
            query.OrderBy(orderfield);

            // Only the receivable amount YSJE is set here. Unlike orders, no running debt is
            // worked out.
            List<object> detaildatalist = servicemaster.GetDynamicList(query);
            /*计算应收金额*/
            masterdata.YSJE = ((Bralalia.Utils.GConvert.ToDecimal(masterdata.JE)));

            var billinfo = new
            {
                master = masterdata,
                detail = detaildatalist
            };

            #endregion
            // The result has the same header and lines shape as orders, with a stock-in notice
            // label.
            return GenRet.Success("商品进货通知单信息", billinfo);
        }
    }
}
