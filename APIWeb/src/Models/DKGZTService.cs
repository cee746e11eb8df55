/*
 * Loads, queries and saves one DKGZT bill together with its four child tables: DKGZT_FH for sales,
 * DKGZT_TH for returns, DKGZT_SK for receipts and DKGZT_FY for costs. It also answers price, count
 * and history lookups from PFXHD/PFXHDMX and VW_PFXHMX. A save enters through Edit(JObject), which
 * checks stock with VerifyInventory and then runs the transactional Edit overload. That overload
 * calls the hooks in order: OnBeforEditMaster assigns DJBH, OnBeforEditDetail copies it into
 * inserted rows, and OnAfterEdit runs EditSettlement when YS is 1. EditSettlement turns the bill
 * into downstream documents and YSYF balance changes. Every method shares the base class's db
 * connection and Msg holder, and a throw inside the save rolls all of it back.
 */
namespace API.Web.Models
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Dynamic;
    using System.Linq;
    using Bralalia.Core;
    using Bralalia.Utils;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Builds on ServiceBase&lt;DKGZT&gt;, whose db, Msg, Logger, GetDynamic, GetDynamicList and
    /// BuilderParse members are used throughout. The read methods return anonymous or dynamic
    /// objects. The save path overrides the base edit hooks.
    /// </summary>
    public class DKGZTService : ServiceBase<DKGZT>
    {
        /// <summary>
        /// 获取销售单详细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request)
        {
            // Gathers the header figures and all three detail lists into one ExpandoObject. The
            // request needs dm1, which goes to YSYFService both as the GetXyxx argument and as
            // khdm for the debt lookup. It also needs djbh, which filters the three detail
            // queries.
            dynamic rel = new ExpandoObject();

            //基本信息
            var srv = new YSYFService();
            // GetXyxx supplies SFZ and XYJE. DebtMoney comes from a second YSYFService call inside
            // GetDebtMoney, so two service instances are created for each request.
            var data = srv.GetXyxx(request["dm1"]);
            rel.MainInfo = new
            {
                DebtMoney = GetDebtMoney(request),
                SFZ = data.SFZ,
                XYJE = data.XYJE
            };

            //商品详细信息
            rel.DetailsOfGoods = GetDetailsOfGoods(request);

            //收款详细信息
            rel.DetailsOfReceipt = GetDetailsOfReceipt(request);

            //费用详细信息
            rel.DetailsOfCost = GetDetailsOfCost(request);

            return rel;
        }

        /// <summary>
        /// Returns the DKGZT_FH and DKGZT_TH rows of one bill grouped per product, each group with
        /// summed SL/JE and its own row list. Return rows enter with SL and JE negated and BillType
        /// 1. For example, 5 sold and 2 returned of one product show SL 3.
        /// </summary>
        private object GetDetailsOfGoods(RequestWrapper request)
        {
            var returnList = new List<OrderFirst>();
            //查询列表
            var sql = @"SELECT * FROM (
                        select DKGZT_FH.DJBH, DKGZT_FH.MXBH, Isnull(DKGZT_FH.HH,0) as HH, 0 AS BillType,DKGZT_FH.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM, DANWEI.DWMC,
                        DKGZT_FH.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, DKGZT_FH.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        DKGZT_FH.CKJ, DKGZT_FH.ZK, DKGZT_FH.DJ, DKGZT_FH.SL, DKGZT_FH.JE, DKGZT_FH.BYZD12,
                        DKGZT_FH.BZ,isnull(DKGZT_FH.BYZD1,0) as BYZD1 from DKGZT_FH WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON DKGZT_FH.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON DKGZT_FH.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON DKGZT_FH.GG2DM = dbo.GuiGe2.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE DKGZT_FH.DJBH = @0
                        UNION ALL 
                        select DKGZT_TH.DJBH, DKGZT_TH.MXBH, Isnull(DKGZT_TH.HH, 0) as HH, 1 AS BillType,DKGZT_TH.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM, DANWEI.DWMC,
                        DKGZT_TH.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, DKGZT_TH.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        DKGZT_TH.CKJ, DKGZT_TH.ZK, DKGZT_TH.DJ, DKGZT_TH.SL * -1, DKGZT_TH.JE * -1, DKGZT_TH.BYZD12,
                        DKGZT_TH.BZ,isnull(DKGZT_TH.BYZD1,0) as BYZD1 from DKGZT_TH WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON DKGZT_TH.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON DKGZT_TH.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON DKGZT_TH.GG2DM = dbo.GuiGe2.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE DKGZT_TH.DJBH = @0 ) AS Detials Order By HH,SPDM,GG1DM,GG2DM";
            // Both halves of the UNION bind the same @0, so one djbh filters both tables. The
            // INNER JOINs drop any row whose SPDM, GG1DM, GG2DM or unit has no match in SHANGPIN,
            // GuiGe1, GuiGe2 or DANWEI, so such rows never reach the totals. A null HH becomes 0
            // for the ordering.
            var list = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            // The group key holds SPMC, DWMC and ZJF besides SPDM, all read through the joins.
            // Sums use the signed values: rows with SL 5 (sale) and -2 (return) give 3, and JE
            // adds up the same way.
            var q = list.GroupBy(details => new
            {
                details.SPDM,
                details.SPMC,
                details.DWMC,
                details.ZJF
            }).Select(grouping => new
            {
                grouping.Key.SPDM,
                grouping.Key.SPMC,
                grouping.Key.ZJF,
                grouping.Key.DWMC,
                SL = grouping.Sum(details => details.SL),
                JE = grouping.Sum(details => details.JE)
            });

            // Details are filtered again from the full list by SPDM alone and sorted by GG1DM,
            // GG2DM, then BillType. A sale row (0) therefore comes before a return row (1) for the
            // same spec pair.
            foreach (var row in q)
            {
                var first = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    DWMC = row.DWMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                    Details = list.Where(details => details.SPDM.Equals(row.SPDM))
                        .OrderBy(details => details.GG1DM)
                        .ThenBy(details => details.GG2DM)
                        .ThenBy(details => details.BillType)
                        .ToList()
                };


                returnList.Add(first);
            }
            return returnList;
        }

        /// <summary>
        /// Reads the receipt lines of the bill from DKGZT_SK, ordered by MXBH. A null from
        /// GetDynamicList is replaced by an empty list, so the caller always gets a list.
        /// </summary>
        private object GetDetailsOfReceipt(RequestWrapper request)
        {
            ParamQuery pq = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("DKGZT_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var list = GetDynamicList(pq) ?? (new List<dynamic>());
            return list;
        }

        /// <summary>
        /// Works like GetDetailsOfReceipt but reads table DKGZT_FY, with the same empty-list
        /// fallback.
        /// </summary>
        private object GetDetailsOfCost(RequestWrapper request)
        {
            ParamQuery pq = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("DKGZT_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var list = GetDynamicList(pq) ?? (new List<dynamic>());
            return list;
        }

        /// <summary>
        /// 获取最后一次批价
        /// </summary>
        public object GetLatestPrice(RequestWrapper request)
        {
            // Takes the newest unit price DJ for one qddm/khdm/spdm combination, using only PFXHD
            // headers whose YS is '1' (a null YS counts as '0'). Ties on RQ go to the higher DJBH,
            // and khdm binds to DM1.
            var sql = @"SELECT TOP 1 B.DJ FROM PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2 AND ISNULL(YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";
            // The arguments follow @0..@2 in order: qddm, khdm, spdm.
            var rel = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return rel;
        }

        /// <summary>
        /// 获取次数
        /// </summary>
        public object GetCount(RequestWrapper request)
        {
            // Counts joined PFXHDMX detail rows, not headers, and has no YS filter. A bill that
            // holds the product on three lines adds 3.
            var sql = @"SELECT COUNT(*) FROM PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2";
            var rel = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return rel;
        }

        /// <summary>
        /// 获取最后一笔成交
        /// </summary>
        public object GetLatestSale(RequestWrapper request)
        {
            // Works in two steps. The first query finds the newest PFXHD bill with YS '1' that
            // holds the product, and the second reloads that bill's lines for the product. A null
            // return tells the caller that no such bill exists.
            var sql = @"SELECT TOP 1 A.DJBH FROM dbo.PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH 
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' ORDER BY A.RQ DESC";
            var djbh = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<string>();
            if (string.IsNullOrEmpty(djbh))
                return null;
            // DJ and BZ are in the GROUP BY, so lines of the same product at different prices or
            // remarks form separate groups, and TOP 1 keeps one of them. For example, lines at 10
            // and 12 give two groups and one comes back.
            sql = @"SELECT TOP 1 A.DJBH,A.RQ,A.YGDM,YUANGONG.YGMC,B.DJ,SUM(B.SL) AS SL,SUM(B.JE) AS JE,B.BZ FROM PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH 
                        left join YUANGONG on A.YGDM = YUANGONG.YGDM
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' AND A.DJBH=@3 
                        GROUP BY A.DJBH,A.RQ,A.YGDM,YGMC,B.DJ,B.BZ";
            var rel = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"], djbh).QuerySingle<object>();
            return rel;
        }

        /// <summary>
        /// Returns two sums over VW_PFXHMX for one product, qddm and customer. jz sums the positive
        /// SL values and yz the negative ones, so yz is zero or below. The argument order here is
        /// spdm, qddm, khdm.
        /// </summary>
        public object GeTotalSale(RequestWrapper request)
        {
            var sql = @"SELECT SUM(SL) FROM VW_PFXHMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL > 0";
            var jz = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();
            sql = @"SELECT SUM(SL) FROM VW_PFXHMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL < 0";
            var yz = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();
            var rel = new { jz, yz };
            return rel;
        }

        /// <summary>
        /// 获取指定时间段累积批发与批发总额
        /// </summary>
        public object GetTotalByDate(RequestWrapper request, int dateType)
        {
            // Sums SL and JE over VW_PFXHMX. The qddm and dm2 filters are added only when present.
            // dateType picks the RQ range: 0 is today, 1 is yesterday, 2 is seven days ending
            // today, 3 is thirty days ending today, and any other value uses the rq range from the
            // request.
            var pq = ParamQuery.Instance()
                .Select("SUM(SL) AS Quantity,SUM(JE) AS Money")
                .From("VW_PFXHMX");
            if (!ValidateHelper.IsNull(request["qddm"]))
                pq.AndWhere("QDDM", request["qddm"]);
            if (!ValidateHelper.IsNull(request["dm2"]))
                pq.AndWhere("DM2", request["dm2"]);
            if (dateType == 0)
            {
                pq.AndWhere("RQ", GDateTime.GetDate());
            }
            else if (dateType == 1)
            {
                // Yesterday is computed from DateTime.Now and formatted as yyyy-MM-dd, while today
                // comes from GDateTime.GetDate.
                pq.AndWhere("RQ", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            }
            else if (dateType == 2)
            {
                // AddDays(-6) through today spans 7 days inclusive. The callback renders a between
                // clause with cp.Value as the start and the first extra argument, GetDate, as the
                // end. On the 10th this gives RQ between the 4th and the 10th.
                pq.AndWhere("RQ", DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"), cp =>
                {
                    return string.Format("({0} between '{1}' and '{2}')", cp.Column, cp.Value, ((object[])cp.Extend)[0]);
                }, GDateTime.GetDate());
            }
            else if (dateType == 3)
            {
                // AddDays(-29) through today spans 30 days inclusive and uses the same between
                // callback as dateType 2.
                pq.AndWhere("RQ", DateTime.Now.AddDays(-29).ToString("yyyy-MM-dd"), cp =>
                {
                    return string.Format("({0} between '{1}' and '{2}')", cp.Column, cp.Value, ((object[])cp.Extend)[0]);
                }, GDateTime.GetDate());
            }
            else
            {
                // Any dateType outside 0–3 falls back to the range sent in request rq, which
                // Cp.DateRange interprets.
                pq.AndWhere("RQ", request["rq"], Cp.DateRange);
            }
            var rel = GetDynamic(pq);
            return rel;
        }


        /// <summary>
        /// 加载销售单
        /// </summary>
        public List<OrderDetails> GetSaleDetails(RequestWrapper request)
        {
            // Lists one customer's VW_PFXHMX lines with RQ between rq_s and rq_e inclusive, named
            // through ShangPin. Lines that share date, bill, DJXZ, product, prices, discount and
            // remark merge with SL and JE summed, and the highest DJBH comes first.
            var sql = @"SELECT  A.RQ ,A.DJBH ,a.DJXZ,ShangPin.SPDM ,ShangPin.SPMC ,A.CKJ ,A.ZK ,A.DJ ,SUM(A.SL) AS SL ,SUM(A.JE) AS JE ,A.BZ
                                FROM    VW_PFXHMX AS A WITH ( NOLOCK )
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM
                                WHERE  A.DM1=@0 AND (A.RQ BETWEEN @1 AND @2)
                                GROUP BY A.RQ,A.DJBH,A.DJXZ,SHANGPIN.SPDM,SHANGPIN.SPMC,A.CKJ,A.ZK,A.DJ,A.BZ
                                ORDER BY A.DJBH DESC";
            var rel = db.Sql(sql, request["khdm"], request["rq_s"], request["rq_e"]).QueryMany<OrderDetails>();
            return rel;
        }

        /// <summary>
        /// 编辑删除
        /// </summary>
        /// <param name="data"></param>
        public int EditDelete(JObject data)
        {
            // result is set inside the Logger callback and read afterwards, so it stays 0 if the
            // callback never reaches Execute. The child rows are deleted before the DKGZT header,
            // all in one batch.
            int result = 0;
            Logger("批发单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql = "delete from DKGZT_FH where djbh=@0;delete from DKGZT_TH where djbh=@0;delete from DKGZT_SK where djbh=@0;delete from DKGZT where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 编辑打印
        /// </summary>
        /// <param name="data"></param>
        public int EditPrint(JObject data)
        {
            // Adds count to PrintCount instead of setting it. A bill printed 3 times that prints 2
            // more copies ends at 5.
            int result = 0;
            Logger("批发单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                string sql = "update DKGZT set PrintCount = PrintCount + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Save entry point. If stock is short, it returns an error listing the offending spdm
        /// values before anything is written. Otherwise it builds one wrapper per table from XML
        /// settings, runs the transactional Edit, and returns the bill number and the customer debt
        /// read after the save.
        /// </summary>
        public object Edit(JObject data)
        {
            var rt = VerifyInventory(data);
            if (!rt.Item1)
                return GenRet.Error("存在负库存,不能保存", rt.Item2);

            #region 参数定义
            // Header settings match on DJBH, and the top 1 1 select is the existence probe that
            // Edit uses to set formOld. FHSL and THSL are excluded from the columns.
            var settingListMaster = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DKGZT</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='FHSL,THSL'></columns>
                         </settings>";

            // Sale-line settings match rows on DJBH plus a numeric MXBH. They exclude BillType and
            // joined display fields such as SPMC and GG1MC, which GetDetailsOfGoods adds to each
            // row.
            var settingListSale = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DKGZT_FH</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='BillType,ZJF,SPBM,SPMC,GG1MC,GG2MC,RQ_3,RQ_4,BYZD4'></columns>
                         </settings>";

            // Same layout as the sale settings, aimed at DKGZT_TH.
            var settingListReturn = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DKGZT_TH</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='BillType,ZJF,SPBM,SPMC,GG1MC,GG2MC,RQ_3,RQ_4,BYZD4'></columns>
                         </settings>";

            // The receipt and cost settings list no ignored columns and match on DJBH and MXBH.
            var settingListReceipt = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DKGZT_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            var settingListCost = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DKGZT_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            var wrapperMaster = RequestWrapper.Instance().LoadSettingXmlString(settingListMaster);
            var wrapperSale = RequestWrapper.Instance().LoadSettingXmlString(settingListSale);
            var wrapperReturn = RequestWrapper.Instance().LoadSettingXmlString(settingListReturn);
            var wrapperReceipt = RequestWrapper.Instance().LoadSettingXmlString(settingListReceipt);
            var wrapperCost = RequestWrapper.Instance().LoadSettingXmlString(settingListCost);
            #endregion
            // rows is not used further. The outcome reaches the caller through Msg, which the
            // overload sets on success or failure.
            int rows = Edit(wrapperMaster, wrapperSale, wrapperReturn, wrapperReceipt, wrapperCost, data);

            // DebtMoney is computed after the save from form DM1, so it includes any settlement
            // postings made during it.
            var rel = new
            {
                form = data["form"].Value<string>("DJBH"),
                DebtMoney = GetDebtMoney(data)
            };
            return GenRet.Msg(Msg, rel);
        }


        /// <summary>
        /// 单据编辑前事件->主表
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // When the form carries YS 1 but no YSRQ, today's date is filled in. EditSettlement
            // later writes YSRQ as the RQ and JZRQ of the documents it creates.
            var sh = arg.form.Value<int>("YS");
            if (sh == 1 && string.IsNullOrEmpty(arg.form.Value<string>("YSRQ")))
            {
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            // VerifyStatus refuses any edit of a bill already stored with YS '1', even one that
            // only changes minor fields.
            bool canContinue = VerifyStatus(arg);
            if (!canContinue)
                return false;

            // RQ_4 is normalized through GDateTime.GetStandardDateTime only when it has a value.
            if (!string.IsNullOrEmpty(arg.form.Value<string>("RQ_4")))
            {
                arg.form["RQ_4"] = GDateTime.GetStandardDateTime(arg.form.Value<string>("RQ_4"));
            }


            //新单据才取单据号
            if (!arg.formIsNew) return true;
            // If the drawn number already exists in DKGZT, the message goes into Msg and false
            // stops the save callback. rowsAffected is then still 0, so nothing is committed.
            var rt = GetNewKey("009", "810", "81006006", "DKGZT");
            if (!rt.Item1)
            {
                Msg.Set(MsgType.Error, rt.Item2);
                return false;
            }
            // DJBH must be set here, before the header insert and before OnBeforEditDetail copies
            // it into each inserted detail row.
            arg.form["DJBH"] = rt.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// 单据编辑前事件->子表
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Only inserted rows receive the header DJBH. Updated and deleted rows must already
            // carry it, because their settings match on DJBH and MXBH.
            if (arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Runs inside the transaction after the header and all details are written. YS 0 skips
        /// settlement. Otherwise a failed EditSettlement throws, so the Logger error callback in
        /// Edit rolls back every write of this save.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            var sh = arg.form.Value<int>("YS");
            if (sh == 0)
                return;

            var result = EditSettlement(arg);

            if (!result.Item1)
            {
                Msg.Set(MsgType.Error, result.Item2);
                throw new Exception(result.Item2);
            }


        }

        /// <summary>
        /// Draws the next number from BillCodingRuleService for the given ids and checks whether
        /// tableName already holds that DJBH. It returns (true, number) when the number is free and
        /// (false, message) when it is taken.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var no = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            // top 1 1 yields 1 when a row exists, and the code treats any other result as 0,
            // meaning the number is free.
            int iCount = db.Sql(sql, no).QuerySingle<int>();
            if (iCount == 0)
                return Tuple.Create(true, no);
            else
                return Tuple.Create(false, string.Format("单号:{0}重复", no));
        }

        /// <summary>
        /// Posts the saved bill into downstream documents in a fixed order. Sale lines go to
        /// PFXHD/PFXHDMX and return lines to PFTHD/PFTHDMX. For JSXZ 0 only, it then creates a
        /// YSTZD for BYZD20 and an XHFYD for FYJE. When AutoJZForPF is 1 and YKJE is nonzero, it
        /// also creates an XHSKD with its lines. YSYF balances change along the way. A failed
        /// number draw returns its message at once, and OnAfterEdit turns that into a rollback.
        /// </summary>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            #region Sql
            // jzfs decides whether the generated sale and return documents are posted at once and
            // whether a receipt document is created later.
            string sql = "select AutoJZForPF from WangPu_ParamSetting WHERE ID = 1";
            int jzfs = db.Sql(sql).QuerySingle<int>();

            // jsxz greater than 0 ends the method right after the sale and return documents are
            // created. That skips all later documents, and the YSYF updates inside the sale and
            // return branches as well.
            sql = "select JSXZ from KEHU where KHDM=@0";
            int jsxz = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();

            // Counts the stored DKGZT_FH rows rather than the posted sales section, so lines saved
            // in earlier edits count too.
            sql = "SELECT COUNT(1) FROM dbo.DKGZT_FH WHERE DJBH = @0";
            int iFh = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (iFh > 0)
            {
                // The new sale document's header is copied from DKGZT with YS '0' and with YDJH
                // set to the source DJBH. The receipt line inserted later finds the document
                // through that YDJH.
                var rtFh = GetNewKey("004", "805", "80502003", "PFXHD");
                if (!rtFh.Item1)
                    return rtFh;
                var fhdjbh = rtFh.Item2;
                sql = @"insert into PFXHD(DJBH,RQ,RQ_4,QDDM,DM1,DM2,DM3,DM4,YGDM,BYZD1,BYZD12,BZ,SL,JE,BZJE,YS,SP,ZDR,FPLX,BYZD13,BYZD6,JE_2,ZSR,LLR,YDJH,BYZD5) 
                        select @0 AS DJBH, RQ, RQ_4,QDDM,DM1,DM2,DM3,DM4,YGDM,BYZD1,BYZD12,BZ,SL,JE,BZJE,'0' AS YS,SP,ZDR,'0',4,'0',SCQKJE,SFKFS,LLR,DJBH,BYZD5 from DKGZT where DJBH=@1";
                db.Sql(sql, fhdjbh, arg.form.Value<string>("DJBH")).Execute();
                // The lines copy MXBH, specs and prices from DKGZT_FH, and BZJE is computed as
                // SL*CKJ. For example, 3 units at 20 give 60.
                sql = @"insert into PFXHDMX (DJBH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, CKJ, ZK, DJ, JE, HH, BZ,BYZD1,BYZD12,BZJE) 
                    select @0, 0, MXBH, SPDM, GG1DM, GG2DM, SL, 0, SL_2, CKJ, ZK, DJ, JE, HH, BZ,isnull(BYZD1,'0') AS BYZD1,BYZD12,(SL*CKJ) AS BZJE from DKGZT_FH where DJBH=@1";
                db.Sql(sql, fhdjbh, arg.form.Value<string>("DJBH")).Execute();
                // The header totals are recomputed from the copied lines, replacing SL, JE and
                // BZJE taken from DKGZT. isnull keeps them at 0 when there are no lines.
                sql = @"update PFXHD set SL=isnull((select sum(isnull(SL, 0)) from PFXHDMX where DJBH=@0), 0), 
                    SL_1=isnull((select sum(isnull(SL_1, 0)) from PFXHDMX where DJBH=@0), 0),
                    SL_2=isnull((select sum(isnull(SL_2, 0)) from PFXHDMX where DJBH=@0), 0),
                    JE=isnull((select sum(isnull(JE, 0)) from PFXHDMX where DJBH=@0), 0),
                    BZJE=isnull((select sum(isnull(BZJE, 0)) from PFXHDMX where DJBH=@0), 0) where DJBH=@0";
                db.Sql(sql, fhdjbh).Execute();
                // FHDJBH links the source bill to the generated sale document.
                sql = "UPDATE DKGZT SET FHDJBH = @0 WHERE DJBH = @1";
                db.Sql(sql, fhdjbh, arg.form.Value<string>("DJBH")).Execute();
                if (jzfs == 1)
                {
                    // Pro_UpdateSpKc is called with the arguments 0, -1 on PFXHDMX for warehouse
                    // DM2, while the return branch passes 0, 0 on PFTHDMX.
                    sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
                    db.Sql(sql, 0, -1, "PFXHDMX", fhdjbh, arg.form.Value<string>("DM2")).Execute();
                    // The document is marked YS and JZ '1' with the form's RQ and YSR, so it is
                    // booked on the bill date.
                    sql = "update PFXHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
                    db.Sql(sql, fhdjbh, arg.form.Value<string>("RQ"), arg.form.Value<string>("YSR")).Execute();
                    if (jsxz == 0)
                    {
                        // Adds the sale JE to the customer's YSYF row (SFLX '1'), creating the row
                        // when missing. A balance of 100 plus a sale of 30 becomes 130.
                        sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                        int j = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                        if (j > 0)
                            sql =
                                "update YSYF set JE=isnull(YSYF.JE, 0) +A.JE from PFXHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                        else
                            sql =
                                "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from PFXHD as A where A.DJBH=@1";
                        db.Sql(sql, arg.form.Value<string>("DM1"), fhdjbh).Execute();
                    }
                }
            }
            sql = "SELECT COUNT(1) FROM dbo.DKGZT_TH WHERE DJBH = @0";
            int iTh = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (iTh > 0)
            {
                // Mirrors the sale branch: DKGZT_TH lines go into PFTHD/PFTHDMX, and the new
                // number is written to THDJBH.
                var rtTh = GetNewKey("004", "805", "80503003", "PFTHD");
                if (!rtTh.Item1)
                    return rtTh;
                var thdjbh = rtTh.Item2;
                sql = @"insert into PFTHD (DJBH,RQ,RQ_4,QDDM,DM1,DM2,DM3,DM4,YGDM,BYZD1,BYZD12,BZ,SL,JE,BZJE,YS,SP,ZDR,FPLX,BYZD13,BYZD6,JE_2,ZSR,LLR,YDJH,BYZD5)  
                        select @0, RQ, RQ_4,QDDM,DM1,DM2,DM3,DM4,YGDM,BYZD1,BYZD12,BZ,SL,JE,BZJE,'0' AS YS,SP,ZDR,'0',4,'0',SCQKJE,SFKFS,LLR,DJBH,BYZD5 from DKGZT where DJBH=@1";
                db.Sql(sql, thdjbh, arg.form.Value<string>("DJBH")).Execute();
                sql = @"insert into PFTHDMX (DJBH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, CKJ, ZK, DJ, JE, HH, BZ,BYZD1,BYZD12,BZJE)  
                       select @0, 0, MXBH, SPDM, GG1DM, GG2DM, SL, 0, SL_2, CKJ, ZK, DJ, JE, HH, BZ,isnull(BYZD1,'0') AS BYZD1,BYZD12,(SL*CKJ) AS BZJE from DKGZT_TH where DJBH=@1";
                db.Sql(sql, thdjbh, arg.form.Value<string>("DJBH")).Execute();

                sql = @"update PFTHD set SL=isnull((select sum(isnull(SL, 0)) from PFTHDMX where DJBH=@0), 0),
                        SL_1=isnull((select sum(isnull(SL_1, 0)) from PFTHDMX where DJBH=@0), 0),
                        SL_2=isnull((select sum(isnull(SL_2, 0)) from PFTHDMX where DJBH=@0), 0),
                        JE=isnull((select sum(isnull(JE, 0)) from PFTHDMX where DJBH=@0), 0),
                        BZJE=isnull((select sum(isnull(BZJE, 0)) from PFTHDMX where DJBH=@0), 0) where DJBH=@0";
                db.Sql(sql, thdjbh).Execute();
                sql = "UPDATE DKGZT SET THDJBH = @0 WHERE DJBH = @1";
                db.Sql(sql, thdjbh, arg.form.Value<string>("DJBH")).Execute();

                if (jzfs == 1)
                {
                    sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
                    db.Sql(sql, 0, 0, "PFTHDMX", thdjbh, arg.form.Value<string>("DM2")).Execute();

                    sql = "update PFTHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
                    db.Sql(sql, thdjbh, arg.form.Value<string>("RQ"), arg.form.Value<string>("YSR")).Execute();
                    if (jsxz == 0)
                    {
                        // Return amounts lower the balance. An existing row gets JE minus A.JE,
                        // and a new row starts at -JE. A balance of 130 with a return of 10
                        // becomes 120.
                        sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                        int j = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                        if (j > 0)
                            sql =
                                "update YSYF set JE=isnull(YSYF.JE, 0)-A.JE from PFTHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                        else
                            sql =
                                "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(-A.JE, 0), 0, 0 from PFTHD as A where A.DJBH=@1";
                        db.Sql(sql, arg.form.Value<string>("DM1"), thdjbh).Execute();
                    }
                }
            }
            if (jsxz > 0)
                return Tuple.Create(true, "");

            var tzdjbh = "";
            // A nonzero BYZD20 creates a YSTZD that is posted at once, with JE = -BYZD20 and JE_3
            // set to the YSYF balance read just before. BYZD20 of 5 gives JE -5, which then lowers
            // the YSYF JE by 5.
            if (arg.form.Value<decimal>("BYZD20") != 0)
            {
                var rtTzd = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (!rtTzd.Item1)
                    return rtTzd;
                tzdjbh = rtTzd.Item2;
                sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                // p_je is read before this adjustment reaches YSYF, so JE_3 records the balance as
                // it was beforehand.
                decimal p_je = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH, @1 AS RQ, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4, DJBH,QDDM,'000',DM1,(-1)*BYZD20,0 AS JE_1,ZDR,'0' AS FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,@1 AS JZRQ,YSR AS JZR,'抹零' AS BZ from DKGZT where DJBH=@3";
                db.Sql(sql, tzdjbh, arg.form.Value<string>("YSRQ"), p_je, arg.form.Value<string>("DJBH")).Execute();
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int i = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                if (i > 0)
                    sql =
                        "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql =
                        "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM1"), tzdjbh).Execute();
            }
            var fydjbh = "";
            // A nonzero FYJE creates an XHFYD header from DKGZT and lines from DKGZT_FY, with
            // SFKFS written into BYZD3 of each line. The YSYF JE then rises by the XHFYD JE, so
            // FYJE 8 adds 8.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var rtFy = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!rtFy.Item1)
                    return rtFy;
                fydjbh = rtFy.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 AS RQ, DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM1 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,FYJE AS JE,0 AS JE_1,LL,ZDR,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'费用' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from DKGZT where DJBH=@2";
                db.Sql(sql, fydjbh, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH")).Execute();
                sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,JE,@1 as BYZD3,BZ from DKGZT_FY where DJBH=@2";
                db.Sql(sql, fydjbh, arg.form.Value<string>("SFKFS"), arg.form.Value<string>("DJBH")).Execute();
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int i = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                if (i > 0)
                    sql =
                        "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql =
                        "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM1"), fydjbh).Execute();
            }
            // With AutoJZForPF 0 no receipt document is created, and with YKJE 0 the receipt step
            // is skipped as well.
            if (jzfs == 0)
                return Tuple.Create(true, "");

            if (arg.form.Value<decimal>("YKJE") == 0)
                return Tuple.Create(true, "");

            #endregion
            var rtSk = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!rtSk.Item1)
                return rtSk;
            var djbh = rtSk.Item2;
            // skbz is '1' only when the bill has no sale or return lines and created neither a
            // YSTZD nor an XHFYD. skbz fills FPLX, while the form's SKBZ fills BZ.
            string skbz = "0";
            if (iFh == 0 && iTh == 0 && string.IsNullOrEmpty(tzdjbh) && string.IsNullOrEmpty(fydjbh))
                skbz = "1";
            // SJJE takes YKJE, and DM2 takes SFKFS, or '000' when that is null. JE and JE_1 start
            // at 0 and are recomputed from the XHSKDMX lines below.
            sql = @"insert into XHSKD(DJBH, RQ, QDDM, DM1, FPLX, DM2, SJJE, JE, JE_1, BYZD3, RQ_4, SYJY, ZDR,YGDM,BZ) 
                    select @0 AS DJBH, @1 AS RQ, QDDM, @2 AS DM1, @5 AS FPLX, ISNULL(SFKFS,'000') , YKJE AS SJJE, 0 AS JE, 0 AS JE_1, DJBH, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4, '0' AS SYJY, ZDR,YGDM,@4 AS BZ  from DKGZT where DJBH=@3";
            db.Sql(sql, djbh, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH"), arg.form.Value<string>("SKBZ"), skbz).Execute();
            #region 收款单明细
            if (iFh > 0)
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '0' AS DJXZ, A.DJBH AS LXDJ, A.RQ, A.JE AS JE_1, 0 AS JE_2, CASE WHEN B.YKJE > B.YSJE THEN B.FHJE ELSE B.YKJE + B.THJE - B.FYJE + B.BYZD20 - B.HXJE END, ''  from PFXHD AS A, DKGZT AS B where A.YDJH=@1 AND B.DJBH = A.YDJH";
                db.Sql(sql, djbh, arg.form.Value<string>("DJBH")).Execute();
            }
            if (iTh > 0)
            {
                sql = @"insert into XHSKDMX  (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                         select @0 AS DJBH, 2 AS MXBH, '1' AS DJXZ, A.DJBH AS LXDJ, A.RQ, A.JE*(-1), 0, B.THJE*(-1), ''  from PFTHD AS A, DKGZT AS B where A.YDJH=@1 AND B.DJBH = A.YDJH";
                db.Sql(sql, djbh, arg.form.Value<string>("DJBH")).Execute();
            }
            if (!string.IsNullOrEmpty(tzdjbh))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH AS LXDJ, RQ, JE, 0, JE, '' AS BZ from YSTZD where YDJH=@1";
                db.Sql(sql, djbh, arg.form.Value<string>("DJBH")).Execute();
            }
            if (!string.IsNullOrEmpty(fydjbh))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, djbh, fydjbh).Execute();
            }
            #endregion
            // The account lines from DKGZT_SK are copied into XHSKDMX1 under the new receipt
            // number.
            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0 AS DJBH, MXBH, KMDM,JE,BZ from DKGZT_SK where DJBH=@1";
            db.Sql(sql, djbh, arg.form.Value<string>("DJBH")).Execute();
            // XHSKD JE and JE_1 become the sums of its XHSKDMX lines, or 0 when it has none.
            sql = "UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
            db.Sql(sql, djbh).Execute();

            // FLAG28 on ZXMAIN row 7 decides whether the receipt is also settled now. At 0 the
            // receipt stays unsettled and the method ends.
            sql = "SELECT FLAG28 FROM ZXMAIN WHERE ID = '7'";
            int Flag28 = db.Sql(sql).QuerySingle<int>();
            if (Flag28 == 0)
                return Tuple.Create(true, "");

            #region 收款单结算 2014-1六改为 结算销售单 销售单结算信用额度同步反写
            // The two procedures run in this order on the receipt, the second with YSR and YSRQ.
            // Only after both does JE_3 capture YSYF JE minus JE1 for the customer.
            sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
            db.Sql(sql, djbh, 1, 0).Execute();
            sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
            db.Sql(sql, djbh, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();

            sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
            decimal je = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
            sql = "update XHSKD set JE_3=@0 where DJBH=@1";
            db.Sql(sql, je, djbh).Execute();
            return Tuple.Create(true, "");
            #endregion
        }

        /// <summary>
        /// Returns (true, empty) when there is no sales section, when ZXMAIN row 5 FLAG16 is 0, or
        /// when warehouse DM2 has BYZD8 0. Otherwise it checks every sales row outside the deleted
        /// group and lists each failing SPDM once.
        /// </summary>
        private Tuple<bool, List<object>> VerifyInventory(JObject data)
        {
            var arr = new List<object>();

            // Caches one inventory list per SPDM for the whole check, so a product with several
            // spec rows usually reaches SPKCBService once.
            var dicSPKCB = new Dictionary<string, dynamic>();

            if (data["sales"] == null) return Tuple.Create(true, arr);

            //判断商品是否有库存
            //销售单(删除不判断)
            var sql = @"SELECT Isnull(FLAG16,'0') as CanNotSaveForPF FROM ZXMAIN WHERE ID = '5'";
            var canNotSaveForPF = db.Sql(sql).QuerySingle<int>();
            if (canNotSaveForPF == 0)
            {
                return Tuple.Create(true, arr);
            }
            string kcverifyflagforfhd = "SELECT isnull(BYZD10,'0') as KCVerifyFlagForFHD FROM dbo.MAIN WHERE ID = '0'";
            // The flag decides which stock column is compared: 0 uses SL, and any other value uses
            // SL_1.
            var KCVerifyFlagForFHD = db.Sql(kcverifyflagforfhd).QuerySingle<int>();
            var ckdm = data["form"].Value<string>("DM2");
            sql = @"SELECT BYZD8 FROM CANGKU WHERE CKDM = @0";
            var BillSF = db.Sql(sql, ckdm).QuerySingle<int>();
            if (BillSF == 0)
            {
                return Tuple.Create(true, arr);
            }

            // dic only prevents repeats in arr. Two short rows of product A give a single {spdm:
            // A} entry.
            var dic = new Dictionary<string, object>();
            foreach (var token in data["sales"].Children())
            {
                var property = (JProperty)token;
                if (property.Name.Equals("deleted")) continue;
                foreach (var row in property.Value.Children())
                {
                    var result = GetInventoryOfSKU(dicSPKCB, row, ckdm, KCVerifyFlagForFHD);
                    if (!result.Item1)
                    {
                        var spdm = row.Value<string>("SPDM");
                        if (dic.Keys.Contains(spdm)) continue;
                        arr.Add(new { spdm = spdm });
                        dic.Add(spdm, row);
                    }
                }
            }
            if (arr.Count > 0)
            {
                return Tuple.Create(false, arr);
            }
            return Tuple.Create(true, arr);
        }

        /// <summary>
        /// Compares the row's SL with the stock for the same SPDM, GG1DM and GG2DM in warehouse
        /// ckdm. A null list fails. A spec pair missing from the list counts as 0 through
        /// FirstOrDefault, so any positive SL fails. Stock 3 fails against SL 5 and passes against
        /// SL 3.
        /// </summary>
        private Tuple<bool, string> GetInventoryOfSKU(Dictionary<string, dynamic> dicSPKCB, JToken row, string ckdm, int kcverifyflagforfhd)
        {
            string spdm = row.Value<string>("SPDM");
            string gg1dm = row.Value<string>("GG1DM");
            string gg2dm = row.Value<string>("GG2DM");
            decimal sl = row.Value<decimal>("SL");
            List<SPKCB> inventory = null;
            // A cached null falls through to a fresh lookup, so a product with no inventory is
            // queried again for each of its rows.
            if (dicSPKCB.Keys.Contains(spdm))
            {
                inventory = dicSPKCB[spdm];
            }
            if (inventory == null)
            {
                SPKCBService skuBiz = new SPKCBService();
                inventory = skuBiz.GetInventory(ckdm, spdm);
                dicSPKCB[spdm] = inventory;
            }
            if (inventory == null)
            {
                var msg = string.Format("商品:{0}存在负库存", spdm);
                return Tuple.Create(false, msg);
            }
            else
            {
                var num = decimal.Zero;
                if (kcverifyflagforfhd == 0)
                    num = inventory.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm))
                                   .Select(q => q.SL)
                                   .FirstOrDefault();
                else
                    num = inventory.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm))
                                   .Select(q => q.SL_1)
                                   .FirstOrDefault();
                if (num < sl)
                {
                    var msg = string.Format("商品:{0}存在负库存", spdm);
                    return Tuple.Create(false, msg);
                }
                return Tuple.Create(true, "");
            }
        }

        /// <summary>
        /// Reads the stored YS, not the incoming form. Once a save stores YS 1, every later save of
        /// that bill through Edit is refused.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            string sql = "select count(1) from DKGZT where DJBH = @0 and Isnull(YS,'0')='1'";
            int iCount = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (iCount > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both overloads ask YSYFService.GetDebtMoney, in mode 1, for one khdm and convert the
        /// DebtMoney it returns to decimal. This overload reads khdm from form DM1 of the posted
        /// JSON.
        /// </summary>
        private decimal GetDebtMoney(JObject data)
        {
            decimal m = 0;
            //获取在结算管理中心计算的数据
            var yysrv = new YSYFService();
            var prms = RequestWrapper.Instance().SetRequestData("khdm", data["form"].Value<string>("DM1"));
            var queryResult = yysrv.GetDebtMoney(prms, 1);
            m = GConvert.ToDecimal(queryResult.DebtMoney);
            return m;
        }

        /// <summary>
        /// Twin used by GetDetails that reads khdm from the request's dm1.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal m = 0;
            //获取在结算管理中心计算的数据
            var yysrv = new YSYFService();
            var prms = RequestWrapper.Instance().SetRequestData("khdm", data["dm1"]);
            var queryResult = yysrv.GetDebtMoney(prms, 1);
            m = GConvert.ToDecimal(queryResult.DebtMoney);
            return m;
        }
        #region 构造

        /// <summary>
        /// Runs the whole save in one transaction inside Logger. The header is written first, then
        /// sales and returns rows by their deleted, updated and inserted groups. Next the receipt
        /// and cost sections are replaced in full, and OnAfterEdit runs last. The commit happens
        /// only when rowsAffected is positive, and any exception rolls back and sets the save error
        /// message.
        /// </summary>
        public int Edit(RequestWrapper formWrapper, RequestWrapper saleWrapper, RequestWrapper returnWrapper,
            RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data)
        {
            // Maps the JSON group names to OptType. Groups with any other name are skipped through
            // the handles.ContainsKey check.
            var types = new Dictionary<string, OptType>
			{
				{ "deleted", OptType.Delete },
				{ "updated", OptType.Update },
				{ "inserted", OptType.Insert }
			};
            // Each handler turns the wrapper, already loaded with one row, into a delete, update
            // or insert and returns the affected row count.
            var handles = new Dictionary<string, Func<RequestWrapper, int>>
			{
				{ "deleted", x => BuilderParse(x.ToParamDelete()).Execute() },
				{ "updated", x => BuilderParse(x.ToParamUpdate()).Execute() },
				{ "inserted", x => BuilderParse(x.ToParamInsert()).Execute() }
			};

            var rowsAffected = 0;
            Logger("编辑记录", () =>
            {
                //使用事务
                db.UseTransaction(true);

                //主信息处理

                var editArgs = new EditEventArgs
                {
                    db = db,
                    form = data["form"]
                };
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;

                    // formOld holds the result of the existence probe, and a null becomes an empty
                    // JObject. The type check below reads that empty JObject as "header not found"
                    // and marks the form as new.
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();

                    // A false return from OnBeforEdit or OnBeforEditMaster leaves the callback
                    // with rowsAffected at 0, so no commit happens.
                    var canContinue = OnBeforEdit(editArgs);
                    if (!canContinue) return;

                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }

                    canContinue = OnBeforEditMaster(editArgs);
                    if (!canContinue) return;

                    // The form is loaded into the wrapper again because OnBeforEditMaster may have
                    // set DJBH, YSRQ or RQ_4 on it.
                    formWrapper.SetRequestData(editArgs.form);
                    if (editArgs.formIsNew)
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();
                    editArgs.executeValue = rowsAffected;
                    OnAfterEditMaster(editArgs);
                    // For an existing bill, stored header values fill any field missing from the
                    // posted form. Later hooks such as EditSettlement can then read DM1, RQ or YSR
                    // even when only some fields were sent. Null values become empty strings.
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                    {
                        EachHelper.EachObjectProperty((object)editArgs.formOld, (i, name, value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                    }
                }

                // Each row is loaded into saleWrapper in turn. A false OnBeforEditDetail skips
                // only that row.
                if (data["sales"] != null && saleWrapper != null)
                {
                    editArgs.wrapper = saleWrapper;

                    foreach (var t in data["sales"].Children())
                    {
                        var property = (JProperty)t;
                        if (!handles.ContainsKey(property.Name)) continue;
                        foreach (var row in property.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[property.Name];
                            var canContinue = OnBeforEditDetail(editArgs);
                            if (!canContinue) continue;
                            editArgs.executeValue = handles[property.Name](saleWrapper.SetRequestData(row));
                            rowsAffected += editArgs.executeValue;
                            OnAfterEditDetail(editArgs);
                        }
                    }
                }
                // Runs the same loop for the returns section against DKGZT_TH.
                if (data["returns"] != null && returnWrapper != null)
                {
                    editArgs.wrapper = returnWrapper;

                    foreach (var t in data["returns"].Children())
                    {
                        var property = (JProperty)t;
                        if (!handles.ContainsKey(property.Name)) continue;
                        foreach (var row in property.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[property.Name];
                            var canContinue = OnBeforEditDetail(editArgs);
                            if (!canContinue) continue;
                            editArgs.executeValue = handles[property.Name](returnWrapper.SetRequestData(row));
                            rowsAffected += editArgs.executeValue;
                            OnAfterEditDetail(editArgs);
                        }
                    }
                }
                // Receipt lines are not compared one by one. All DKGZT_SK rows of the bill are
                // deleted and the posted list is inserted again, and these counts are not added to
                // rowsAffected.
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    ParamDelete pd = ParamDelete.Instance()
                        .From("DKGZT_SK")
                        .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(pd).Execute();
                    foreach (var row in data["receipt"].Children())
                    {
                        // DJBH is read from the data form, which is the same token
                        // OnBeforEditMaster changed through editArgs.form. A new bill's number
                        // therefore reaches these rows.
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(row));
                    }
                }
                // Cost lines follow the same delete-then-insert pattern on DKGZT_FY.
                if (data["cost"] != null && costWrapper != null)
                {
                    ParamDelete pd = ParamDelete.Instance()
                        .From("DKGZT_FY")
                        .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(pd).Execute();
                    foreach (var row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                }
                // executeValue is set to the grand total, and wrapper goes back to the header
                // wrapper before OnAfterEdit, which may throw to force the rollback below.
                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                OnAfterEdit(editArgs);

                // The commit requires a positive row count. Otherwise Msg keeps whatever a hook
                // set.
                if (rowsAffected > 0)
                {
                    //提交事务
                    db.Commit();
                    Msg.Set(MsgType.Success, APP.MSG_SAVE_SUCCESS);
                }
            }, e =>
            {
                // The rollback undoes the header, the detail rows and any settlement documents
                // written before the failure.
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });

            return rowsAffected;
        }

        #endregion


    }
}
