/*
 * Records payments against the YSYF balance and reports payment totals. GetSummaryByZHDM sums
 * XHSKDMX1 amounts per account over a date range. Edit runs EditXHSKD inside one database
 * transaction and turns its result tuple into the response message. EditXHSKD writes up to three
 * documents: YSTZD when ZRJE is nonzero, XHFYD with detail rows when FYJE is nonzero, and XHSKD
 * with detail rows when SSJE is nonzero. Each document number comes from GetNewKey, which fails
 * the edit if that number already exists. When the AutoJZForYSK setting is 1, it also settles the
 * new XHSKD and refreshes SSJE on a source bill.
 */
using System;
using System.Linq;
using Bralalia.Utils;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class XHSKDService : ServiceBase<ModelBase>
    {
        /// <summary>
        /// 查询付款方式汇总
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Object GetSummaryByZHDM(RequestWrapper request)
        {
            // Sums B.JE per B.KMDM and ZHMC for rows whose A.RQ falls in the requested range. The
            // empty-field condition adds the raw filter A.FPLX<>4.
            ParamQuery pc = ParamQuery.Instance()
                .Select("B.KMDM,YHZH.ZHMC,SUM(B.JE) AS JE")
                .From("XHSKD A INNER JOIN XHSKDMX1 B ON B.DJBH = A.DJBH INNER JOIN YHZH ON YHZH.ZHDM = B.KMDM")
                .AndWhere("A.RQ", request["rq"], Cp.DateRange)
                .AndWhere("", "", cp => "A.FPLX<>4")
                .GroupBy("B.KMDM,YHZH.ZHMC");
            // The QDDM filter is added only when qddm is supplied; otherwise every QDDM is
            // included.
            if (!ValidateHelper.IsNull(request["qddm"])) pc.AndWhere("A.QDDM", request["qddm"]);
            var list = GetDynamicList(pc);
            return list;
        }
        public Object Edit(JObject data) //直接收款功能
        {
            // Logger runs the body and calls the second delegate if it throws, so an exception
            // also rolls back and reports a generic save error. The message is returned in every
            // case.
            Logger("直接收款", () =>
            {
                // All writes from the three documents share this transaction. A false result, such
                // as a duplicate number for the second document, therefore also undoes the rows
                // already written for the first.
                db.UseTransaction(true);
                var rtn = EditXHSKD(data);
                if (rtn.Item1)
                {
                    db.Commit();
                    Msg.Set(MsgType.Success, APP.MSG_SAVE_SUCCESS);
                }
                else
                {
                    db.Rollback();
                    Msg.Set(MsgType.Error, rtn.Item2);
                }
            }, (Exception e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            }, null); return GenRet.Msg(Msg, "");
        }
        private Tuple<bool,string> EditXHSKD(JObject data)
        {
            var form = data["form"];
            //提交前先获取最新的应收余款
            string sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX='1' and DM=@0";
            // Read before any write, so YSJE is the balance before this edit, for example JE 500
            // and JE1 200 give 300. It is stored in JE_3 of both YSTZD and XHSKD.
            decimal YSJE = db.Sql(sql, form.Value<string>("DM1")).QuerySingle<decimal>();
            string DJBH = "";
            //生成会员账户充值的应收通知单
            if (form.Value<decimal>("ZRJE")!=0)
            {
                // The three codes select the numbering rule, and the table name is used only for
                // the duplicate check.
                var rtn = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (!rtn.Item1) return rtn;
                DJBH = rtn.Item2;
                sql = @"insert into YSTZD(DJBH,RQ,YDJH,QDDM,DM1,DM2,JE,JE_1,FPLX,DAYS,JE_3,YGDM,JZ,JZR,JZRQ,ZDR,RQ_4,BZ) 
                            select @0 AS DJBH,@1 AS RQ,@2 AS YDJH, @3 AS QDDM,'000' AS DM1,@4 AS DM2, @5 AS JE,0 AS JE_1,'0' AS FPLX,4 AS DAYS,@6 AS JE_3,@7 AS YGDM,'1' AS JZ,@8 AS JZR,@1 AS JZRQ,@8 AS ZDR,@9 AS RQ_4,'抹零' AS BZ";
                // JE is the negated ZRJE, so a ZRJE of 0.5 stores -0.5. RQ fills both RQ and JZRQ,
                // ZDR fills both JZR and ZDR, and RQ_4 takes the current date from GDateTime.
                db.Sql(sql, DJBH, form.Value<string>("RQ"), form.Value<string>("DJBH"), form.Value<string>("QDDM"), form.Value<string>("DM1"),
                    form.Value<decimal>("ZRJE") * -1, YSJE, form.Value<string>("YGDM"), form.Value<string>("ZDR"), GDateTime.GetDate()).Execute();

                //更新会员账户的余款
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int exists = db.Sql(sql, form.Value<string>("DM1")).QuerySingle<int>();
                // The update or insert reads JE back from the YSTZD row just written, so it must
                // run after that insert. For example, a YSYF.JE of 300 with ZRJE 0.5 becomes
                // 299.5.
                if (exists > 0)
                    sql =
                        @"update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql =
                        "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                db.Sql(sql, form.Value<string>("DM1"), DJBH).Execute();
            }
            //费用单    
            string DJBH2 = "";
            // The fee document stores FYJE as given, not negated, so it raises the YSYF balance.
            if (form.Value<decimal>("FYJE")!=0)
            {
                var rtn = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!rtn.Item1) return rtn;
                DJBH2 = rtn.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,JE,JE_1,YGDM,LL,JZ,JZR,JZRQ,ZDR,RQ_4,BZ) 
                            select @0 AS DJBH,@1 AS RQ,@2 AS YDJH,'' AS LXDJ,@3 AS QDDM,@4 AS DM2,'1' AS FFXZ,'0' AS FPLX,4 AS DAYS,@5 AS JE,0 AS JE_1,@6 AS YGDM,'1' AS LL,'1' AS JZ,@7 AS JZR,@1 AS JZRQ,@7 AS ZDR,@8 AS RQ_4,'费用' AS BZ";
                //插入主表
                db.Sql(sql, DJBH2, 
                    form.Value<string>("RQ"), form.Value<string>("DJBH"), form.Value<string>("QDDM"), 
                    form.Value<string>("DM1"), form.Value<decimal>("FYJE"), form.Value<string>("YGDM"), 
                    form.Value<string>("ZDR"), GDateTime.GetDate()).Execute();
                //费用列表
                var cost = data["cost"];
                // Each cost entry becomes one XHFYDMX row under DJBH2, using its own MXBH, KMDM
                // and JE.
                foreach (var item in cost.Children())
                {
                    sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                                select @0 AS DJBH,@1 AS MXBH,@2 AS KMDM,@3 AS JE,'000' AS BYZD3,'' BZ";
                    db.Sql(sql, DJBH2, item.Value<int>("MXBH"), item.Value<string>("KMDM"), item.Value<decimal>("JE")).Execute();
                }
                //更新会员账户的余款
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                // This follows the same update-or-insert pattern, adding the XHFYD JE, which
                // equals FYJE, to the DM1 balance.
                int exists = db.Sql(sql, form.Value<string>("DM1")).QuerySingle<int>();
                if (exists > 0)
                    sql =
                        @"update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql =
                        "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                db.Sql(sql, form.Value<string>("DM1"), DJBH2).Execute();
            }
            //生成现金/会员账户扣款单
            if (form.Value<decimal>("SSJE")==0) return Tuple.Create(true,"");
            var rtn2 = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!rtn2.Item1) return rtn2;
            var DJBH3 = rtn2.Item2;
            sql = @"insert into XHSKD(DJBH,RQ,QDDM,DM1,FPLX,DM2,SJJE,JE,JE_1,JE_3,YGDM,BYZD3,SYJY,ZDR,RQ_4,BZ) 
                        select @0 AS DJBH,@1 AS RQ,@2 AS QDDM,@3 AS DM1,'1' AS FPLX,'000' AS DM2,@4 AS SJJE,0 AS JE,0 AS JE_1,@5 AS JE_3, @6 AS YGDM,@10 AS BYZD3,'0' AS SYJY,@7 AS ZDR,@8 AS RQ_4,@9 AS BZ";
            // @10 stores the source bill number in BYZD3, which links this receipt to that bill
            // for the SSJE totals below. SKBZ becomes BZ, and JE_3 holds the balance captured
            // before the edit.
            db.Sql(sql, DJBH3, form.Value<string>("RQ"), form.Value<string>("QDDM"), form.Value<string>("DM1"), form.Value<decimal>("SSJE"), YSJE, form.Value<string>("YGDM"), form.Value<string>("ZDR"), GDateTime.GetDate(), form.Value<string>("SKBZ"),form.Value<string>("DJBH")).Execute();
           
            var receipt = data["receipt"];
            // Each receipt entry becomes one XHSKDMX1 row. GetSummaryByZHDM later totals these
            // rows by KMDM.
            foreach (var item in receipt.Children())
            {
                sql = @"insert into XHSKDMX1(DJBH,MXBH,KMDM,JE,BZ) 
                            select @0 AS DJBH,@1 AS MXBH,@2 AS KMDM,@3 AS JE,'' AS BZ";
                db.Sql(sql, DJBH3, item.Value<int>("MXBH"), item.Value<string>("KMDM"), item.Value<decimal>("JE")).Execute();
            }

            //快捷结账
            sql = "select AutoJZForYSK from WangPu_ParamSetting WHERE ID = 1";
            // Only the setting row with ID 1 is read.
            int autoJZ = db.Sql(sql).QuerySingle<int>();
            if (autoJZ == 1)
            {
                //修正重复的现金账户 20130719
                sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
                // Pro_UpdateXJYH runs on the new receipt before Pro_JzYsYfBill, and both run
                // inside the open transaction.
                db.Sql(sql, DJBH3, 1, 0).Execute();

                //执行结账操作
                sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                db.Sql(sql, DJBH3, 0, form.Value<string>("ZDR"), form.Value<string>("RQ")).Execute();

                //记录已收金额
                int billtype = form.Value<int>("BillType");
                // A missing DJLX becomes empty so Equals cannot throw. An unmatched DJLX updates
                // no table.
                string DJLX = form.Value<string>("DJLX") ?? "";
                // A BillType of 0 selects PFJRD, FSEND or PSEND; any other value selects FTSQD,
                // FTSND or PTSND.
                if (billtype == 0)
                {
                    if (DJLX.Equals("PFDD"))
                    {
                        // SSJE is recomputed from every XHSKD whose BYZD3 is this bill, not only
                        // the new one. For example, an earlier 100 plus this 50 gives 150, and
                        // isnull yields 0 when there are none.
                        sql = "UPDATE PFJRD SET SSJE = (SELECT isnull(SUM(SJJE),0) FROM XHSKD WHERE BYZD3 = A.DJBH) FROM PFJRD AS A where DJBH = @0";
                        db.Sql(sql, form.Value<string>("DJBH")).Execute();
                    }
                    else if (DJLX.Equals("PFTZD"))
                    {
                        sql = "UPDATE FSEND SET SSJE = (SELECT isnull(SUM(SJJE),0) FROM XHSKD WHERE BYZD3 = A.DJBH) FROM FSEND AS A where DJBH = @0";
                        db.Sql(sql, form.Value<string>("DJBH")).Execute();
                    }
                    else if (DJLX.Equals("PHTZD"))
                    {
                        sql = "UPDATE PSEND SET SSJE = (SELECT isnull(SUM(SJJE),0) FROM XHSKD WHERE BYZD3 = A.DJBH) FROM PSEND AS A where DJBH = @0";
                        db.Sql(sql, form.Value<string>("DJBH")).Execute();
                    }
                }
                else
                {
                    if (DJLX.Equals("PFDD"))
                    {
                        sql = "UPDATE FTSQD SET SSJE = (SELECT isnull(SUM(SJJE),0) FROM XHSKD WHERE BYZD3 = A.DJBH) FROM FTSQD AS A where DJBH = @0";
                        db.Sql(sql, form.Value<string>("DJBH")).Execute();
                    }
                    else if (DJLX.Equals("PFTZD"))
                    {
                        sql = "UPDATE FTSND SET SSJE = (SELECT isnull(SUM(SJJE),0) FROM XHSKD WHERE BYZD3 = A.DJBH) FROM FTSND AS A where DJBH = @0";
                        db.Sql(sql, form.Value<string>("DJBH")).Execute();
                    }
                    else if (DJLX.Equals("PHTZD"))
                    {
                        sql = "UPDATE PTSND SET SSJE = (SELECT isnull(SUM(SJJE),0) FROM XHSKD WHERE BYZD3 = A.DJBH) FROM PTSND AS A where DJBH = @0";
                        db.Sql(sql, form.Value<string>("DJBH")).Execute();
                    }
                }
            }
            // Reaching here means every write succeeded, and Edit then commits.
            return Tuple.Create(true, "");
         
        }


        /// <summary>
        /// 获取单据ID
        /// </summary>
        /// <param name="listID"></param>
        /// <param name="moduleID"></param>
        /// <param name="funcID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // The final argument is passed through as true to BillCodingRuleService.
            string xh = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            // The table name is inserted into the SQL text. Here it is only called with the
            // constant names YSTZD, XHFYD and XHSKD.
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int exists =
              db.Sql(sql, xh).QuerySingle<int>();
            // A zero result is treated as the number being unused.
            if (exists == 0)
                return Tuple.Create(true, xh);
            // Edit shows this text as the error message and rolls back the transaction.
            return Tuple.Create(false, string.Format("单号:{0}重复", xh));
        }
    }
}
