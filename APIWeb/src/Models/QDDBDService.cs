/*
 * Reads, prices and saves a bill kept in QDDBD (header), QDDBDMX (lines), QDDBD_SK and QDDBD_FY,
 * using the inherited db for every statement. GetDetails assembles the bill for display: grouped
 * goods lines with stock figures, the receipt and cost rows, and debt figures from YSYFService.
 * Saving runs from the public Edit through the private Edit, which calls the overridden hooks in a
 * fixed order: OnBeforEditMaster, then the header write, then OnBeforEditDetail for each line,
 * then the replacement of receipt and cost rows, then OnAfterEdit. Depending on the form's YS and
 * SH values, OnAfterEdit runs EditSettlement, which posts stock and receivables and creates the
 * YSTZD, XHFYD and XHSKD documents, or it runs EditRK. Every hook works on the same db object on
 * which Edit opened the transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using System.Dynamic;

namespace API.Web.Models
{
    public class QDDBDService : ServiceBase<QDDBD>
    {
        /// <summary>
        /// Expects the request keys dm1 and djbh. GetDebtMoney runs first and writes khdm into this
        /// same request object, so the later GetDetailsOf calls see that key too, although they
        /// read only djbh.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic ret = new ExpandoObject();
            YSYFService service = new YSYFService();
            var debt = service.GetXyxx(request["dm1"]);

            ret.MainInfo = new { TheDebtMoney = GetDebtMoney(request), SFZ = debt.SFZ, XYJE = debt.XYJE };
            ret.DetailsOfGoods = this.GetDetailsOfGoods(request);
            ret.DetailsOfReceipt = this.GetDetailsOfReceipt(request);
            ret.DetailsOfCost = this.GetDetailsOfCost(request);
            return ret;
        }

        /// <summary>
        /// Builds one OrderFirst per product, each holding its matching detail rows, and tops up
        /// every detail row with the stock quantity it can draw on.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            var list = new List<OrderFirst>();

            // SPMC, ZJF, SPBM, GG1MC and GG2MC come from the joined tables, and Edit's line
            // settings ignore exactly these columns, so rows sent back from this view can be
            // saved. Because the joins are INNER, a line whose SPDM, GG1DM or GG2DM has no match
            // in SHANGPIN, GuiGe1 or GuiGe2 is left out of the result.
            var sql = @"select QDDBDMX.DJBH, QDDBDMX.MXBH, Isnull(QDDBDMX.HH,0) as HH,QDDBDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        QDDBDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, QDDBDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        QDDBDMX.BYZD12,QDDBDMX.CKJ,QDDBDMX.ZK, QDDBDMX.DJ, QDDBDMX.SL, isnull(QDDBDMX.SL_1,0) AS SL_1,(QDDBDMX.SL - isnull(QDDBDMX.SL_1,0)) as DifferenceSL,QDDBDMX.JE,QDDBDMX.BZJE,
                        QDDBDMX.BZ,isnull(QDDBDMX.BYZD1,0) as BYZD1 from QDDBDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON QDDBDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON QDDBDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON QDDBDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE QDDBDMX.DJBH = @0 
                        Order By QDDBDMX.HH,QDDBDMX.SPDM,QDDBDMX.GG1DM,QDDBDMX.GG2DM";

            var details = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            // The header's DM2 is used below as the CKDM filter on SPKCB. EditSettlement passes
            // the same DM2 column to Pro_UpdateSpKc.
            sql = @"SELECT DM2 FROM QDDBD WITH (NOLOCK) WHERE DJBH = @0";
            var khdm = db.Sql(sql,request["djbh"]).QuerySingle<string>();

            // Runs one SPKCB query per detail row, so a bill with 30 lines costs 30 extra round
            // trips.
            foreach (var item in details)
            {
                sql = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, khdm).QuerySingle<decimal>(); 
            }
            // Sums SL and JE per product. For example, three lines of one SPDM with SL 2, 3 and 5
            // and JE 20, 30 and 50 produce a single row with SL 10 and JE 100.
            var groupingRow = from detail in details
                              group detail by new { detail.SPDM, detail.SPMC, detail.ZJF } into grouping
                              select new
                              {
                                  SPDM = grouping.Key.SPDM,
                                  SPMC = grouping.Key.SPMC,
                                  ZJF = grouping.Key.ZJF,
                                  SL = grouping.Sum(detail => detail.SL),
                                  JE = grouping.Sum(detail => detail.JE)
                              };

            foreach (var row in groupingRow)
            {
                var item = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // Each group gets its product's detail rows re-sorted by GG1DM and then GG2DM.
                // This order replaces the HH-first order of the SQL.
                item.Details = details.Where(detail => detail.SPDM.Equals(row.SPDM)).OrderBy(detail => detail.GG1DM).ThenBy(detail => detail.GG2DM).ToList();
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Returns the bill's QDDBD_SK rows in MXBH order. When GetDynamicList returns null, an
        /// empty list is returned, so callers always receive a list.
        /// </summary>
        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            var p = ParamQuery.Instance().
                Select("DJBH,MXBH,KMDM,JE,BZ").
                From("QDDBD_SK").
                AndWhere("DJBH", request["djbh"]).
                OrderBy("MXBH Asc");
            var list = GetDynamicList(p) ?? new List<dynamic>();
            return list;
        }

        /// <summary>
        /// Does the same as GetDetailsOfReceipt, but reads QDDBD_FY.
        /// </summary>
        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            var p = ParamQuery.Instance().
                Select("DJBH,MXBH,KMDM,JE,BZ").
                From("QDDBD_FY").
                AndWhere("DJBH", request["djbh"]).
                OrderBy("MXBH Asc");
            var list = GetDynamicList(p) ?? new List<dynamic>();
            return list;
        }

        /// <summary>
        /// Looks at lines for this product in bills with the given QDDM and DM1 (request key khdm)
        /// whose YS is '1'. It returns the DJ of the line from the newest bill, ordered by RQ and
        /// then by DJBH as a tiebreak.
        /// </summary>
        public dynamic GetLatestPrice(RequestWrapper request)
        {
            var sql = @"SELECT TOP 1 B.DJ FROM QDDBD A
                        INNER JOIN dbo.QDDBDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2 AND ISNULL(YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";

            var djlj = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();

            return djlj;
        }

        /// <summary>
        /// Works in two steps. It first finds the bill with the highest DJBH that matches, unlike
        /// GetLatestPrice, which orders by RQ first. It then returns that bill's totals for the
        /// product, or null when no bill matches.
        /// </summary>
        public dynamic GetLatestSale(RequestWrapper request)
        {
            var sql = @"SELECT TOP 1 A.DJBH FROM dbo.QDDBD A
                        INNER JOIN dbo.QDDBDMX B ON A.DJBH = B.DJBH 
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' ORDER BY A.DJBH DESC";
            string djbh = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<string>();
            if (string.IsNullOrEmpty(djbh))
            {
                return null;
            }

            // SL and JE are summed per DJ and BZ. If the product appears on the bill with more
            // than one DJ or BZ, several groups result, and TOP 1 without an ORDER BY keeps only
            // one of them.
            sql = @"SELECT TOP 1 A.DJBH,A.RQ,A.YGDM,YUANGONG.YGMC,B.DJ,SUM(B.SL) AS SL,SUM(B.JE) AS JE,B.BZ FROM QDDBD A
                        INNER JOIN dbo.QDDBDMX B ON A.DJBH = B.DJBH 
                        left join YUANGONG on A.YGDM = YUANGONG.YGDM
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' AND A.DJBH=@3 
                        GROUP BY A.DJBH,A.RQ,A.YGDM,YGMC,B.DJ,B.BZ";

            var info = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"], djbh).QuerySingle<dynamic>();
            return info;
        }

        /// <summary>
        /// Returns two sums from VW_QDDBMX for the same filter. sale adds only positive SL values,
        /// and count adds only negative ones, so count is zero or below. For example, lines with SL
        /// 5, 3 and -2 give sale 8 and count -2.
        /// </summary>
        public dynamic GeTotalSale(RequestWrapper request)
        {
            var sql = @"SELECT SUM(SL) FROM VW_QDDBMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL > 0";
            var sale = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();

            sql = @"SELECT SUM(SL) FROM VW_QDDBMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL < 0";
            var count = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();
            var info = new
            {
                sale,
                count
            };
            return info;
        }

        /// <summary>
        /// Deletes the lines before the header in one batch, keyed by data.djbh. The work runs
        /// inside Logger under a fixed label, and the value Execute reports is returned.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int result = 0;
            Logger("调拨出库单删除", () =>
            {
                var djbh = data.Value<string>("djbh");
                var sql = @"delete from QDDBDMX where djbh=@0;delete from QDDBD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Adds data.count to the header's BYZD9 for data.djbh. For example, a stored value of 2
        /// and a count of 1 leave 3.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("调拨出库单打印", () =>
            {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                string s = "update QDDBD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(s, count,djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Each settings block selects "top 1 1" and keys on DJBH, and the line, receipt and cost
        /// blocks also key on MXBH as a number. The header ignores BillType, and the lines ignore
        /// the display-only columns that GetDetailsOfGoods joins in.
        /// </summary>
        public dynamic Edit(JObject data)
        {
            string fstr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDDBD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            string lstr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDDBDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            string rstr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDDBD_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            string cstr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDDBD_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            var formWrapper = RequestWrapper.Instance().LoadSettingXmlString(fstr);
            var listWrapper = RequestWrapper.Instance().LoadSettingXmlString(lstr);
            var receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(rstr);
            var costWrapper = RequestWrapper.Instance().LoadSettingXmlString(cstr);

            int rowsAffected = Edit(formWrapper, listWrapper,receiptWrapper,costWrapper, data);

            // For a new bill, OnBeforEditMaster writes the generated DJBH into the form token,
            // which is the same object as data["form"]. The reply therefore carries the new
            // number, together with the debt recalculated for DM3.
            return GenRet.Msg(Msg,new{ DJBH = data["form"].Value<string>("DJBH"),TheDebtMoney = GetDebtMoney(data) });
        }

        /// <summary>
        /// Runs before the header is written, so both Verify checks read the stored state rather
        /// than this request. When YS is 1 and SH is 0, the bill must not already have YS '1'. When
        /// both are 1, it must not already have SH '1'. When YS is 0, neither check runs. Returning
        /// false makes Edit skip every write.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int yes = arg.form.Value<int>("YS");
            if (yes == 1 && string.IsNullOrEmpty(arg.form.Value<string>("YSRQ")))
            {
                // Stamps today's date only when the client left YSRQ empty. The same rule applies
                // to SHRQ below. EditSettlement and EditRK later write these dates back to the
                // header.
                arg.form["YSRQ"] = GDateTime.GetDate();
            }
            int sh = arg.form.Value<int>("SH");
            if (sh == 1 && string.IsNullOrEmpty(arg.form.Value<string>("SHRQ")))
            {
                arg.form["SHRQ"] = GDateTime.GetDate();
            }

            if (yes == 1 && sh == 0)
            {
                var result = VerifyStatusForYS(arg);
                if (!result)
                {
                    return false;
                }
            }
            if (sh == 1 && yes == 1)
            {
                var result = VerifyStatusForSH(arg);
                if (!result)
                {
                    return false;
                }
            }
            // Existing bills return here, so base.OnBeforEditMaster is called only for new bills.
            if (!arg.formIsNew)
            {
                return true;
            }

            //新建单据
            var key = GetNewKey("003", "804", "80402003", "QDDBD");
            if (!key.Item1)
            {
                Msg.Set(MsgType.Fail, key.Item2);
                return false;
            }
            arg.form["DJBH"] = key.Item2;
            arg.form["BYZD13"] = 4;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// The header hook runs before the line loop, so by this point the form's DJBH already
        /// holds the newly generated number. Copying it onto added rows links them to the header.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            int yes = arg.form.Value<int>("YS");
            int sh = arg.form.Value<int>("SH");

            // The stored header is read with the form settings' select (top 1 1), so the merge
            // adds no header field: YS and SH are the ones this request sent.
            if (yes == 1 && sh == 0)
            {
                // The failure is raised as an exception instead of being returned. This leaves
                // Edit's logged action before it reaches Commit, and the rollback handler given to
                // Logger takes over.
                var result = this.EditSettlement(arg);
                if (!result.Item1)
                {
                    throw new Exception(result.Item2);
                }
            }
            // When one request sends YS 1 and SH 1, only EditRK runs, and the settlement branch
            // above is skipped. The result that EditRK returns is not checked.
            if (sh == 1 && yes == 1)
            {
                this.EditRK(arg);
            }
        }

        /// <summary>
        /// 出库结算
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            // Updates stock for the bill's QDDBDMX lines against DM2. EditRK calls the same
            // procedure with 0 instead of 1 as the second argument and with DM1 instead of DM2.
            string sql = @"EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            db.Sql(sql, 0, 1, "QDDBDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();
            //回写结算信息
            sql = @"update QDDBD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR")).Execute();

            int LL = arg.form.Value<int>("LL");
            // When LL is 0, the bill is only marked as settled, and none of the receivable
            // postings or documents below are created.
            if (LL == 0)
            {
                return Tuple.Create(true, "");
            }

            //回写应收接口
            sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
            // Uses the same check-then-update-or-insert pattern as the two later postings: if YSYF
            // already has a row for DM3 with SFLX '1', the bill's JE is added to it; otherwise a
            // new row starts with that JE and zero JE1 and JE2.
            int icount = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<int>();
            if (icount > 0)
            {
                sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from QDDBD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
            }
            else
            {
                sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from QDDBD as A where A.DJBH=@1";
            }
            db.Sql(sql, arg.form.Value<string>("DM3"), arg.form.Value<string>("DJBH")).Execute();

            //获取应收总金额
            sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX='1' and DM=@0";
            // The balance JE - JE1 is read after this bill is posted but before any rounding or
            // fee postings. For example, JE 1000 and JE1 300 before a bill of 200 give ysze 900.
            // This figure is stored as JE_3 in YSTZD and XHSKD.
            decimal ysze = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<decimal>();
            //创建应收抹零单(QDDBD.ZRJE)
            string str = "";
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var skd = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (!skd.Item1)
                {
                    // Returning the failed key tuple makes OnAfterEdit throw, which undoes
                    // everything written so far in this save.
                    return skd;
                }
                str = skd.Item2;
                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH,@1 AS RQ,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,DJBH AS YDJH,QDDM,'000' AS DM1,DM3 AS DM2,(-1)*ZRJE AS JE,0 AS JE_1,ZDR,FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,YSRQ AS JZRQ,YSR AS JZR,'抹零' AS BZ from QDDBD where DJBH=@3";
                db.Sql(sql, str, arg.form.Value<string>("YSRQ"), ysze, arg.form.Value<string>("DJBH")).Execute();

                //回写应收接口
                sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
                icount = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<int>();
                if (icount > 0)
                {
                    sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                }
                else
                {
                    sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                }
                db.Sql(sql, arg.form.Value<string>("DM3"), str).Execute();
            }

            //创建应收费用单(QDDBD_FY)
            string fy = "";
            // A nonzero FYJE creates an XHFYD header carrying FYJE. Its lines are copied from the
            // bill's QDDBD_FY rows with BYZD3 set to the form's ZSR, and the XHFYD JE is then
            // posted to YSYF in the same way as above.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var fyd = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!fyd.Item1)
                {
                    return fyd;
                }
                fy = fyd.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH,@1 AS RQ,DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM3 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,FYJE AS JE,0 AS JE_1,LL,ZDR,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'费用' AS BZ,'1' AS JZ,YSRQ AS JZRQ,YSR AS JZR from QDDBD where DJBH=@2";
                db.Sql(sql, fy, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH")).Execute();
                sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,JE,@1 AS BYZD3,BZ from QDDBD_FY where DJBH=@2";
                db.Sql(sql, fy, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();

                //回写应收接口
                sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
                icount = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<int>();
                if (icount > 0)
                {
                    sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                }
                else
                {
                    sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                }
                db.Sql(sql, arg.form.Value<string>("DM3"), fy).Execute();
            }

            //创建销货款单(QDDBD)
            //根据实收金额SSJE判断是否需要构建销货款单
            if (arg.form.Value<decimal>("SSJE") == 0)
            {
                return Tuple.Create(true, "");
            }
            var skjyd = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!skjyd.Item1)
            {
                return skjyd;
            }
            string skd2 = skjyd.Item2;
            string fplx = "0";
            decimal SL = arg.form.Value<decimal>("SL");
            // FPLX becomes "1" only when SL is 0 and neither a rounding nor a fee document was
            // created in this call. In every other case it stays "0".
            if (SL == 0 && string.IsNullOrEmpty(str) && string.IsNullOrEmpty(fy))
            {
                fplx = "1";
            }

            // JE and JE_1 are set to 0 at this point and filled in later from the XHSKDMX totals.
            sql = @"insert into XHSKD(DJBH,RQ,QDDM,DM1,FPLX,DM2,SJJE,JE,JE_1,JE_3,BYZD3,RQ_4,SYJY,ZDR,YGDM,BZ) 
                    select @0 AS DJBH,@1 AS RQ,QDDM,@2 AS DM1,@5 AS FPLX,ISNULL(ZSR,'000') AS DM2,SSJE AS SJJE,0 AS JE,0 AS JE_1,@6 AS JE_3,DJBH AS BYZD3,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'0' AS SYJY,ZDR,YGDM,@4 AS BZ from QDDBD where DJBH=@3";
            db.Sql(sql, skd2, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM3"), arg.form.Value<string>("DJBH"),arg.form.Value<string>("SKBZ"), fplx, ysze).Execute();

            sql = @"insert into XHSKDMX(DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '4' AS DJXZ, DJBH AS LXDJ, RQ, JE AS JE_1, JE_1 AS JE_2, (CASE WHEN isnull(SSJE, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(SSJE, 0) END) AS JE, BZ from QDDBD where DJBH=@1";
            db.Sql(sql, skd2, arg.form.Value<string>("DJBH")).Execute();

            if (!string.IsNullOrEmpty(str))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE, JE_1, JE_2, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE, JE AS JE_1, 0 AS JE_2, BZ from YSTZD where YDJH=@1";
                db.Sql(sql, skd2, arg.form.Value<string>("DJBH")).Execute();
            }

            if (!string.IsNullOrEmpty(fy))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, skd2, fy).Execute();
            }

            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,JE,BZ from QDDBD_SK where DJBH=@1";
            // The bill's QDDBD_SK rows are copied as they are into XHSKDMX1. They do not count
            // toward the header totals below.
            db.Sql(sql, skd2, arg.form.Value<string>("DJBH")).Execute();

            // Header JE and JE_1 become the sums over the XHSKDMX lines written above. Isnull
            // turns an empty sum into 0.
            sql = @"UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
            db.Sql(sql, skd2).Execute();

            //是否自动审核销货款单
            sql = @"SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            // Only when MAIN2's BFLT5 is 2 are the two procedures run on the new XHSKD. In every
            // other case the document is left as inserted.
            int bflt5 = db.Sql(sql).QuerySingle<int>();
            if (bflt5 != 2)
            {
                return Tuple.Create(true, "");
            }
            sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
            db.Sql(sql, skd2, 1, 0).Execute();
            sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
            db.Sql(sql, skd2, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 入库结算
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool, string> EditRK(EditEventArgs arg)
        {
            string sql = @"EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            db.Sql(sql, 0, 0, "QDDBDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM1")).Execute();

            sql = @"update QDDBD set SH='1',SHRQ=@1,SHR=@2 where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("SHRQ"), arg.form.Value<string>("SHR")).Execute();
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Counts stored rows for the form's DJBH that already have YS '1'. A count above zero puts
        /// a failure message in Msg and blocks the save.
        /// </summary>
        private bool VerifyStatusForYS(EditEventArgs arg)
        {
            string sql = @"select count(1) from QDDBD where DJBH = @0 and Isnull(YS,'0')='1'";
            int count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Fail, "对不起,该单据已出库不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Does the same as VerifyStatusForYS, but checks SH.
        /// </summary>
        private bool VerifyStatusForSH(EditEventArgs arg)
        {
            string sql = @"select count(1) from QDDBD where DJBH = @0 and Isnull(SH,'0')='1'";
            int count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Fail, "对不起,该单据已入库不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a fresh request with khdm taken from the form's DM3, asks YSYFService for the
        /// debt with the argument 1, and converts DebtMoney to decimal.
        /// </summary>
        private decimal GetDebtMoney(JObject data)
        {
            decimal num = new decimal();
            YSYFService service = new YSYFService();
            var request = RequestWrapper.Instance().SetRequestData("khdm", data["form"].Value<string>("DM3"));
            var ret = service.GetDebtMoney(request,1);
            num = GConvert.ToDecimal(ret.DebtMoney);
            return num;
        }

        /// <summary>
        /// Unlike the JObject overload, this one writes khdm (copied from dm1) into the caller's
        /// request object before querying.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper request)
        {
            decimal num = new decimal();
            YSYFService service = new YSYFService();
            request.SetRequestData("khdm", request["dm1"]);
            var ret = service.GetDebtMoney(request, 1);
            num = GConvert.ToDecimal(ret.DebtMoney);
            return num;
        }

        /// <summary>
        /// Asks BillCodingRuleService for the next number for the given list, module and function
        /// codes. It then checks that tableName has no row with that DJBH. The result is (true,
        /// number) when the number is free and (false, message) when it already exists.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var crs = new BillCodingRuleService();
            var newKey = crs.GetNewKey(listID, moduleID, funcID, true);
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int count = db.Sql(sql, newKey).QuerySingle<int>();
            if (count == 0)
            {
                return Tuple.Create(true, newKey);
            }
            return Tuple.Create(false, string.Format("单号:{0}重复", newKey));
        }

        /// <summary>
        /// Runs the whole save in a transaction on db, inside Logger. The list keys deleted,
        /// updated and inserted map to an OptType and to the matching delete, update or insert on
        /// the settings wrapper. Any other key under list is skipped.
        /// </summary>
        int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data)
        {
            var types = new Dictionary<string, OptType>
                {
                    {"deleted", OptType.Del },
                    {"updated", OptType.Set },
                    {"inserted", OptType.Add }
                };
            var handles = new Dictionary<string, Func<RequestWrapper, int>>
                {
                    { "deleted",(x=>BuilderParse(x.ToParamDelete()).Execute())},
                    { "updated",(x=>BuilderParse(x.ToParamUpdate()).Execute())},
                    { "inserted",(x=>BuilderParse(x.ToParamInsert()).Execute())}
                };
            int rowsAffected = 0;
            Logger("编辑记录", () =>
            {
                db.UseTransaction(true);
                var editArgs = new EditEventArgs
                {
                    db = db,
                    form = data["form"],
                    list = data["list"]
                };
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;
                    // Reads the stored header using the form's DJBH. A null result is replaced
                    // with an empty JObject, and the check below treats a plain JObject as meaning
                    // that no row is stored.
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();
                    if (!OnBeforEdit(editArgs))
                    {
                        return;
                    }

                    // formIsNew is set after OnBeforEdit but before OnBeforEditMaster, because the
                    // override relies on it to decide whether to generate a DJBH.
                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }

                    if (!OnBeforEditMaster(editArgs))
                    {
                        return;
                    }

                    // The form is loaded into the wrapper again because OnBeforEditMaster may have
                    // added DJBH, BYZD13, YSRQ or SHRQ.
                    formWrapper.SetRequestData(editArgs.form);

                    if (editArgs.formIsNew)
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();

                    editArgs.executeValue = rowsAffected;

                    OnAfterEditMaster(editArgs);

                    // Fields the client left out are filled from the stored row, which the form
                    // settings read as top 1 1, so no header field is added; OnAfterEdit reads
                    // what the client sent.
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                    {
                        EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                    }
                }

                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;
                    foreach (JProperty pro in data["list"].Children())
                    {
                        if (!handles.ContainsKey(pro.Name))
                            continue;
                        foreach (var item in pro.Value.Children())
                        {
                            editArgs.row = item;
                            editArgs.type = types[pro.Name];
                            // Rows the detail hook rejects are skipped, and the rest of the list
                            // still runs.
                            if (!OnBeforEditDetail(editArgs))
                                continue;
                            editArgs.executeValue = handles[pro.Name](listWrapper.SetRequestData(item));
                            // rowsAffected counts the header write plus each line write. For
                            // example, a header update that returns 1 and two inserted lines give
                            // 3.
                            rowsAffected += editArgs.executeValue;
                            OnAfterEditDetail(editArgs);
                        }
                    }
                }

                // Receipt rows are replaced as a whole set: all existing rows for the DJBH are
                // deleted, and each sent row is inserted with that DJBH. An empty array clears
                // them. These writes are not added to rowsAffected.
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    var delete = ParamDelete.Instance().
                                      From("QDDBD_SK").
                                      AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(delete).Execute();

                    foreach (var item in data["receipt"].Children())
                    {
                        item["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(item));
                    }
                }

                // Cost rows follow the same replace-all rule as receipts, in QDDBD_FY.
                if (data["cost"] != null && costWrapper != null)
                {
                    var delete = ParamDelete.Instance().
                                      From("QDDBD_FY").
                                      AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(delete).Execute();

                    foreach (var item in data["cost"].Children())
                    {
                        item["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(item));
                    }
                }

                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                // OnAfterEdit runs after every table is written, so the settlement queries that
                // read QDDBD, QDDBD_FY and QDDBD_SK see this request's data.
                OnAfterEdit(editArgs);

                // Commit happens only when the header or line writes changed at least one row.
                if (rowsAffected > 0)
                {
                    db.Commit();
                    Msg.Set(MsgType.Ok, APP.MSG_SAVE_SUCCESS);
                }
            }, (e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.Fail, APP.MSG_SAVE_ERROR);
            });
            return rowsAffected;
        }
    }
}
