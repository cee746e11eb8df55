/*
 * Serves the wholesale sales notice bill (FSEND header with FSENDMX lines): reading its lines,
 * saving, auditing, posting, printing, deleting, copying it to other customers and executing it
 * into a wholesale sales bill (PFXHD/PFXHDMX). Saving goes through the base class Edit, which
 * calls the OnBefor/OnAfter hooks here: the master hook rejects audited bills and assigns new
 * numbers, the detail hook stamps the number on new lines, and the after hook sets YS to '1'.
 * Execution checks status and stock, numbers the new sales bill, then copies header and lines,
 * totals them and updates linked PFJRD quantities inside one transaction. VerifyStatusForKC
 * compares requested quantities with SPKCB stock only when the negative-stock switches in ZXMAIN
 * and CangKu are on. Every method works through the inherited db and Msg members.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using API.Web.Models;

namespace API.Web.Models
{
    /// <summary>
    /// Exposes each operation on the FSEND bill; write paths run inside Logger, and the hooks below
    /// change the form before and after base.Edit saves it.
    /// </summary>
    public class FSENDService : ServiceBase<FSEND>
    {
        /// <summary>
        /// 详情
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request)
        {
            // One entry per product, each holding that product's size/colour lines.
            List<OrderFirst> DataList = new List<OrderFirst>();
            // DifferenceSL is ordered quantity minus SL_2, with a null SL_2 counted as 0; for
            // example SL 10 and SL_2 4 give 6. The ORDER BY decides the order of the product
            // groups built below.
            string sql = @"select FSENDMX.DJBH, FSENDMX.MXBH, Isnull(FSENDMX.HH,0) as HH,FSENDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM, DANWEI.DWMC,
                        FSENDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, FSENDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        FSENDMX.BYZD12, FSENDMX.CKJ, FSENDMX.ZK, FSENDMX.DJ, FSENDMX.SL, isnull(FSENDMX.SL_1,0) AS SL_1,isnull(FSENDMX.SL_2,0) AS SL_2, (FSENDMX.SL - isnull(FSENDMX.SL_2,0)) as DifferenceSL, FSENDMX.JE,
                        FSENDMX.BZ,isnull(FSENDMX.BYZD1,0) as BYZD1 from FSENDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON FSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON FSENDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON FSENDMX.GG2DM = dbo.GuiGe2.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE FSENDMX.DJBH = @0 
                        Order By FSENDMX.HH,FSENDMX.SPDM,FSENDMX.GG1DM,FSENDMX.GG2DM";
            List<OrderDetails> tmpDataGoodsList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            // GroupBy keeps the order in which each key first appears, so products come out in the
            // HH order of the query; SL and JE are summed over all of a product's lines.
            var Details = tmpDataGoodsList.GroupBy(details => new { details.SPDM, details.SPMC, details.DWMC, details.ZJF })
                                    .Select(grouping => new
                                    {
                                        grouping.Key.SPDM,
                                        grouping.Key.SPMC,
                                        grouping.Key.ZJF,
                                        grouping.Key.DWMC,
                                        SL = grouping.Sum(details => details.SL),
                                        JE = grouping.Sum(details => details.JE)
                                    });
            sql = "SELECT DM2 FROM FSEND WITH (NOLOCK) WHERE DJBH = @0";
            // DM2 on the header is the warehouse whose stock is shown for each line.
            string srcCKDM = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            // Fills AvailableSL on every line as SPKCB SL minus SL_1 for the same product, GG1DM,
            // GG2DM and warehouse; for example SL 30 and SL_1 12 give 18.
            foreach (OrderDetails details in tmpDataGoodsList)
            {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                details.AvailableSL = db.Sql(sql, details.SPDM, details.GG1DM, details.GG2DM, srcCKDM).QuerySingle<decimal>();
            }
            YSYFService ysyfService = new YSYFService();
            // Customer credit data for dm1, with null or empty passed on as ""; SFZ and XYJE from
            // it are copied onto every product entry.
            dynamic grpLoginUserDate = ysyfService.GetXyxx(string.IsNullOrEmpty(request["dm1"])?"":request["dm1"]);


            foreach (var row in Details)
            {
                OrderFirst ObjDetails = new OrderFirst()
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    DWMC = row.DWMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                    SFZ = grpLoginUserDate.SFZ,
                    XYJE = grpLoginUserDate.XYJE
               
                };
                // Attaches the product's lines sorted by GG1DM and then GG2DM, whatever order they
                // had in the query.
                ObjDetails.Details = tmpDataGoodsList.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();
                DataList.Add(ObjDetails);
            }
            return DataList;
        }
        /// <summary>
        /// 根据商品查看详情
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            // Grouping by HH as well as product means a product that sits on two HH values returns
            // two rows. The N columns are what remains after SL_3 and then SL_1 or SL_2 are taken
            // off; for example SL 10, SL_3 2 and SL_1 3 give SL_3N 8 and SL_1N 5.
            const string sql = @"select FSENDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(FSENDMX.SL) AS SL, SUM(FSENDMX.SL - ISNULL(FSENDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(FSENDMX.SL_3, 0)) AS SL_3, SUM(FSENDMX.SL_1) AS SL_1,
                        SUM(FSENDMX.SL - ISNULL(FSENDMX.SL_3, 0) - ISNULL(FSENDMX.SL_1, 0)) AS SL_1N,
                        SUM(FSENDMX.SL_2) AS SL_2,
                        SUM(FSENDMX.SL - ISNULL(FSENDMX.SL_3, 0) - ISNULL(FSENDMX.SL_2, 0)) AS SL_2N 
                        from FSENDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON FSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE FSENDMX.DJBH = @0 
                        GROUP BY FSENDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, FSENDMX.HH 
                        ORDER BY HH";
            // Rows are returned as untyped objects, so callers receive the SQL column names as
            // they are.
            List<object> OrderDetailList = db.Sql(sql, request["djbh"]).QueryMany<object>();
            return OrderDetailList;
        }
        /// <summary>
        /// Runs in this order: status and stock checks, reading the inputs, getting a new PFXHD
        /// number and the customer's debt, then the transaction. Nothing is written before the
        /// transaction starts.
        /// </summary>
        public object EditJS(JObject data)
        {
            //执行销售通知单生成销售
            int verify = VerifyStatusForJS(data);
            // Code 1 means JS is already '1' on the notice; code 2 means a PFXHD already points
            // back to it through BYZD3.
            if (verify == 1) return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            else if (verify == 2) return GenRet.Error("对不起,该单据已执行且相关单据未被验收", "");
            // Type 1 reads djbh and ckdm from the top level of data and uses the BINT5 switch.
            Tuple<bool, List<Object>> rtnKCtmp = VerifyStatusForKC(data, 1);
            if (!rtnKCtmp.Item1)
                return GenRet.Error("对不起,负库存不允许执行", rtnKCtmp.Item2);

            string djbh = data.Value<string>("djbh");//销售通知单单号
            string khdm = data.Value<string>("khdm");//客户代码
            string ckdm = data.Value<string>("ckdm");//仓库代码
            int gentype = data.Value<int>("gentype");//生成选项
            string username = data.Value<string>("username");//操作人
            // spArr lists product codes (SPDM); each entry is cast to string and used to pick
            // FSENDMX lines.
            dynamic spList = data.Value<object>("spArr");//操作的商品数据列表

            // PFXHD is the table searched for a clash, so a number already present there stops
            // execution before any write.
            Tuple<bool, string> tmpResult = GetNewKey("004", "805", "80502003", "PFXHD");
            if (!tmpResult.Item1) return GenRet.Error(tmpResult.Item2, "");
            string pfxhdBillNo = tmpResult.Item2;//批发销售单号

            RequestWrapper requestYswf = RequestWrapper.Instance().SetRequestData("khdm", khdm);
            // The customer's debt amount is stored in JE_2 of the new sales header.
            decimal scqk = GetDebtMoney(requestYswf);
            string sql;

            Logger("批发销售通知单执行",
                () =>
                {
                    // Every insert and update below shares this transaction, so an exception rolls
                    // back the header, the lines and the PFJRD changes together.
                    db.UseTransaction(true);

                    #region 复制主表

                    //复制主表
                    sql =
                        @"INSERT INTO PFXHD(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, BYZD3, SL, JE, BZJE, BYZD8, YS, JZ, JS, SP, YXRQ, LL, JE_2, JE_3, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                            SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, DJBH AS BYZD3, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS BYZD8, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @2 AS JE_2, IsNull(JE_3,0) AS JE_3, FPLX, ZSR, LLR, @3 AS ZDR, @4 AS RQ_4, BZ FROM dbo.FSEND WHERE DJBH = @5";
                    // BYZD3 keeps the source notice number; VerifyStatusForJS and
                    // VerifyStatusForEXEIST look for it to detect earlier execution. Quantities
                    // and amounts start at 0 and are totalled after the lines are copied.
                    db.Sql(sql, pfxhdBillNo, GDateTime.GetDate(), scqk, username, GDateTime.GetDate(), djbh).Execute();
                    #endregion
                    #region 复制明细
                    // gentype 0 creates a header with no lines, and the totals update below is
                    // skipped for it.
                    if (gentype == 0)
                    {//不生成
                    }
                    else if (gentype == 1)
                    {//部分生成
                        foreach (var itemspdm in spList)
                        {
                            String tempspdm = (string)itemspdm;
                            //复制明细
                            sql = @"INSERT INTO PFXHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, IsNull(SL, 0) AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, (IsNull(SL, 0) * DJ) AS JE, (IsNull(SL, 0) * CKJ) AS BZJE, BZ FROM FSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            // Copies the product's lines with SL and SL_1 both taken from the
                            // ordered quantity; for example SL 5 and DJ 20 give JE 100, and BZJE
                            // uses CKJ the same way.
                            db.Sql(sql, pfxhdBillNo, djbh, tempspdm).Execute();
                        }
                    }
                    else if (gentype == 2)
                    {//部分生成按未执行数量执行
                        foreach (var itemspdm in spList)
                        {
                            String tempspdm = (string)itemspdm;
                            //复制明细
                            sql = @"INSERT INTO PFXHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM FSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            // Lines carry SL 0 and zero amounts, with the ordered quantity only in
                            // SL_1.
                            db.Sql(sql, pfxhdBillNo, djbh, tempspdm).Execute();
                        }
                    }
                    else if (gentype == 3)
                    {//全部生成不符合库存的商品数量为0
                        foreach (var itemspdm in spList)
                        {
                            String tempspdm = (string)itemspdm;
                            //复制明细
                            sql = @"INSERT INTO PFXHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, 0 AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM FSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            // Lines are first inserted with every quantity and amount at 0.
                            db.Sql(sql, pfxhdBillNo, djbh, tempspdm).Execute();
                        }
                        //更新商品数量不符合库存数量的商品
                        sql = @"UPDATE PFXHDMX SET SL = ISNULL(B.SL, 0), BZJE = ISNULL(B.SL, 0) * CKJ, JE = ISNULL(B.SL, 0) * DJ
                            FROM PFXHDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                            WHERE A.DJBH = @0 AND B.CKDM = @1 AND ISNULL(B.SL, 0) > 0 ";
                        // Lines whose product and specs have positive stock in warehouse ckdm take
                        // that stock SL as their quantity, and amounts are recalculated from it;
                        // for example stock 7 and DJ 20 give SL 7 and JE 140. Lines with no stock
                        // or no SPKCB row in ckdm stay at 0.
                        db.Sql(sql, pfxhdBillNo, ckdm).Execute();
                    }

                    #endregion
                    #region 更新主表数量金额
                    // Sums the lines back onto the header; with gentype 0 there are no lines to
                    // sum.
                    sql = @"UPDATE PFXHD SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM PFXHDMX WHERE DJBH = @0),
                                 SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM PFXHDMX WHERE DJBH = @0),
                                 SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM PFXHDMX WHERE DJBH = @0),
                                 JE=(SELECT SUM(ISNULL(JE, 0)) FROM PFXHDMX WHERE DJBH = @0),
                                 BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM PFXHDMX WHERE DJBH = @0) 
                                 WHERE DJBH = @0";
                    if (gentype != 0)
                    {
                        db.Sql(sql, pfxhdBillNo).Execute();
                    }
                    #endregion
                    //如果PFXHD中存在YSJE字段，则需要把JE赋值给YSJE
                    sql = @"SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFXHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'";
                    // Checks the schema for a YSJE column on PFXHD so that the update below runs
                    // only where the column exists.
                    int ysje = db.Sql(sql).QuerySingle<int>();
                    if (ysje > 0)
                    {
                        sql = @"UPDATE PFXHD set YSJE = JE WHERE DJBH = @0";
                        db.Sql(sql, pfxhdBillNo).Execute();
                    }

                    #region 更新联系单执行数量
                    // Adds each notice line's SL to the SL_1 of the PFJRDMX line with the same
                    // product and specs, on the PFJRD bill named in the notice's LXDJ.
                    sql = @"update PFJRDMX  set SL_1 = SD.SL + DD.SL_1  from FSEND as SM, FSENDMX as SD, PFJRD as DM, PFJRDMX as DD  where SM.DJBH = @0 and SM.DJBH = SD.DJBH and SM.LXDJ = DM.DJBH and DM.DJBH = DD.DJBH and SD.SPDM = DD.SPDM and SD.GG1DM = DD.GG1DM and SD.GG2DM = DD.GG2DM";
                    db.Sql(sql, djbh).Execute();
                    // Does the same at header level, adding the notice's SL to PFJRD.SL_1 and
                    // counting nulls as 0.
                    sql = @" update PFJRD  set SL_1 = isnull(SM.SL, 0)+isnull(DM.SL_1, 0)  from FSEND as SM, PFJRD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH ";
                    db.Sql(sql, djbh).Execute();
                    #endregion
                    db.Commit();
                    Msg.Set(MsgType.Message, "执行成功");
                },
                (ex) =>
                {
                    // The failure handler undoes every write made since UseTransaction.
                    db.Rollback();
                    Msg.Set(MsgType.Error, "执行失败");
                },
                null
            );
            // The new sales bill number is returned with Msg even when the transaction failed.
            return GenRet.Msg(Msg, pfxhdBillNo);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            // Stays 0 if the Logger action throws before Execute.
            int count = 0;
            Logger("批发通知单删除",
                () =>
                {
                    string djbh = data.Value<string>("djbh");

                    // Removes the lines before the header in a single batch.
                    const string deleteSql = @"delete from FSENDMX where djbh=@0;delete from FSEND where djbh=@0";
                    count = db.Sql(deleteSql, djbh).Execute();
                });
            return count;
        }
        /// <summary>
        /// The stock check runs only when the form requests audit (YS 1). The customer check runs
        /// on every save, before base.Edit.
        /// </summary>
        public object Edit(JObject data)
        {
            int YS = data["form"].Value<int>("YS");
            if (YS == 1)
            {
                // Type 0 reads DJBH, DM2 and RQ from the form, uses the BINT4 switch and also
                // checks the inserted and updated rows in data["list"].
                Tuple<bool, List<Object>> rtnKCtmp = VerifyStatusForKC(data, 0);
                if (!rtnKCtmp.Item1)
                    return GenRet.Error("对不起,负库存不允许审核", rtnKCtmp.Item2);
            }
            // Checks that form DM1 exists as a KHDM in KeHu.
            bool rtnKH = VerifyKehu(data);
            if(!rtnKH)
                return GenRet.Error("对不起,客户不存在",null);
            // Describes how base.Edit reaches the header by DJBH; the columns named in ignore
            // (BillType, EXEIST) are left out of the save.
            const string formSettingString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FSEND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType,EXEIST'></columns>
                         </settings>";
            // Lines are matched by DJBH and MXBH; the joined display columns from GetDetails are
            // ignored because FSENDMX has no such columns.
            const string gridSettingString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FSENDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            RequestWrapper requestMasterSetting = RequestWrapper.Instance().LoadSettingXmlString(formSettingString);
            RequestWrapper requestDetailSetting = RequestWrapper.Instance().LoadSettingXmlString(gridSettingString);
            int result = base.Edit(requestMasterSetting, requestDetailSetting, data);
            var tmpResult = new
            {
                DJBH = (string)data["form"].Value<string>("DJBH"),
            };

            // Replies with the form's DJBH together with whatever Msg the base save and hooks set.
            return GenRet.Msg(Msg, tmpResult);

        }
        /// <summary>
        /// 修改记账/记账撤销
        /// </summary>
        /// <param name="data"></param>
        public object Update(JObject data)
        {
            // Rejects the call whenever the stored bill already has JZ '1', whatever JZ the form
            // sends.
            bool rtnState = VerifyStatusForJZ(data);
            if (!rtnState)
                return GenRet.Error("对不起,该单据已记账不能重复操作", "");//返回错误信息
            int result = 0;
            string DJBH = data["form"].Value<string>("DJBH");//单据编号
            string JZ = data["form"].Value<string>("JZ");//记账
            string JZR = data["form"].Value<string>("JZR");//记账人
            string JZRQ = data["form"].Value<string>("JZRQ");//记账日期

            // JZ, JZR and JZRQ are written as the form sends them.
            string sql = @"UPDATE FSEND SET JZ = @0, JZR = @1, JZRQ = @2 WHERE DJBH = @3";
            result = db.Sql(sql, JZ, JZR, JZRQ, DJBH).Execute();


            //更新SM_Work功能记账列表
            sql = @"UPDATE [BS3000+_SYSTEM].dbo.SM_Work SET vWorkID = @0, iWorkKind = @1, iStatus = @2, vDispatcher = @3, dtSendDate = @4 WHERE vActID = @5 AND vFuncID = @6 AND vBillID = @7";
            // Marks the matching task in the system database's SM_Work for this bill with the
            // given work id, kind 2, status 0, and JZR as dispatcher.
            db.Sql(sql, "8050200205", 2, 0, JZR, DateTime.Now, "000", "80502002", DJBH).Execute();

            //插入SM_Message
            sql = @"select MAX(iListID) from [BS3000+_SYSTEM].dbo.SM_Message";
            // The new message id is the current largest iListID plus 1.
            Int32 tmpMasgID = db.Sql(sql).QuerySingle<Int32>();
            sql =
                @"INSERT INTO [BS3000+_SYSTEM].dbo.SM_Message (iListID,iMsgKind, vSubject, vContext, dtDate, vDispatcher, vAccepter) VALUES(@0,@1, @2, @3, @4, @5, @6)";
            // Insert(3, DJBH) puts the number inside the brackets: "单据[" takes indexes 0 to 2, so
            // DJBH lands before "]".
            const string strSubject = "单据[]待执行";
            // Here "000-单据[" takes indexes 0 to 6, so Insert(7, DJBH) also fills the brackets.
            const string strContext = "000-单据[]待执行";
            db.Sql(sql,
                tmpMasgID + 1,
                "1",
                strSubject.Insert(3, DJBH),
                strContext.Insert(7, DJBH),
                DateTime.Now,
                JZR,
                "---").Execute();
            // Returns only the row count of the FSEND update, not the SM_Work or SM_Message
            // writes.
            return result;
        }
        /// <summary>
        /// Adds the printed copy count to BYZD9; for example BYZD9 2 and count 1 give 3.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("商品进货通知单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");

                const string sql = @"update FSEND set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;

        }

        /// <summary>
        /// 单据执行审核前判断
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // Rejects any save of a bill whose stored YS is already '1'; VerifyStatus sets the
            // error message.
            bool rtnState = VerifyStatus(arg);
            if (!rtnState)
                return false;
            string YSR = arg.form.Value<string>("YSR");
            // A non-empty YSR is an audit request. YS is kept at "0" while saving, YSRQ gets
            // today's date, and OnAfterEdit then sets YS to '1'.
            if (!string.IsNullOrEmpty(YSR))
            {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }


            //如果不是新增加的单据则直接返回
            if (!arg.formIsNew)
                return true;
            //如果是新增单据则生成单据编号
            Tuple<bool, string> tmpResult = GetNewKey("004", "805", "80502002", "FSEND");
            // A clash leaves the form without a number and cancels the save with the error in Msg.
            if (!tmpResult.Item1)
            {
                Msg.Set(MsgType.Error, tmpResult.Item2);
                return false;
            }
            // The new number goes onto the form so that detail rows and the response can use it.
            arg.form["DJBH"] = tmpResult.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// 从表修改前
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Only new rows get DJBH, copied from the form; this depends on DJBH already being on
            // the form, including the number written for a new bill.
            if (arg.type == OptType.New)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }
        /// <summary>
        /// 保存后执行
        /// </summary>
        /// <param name="arg"></param>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            //单据执行审核
            string YSR = arg.form.Value<string>("YSR");
            //判断是否已经查看审核则不执行任何代码
            if (string.IsNullOrEmpty(YSR))
                return;
            // Only reached when YSR is filled in, so plain saves leave YS as stored.
            EditAudit(arg);
        }
        /// <summary>
        /// 单据执行审核
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool, string> EditAudit(EditEventArgs arg)
        {
            // Sets YS unconditionally; the returned tuple is always success.
            string sql = @"update FSEND set YS='1' where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            return Tuple.Create(true, "");
        }
        /// <summary>
        /// 修改前审核判断
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyStatus(EditEventArgs arg)
        {
            // A null YS counts as '0', so only an explicit '1' blocks the save.
            string sql = @"select count(1) from FSEND where DJBH = @0 and Isnull(YS,'0')='1'";
            int rtnCount = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (rtnCount > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 检查单据客户代码是否有效
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool VerifyKehu(JObject data)
        {
            string sql = @"select count(1) from KeHu where KHDM = @0";
            int rtnCount = db.Sql(sql, data["form"].Value<string>("DM1")).QuerySingle<int>();
            if (rtnCount == 0)
            {
                // No KeHu row with the form's DM1, including a null DM1, means the customer is not
                // found.
                return false;
            }
            return true;
        }
        /// <summary>
        /// 修改纪账状态前状态判断
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool VerifyStatusForJZ(JObject data)
        {
            // A null JZ counts as not posted.
            string sql = @"select count(1) from FSEND where DJBH = @0 and Isnull(JZ,'0')='1'";
            int rtnCount = db.Sql(sql, data["form"].Value<string>("DJBH")).QuerySingle<int>();
            if (rtnCount > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 执行销售通知单生成销售
        /// </summary>
        /// <param name="data"></param>
        /// <returns>1为该单已执行，2为该单的相关单据未被验收，0为正常状态</returns>
        private int VerifyStatusForJS(JObject data)
        {
            //判断该单是否已执行的语句
            string sql = @"select count(1) from FSEND where DJBH = @0 and Isnull(JS,'0')='1'";
            // The JS flag is checked before the PFXHD link, so a notice with both reports 1.
            int rtnCount = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (rtnCount > 0)
            {
                return 1;
            }
            // Finds any sales bill created from this notice through the BYZD3 link that EditJS
            // writes.
            sql = @"select count(1) from PFXHD where BYZD3 = @0";
            rtnCount = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (rtnCount > 0)
            {
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// 判断是否执行
        /// </summary>
        /// <returns></returns>
        public string VerifyStatusForEXEIST(string DJBH)
        {
            // Same PFXHD link check as code 2 of VerifyStatusForJS, returned as the string "1" or
            // "0".
            string sql = @"select count(1) from PFXHD where BYZD3 = @0";
            int rtnCount = db.Sql(sql, DJBH).QuerySingle<int>();
            if (rtnCount > 0)
            {
                return "1";
            }
            return "0";
        }
        /// <summary>
        /// 验证状态
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Tuple<bool, List<Object>> VerifyStatusForKC(JObject data, int type)
        {
            // Collects an entry for each line whose quantity exceeds available stock; the same
            // product can appear more than once.
            List<Object> badList = new List<Object>();
            // Type 1 (execution) reads top-level djbh, ckdm and rq with switch BINT5; type 0
            // replaces them with form fields and switch BINT4.
            string sql = @"select BINT5 from ZXMAIN where ID = '5'";
            string DJBH = data.Value<string>("djbh");
            string DM2 = data.Value<string>("ckdm");
            string RQ = data.Value<string>("rq");
            if (type == 0)
            {
                sql = @"select BINT4 from ZXMAIN where ID = '5'";
                DJBH = data["form"].Value<string>("DJBH");
                DM2 = data["form"].Value<string>("DM2");
                RQ = data["form"].Value<string>("RQ");
            }
            #region 检查系统是否开启负库存控制
            int KCFlag = db.Sql(sql).QuerySingle<int>();
            #endregion
            #region 检查仓库是否开启负库存控制
            sql = @"select BYZD8 from CangKu where CKDM = @0";
            int CKFlagTMP = db.Sql(sql, DM2).QuerySingle<int>();
            // Any CangKu BYZD8 value other than 1 counts as off.
            int CKFlag = (CKFlagTMP == 1) ? 1 : 0;
            #endregion
            #region 检查零售库存是否开启负库存控制
            sql = @"select FLAG18 from ZXMAIN where ID = '5'";
            int SALEFlag = db.Sql(sql).QuerySingle<int>();
            #endregion

            #region 暂不通过判断
            // Skips all checks and allows the action when the system switch or the warehouse
            // switch is off, or FLAG18 is negative.
            if (KCFlag != 1 || CKFlag != 1 || SALEFlag < 0)//暂不通过判断
                return Tuple.Create(true, badList);
            #endregion
            #region 检查已保存的库存
            // Checks the lines already stored for this bill, whatever the type.
            sql = @"select spdm,gg1dm,gg2dm,sl from fsendmx where djbh = @0";
            List<Object> listSaveSpkc = db.Sql(sql, DJBH).QueryMany<Object>();
            if (listSaveSpkc.Count > 0)
            {
                foreach (dynamic item in listSaveSpkc)
                {
                    string spdm = item.spdm;
                    string gg1dm = item.gg1dm;
                    string gg2dm = item.gg2dm;
                    double sl = Convert.ToDouble(item.sl);
                    // Available stock is SL minus SL_1 plus SL_2, with nulls as 0; for example 10,
                    // 4 and 1 give 7, so a line of 8 is flagged and a line of 7 is not.
                    sql = @"select (isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                    double slKc = db.Sql(sql, spdm, gg1dm, gg2dm, DM2).QuerySingle<double>();
                    if (sl > slKc)//订单中没有通过单据数量小于库存数量
                    {
                        badList.Add(new { SPDM = spdm });

                    }
                }
            }
            #endregion
            // For types 0 and 2 the rows being added or changed in this save are also checked
            // against the same stock figure.
            if (type == 0 || type == 2)
            {
                #region 审核检查数量
                var insertedTokens = data["list"]["inserted"];
                var updatedTokens = data["list"]["updated"];
                // Expects data["list"] to carry both inserted and updated arrays; each row must
                // have SPDM, GG1DM, GG2DM and SL.
                if (insertedTokens.Count() > 0)
                {
                    foreach (var insertedToken in insertedTokens)
                    {
                        string spdm = insertedToken["SPDM"].ToString();
                        string gg1dm = insertedToken["GG1DM"].ToString();
                        string gg2dm = insertedToken["GG2DM"].ToString();
                        double sl = Convert.ToDouble(insertedToken["SL"].ToString());
                        sql = @"select (isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                        double slKc = db.Sql(sql, spdm, gg1dm, gg2dm, DM2).QuerySingle<double>();
                        if (sl > slKc)//订单中没有通过单据数量小于库存数量
                        {
                            badList.Add(new { SPDM = spdm });

                        }
                    }
                }
                if (updatedTokens.Count() > 0)
                {
                    foreach (var updatedToken in updatedTokens)
                    {
                        string spdm = updatedToken["SPDM"].ToString();
                        string gg1dm = updatedToken["GG1DM"].ToString();
                        string gg2dm = updatedToken["GG2DM"].ToString();
                        double sl = Convert.ToDouble(updatedToken["SL"].ToString());
                        sql = @"select (isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                        double slKc = db.Sql(sql, spdm, gg1dm, gg2dm, DM2).QuerySingle<double>();
                        if (sl > slKc)//订单中没有通过单据数量小于库存数量
                        {
                            badList.Add(new { SPDM = spdm });
                        }
                    }
                }
                #endregion

            }
            //当badList count==0时同意负库存请求else禁止操作
            if (KCFlag == 1 && CKFlag == 1 && SALEFlag > 0 && badList.Count > 0)
            {
                // Blocks only when all switches are on, FLAG18 is above 0 and something was
                // flagged; with FLAG18 0 the checks run but the result is still true, with the
                // list returned.
                return Tuple.Create(false, badList);
            }
            return Tuple.Create(true, badList);
        }
        /// <summary>
        /// 获取待收金额
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private decimal GetDebtMoney(RequestWrapper data)
        {//应收应付获取待收金额
            // Starts at 0 and is replaced by the DebtMoney that YSYFService returns for the khdm.
            decimal result = 0.00M;
            YSYFService srv = new YSYFService();
            RequestWrapper rqw = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            // Asks YSYFService for the debt with argument 1 and reads DebtMoney from the dynamic
            // result.
            dynamic objYSYF = srv.GetDebtMoney(rqw, 1);
            result = GConvert.ToDecimal(objYSYF.DebtMoney);
            return result;
        }

        /// <summary>
        /// 生成新单号并检查是否重复
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            BillCodingRuleService srv = new BillCodingRuleService();
            // Takes the next number from the coding rule service for the list, module and function
            // codes given.
            string key = srv.GetNewKey(listID, moduleID, funcID, true);

            //检查该号是否存在
            const string checkSql = @"select top 1 1 from {0} where DJBH = @0";
            // tableName is put straight into the SQL text; the callers shown pass FSEND or PFXHD.
            string checkSql1 = string.Format(checkSql, tableName);

            int result1 = db.Sql(checkSql1, key).QuerySingle<int>();

            // A result of 0 means no row with that DJBH was found, so the key is used; otherwise
            // the caller gets a duplicate-number message.
            if (result1 == 0)
                return Tuple.Create(true, key);
            else
                return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }

        /// <summary>
        /// 批量复制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditBatchCopy(JObject data)
        {
            // Becomes 1 only after every copy is committed.
            int result = 0;
            JToken khArr = data["khArr"];
            string ydjh = data.Value<string>("DJBH");    //源单据号
            Logger("批量复制", () =>
            {
                string sql = "";
                db.UseTransaction(true);
                // Each entry in khArr gives one new notice copied from the source bill for that
                // entry's KHDM; for example three customers produce three new numbers.
                foreach (var item in khArr.Children())
                {
                    Tuple<bool, string> tmpResult = GetNewKey("004", "805", "80502002", "FSEND");
                    if (!tmpResult.Item1)
                    {
                        // A number clash rolls back every copy made so far in this call and leaves
                        // result at 0.
                        db.Rollback();
                        Msg.Set(MsgType.Error, tmpResult.Item2);
                        return;
                    }
                    string djbh = tmpResult.Item2;
                    string khdm = item.Value<string>("KHDM");//客户代码
                    // The copy takes the customer as DM1 and today's date as RQ and RQ_4, and
                    // resets YS, JZ, JS, SH, SP and LL to '0', so it starts unaudited and
                    // unexecuted.
                    sql = @"INSERT INTO dbo.FSEND (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, BZ) SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, BZ FROM FSEND WHERE DJBH = @3";
                    db.Sql(sql, djbh, GDateTime.GetDate(), khdm, ydjh).Execute();
                    // Lines keep the source's quantities, prices and MXBH values; only DJBH
                    // changes.
                    sql = @"INSERT INTO DBO.FSENDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13) SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM FSENDMX WHERE DJBH = @1";
                    db.Sql(sql, djbh, ydjh).Execute();
                    //更新主表数量金额
                    sql = @"UPDATE FSEND SET SL = B.SL, JE = B.JE, BZJE = B.BZJE FROM FSEND A , (SELECT DJBH, SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM FSENDMX WHERE DJBH = @0 GROUP BY DJBH) AS B WHERE A.DJBH = B.DJBH";
                    // Header totals are recalculated from the copied lines.
                    db.Sql(sql, djbh).Execute();
                }
                // A single commit covers all customers, so they are all saved or, on an exception,
                // none are.
                db.Commit();
                result = 1;
            }, (ex) => db.Rollback());
            return result;
        }
    }
}
