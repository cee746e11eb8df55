namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Data;
    using Bralalia.Utils;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Service for warehouse transfer bills (SPYCD header, SPYCDMX lines): DM1 is the warehouse the
    /// goods leave (移出仓库) and DM2 the one they enter (移入仓库). Detail view, last transfer
    /// price and history, save with stock posting, delete, print counting, and bills built from
    /// counter tickets.
    /// </summary>
    public class SPYCDService : ServiceBase<SPYCD>
    {
        /// <summary>
        /// Stored YS of the bill being saved, read in OnBeforEditMaster so that OnAfterEdit moves
        /// the stock out of DM1 only once.
        /// </summary>
        private bool storedYS;

        /// <summary>
        /// Returns one OrderFirst per product of bill "djbh", with its lines nested in Details;
        /// AvailableSL is the stock of the warehouse the goods leave (DM1).
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            string sql = @"select SPYCDMX.DJBH, SPYCDMX.MXBH, Isnull(SPYCDMX.HH,0) as HH,SPYCDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        SPYCDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, SPYCDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        SPYCDMX.CKJ, SPYCDMX.ZK, SPYCDMX.DJ, SPYCDMX.SL, SPYCDMX.JE, SPYCDMX.BZJE,
                        SPYCDMX.BZ from SPYCDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON SPYCDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON SPYCDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON SPYCDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE SPYCDMX.DJBH = @0 
                        Order By SPYCDMX.HH,SPYCDMX.SPDM,SPYCDMX.GG1DM,SPYCDMX.GG2DM";
            string ckdm = db.Sql("SELECT DM1 FROM SPYCD WITH (NOLOCK) WHERE DJBH = @0", request["djbh"]).QuerySingle<string>();
            return GetDetailsOfGoods(db, sql, request["djbh"], ckdm);
        }

        /// <summary>
        /// Reads the lines of bill <paramref name="djbh"/> with <paramref name="sql"/> (@0 = the
        /// bill number), sets each line's AvailableSL (SL minus SL_1 in SPKCB, one query per line)
        /// for warehouse <paramref name="ckdm"/>, and returns one OrderFirst per product carrying
        /// summed SL and JE, with its lines nested in Details sorted by GG1DM then GG2DM. Shared by
        /// the transfer request and notice services.
        /// </summary>
        internal static List<OrderFirst> GetDetailsOfGoods(IDbContext db, string sql, string djbh, string ckdm)
        {
            var list = new List<OrderFirst>();
            var details = db.Sql(sql, djbh).QueryMany<OrderDetails>();
            foreach (var item in details)
            {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ckdm).QuerySingle<decimal>();
            }

            var groupingRow = from detail in details
                              group detail by new { detail.SPDM, detail.SPMC, detail.ZJF } into grouping
                              select new
                              {
                                  grouping.Key.SPDM,
                                  grouping.Key.SPMC,
                                  grouping.Key.ZJF,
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
                item.Details = details.Where(detail => detail.SPDM.Equals(row.SPDM)).OrderBy(detail => detail.GG1DM).ThenBy(detail => detail.GG2DM).ToList();
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// 获取上次调出价: the unit price of the product on the newest transfer (YS='1') of the
        /// channel from warehouse "ckdm" to warehouse "khdm"; 0 when there is none.
        /// </summary>
        public dynamic GetLatestPrice(RequestWrapper request)
        {
            var sql = @"SELECT TOP 1 B.DJ FROM SPYCD A
                        INNER JOIN dbo.SPYCDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND DM2 = @2 AND SPDM = @3 AND ISNULL(YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";
            var price = db.Sql(sql, request["qddm"], request["ckdm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return price;
        }

        /// <summary>
        /// 最后一次移仓: the product's lines on the newest such transfer, summed per price and
        /// remark; null when there is none.
        /// </summary>
        public dynamic GetLatestSale(RequestWrapper request)
        {
            var sql = @"SELECT TOP 1 A.DJBH FROM dbo.SPYCD A
                        INNER JOIN dbo.SPYCDMX B ON A.DJBH = B.DJBH 
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND A.DM2 = @2 AND B.SPDM = @3 AND ISNULL(A.YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";
            string djbh = db.Sql(sql, request["qddm"], request["ckdm"], request["khdm"], request["spdm"]).QuerySingle<string>();
            if (string.IsNullOrEmpty(djbh))
                return null;

            sql = @"SELECT TOP 1 A.DJBH,A.RQ,A.YGDM,YUANGONG.YGMC,B.DJ,SUM(B.SL) AS SL,SUM(B.JE) AS JE,B.BZ FROM SPYCD A
                        INNER JOIN dbo.SPYCDMX B ON A.DJBH = B.DJBH 
                        left join YUANGONG on A.YGDM = YUANGONG.YGDM
                        WHERE B.SPDM = @0 AND A.DJBH = @1 
                        GROUP BY A.DJBH,A.RQ,A.YGDM,YGMC,B.DJ,B.BZ";
            return db.Sql(sql, request["spdm"], djbh).QuerySingle<dynamic>();
        }

        /// <summary>
        /// Total quantity of the product moved between the two warehouses (YS='1'): positive
        /// quantities as sale, negative ones as count.
        /// </summary>
        public dynamic GeTotalSale(RequestWrapper request)
        {
            var sql = @"SELECT SUM(SL) FROM VW_SPYCMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND DM2 = @3 AND ISNULL(YS,'0') = '1' AND SL > 0";
            var sale = db.Sql(sql, request["spdm"], request["qddm"], request["ckdm"], request["khdm"]).QuerySingle<decimal>();

            sql = @"SELECT SUM(SL) FROM VW_SPYCMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND DM2 = @3 AND ISNULL(YS,'0') = '1' AND SL < 0";
            var count = db.Sql(sql, request["spdm"], request["qddm"], request["ckdm"], request["khdm"]).QuerySingle<decimal>();
            return new { sale, count };
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        public int EditDelete(JObject data)
        {
            int result = 0;
            Logger("商品移仓单删除", () =>
            {
                var djbh = data.Value<string>("djbh");
                // Lines are deleted before the header; the count covers rows of both statements.
                var sql = @"delete from SPYCDMX where djbh=@0;delete from SPYCD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 打印: the sent count is added to the print counter BYZD9.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("商品移仓单打印", () =>
            {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                string sql = "update SPYCD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 商品移仓单保存: header and lines in one transaction; replies with the bill number.
        /// </summary>
        public object Edit(JObject data)
        {
            string fstr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPYCD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            string lstr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPYCDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            var formWrapper = RequestWrapper.Instance().LoadSettingXmlString(fstr);
            var listWrapper = RequestWrapper.Instance().LoadSettingXmlString(lstr);
            base.Edit(formWrapper, listWrapper, data);

            return GenRet.Msg(Msg, new { DJBH = data["form"].Value<string>("DJBH") });
        }

        /// <summary>
        /// 根据代客柜台单生成商品移仓单: the form of the request is the header, the counter
        /// ticket lines become the bill lines.
        /// </summary>
        public object EditAutoCreate(JObject request, object details)
        {
            return EditFromTickets(db, request, details, Edit);
        }

        /// <summary>
        /// Saves through <paramref name="edit"/> the bill that CreateBillData builds, with the counter tickets
        /// of condition.djbh marked as built (DKGZT.IsGenSPYC = 1) in the transaction that the save joins; a
        /// save that writes nothing leaves them unmarked. Shared by the request and the notice services.
        /// </summary>
        internal static object EditFromTickets(IDbContext db, JObject request, object details, Func<JObject, object> edit)
        {
            db.UseTransaction(true);
            foreach (var djbh in Convert.ToString(request.SelectToken("condition.djbh")).Split(','))
                db.Sql("update DKGZT set IsGenSPYC = 1 where DJBH = @0", djbh.Trim().Trim('\'')).Execute();
            var ret = edit(CreateBillData(request, details));
            db.Rollback();
            return ret;
        }

        /// <summary>
        /// Builds the Edit data of a new bill from the request's "form" and the counter ticket
        /// lines (SPDM, GG1DM, GG2DM, CKJ, ZK, DJ, SL): each line gets MXBH/HH 1..n, JE = DJ × SL
        /// and BZJE = CKJ × SL, and the header the totals. Shared by the request and the notice
        /// services.
        /// </summary>
        internal static JObject CreateBillData(JObject request, object details)
        {
            var form = (JObject)request["form"].DeepClone();
            // An empty number makes the save allocate a new one.
            form["DJBH"] = "";
            var inserted = new JArray();
            decimal sl = 0, je = 0, bzje = 0;
            int mxbh = 0;
            foreach (JObject item in JArray.FromObject(details))
            {
                mxbh++;
                decimal qty = GConvert.ToDecimal(item["SL"]);
                var row = new JObject();
                row["MXBH"] = mxbh;
                row["HH"] = mxbh;
                row["SPDM"] = item["SPDM"];
                row["GG1DM"] = item["GG1DM"];
                row["GG2DM"] = item["GG2DM"];
                row["CKJ"] = item["CKJ"];
                row["ZK"] = item["ZK"];
                row["DJ"] = item["DJ"];
                row["SL"] = qty;
                row["JE"] = GConvert.ToDecimal(item["DJ"]) * qty;
                row["BZJE"] = GConvert.ToDecimal(item["CKJ"]) * qty;
                sl += qty;
                je += row.Value<decimal>("JE");
                bzje += row.Value<decimal>("BZJE");
                inserted.Add(row);
            }
            form["SL"] = sl;
            form["JE"] = je;
            form["BZJE"] = bzje;
            return new JObject { { "form", form }, { "list", new JObject { { "inserted", inserted } } } };
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int ys = arg.form.Value<int>("YS");
            if (ys == 1 && string.IsNullOrEmpty(arg.form.Value<string>("YSRQ")))
            {
                arg.form["YSRQ"] = GDateTime.GetDate();
            }
            int sh = arg.form.Value<int>("SH");
            if (sh == 1 && string.IsNullOrEmpty(arg.form.Value<string>("SHRQ")))
            {
                arg.form["SHRQ"] = GDateTime.GetDate();
            }

            // A received (SH) bill is final; a bill already moved out (YS) can only be received.
            // Each check reads the stored flags, so no stock is posted twice.
            string sql = "select count(1) from SPYCD where DJBH = @0 and Isnull(SH,'0')='1'";
            if (db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>() > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            sql = "select count(1) from SPYCD where DJBH = @0 and Isnull(YS,'0')='1'";
            storedYS = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>() > 0;
            if (storedYS && sh != 1)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已出库不能重复操作");
                return false;
            }

            if (!arg.formIsNew)
            {
                return true;
            }

            //新建单据. No caller names these ids: 81002003 is the bill's function (its rights are 8100200307/08),
            // list 009 and module 810 as for DKGZT (81006006) in the same module.
            var key = GetNewKey("009", "810", "81002003", "SPYCD");
            if (!key.Item1)
            {
                Msg.Set(MsgType.Error, key.Item2);
                return false;
            }
            arg.form["DJBH"] = key.Item2;
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Posts the lines to stock inside the save's transaction: out of DM1 when YS is first
        /// set, into DM2 when SH is set. The flags and warehouses are read back from the saved
        /// header, so a form that sends only the changed fields posts as well.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            string djbh = arg.form.Value<string>("DJBH");
            var bill = db.Sql("select Isnull(YS,'0') AS YS, Isnull(SH,'0') AS SH, DM1, DM2 from SPYCD where DJBH = @0", djbh).QuerySingle<dynamic>();
            if (bill == null || (string)bill.YS != "1")
            {
                return;
            }
            string sql = @"EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            if (!storedYS)
            {
                db.Sql(sql, 0, 1, "SPYCDMX", djbh, (string)bill.DM1).Execute();
            }
            if ((string)bill.SH == "1")
            {
                db.Sql(sql, 0, 0, "SPYCDMX", djbh, (string)bill.DM2).Execute();
            }
        }

        /// <summary>  
        /// 获取新单号  
        /// </summary>  
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var newKey = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int count = db.Sql(sql, newKey).QuerySingle<int>();
            if (count == 0)
            {
                return Tuple.Create(true, newKey);
            }
            return Tuple.Create(false, string.Format("单号:{0}重复", newKey));
        }
    }
}
