/*
 * Builds retail sales and stock report queries, runs them through
 * LSXHFXService.GetDynamicListWithPaging, and wraps the paged result with GenRet. Each method
 * loads a settings XML into the request and turns it into a param query with ToParamQuery. It then
 * adds extra conditions, grouping and a Summary totals row before running the query.
 * GetLSDataByStore, GetSalesDataByGoods and GetSalesDataBySKU work in two stages: an inner
 * aggregate query is rendered into a derived table aliased A, then a second settings XML is loaded
 * into the same request and its "TempTable" placeholder is swapped for that table. Because the
 * request holds only the most recently loaded settings, these steps must run in the order shown.
 */
using API.Web.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace API.Web.Controllers
{
    public partial class ReportApiController : ApiController
    {
        #region 报表模块

        /// <summary>
        /// 获取门店数据导出信息
        /// </summary>
        public object GetOfStoreData(Bralalia.Core.RequestWrapper request)
        {
            // Validation comes first; if Item1 is false, the method returns at once with Item2 as
            // the error message and an empty data string, and no query is built.
            var args = CheckArgumentForGetOfStoreData(request);
            if (args.Item1 == false) return Bralalia.Core.GenRet.Error(args.Item2, "");

            // The inner UNION ALL merges rows from both views, keeping only DJXZ values '6', '7'
            // and 'XP'. Each row is tied to a customer through KeHu.KHDM = CKDM and then to that
            // customer's channel. The where fields are applied only when the request supplies a
            // value (defaultIgnoreEmpty), and LSD.rq uses a daterange comparison.
            var settingXmlString = @"<settings defaultOrderBy='KeHu.KHDM Asc'>
                            <select>
                                 QuDao.QDMC,QuDao.QDDM,KeHu.KHDM,KeHu.KHMC,SUM(SL) AS SL,SUM(JE) AS JE
                            </select>
                            <from>
                                (
                                    SELECT CKDM,RQ,SL,JE FROM dbo.VW_CKJXCMX_XP WHERE DJXZ IN ('6', '7', 'XP')
                                    UNION ALL
                                    SELECT CKDM,RQ,SL,JE FROM dbo.VW_DLCKJXCMX WHERE DJXZ IN ('6', '7', 'XP')
                                ) AS LSD 
                                INNER JOIN dbo.KeHu ON LSD.CKDM = KeHu.KHDM
                                INNER JOIN dbo.QuDao ON KeHu.QDDM = dbo.QuDao.QDDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='KeHu.qddm' cp='equal'></field>
                                <field name='KeHu.khdm' cp='equal' variable = 'dm1'></field>
                                <field name='LSD.rq' cp='daterange'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);
            var paramQueryData = request.ToParamQuery();
            // The GROUP BY list matches the four non-aggregated columns in the select, so each
            // output row is one customer within its channel, with summed SL and JE.
            paramQueryData.GroupBy("QuDao.QDMC,QuDao.QDDM,KeHu.KHDM,KeHu.KHMC");

            // The filter is added only when allchannels is present and exactly "0". The row's
            // channel must then appear in USERCHANNELS for the requesting usercode. Any other
            // value, or a missing key, leaves channels unrestricted.
            if (Bralalia.Utils.ValidateHelper.IsNull(request["allchannels"]) == false && request["allchannels"] == "0")
            {
                // The usercode is embedded inside a quoted SQL literal, so it is passed through
                // EscapeSqlLiteral first.
                paramQueryData.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=KeHu.QDDM)", EscapeSqlLiteral(request["usercode"])));
            }

            // This works like the channel check, but per customer: allcustomers equal to "0"
            // limits rows to customers listed in USERCUSTOMERS for the usercode.
            if (Bralalia.Utils.ValidateHelper.IsNull(request["allcustomers"]) == false && request["allcustomers"] == "0")
            {
                paramQueryData.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=KeHu.KHDM)", EscapeSqlLiteral(request["usercode"])));
            }

            // Isnull turns the totals into 0 instead of NULL when no rows match.
            paramQueryData.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE");

            var service = new LSXHFXService();
            var list = service.GetDynamicListWithPaging(paramQueryData);
            return Bralalia.Core.GenRet.Success("零售销货分析", list);
        }

        /// <summary>
        /// 获取门店销存明细
        /// </summary>
        public object GetLSDataByStore(Bralalia.Core.RequestWrapper request)
        {
            // Validation works as in GetOfStoreData; the rules live in
            // CheckArgumentForGetLSDataByStore, which GetSalesDataByGoods also uses.
            var args = CheckArgumentForGetLSDataByStore(request);
            if (args.Item1 == false) return Bralalia.Core.GenRet.Error(args.Item2, "");

            // This first-stage settings holds the placeholder token dataSql in its select, to be
            // replaced later by date-bounded sums. Unlike GetOfStoreData, the union keeps every
            // DJXZ value and carries DJXZ through. Rows join to customers on KeHu.MRCK rather than
            // KHDM.
            var settingXmlString = @"<settings>
                            <select>
                                 ShangPin.SPDM,
                                 dataSql
                            </select>
                            <from>
                                (
                                    SELECT DJXZ,CKDM,RQ,SPDM,SL,JE FROM dbo.VW_CKJXCMX_XP 
			                        UNION ALL
			                        SELECT DJXZ,CKDM,RQ,SPDM,SL,JE FROM dbo.VW_DLCKJXCMX 
                                ) AS CKJXCMX 
                                INNER JOIN dbo.KeHu ON CKJXCMX.CKDM = KeHu.MRCK 
                                INNER JOIN dbo.SHANGPIN ON CKJXCMX.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='KeHu.qddm' cp='equal'></field>
                                <field name='KeHu.khdm' cp='equal'></field>
                                <field name='SHANGPIN.fjsx1' cp='equal'></field>
                                <field name='SHANGPIN.fjsx2' cp='equal'></field>
                                <field name='SHANGPIN.fjsx3' cp='equal'></field>
                                <field name='SHANGPIN.fjsx4' cp='equal'></field>
                                <field name='SHANGPIN.fjsx5' cp='equal'></field>
                                <field name='SHANGPIN.fjsx6' cp='equal'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            var paramQueryData = request.ToParamQuery();
            // A fixed KEHU.XZDM condition with value "2" is added on top of the request-driven
            // fields from the settings.
            paramQueryData.AndWhere("KEHU.XZDM", "2");

            var startDate = "";
            var endDate = "";
            // Contains is called directly on the rq value, so this step needs rq to be present. A
            // value "X到Y" gives start X and end Y. A value without 到 is used as both start and
            // end, so the range covers that single value.
            if (request["rq"].Contains("到"))
            {
                var arrys = request["rq"].Split('到');
                startDate = arrys[0];
                endDate = arrys[1];
            }
            else
            {
                startDate = request["rq"];
                endDate = request["rq"];
            }

            // SL and JE sum only DJXZ '6', '7' and 'XP' rows dated within the range. KCSL sums SL
            // over every row dated up to the end, whatever its DJXZ. Example: a '6' row with SL 3
            // inside the range plus a row of another type with SL 10 before the start gives SL 3
            // and KCSL 13.
            var strSel1 = string.Format(@"SUM(CASE WHEN CKJXCMX.DJXZ IN ('6','7','XP') AND CKJXCMX.RQ>='{0}' AND CKJXCMX.RQ<='{1}' THEN CKJXCMX.SL ELSE 0 END) AS SL,
                                 SUM(CASE WHEN CKJXCMX.DJXZ IN ('6','7','XP') AND CKJXCMX.RQ>='{0}' AND CKJXCMX.RQ<='{1}' THEN CKJXCMX.JE ELSE 0 END) AS JE,
                                 SUM(CASE WHEN CKJXCMX.RQ<='{1}' THEN CKJXCMX.SL ELSE 0 END) AS KCSL", EscapeSqlLiteral(startDate), EscapeSqlLiteral(endDate));
            // The placeholder must be replaced after ToParamQuery and before tempTable is built,
            // because tempTable copies the Select text as it stands.
            paramQueryData.GetData().Select = paramQueryData.GetData().Select.Replace("dataSql", strSel1);
            // Grouping is by product code only, which matches the one non-aggregated column left
            // in the select.
            paramQueryData.GroupBy("ShangPin.SPDM");
            // The inner query's select, from, where and group by parts are rendered into a derived
            // table aliased A. The where part carries the request filters and the XZDM condition,
            // so the product set and totals are fixed at this point.
            var tempTable = string.Format("(select {0} from {1} where {2} group by {3}) as A", 
                paramQueryData.GetData().Select,
                paramQueryData.GetData().From,
                paramQueryData.GetData().WhereSql,
                paramQueryData.GetData().GroupBy);

            // The second-stage settings replaces the first in the request. Its where block
            // declares no fields, so the filtering comes from A. It joins A back to SHANGPIN for
            // descriptive columns and sets the default ordering used for paging.
            settingXmlString = @"<settings defaultOrderBy='ShangPin.SPDM Asc'>
                            <select>
                                 ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM,A.SL,A.JE,A.KCSL
                            </select>
                            <from>
                                TempTable
                                INNER JOIN dbo.SHANGPIN ON A.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            // ToParamQuery builds a fresh query from the second settings, replacing the
            // first-stage object.
            paramQueryData = request.ToParamQuery();
            // TempTable is a literal token in the second settings' from clause; replacing it
            // inserts the full derived-table SQL ahead of the SHANGPIN join.
            paramQueryData.GetData().From = paramQueryData.GetData().From.Replace("TempTable", tempTable);
            // The totals are taken over the A columns SL, JE and KCSL, with Isnull giving 0 when
            // nothing matches.
            paramQueryData.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(KCSL), 0) as KCSL");

            var service = new LSXHFXService();
            var list = service.GetDynamicListWithPaging(paramQueryData);
            return Bralalia.Core.GenRet.Success("商品销存明细", list);
        }

        /// <summary>
        /// 获取零售明细
        /// </summary>
        public object GetSalesDataByGoods(Bralalia.Core.RequestWrapper request)
        {
            // This check reuses the validator of GetLSDataByStore, whose inner query this method
            // mirrors.
            var args = CheckArgumentForGetLSDataByStore(request);
            if (args.Item1 == false) return Bralalia.Core.GenRet.Error(args.Item2, "");

            // This is the same first-stage query as GetLSDataByStore, plus an SPMC field compared
            // with 'like', so the product list can also be filtered by product name.
            var settingXmlString = @"<settings>
                            <select>
                                 ShangPin.SPDM,
                                 dataSql
                            </select>
                            <from>
                                (
                                    SELECT DJXZ,CKDM,RQ,SPDM,SL,JE FROM dbo.VW_CKJXCMX_XP 
			                        UNION ALL
			                        SELECT DJXZ,CKDM,RQ,SPDM,SL,JE FROM dbo.VW_DLCKJXCMX 
                                ) AS CKJXCMX 
                                INNER JOIN dbo.KeHu ON CKJXCMX.CKDM = KeHu.MRCK 
                                INNER JOIN dbo.SHANGPIN ON CKJXCMX.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='KeHu.qddm' cp='equal'></field>
                                <field name='KeHu.khdm' cp='equal'></field>
                                <field name='SHANGPIN.fjsx1' cp='equal'></field>
                                <field name='SHANGPIN.fjsx2' cp='equal'></field>
                                <field name='SHANGPIN.fjsx3' cp='equal'></field>
                                <field name='SHANGPIN.fjsx4' cp='equal'></field>
                                <field name='SHANGPIN.fjsx5' cp='equal'></field>
                                <field name='SHANGPIN.fjsx6' cp='equal'></field>
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            var paramQueryData = request.ToParamQuery();
            paramQueryData.AndWhere("KEHU.XZDM", "2");

            var startDate = "";
            var endDate = "";
            // The rq value is split into start and end dates in the same way as in
            // GetLSDataByStore.
            if (request["rq"].Contains("到"))
            {
                var arrys = request["rq"].Split('到');
                startDate = arrys[0];
                endDate = arrys[1];
            }
            else
            {
                startDate = request["rq"];
                endDate = request["rq"];
            }

            // The conditional sums follow the same SL, JE and KCSL rules as in GetLSDataByStore.
            var strSel1 = string.Format(@"SUM(CASE WHEN CKJXCMX.DJXZ IN ('6','7','XP') AND CKJXCMX.RQ>='{0}' AND CKJXCMX.RQ<='{1}' THEN CKJXCMX.SL ELSE 0 END) AS SL,
                                 SUM(CASE WHEN CKJXCMX.DJXZ IN ('6','7','XP') AND CKJXCMX.RQ>='{0}' AND CKJXCMX.RQ<='{1}' THEN CKJXCMX.JE ELSE 0 END) AS JE,
                                 SUM(CASE WHEN CKJXCMX.RQ<='{1}' THEN CKJXCMX.SL ELSE 0 END) AS KCSL", EscapeSqlLiteral(startDate), EscapeSqlLiteral(endDate));
            paramQueryData.GetData().Select = paramQueryData.GetData().Select.Replace("dataSql", strSel1);
            paramQueryData.GroupBy("ShangPin.SPDM");
            // Grouping is by product only, so A holds one row per product code.
            var tempTable = string.Format("(select {0} from {1} where {2} group by {3}) as A",
                paramQueryData.GetData().Select,
                paramQueryData.GetData().From,
                paramQueryData.GetData().WhereSql,
                paramQueryData.GetData().GroupBy);

            // Unlike GetLSDataByStore, this select also returns ShangPin.PIC, which gives each row
            // a PIC member for the loop below to write into.
            settingXmlString = @"<settings defaultOrderBy='ShangPin.SPDM Asc'>
                            <select>
                                 ShangPin.SPDM,ShangPin.SPMC,ShangPin.PIC,ShangPin.ZJF,ShangPin.SPBM,A.SL,A.JE,A.KCSL
                            </select>
                            <from>
                                TempTable
                                INNER JOIN dbo.SHANGPIN ON A.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            paramQueryData = request.ToParamQuery();
            paramQueryData.GetData().From = paramQueryData.GetData().From.Replace("TempTable", tempTable);
            paramQueryData.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(KCSL), 0) as KCSL");

            var service = new LSXHFXService();
            var list = service.GetDynamicListWithPaging(paramQueryData);

            // Each returned row on the current page has its PIC value replaced with the result of
            // GetGoodsPicFromMulImages for its product code. The column from SHANGPIN only
            // supplies the slot.
            foreach (var one in list.rows)
            {
                var shangPinService = new ShangPinService();
                one.PIC = shangPinService.GetGoodsPicFromMulImages(one.SPDM);
            }

            return Bralalia.Core.GenRet.Success("按商品汇总", list);
        }

        /// <summary>
        /// 获取零售明细
        /// </summary>
        public object GetSalesDataBySKU(Bralalia.Core.RequestWrapper request)
        {
            // This variant of the first-stage query also carries the GG1DM and GG2DM spec codes
            // through the union, so totals can be split per spec combination.
            var settingXmlString = @"<settings>
                            <select>
                                 ShangPin.SPDM,GG1DM,GG2DM,
                                 dataSql
                            </select>
                            <from>
                                (
                                    SELECT DJXZ,CKDM,RQ,SPDM,GG1DM,GG2DM,SL,JE FROM dbo.VW_CKJXCMX_XP 
			                        UNION ALL
			                        SELECT DJXZ,CKDM,RQ,SPDM,GG1DM,GG2DM,SL,JE FROM dbo.VW_DLCKJXCMX 
                                ) AS CKJXCMX 
                                INNER JOIN dbo.KeHu ON CKJXCMX.CKDM = KeHu.MRCK 
                                INNER JOIN dbo.SHANGPIN ON CKJXCMX.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='KeHu.qddm' cp='equal'></field>
                                <field name='KeHu.khdm' cp='equal'></field>
                                <field name='SHANGPIN.fjsx1' cp='equal'></field>
                                <field name='SHANGPIN.fjsx2' cp='equal'></field>
                                <field name='SHANGPIN.fjsx3' cp='equal'></field>
                                <field name='SHANGPIN.fjsx4' cp='equal'></field>
                                <field name='SHANGPIN.fjsx5' cp='equal'></field>
                                <field name='SHANGPIN.fjsx6' cp='equal'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            var paramQueryData = request.ToParamQuery();
            paramQueryData.AndWhere("KEHU.XZDM", "2");

            var startDate = "";
            var endDate = "";
            // Start and end are taken from rq as in the other two-stage methods.
            if (request["rq"].Contains("到"))
            {
                var arrys = request["rq"].Split('到');
                startDate = arrys[0];
                endDate = arrys[1];
            }
            else
            {
                startDate = request["rq"];
                endDate = request["rq"];
            }
            var strSel1 = string.Format(@"SUM(CASE WHEN CKJXCMX.DJXZ IN ('6','7','XP') AND CKJXCMX.RQ>='{0}' AND CKJXCMX.RQ<='{1}' THEN CKJXCMX.SL ELSE 0 END) AS SL,
                                 SUM(CASE WHEN CKJXCMX.DJXZ IN ('6','7','XP') AND CKJXCMX.RQ>='{0}' AND CKJXCMX.RQ<='{1}' THEN CKJXCMX.JE ELSE 0 END) AS JE,
                                 SUM(CASE WHEN CKJXCMX.RQ<='{1}' THEN CKJXCMX.SL ELSE 0 END) AS KCSL", EscapeSqlLiteral(startDate), EscapeSqlLiteral(endDate));
            paramQueryData.GetData().Select = paramQueryData.GetData().Select.Replace("dataSql", strSel1);
            // The group by adds both spec codes, so each row of A is one product and spec-code
            // pair with its own SL, JE and KCSL.
            paramQueryData.GroupBy("ShangPin.SPDM,CKJXCMX.GG1DM,CKJXCMX.GG2DM");
            var tempTable = string.Format("(select {0} from {1} where {2} group by {3}) as A",
                paramQueryData.GetData().Select,
                paramQueryData.GetData().From,
                paramQueryData.GetData().WhereSql,
                paramQueryData.GetData().GroupBy);

            // Spec names come from inner joins on GuiGe1 and GuiGe2, so an A row whose GG1DM or
            // GG2DM has no matching GGDM is dropped from both the rows and the totals. Default
            // ordering is by product, then spec codes.
            settingXmlString = @"<settings defaultOrderBy='ShangPin.SPDM,A.GG1DM,A.GG2DM'>
                            <select>
                                 ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM,GuiGe1.GGMC AS GG1MC,GuiGe2.GGMC AS GG2MC,A.SL,A.JE,A.KCSL
                            </select>
                            <from>
                                TempTable
                                INNER JOIN dbo.SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                INNER JOIN dbo.GuiGe1 ON A.GG1DM = GuiGe1.GGDM 
                                INNER JOIN dbo.GuiGe2 ON A.GG2DM = GuiGe2.GGDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            paramQueryData = request.ToParamQuery();
            // The derived table is swapped in before the flag conditions below, which refer to A
            // columns.
            paramQueryData.GetData().From = paramQueryData.GetData().From.Replace("TempTable", tempTable);

            // Each flag applies only when present and exactly "1". zerokcflag drops rows with zero
            // KCSL.
            if (Bralalia.Utils.ValidateHelper.IsNull(request["zerokcflag"]) == false && request["zerokcflag"] == "1") {
                paramQueryData.AndWhere("", "", data => "A.KCSL <> 0");
            }

            // zeroslflag drops rows with no sales quantity in the date range.
            if (Bralalia.Utils.ValidateHelper.IsNull(request["zeroslflag"]) == false && request["zeroslflag"] == "1")
            {
                paramQueryData.AndWhere("", "", data => "A.SL <> 0");
            }

            // ykcwsl keeps only rows with stock but no sales in the range. Combined with
            // zeroslflag, the two conditions exclude each other and the result is empty.
            if (Bralalia.Utils.ValidateHelper.IsNull(request["ykcwsl"]) == false && request["ykcwsl"] == "1")
            {
                paramQueryData.AndWhere("", "", data => "(A.SL = 0 and A.KCSL <> 0)");
            }

            // The totals are computed after the flag conditions, so they cover only the rows that
            // remain.
            paramQueryData.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(KCSL), 0) as KCSL");

            var service = new LSXHFXService();
            var list = service.GetDynamicListWithPaging(paramQueryData);
            return Bralalia.Core.GenRet.Success("商品销存明细", list);
        }

        #endregion
    }
}
