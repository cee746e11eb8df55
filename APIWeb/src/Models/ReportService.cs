/*
 * Builds report data from SQL Server for a request wrapper of named string parameters. The first
 * two methods follow one pattern on a shared connection: they create a uniquely named global temp
 * table, fill it with a chain of INSERT and UPDATE statements, and hand a paged dynamic query over
 * that table to GetDynamicListWithPaging. They then empty the table. The steps must run in order
 * because later UPDATEs read columns that earlier ones filled. The third method runs one small
 * query per pair of the product's two spec code lists and returns a grid of quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralalia.Core;
using Bralalia.Utils;

namespace API.Web.Models
{
    /// <summary>
    /// 报表模块服务类
    /// </summary>
    public class ReportService : ServiceBase<ModelBase>
    {
        /// <summary>
        /// 停滞销售分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetSluggishSales(RequestWrapper request)
        {
            //时间判定
            string ssrq_s = "";
            string ssrq_e = "";
            if (!ValidateHelper.IsNull(request["ssrq"]))
            {
                // A value containing '到' is split into start and end, so "A到B" gives "A" and "B".
                // Any part after a second '到' is ignored.
                if (request["ssrq"].Contains("到")){
                    var dtarray = request["ssrq"].Split('到');
                    ssrq_s = dtarray[0];
                    ssrq_e = dtarray[1];
                }
                else
                {
                    // A single value is used as both ends of the range, so a BETWEEN filter on it
                    // matches just that value.
                    ssrq_s = request["ssrq"];
                    ssrq_e = request["ssrq"];
                }
            }

            //业务日期
            string ywrq_s = "";
            string ywrq_e = "";
            // ywrq works like ssrq above. Here the range only feeds the @0/@1 parameters of the
            // date-filtered UPDATE variants below.
            if (!ValidateHelper.IsNull(request["ywrq"]))
            {
                if (request["ywrq"].Contains("到"))
                {
                    var dtarray = request["ywrq"].Split('到');
                    ywrq_s = dtarray[0];
                    ywrq_e = dtarray[1];
                }
                else
                {
                    ywrq_s = request["ywrq"];
                    ywrq_e = request["ywrq"];
                }
            }

            //初始化临时表
            db.UseSharedConnection(true);
            //创建临时表
            string Dynamicstable = string.Format("##BSTempTableName{0}", Guid.NewGuid().ToString("N").ToUpper());
            // '##' makes this a global temp table visible to other sessions, and the upper-case
            // 32-character GUID suffix gives each call its own table. Statements below run on the
            // shared connection switched on above, so the table stays reachable by every later
            // step.
            string sql_t = " EXEC Pro_CreateTJ ''," + Dynamicstable;
            db.Sql(sql_t,Dynamicstable).Execute();
            // Every SL_* and date column starts NULL and is filled by the UPDATEs that follow.
            // RATE_UNKEHUDAY and RATE_SL are read by the final select but not assigned by any
            // statement in this method.
            sql_t = "CREATE TABLE " + Dynamicstable + "(\r\n                    [SPDM] [VARCHAR] (20) NULL,[SPMC] [VARCHAR] (50) NULL,[ZJF] [VARCHAR] (20) NULL," +
                    " [SL_JRD] [FLOAT] NULL,[SL_JH] [FLOAT] NULL, [SL_JSEND] [FLOAT] NULL,[RQ_FIRJH] VARCHAR (10) NULL," +
                    " [SL_KC] [INT] NULL,[DAYS_JH] [INT] NULL,"+
                    "   [SL_PFXH] [FLOAT] NULL,[SL_PFTH] [FLOAT] NULL,[SL_PFSX] [FLOAT] NULL, " +
                    "[SL_PFKEHU] [FLOAT] NULL,[SL_UNPFKEHU] [FLOAT] NULL, " +
                    "[SL_DAYSKEHU] [FLOAT] NULL,[SL1_DAYSKEHU] [FLOAT] NULL,[SL2_DAYSKEHU] [FLOAT] NULL,[RQ_DAYSKEHUFIR]  VARCHAR (10) NULL,"+
                    " [RATE_UNKEHUDAY] [FLOAT] NULL,[RATE_SL] [FLOAT] NULL, " +
                    " [GG1DM] [VARCHAR] (20) NULL,[GG1MC] [VARCHAR] (50) NULL, " +
                    " [GG2DM] [VARCHAR] (20) NULL,[GG2MC] [VARCHAR] (50) NULL" +
                "\r\n                )";
            db.Sql(sql_t).Execute();

            //新增记录(商品的全部记录)
            sql_t = "INSERT INTO " + Dynamicstable + "(SPDM,SPMC,ZJF,SL_PFXH,gg1dm,gg1mc,gg2dm,gg2mc)" +
            " select    VW_PFXHMX.SPDM,SHANGPIN.SPMC,SHANGPIN.ZJF, SUM(0) AS SL_PFXH," +
            " VW_PFXHMX.GG1DM ,guige1.GGMC AS gg1mc ,VW_PFXHMX.GG2DM ,guige2.ggmc AS gg2mc " +
            " FROM VW_PFXHMX   LEFT JOIN SHANGPIN ON VW_PFXHMX.SPDM=SHANGPIN.SPDM " +
            " LEFT JOIN guige1 ON VW_PFXHMX.GG1DM = GuiGe1.GGDM " +
            " LEFT JOIN guige2 ON VW_PFXHMX.GG2DM = GuiGe2.GGDM " +
            " WHERE  1=1 " +
            " GROUP BY VW_PFXHMX.SPDM,SHANGPIN.SPMC,SHANGPIN.ZJF,VW_PFXHMX.GG1DM ,guige1.GGMC " +
            " ,VW_PFXHMX.GG2DM,guige2.ggmc";
            // Seeds one row per distinct SPDM, GG1DM and GG2DM combination found in VW_PFXHMX,
            // with SL_PFXH set to 0 by SUM(0). Most UPDATEs below match on SPDM alone, so all
            // colour and size rows of a product get the same totals, and the final GROUP BY with
            // MAX collapses them into one row.
            db.Sql(sql_t).Execute();

            //数量统计（近日到）
            sql_t = "UPDATE " + Dynamicstable + " SET SL_JRD=AA.SL_JRD" +
                " FROM ( " +
                " SELECT SUM(SL) AS SL_JRD,SPDM" +" AS SPDM" +" FROM (" +
                " SELECT SUM(SL-SL_3) AS SL,SPDM FROM JORDERMX  GROUP BY SPDM UNION ALL" +
                " SELECT SUM(-(SL-SL_3))AS SL,SPDM FROM JTSQDMX GROUP BY SPDM " +
                " ) AS JORDERSQMX  GROUP BY JORDERSQMX.SPDM" +
                " )  AA" +
                " WHERE  AA.SPDM=" + Dynamicstable + ".SPDM ";

            // Nets SL-SL_3 from JORDERMX against the same difference from JTSQDMX, which is
            // negated before the UNION ALL is summed. Example: 100-20 in JORDERMX and 10 in
            // JTSQDMX gives 70. Products with no rows in either table keep NULL.
            db.Sql(sql_t).Execute();

            //数量统计（进货）
            sql_t = "UPDATE " + Dynamicstable + " SET SL_JH=AA.SL_JH " +
                 "  FROM (SELECT SPDM,SUM(CASE WHEN DJLX='2' THEN SL3 " +
                 " WHEN DJLX='3' THEN (-1)*SL4 END )" +" AS SL_JH" +" FROM VW_JHJXCMX GROUP BY SPDM) AA" +
                 "  WHERE " +
                 "  AA.SPDM=" + Dynamicstable + ".SPDM";
            // Rows with DJLX '2' add SL3 and rows with DJLX '3' subtract SL4. Other DJLX values
            // yield NULL, which SUM skips. Example: SL3 50 and SL4 5 give 45.
            db.Sql(sql_t).Execute();

            //数量统计（近送）
            sql_t = "UPDATE " + Dynamicstable + " SET SL_JSEND=AA.SL_JSEND" +
                " FROM ( " +
                " SELECT SUM(SL) AS SL_JSEND,SPDM" + " AS SPDM " + " FROM (" +
                " SELECT SUM(SL-isnull(SL_3, 0)-ISNULL(SL_2,0)) AS SL,SPDM FROM JORDERMX " +
                " GROUP BY SPDM UNION ALL" +
                " SELECT SUM(-(SL-isnull(SL_3, 0)-ISNULL(SL_2,0))) AS SL,SPDM FROM JTSQDMX " +
                " GROUP BY SPDM " +
                " ) AS SL_JSENDMX " +
                " GROUP BY SPDM " +

                "   )  AA" +
                " WHERE " +
                " AA.SPDM=" + Dynamicstable + ".SPDM";
            // Same netting as SL_JRD, but SL_2 is also subtracted and NULL SL_2 or SL_3 count as
            // 0. Example: SL 100, SL_3 20, SL_2 30 gives 50.
            db.Sql(sql_t).Execute();

            //最初进货日期
            sql_t = "UPDATE " + Dynamicstable + " SET RQ_FIRJH  " +
                    "=SUBSTRING(CONVERT(CHAR,AA.RQ_FIRJH,120),1,10)," +
                    "DAYS_JH=DATEDIFF(day,AA.RQ_FIRJH,GETDATE())"+
                    " FROM (SELECT MIN(RQ) AS RQ_FIRJH, SPDM" +
                    "       FROM VW_SPJHD GROUP BY SPDM ) AA" +
                    "  WHERE   AA.SPDM=" + Dynamicstable + ".SPDM";
            // CONVERT style 120 produces 'yyyy-mm-dd hh:mi:ss', and the first 10 characters keep
            // only the date for the VARCHAR(10) column. DAYS_JH counts day boundaries from the
            // earliest RQ to now.
            db.Sql(sql_t).Execute();

            //库存统计
            sql_t = "UPDATE " + Dynamicstable + " SET " +
                    " SL_KC=(SELECT SUM(SL) FROM VW_CKJXCMX AA " +
                    "WHERE AA.QR='1' AND AA.SPDM=" + Dynamicstable + ".SPDM )";
            // A correlated subquery with no outer WHERE, so every row is assigned. Products with
            // no QR '1' rows in VW_CKJXCMX get NULL.
            db.Sql(sql_t).Execute();

            //数量统计（批发销货）
            string sql_plxh_where = "";
            // Both variants receive ywrq_s and ywrq_e as @0 and @1. The unfiltered text simply
            // never references them, so one Execute call serves both. BETWEEN includes both ends.
            if(! ValidateHelper.IsNull(request["ywrq"])){
            sql_plxh_where = "UPDATE " + Dynamicstable + " SET SL_PFXH =AA.SL_PFXH " +
                   "   FROM (SELECT SPDM,SUM(SL) AS SL_PFXH FROM VW_PFXHMX " +
                   " WHERE VW_PFXHMX.DJXZ='8' AND (vw_PFXHMX.RQ BETWEEN @0 AND @1) GROUP BY SPDM ) AA " +
                   "   WHERE "+
                   "  AA.SPDM=" + Dynamicstable + ".SPDM ";
            }else{
                sql_plxh_where = "UPDATE " + Dynamicstable + " SET SL_PFXH =AA.SL_PFXH " +
                                       "   FROM (SELECT SPDM,SUM(SL) AS SL_PFXH FROM VW_PFXHMX " +
                                       " WHERE VW_PFXHMX.DJXZ='8' GROUP BY SPDM ) AA " +
                                       "   WHERE " +
                                       "  AA.SPDM=" + Dynamicstable + ".SPDM ";
            }
                // Products without any DJXZ '8' rows are not matched and keep the 0 seeded by the
                // INSERT.
                db.Sql(sql_plxh_where, ywrq_s, ywrq_e).Execute();

            //数量统计（批发退货）吧退回的数量加到销货的数量中做批发数
           string sql_plth_where = "";
            if (!ValidateHelper.IsNull(request["ywrq"]))
            {
                sql_plth_where = "UPDATE " + Dynamicstable + " SET SL_PFTH =AA.SL_PFTH " +
                      "   FROM (SELECT SPDM,SUM(SL) AS SL_PFTH FROM VW_PFXHMX " +
                      " WHERE VW_PFXHMX.DJXZ='9' AND (vw_PFXHMX.RQ BETWEEN @0 AND @1) GROUP BY SPDM ) AA " +
                      "   WHERE " +
                      "  AA.SPDM=" + Dynamicstable + ".SPDM ";
            }
            else
            {
                sql_plth_where = "UPDATE " + Dynamicstable + " SET SL_PFTH =AA.SL_PFTH " +
                                       "   FROM (SELECT SPDM,SUM(SL) AS SL_PFTH FROM VW_PFXHMX " +
                                       " WHERE VW_PFXHMX.DJXZ='9' GROUP BY SPDM ) AA " +
                                       "   WHERE " +
                                       "  AA.SPDM=" + Dynamicstable + ".SPDM";
            }
            // SL_PFTH was never seeded, so it stays NULL for products without DJXZ '9' rows. The
            // next step therefore wraps it in ISNULL.
            db.Sql(sql_plth_where, ywrq_s, ywrq_e).Execute();

            //（批发销货）销售数为销货数
            sql_t = "UPDATE " + Dynamicstable + " SET SL_PFSX = SL_PFXH + isnull(SL_PFTH,'0') ";
            // This has no WHERE, so it applies to every row. The string '0' converts to numeric
            // zero. Example: SL_PFXH 10 with NULL SL_PFTH gives 10, and with SL_PFTH -3 it gives
            // 7.
            db.Sql(sql_t).Execute();

            //数量统计(有做送货的客户数)
            string sql_kehu_where = "";
            if (!ValidateHelper.IsNull(request["ywrq"]))
            {
                sql_kehu_where = "UPDATE " + Dynamicstable + " SET SL_PFKEHU =AA.SL_PFKEHU" +
                    "   FROM (  SELECT COUNT(*)AS SL_PFKEHU,SPDM FROM " +
                    " ( " +
                    " SELECT DISTINCT DM1,SPDM FROM VW_PFXHMX,Kehu WHERE DJXZ='8' " +
                    "And Kehu.Khdm=VW_PFXHMX.Dm1 and ISNULL(Kehu.TZSY,'0')='0' " +
                    " AND (VW_PFXHMX.RQ BETWEEN @0 AND @1) " +
                    " GROUP BY SPDM,DM1 HAVING SUM(VW_PFXHMX.SL)<>0 " +
                    " ) AS VW_PFXHMX GROUP BY SPDM" +
                    "  ) AA" +
                    "  WHERE " +
                    "  AA.SPDM=" + Dynamicstable + ".SPDM";
            }
            else
            {
                sql_kehu_where = "UPDATE " + Dynamicstable + " SET SL_PFKEHU =AA.SL_PFKEHU" +
                    "   FROM (  SELECT COUNT(*)AS SL_PFKEHU,SPDM FROM " +
                    " ( " +
                    " SELECT DISTINCT DM1,SPDM FROM VW_PFXHMX,Kehu WHERE DJXZ='8' " +
                    "And Kehu.Khdm=VW_PFXHMX.Dm1 and ISNULL(Kehu.TZSY,'0')='0' " +
                    " GROUP BY SPDM,DM1 HAVING SUM(VW_PFXHMX.SL)<>0 " +
                    " ) AS VW_PFXHMX GROUP BY SPDM" +
                    "  ) AA" +
                    "  WHERE " +
                    "  AA.SPDM=" + Dynamicstable + ".SPDM";
            }
            // For each product, this counts customers (DM1) found in Kehu with TZSY NULL or '0'
            // whose net DJXZ '8' quantity is not zero. A customer with +5 and -5 drops out through
            // the HAVING clause.
            db.Sql(sql_kehu_where, ywrq_s, ywrq_e).Execute();

            //数量统计(没做送货的客户数)
            sql_t = "UPDATE " + Dynamicstable + " SET SL_UNPFKEHU =KEHU.SL_UNPFKEHU-ISNULL(SL_PFKEHU,0)" +
                "   FROM (   SELECT COUNT(*)AS SL_UNPFKEHU FROM KEHU WHERE ISNULL(TZSY,'0')='0' " +
                "   AND XZDM='1' " +
                " ) KEHU";
            // Every row receives the count of Kehu rows with TZSY unset and XZDM '1', minus that
            // row's SL_PFKEHU. Example: 40 customers and 15 buyers gives 25. A NULL SL_PFKEHU
            // leaves the full 40.
            db.Sql(sql_t).Execute();

            //数量统计（送货次数）
            string sql_days_where = "";
            if (!ValidateHelper.IsNull(request["ywrq"]))
            {
                sql_days_where = "UPDATE " + Dynamicstable + " SET SL_DAYSKEHU= AA.CNT " +
                    " FROM ( SELECT CASE COUNT(*) WHEN 0 THEN 0 ELSE COUNT(*) END AS CNT,SPDM FROM " +
                    "  (SELECT MAIN.DJBH,MAIN.DM1,MX.SPDM  " +
                    "  FROM PFXHD MAIN INNER JOIN PFXHDMX MX ON MAIN.DJBH=MX.DJBH " +
                    "  WHERE ISNULL(MX.BYZD1,'0')='1' AND (MAIN.RQ BETWEEN @0 AND @1)" +
                    " GROUP BY MAIN.DJBH,MAIN.DM1,MX.SPDM " +
                    "  HAVING SUM(MX.SL)<>0 )A GROUP BY A.SPDM" +
                    ") AA  " +
                    " WHERE AA.SPDM=" + Dynamicstable + ".SPDM";
            }else{
                sql_days_where = "UPDATE " + Dynamicstable + " SET SL_DAYSKEHU= AA.CNT " +
                    " FROM ( SELECT CASE COUNT(*) WHEN 0 THEN 0 ELSE COUNT(*) END AS CNT,SPDM FROM " +
                    "  (SELECT MAIN.DJBH,MAIN.DM1,MX.SPDM  " +
                    "  FROM PFXHD MAIN INNER JOIN PFXHDMX MX ON MAIN.DJBH=MX.DJBH " +
                    "  WHERE ISNULL(MX.BYZD1,'0')='1' " +
                    " GROUP BY MAIN.DJBH,MAIN.DM1,MX.SPDM " +
                    "  HAVING SUM(MX.SL)<>0 )A GROUP BY A.SPDM" +
                    ") AA  " +
                    " WHERE AA.SPDM=" + Dynamicstable + ".SPDM";
            }
            // Counts, per product, the document groups (DJBH with DM1) whose PFXHDMX lines have
            // BYZD1 '1' and a non-zero net quantity. The optional date range filters the header
            // RQ.
            db.Sql(sql_days_where, ywrq_s, ywrq_e).Execute();

            //数量统计（送货量）SL1_DAYSKEHU
            string sql_dayssl_where = "";
            if (!ValidateHelper.IsNull(request["ywrq"]))
            {
                sql_dayssl_where = "UPDATE " + Dynamicstable + " SET SL1_DAYSKEHU=AA.SL" +
                                   "  FROM( SELECT MX.SPDM,SUM(ISNULL(MX.SL,0)) as SL   " +
                 "      FROM PFXHD MAIN INNER JOIN PFXHDMX MX ON MAIN.DJBH=MX.DJBH   " +
                 "      WHERE ISNULL(MX.BYZD1,'0')='1' " +
                " AND (MAIN.RQ BETWEEN @0 AND @1) " +
                "  GROUP BY MX.SPDM HAVING SUM(ISNULL(MX.SL,0))<>0 " +
                " ) AA," + Dynamicstable +

                " WHERE AA.spdm=" + Dynamicstable + ".SPDM";
            }
            else
            {
                sql_dayssl_where = "UPDATE " + Dynamicstable + " SET SL1_DAYSKEHU=AA.SL" +
                                   "  FROM( SELECT MX.SPDM,SUM(ISNULL(MX.SL,0)) as SL   " +
                  "      FROM PFXHD MAIN INNER JOIN PFXHDMX MX ON MAIN.DJBH=MX.DJBH   " +
                  "      WHERE ISNULL(MX.BYZD1,'0')='1' " +
                 "  GROUP BY MX.SPDM HAVING SUM(ISNULL(MX.SL,0))<>0 " +
                 " ) AA," + Dynamicstable +

                 " WHERE AA.spdm=" + Dynamicstable + ".SPDM";
            }
            // Sums the same BYZD1 '1' line quantities per product. Products whose total nets to
            // zero are removed by HAVING and keep NULL.
            db.Sql(sql_dayssl_where, ywrq_s, ywrq_e).Execute();

            //数量统计 （天数客户数SL2_DAYSKEHU）
           string sql_skhs_where = "";
            if (!ValidateHelper.IsNull(request["ywrq"]))
            {
                sql_skhs_where = "UPDATE " + Dynamicstable + " SET SL2_DAYSKEHU=AA.CNT   " +
                    "  FROM ( SELECT COUNT(1) AS CNT,SPDM FROM ( " +
                     "      SELECT DISTINCT MAIN.DM1,MX.SPDM    " +
                     "      FROM PFXHD MAIN INNER JOIN PFXHDMX MX ON MAIN.DJBH=MX.DJBH  " +
                     "      WHERE ISNULL(MX.BYZD1,'0')='1'  " +
                    " AND (MAIN.RQ BETWEEN @0 AND @1) " +
                     "      GROUP BY MAIN.DM1,MX.SPDM HAVING SUM(ISNULL(MX.SL,0))<>0 " +
                     "  ) A GROUP BY A.SPDM  " +
                     " ) AA  WHERE AA.spdm=" + Dynamicstable + ".SPDM";
            }
            else
            {
                sql_skhs_where = "UPDATE " + Dynamicstable + " SET SL2_DAYSKEHU=AA.CNT   " +
                    "  FROM ( SELECT COUNT(1) AS CNT,SPDM FROM ( " +
                     "      SELECT DISTINCT MAIN.DM1,MX.SPDM    " +
                     "      FROM PFXHD MAIN INNER JOIN PFXHDMX MX ON MAIN.DJBH=MX.DJBH  " +
                     "      WHERE ISNULL(MX.BYZD1,'0')='1'  " +
                     "      GROUP BY MAIN.DM1,MX.SPDM HAVING SUM(ISNULL(MX.SL,0))<>0 " +
                     "  ) A GROUP BY A.SPDM  " +
                     " ) AA  WHERE AA.spdm=" + Dynamicstable + ".SPDM";
            }
            // Counts distinct customers per product over the same lines. Example: customer A on
            // two documents and B on one gives SL_DAYSKEHU 3 and SL2_DAYSKEHU 2.
            db.Sql(sql_skhs_where, ywrq_s, ywrq_e).Execute();

            //数量统计(最近送货日期RQ_DAYSKEHUFIR)
            sql_t = "UPDATE " + Dynamicstable + " SET RQ_DAYSKEHUFIR " +
                    " =SUBSTRING(CONVERT(CHAR,VW_PFXHD.RQ_DAYSKEHUFIR,120),1,10) " +
                    " FROM (SELECT MAX(RQ) AS RQ_DAYSKEHUFIR, SPDM,GG1DM,GG2DM" +
                    "        FROM VW_PFXHD GROUP BY SPDM,GG1DM,GG2DM ) VW_PFXHD" +
                    "   WHERE " +
                    "   VW_PFXHD.SPDM=" + Dynamicstable + ".SPDM " +
                    "   AND " + Dynamicstable + ".GG1DM = VW_PFXHD.GG1DM AND " + Dynamicstable + ".GG2DM = VW_PFXHD.GG2DM";
            // Unlike the other per-product steps, this also matches GG1DM and GG2DM, so each
            // colour and size row gets its own latest RQ from VW_PFXHD, unfiltered by ywrq. Rows
            // with NULL spec codes fail the equality test and stay NULL.
            db.Sql(sql_t).Execute();

            db.Sql(sql_t).Execute();
            //创建动态查询设置
            string settingXmlString = @"<settings defaultOrderBy='spdm Asc'>
                            <select>
                                  AA.spdm,AA.spmc,AA.zjf,max(sl_jrd) as sl_jrd, 
                                    max(sl_JH) as sl_jh, max(sL_jsend) as sl_jsend,
                                    min(rq_firjh) as rq_firjh,max(sl_kc) as sl_kc,max(days_jh) as days_jh,
                                    max(sl_pfxh) as sl_pfxh,max(sl_pfth) as sl_pfth,
                                    max(sl_pfsx) as sl_pfsx,max(sl_pfkehu) as sl_pfkehu,
                                    max(sl_unpfkehu) as sl_unpfkehu,max(sl_dayskehu) as sl_dayskehu,
                                    max(sl1_dayskehu) as sl1_dayskehu,max(sl2_dayskehu) as sl2_dayskehu,
                                    max(rq_dayskehufir) as rq_dayskehufir,max(rate_unkehuday) as rate_unkehuday,
                                    max(rate_sl) as rate_sl
                            </select>
                            <from>
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            // The select list aggregates because each product has one row per spec pair. MIN on
            // rq_firjh picks the earliest date, since 'yyyy-mm-dd' strings sort in date order.
            // Results are sorted by spdm ascending unless the request says otherwise.
            request.LoadSettingXmlString(settingXmlString);
            var pquery = request.ToParamQuery();
            // AA is the alias the select list relies on. The comma join with SHANGPIN needs the
            // condition on the next line, or it would pair every temp row with every product.
            pquery.From(Dynamicstable + " AA,SHANGPIN");
            pquery.AndWhere(data => "AA.SPDM=SHANGPIN.SPDM");
            if(!ValidateHelper.IsNull(request["spdm"])){
                // Each filter value is placed inside a quoted SQL literal with every single quote
                // doubled, so an apostrophe in the input stays part of the value.
                pquery.AndWhere(data => string.Format("AA.SPDM = '{0}'",request["spdm"].Replace("'", "''")));
            }
            if(!ValidateHelper.IsNull(request["fjsx1"])){
                pquery.AndWhere(data => string.Format("SHANGPIN.FJSX1 = '{0}'",request["fjsx1"].Replace("'", "''")));
            }
            if(!ValidateHelper.IsNull(request["fjsx2"])){
                pquery.AndWhere(data => string.Format("SHANGPIN.FJSX2 = '{0}'",request["fjsx2"].Replace("'", "''")));
            }
            if(!ValidateHelper.IsNull(request["fjsx3"])){
                pquery.AndWhere(data => string.Format("SHANGPIN.FJSX3 = '{0}'",request["fjsx3"].Replace("'", "''")));
            }
            if(!ValidateHelper.IsNull(request["fjsx4"])){
                pquery.AndWhere(data => string.Format("SHANGPIN.FJSX4 = '{0}'",request["fjsx4"].Replace("'", "''")));
            }
            if (!ValidateHelper.IsNull(request["ssrq"]))
            {
                // The ssrq range applies to SHANGPIN.dtDefine2 and includes both ends. A single
                // ssrq value makes both bounds equal.
                pquery.AndWhere(data => string.Format(
                    "SHANGPIN.dtDefine2 BETWEEN '{0}' AND '{1}'", ssrq_s.Replace("'", "''"), ssrq_e.Replace("'", "''")));
            }
            // The grouping columns match the non-aggregated columns of the select list.
            pquery.GroupBy("AA.spdm,AA.spmc,AA.zjf");
            //获取带分页的动态查询结果
            var rsp = GetDynamicListWithPaging(pquery);

            //删除临时表（sqlserver链接空闲的时候会自动删除临时表）
            sql_t = "delete from " + Dynamicstable;
            // DELETE removes the rows but leaves the table in place.
            db.Sql(sql_t).Execute();

            return rsp;
        }

        /// <summary>
        /// 销售客户分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetKHSL(RequestWrapper request)
        {
            //参数
            string spdm = request["spdm"];
            // type is parsed with Int32.Parse below, so a missing or non-numeric value throws
            // after the temp table has been created and before any rows are inserted. spdm is
            // bound as @0 in every statement that follows.
            string type = request["type"];
            //初始化临时表
            db.UseSharedConnection(true);
            //创建临时表
            string Dynamicstable = string.Format("##BSTempTableName{0}", Guid.NewGuid().ToString("N").ToUpper());
            // Uses the same uniquely named global temp table on the shared connection as
            // GetSluggishSales.
            string sql_t = " EXEC Pro_CreateTJ ''," + Dynamicstable;
            db.Sql(sql_t, Dynamicstable).Execute();
            sql_t = "CREATE TABLE " + Dynamicstable + "(" +
                    "  [KHDM] [VARCHAR] (20) NULL,[KHMC] [VARCHAR] (50) NULL,[KHLB] [VARCHAR] (50) NULL,[SPDM] [VARCHAR] (20) NULL," +
            " [SL_JH] [NUMERIC] (18,6) NULL,[JH_RQ] [datetime] NULL," +
            "  [SL_TH] [NUMERIC] (18,6) NULL,[TH_RQ] [datetime] NULL," +
            "  [XS_JH] [NUMERIC] (18,6) )";
            // Holds one row per customer. The UPDATEs below join on KHDM only, so SPDM is
            // informational and stays NULL for rows inserted by the type 1 branch.
            db.Sql(sql_t).Execute();

            //新玩法，把所有有进货的客户都加进来，在进行进销货查询的时候，不用再去判断，可以提高效率
            sql_t = "INSERT INTO " + Dynamicstable + "(KHDM,KHMC,SPDM,KHLB)  " +
            "SELECT  DISTINCT VW_PFXHMX.DM1 AS KHDM,KEHU.KHMC,VW_PFXHMX.SPDM,KHLB.LBMC as KHLB " +
            "FROM VW_PFXHMX,KEHU,KHLB  " +
            "WHERE  VW_PFXHMX.DM1=KEHU.KHDM  AND KHLB.LBDM = KeHu.LBDM " +
            "AND   VW_PFXHMX.DJXZ='8' and ISNULL(Kehu.TZSY,'0')='0'   " +
            " AND VW_PFXHMX.SPDM=@0 ORDER BY VW_PFXHMX.SPDM";
            // The branch replaces the statement rather than adding a second insert. Type 1 loads
            // active XZDM '1' customers with no DJXZ '8' row for the product, and any other number
            // loads customers that have one. The default query joins KHLB directly, which drops
            // customers without a matching category, while the type 1 query keeps them with a NULL
            // KHLB.
            if(Int32.Parse(type)==1){
                /*查出没有进货过的客户*/
                sql_t = "INSERT INTO " + Dynamicstable + "(KHDM,KHMC,KHLB) " +
                " SELECT KHDM,KHMC,KHLB.LBMC as KHLB FROM" +
                " KEHU left join KHLB on KHLB.LBDM = KeHu.LBDM " +
                "WHERE XZDM='1' and ISNULL(Kehu.TZSY,'0')='0' " +
                " AND KHDM NOT IN( SELECT DISTINCT VW_PFXHMX.DM1 AS KHDM" +
                " FROM VW_PFXHMX" +
                " WHERE  VW_PFXHMX.DJXZ='8' " +
                " AND VW_PFXHMX.SPDM = @0)";
            }
            db.Sql(sql_t, spdm).Execute();

            //获客户进货数量进货日期退货数量退货日期信息
            sql_t = " UPDATE " + Dynamicstable + " SET " + Dynamicstable + ".SL_JH=B.SL_JH," +
                "" + Dynamicstable + ".SL_TH=B.SL_TH, " + Dynamicstable + ".JH_RQ=B.JH_RQ, " +
                "" + Dynamicstable + ".TH_RQ=B.TH_RQ " +
                " FROM " + Dynamicstable + ",(" +
                " SELECT SPDM,SUM(CASE WHEN DJXZ='8' THEN SL else 0 END)" +
                "  AS SL_JH " +
                " ,SUM(CASE WHEN DJXZ='9' THEN SL else 0 END) " +
                " AS SL_TH,VW_PFXHMX.DM1" +
                " AS KHDM," +
                " MAX(CASE WHEN DJXZ='8' THEN RQ else NULL END) " +
                " AS JH_RQ, " +
                "  MAX(CASE WHEN DJXZ='9' THEN RQ else NULL END) " +
                " AS TH_RQ " +
                "   FROM VW_PFXHMX" +
                "  WHERE SPDM=@0" +
                "  GROUP BY SPDM,VW_PFXHMX.DM1 " +
                " ) B WHERE " +
                "  " +
                " B.KHDM=" + Dynamicstable + ".KHDM ";

            // Per customer, DJXZ '8' quantities go to SL_JH and DJXZ '9' quantities to SL_TH, each
            // with its latest RQ. ELSE 0 keeps other types out of the sums, and ELSE NULL lets MAX
            // ignore them. In type 1, rows can still pick up '9' values, since only '8' rows
            // excluded those customers.
            db.Sql(sql_t, spdm).Execute();
            //获取客户销售数量
            sql_t = " UPDATE " + Dynamicstable + " SET " +
                Dynamicstable + ".XS_JH=B.XS_JH" +
                " FROM " + Dynamicstable + ",(" +
                " SELECT SUM(VW_DLLSDMX.SL) AS XS_JH," +
                " VW_DLLSDMX.DM1 " +
                " AS KHDM" +
                "  FROM " +
                "  VW_DLLSDMX" +
                "    WHERE SPDM=@0" +
                "  GROUP BY VW_DLLSDMX.DM1 " +
                " ) B " +
                " where " +
                "  B.KHDM=" + Dynamicstable + ".KHDM ";
            // XS_JH sums VW_DLLSDMX quantities per DM1 for the product. Customers with no such
            // rows keep NULL.
            db.Sql(sql_t, spdm).Execute();

            //创建动态查询设置
            string settingXmlString = @"<settings defaultOrderBy='KHDM Asc'>
                            <select>
                            </select>
                            <from>
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);
            var pquery = request.ToParamQuery();
            // The query reads the temp table alone, with no join, and is ordered by KHDM ascending
            // by default.
            pquery.From(Dynamicstable);
            //获取带分页的动态查询结果
            var rsp = GetDynamicListWithPaging(pquery);
            //删除临时表（sqlserver链接空闲的时候会自动删除临时表）
            sql_t = "delete from " + Dynamicstable;
            // DELETE empties the table after the paged result has been obtained, and the table
            // itself remains.
            db.Sql(sql_t).Execute();
            return rsp;
        }

        /// <summary>
        /// 销售数量按颜色尺码分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetKCSL(RequestWrapper request)
        {
            //获取商品代码
            string spdm = request["spdm"];
            string sql = "SELECT GUIGE1.GGDM,GUIGE1.GGMC FROM SPGG1,GUIGE1 WHERE SPGG1.GGDM=GUIGE1.GGDM " +
                "AND SPGG1.SPDM=@0 ORDER BY GUIGE1.GGDM ";
            // The first spec list is ordered by GGDM, and its entries become the outer loop below.
            var gg1dm_list = db.Sql(sql, spdm).QueryMany<dynamic>();
            sql = "SELECT GUIGE2.GGDM,GUIGE2.GGMC FROM SPGG2,GUIGE2 WHERE SPGG2.GGDM=GUIGE2.GGDM " +
                    "AND SPGG2.SPDM=@0 ORDER BY GUIGE2.GGWZ2";
            // The second spec list is ordered by GGWZ2 rather than by code, which fixes the order
            // of cells within each outer entry.
            var gg2dm_list = db.Sql(sql, spdm).QueryMany<dynamic>();
            List<dynamic> kc_list = new List<dynamic>();
            // The returned dictionary has three keys: "color" holds the first list, "size" the
            // second, and "data" the cells, so a caller can rebuild the grid from the two axes.
            Dictionary<string, dynamic> kc_dic = new Dictionary<string, dynamic>();
            kc_dic.Add("color",gg1dm_list);
            kc_dic.Add("size", gg2dm_list);
            // This runs one query per pair. Example: 3 first-list codes and 4 second-list codes
            // give 12 queries and 12 cells, ordered by first list, then second. If either list is
            // empty, data is an empty list.
            foreach(var gg1dm in gg1dm_list){
                string ky = gg1dm.GGDM;
                foreach(var gg2dm in gg2dm_list){
                    string kx = gg2dm.GGDM;
                    // Sums SL in vw_ckjxcmx for rows with qr '1' that match the product and both
                    // spec codes exactly.
                    sql = " SELECT SUM(SL) as SL_KC FROM vw_ckjxcmx where qr='1' and SPDM=@0 and GG1DM=@1 and GG2DM = @2";
                    var value = db.Sql(sql,spdm,ky,kx).QuerySingle<Int32>();
                    dynamic cell = new
                    {
                        colorName = gg1dm.GGMC,
                        sizeName = gg2dm.GGMC,
                        sl_kc = value
                    };
                    kc_list.Add(cell);
                }
            }
            // data is added after the loops, so its cells follow the same order as the two axis
            // lists.
            kc_dic.Add("data",kc_list);
            return kc_dic;
        }
    }
}
