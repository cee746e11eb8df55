/*
 * Serves list, detail, edit, delete and print-mark actions for SPJHD bills (billtype 0) and SPTHD
 * bills (any other billtype), plus product lookups, purchase history and purchase statistics. Most
 * public actions first run a Check* method that returns an (ok, message) tuple, then dispatch on
 * billtype to a private pair of methods. List and statistics queries are built the same way: an
 * XML settings string is loaded into the RequestWrapper, turned into a ParamQuery, extended with
 * raw SQL conditions chosen by request flags, and passed to a service for paged results. Most
 * responses are wrapped by GenRet.Success or GenRet.Error, while Edit returns the service result
 * as it comes.
 */
using System;
using System.Linq;
using System.Data;
using Bralalia.Core;
using Bralalia.Utils;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using API.Web.Models;

namespace API.Web.Controllers
{
    /// <summary>
    /// Has no fields, and every action creates its services anew, so no state carries over from one
    /// call to the next on this controller.
    /// </summary>
    public class SPJHDApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Rejects the call unless all seven list parameters checked by CheckArgumentForGet are
        /// present. Then billtype 0 goes to the SPJHD list and any other value, such as 1 or 5,
        /// goes to the SPTHD list.
        /// </summary>
        public dynamic Get(RequestWrapper request)
        {
            var checkResult = CheckArgumentForGet(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);

            var billtype = request["billtype"].To<int>();
            if (billtype == 0)
                return GetSPJHD(request);
            else
                return GetSPTHD(request);
        }

        /// <summary>
        /// Builds a paged SPJHD list. It joins code tables for display names, filters by the
        /// settings fields and the request flags, and adds column totals for the whole filtered
        /// set.
        /// </summary>
        private dynamic GetSPJHD(RequestWrapper request)
        {
            #region setting
            // The where block lists which request fields may filter the list and how each one
            // compares (like, equal or daterange). Because QUDAO, CANGKU, GONGHUOSHANG, RKLX and
            // FPLX are INNER JOINs, a bill whose code has no matching row in one of them drops out
            // of the list. YUANGONG, SFKFS and YHZH are LEFT JOINs, so their names may come back
            // null.
            var setting = @"<settings defaultOrderBy='SPJHD.RQ Desc,SPJHD.DJBH Desc'>
                            <select>
                                 SPJHD.DJBH, 0 AS BillType, SPJHD.RQ, SPJHD.QDDM,QUDAO.QDMC,
                                 SPJHD.DM1,GONGHUOSHANG.GHSMC as GHSMC,SPJHD.DM2,CANGKU.CKMC as CKMC,
                                 SPJHD.BYZD1, SPJHD.BYZD5, SPJHD.BYZD12, SPJHD.YGDM,YUANGONG.YGMC,SPJHD.DM4,RKLX.LXMC,SPJHD.FPLX,FPLX.FPMC,
                                 SPJHD.BYZD13,isnull(SPJHD.YXRQ,'') AS YXRQ,
                                 SPJHD.SL,SPJHD.JE,SPJHD.BZJE,
                                 SPJHD.LL,SPJHD.JE_2,SPJHD.JE_3,SPJHD.FYJE,SPJHD.ZRJE,SPJHD.HXJE,SPJHD.YSJE,
                                 SPJHD.YS, SPJHD.YSR, SPJHD.YSRQ,SPJHD.JZ, SPJHD.JZR, SPJHD.JZRQ,SPJHD.JS, SPJHD.JSR, SPJHD.JSRQ,
                                 SPJHD.ZSR,SFKFS.FSMC,SPJHD.LLR,YHZH.ZHMC,SPJHD.BYZD8,SPJHD.PrintCount,
                                 SPJHD.ZDR, SPJHD.RQ_4,SPJHD.BYZD4,SPJHD.RQ_3,SPJHD.BZ
                            </select>
                            <from>
                                 SPJHD WITH (NOLOCK)
                                 INNER JOIN QUDAO on SPJHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on SPJHD.DM2 = CANGKU.CKDM 
                                 INNER JOIN GONGHUOSHANG on SPJHD.DM1 = GONGHUOSHANG.GHSDM 
                                 LEFT JOIN YUANGONG ON SPJHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN RKLX ON SPJHD.DM4 = RKLX.LXDM 
                                 INNER JOIN FPLX ON SPJHD.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS on SPJHD.ZSR =  SFKFS.FSDM 
                                 LEFT join YHZH on SPJHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='SPJHD.djbh' cp='like'></field>
                                <field name='SPJHD.rq' cp='daterange'></field>
                                <field name='SPJHD.dm2' cp='equal'></field>
                                <field name='SPJHD.dm1' cp='equal'></field>
                                <field name='SPJHD.ygdm' cp='equal'></field>
                                <field name='SPJHD.zdr' cp='like'></field>
                                <field name='SPJHD.bz' cp='like'></field>
                            </where>
                        </settings>";
            #endregion

            // The settings are loaded before ToParamQuery is called, so the query is built from
            // them. Every AndWhere below adds to that query.
            request.LoadSettingXmlString(setting);
            var paramQuery = request.ToParamQuery();

            // A billStatus of 0 or below adds no print-status condition. Values 1 to 3 each add
            // one condition, and values above 3 fall through CreateStatusConditionForSPJHD and add
            // nothing.
            var billStatus = request["billstatus"].To<int>();
            if(billStatus > 0)
                CreateStatusConditionForSPJHD(paramQuery,billStatus);
            // Only the exact value "0" limits the list to bills whose channel QDDM is listed in
            // USERCHANNELS for this usercode. CheckArgumentForGet has already rejected an empty
            // allchannels or usercode.
            if(!request["allchannels"].IsNull() && request["allchannels"] == "0")
            {
                paramQuery.AndWhere("","",data=>string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=SPJHD.QDDM)",EscapeSql(request["usercode"])));
            }
            // Works the same way as the channel filter, but for warehouses: with stocksbrowse "0",
            // the bill's DM2 must appear in UserStocksBrowse for the usercode.
            if (!request["stocksbrowse"].IsNull() && request["stocksbrowse"] == "0")
            {
                paramQuery.AndWhere("","",data=>string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=SPJHD.DM2)",EscapeSql(request["usercode"])));
            }
            
            // The database name of the "Sys" connection string is read so the permission subquery
            // below can reach SM_USER by a three-part name. For example, database=SysDb gives
            // [SysDb].dbo.SM_USER.
            var SysConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var SysdatabaseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = SysConnStr }["database"].ToString();
            // A non-admin user with onlyeditselfbill "1" sees only bills whose ZDR equals their
            // username. The admin test lower-cases usercode, so "Admin" and "ADMIN" are exempt
            // too. usercode cannot be null here because Get checked it first.
            if (!request["onlyeditselfbill"].IsNull() && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                paramQuery.AndWhere("","",cp=>string.Format("SPJHD.ZDR='{0}'",EscapeSql(request["username"])));
            }
            else if ((request["onlyeditselfbill"].IsNull() || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !request["vDefine3"].IsNull()) && request["vDefine3"] == "0")
            {
                //默认判断权限
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", SysdatabaseName, EscapeSql(request["usercode"]));
                // This branch runs when onlyeditselfbill is absent or "0", the user is not admin,
                // and vDefine3 is exactly "0". The subquery collects the vUserName of every
                // SM_USER whose vUserCode is a UserCoop USDM linked to this usercode, so bills
                // made by any of them are shown. An empty set shows none.
                paramQuery.AndWhere("", "", cp => "SPJHD.ZDR in " + condition);
            }
            // An explicit DJBH takes precedence, so the product filter applies only when DJBH is
            // missing. It keeps bills that have at least one SPJHDMX line with the given SPDM.
            if (request["DJBH"].IsNull() && !request["spdm"].IsNull())
            {
                string condition = string.Format("(SELECT DJBH FROM dbo.SPJHDMX WITH (NOLOCK) WHERE SPJHDMX.SPDM = '{0}')", EscapeSql(request["spdm"]));
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            // ZJF is used only when both DJBH and spdm are missing. If spdm and ZJF both arrive,
            // only spdm filters. A ZJF match on any product line keeps the bill.
            if (request["DJBH"].IsNull() && request["spdm"].IsNull() && !request["ZJF"].IsNull())
            {
                string condition = string.Format("(SELECT SPJHDMX.DJBH FROM dbo.SPJHDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON SPJHDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSql(request["ZJF"]));
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            // djzt folds two status columns into one number. Values below 2 compare YS directly,
            // and 2 or more compare JZ with djzt minus 2. For example, djzt=1 gives YS='1' and
            // djzt=3 gives JZ='1'. int.Parse throws a FormatException when djzt is not an integer.
            if (!request["djzt"].IsNull() && int.Parse(request["djzt"]) < 2) //进货单中的结帐状态
            {
                string condition = string.Format("(SELECT DJBH FROM SPJHD WHERE YS ='{0}')", request["djzt"]);
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            else if (!request["djzt"].IsNull() && !(int.Parse(request["djzt"]) < 2))
            {
                string condition = string.Format("(SELECT DJBH FROM SPJHD WHERE JZ ='{0}')", int.Parse(request["djzt"]) - 2);
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            

            // Isnull turns the SUM of an empty filtered set into 0 instead of NULL, so the totals
            // row always holds numbers.
            paramQuery.Summary("Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD8), 0) as BYZD8,Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            var service = new SPJHDService();
            var result = service.GetDynamicListWithPaging(paramQuery);

            return GenRet.Success("商品进货单列表",result);
        }

        /// <summary>
        /// Follows the same steps as GetSPJHD, but against SPTHD and SPTHDMX, with
        /// CreateStatusConditionForSPTHD and BillType 1 in the select. A change to either method
        /// usually has to be made in both.
        /// </summary>
        private dynamic GetSPTHD(RequestWrapper request)
        {
            #region setting
            var setting = @"<settings defaultOrderBy='SPTHD.RQ Desc,SPTHD.DJBH Desc'>
                            <select>
                                 SPTHD.DJBH, 1 AS BillType, SPTHD.RQ, SPTHD.QDDM,QUDAO.QDMC,
                                 SPTHD.DM1,GONGHUOSHANG.GHSMC as GHSMC,SPTHD.DM2,CANGKU.CKMC as CKMC,
                                 SPTHD.BYZD1, SPTHD.BYZD5, SPTHD.BYZD12, SPTHD.YGDM,YUANGONG.YGMC,SPTHD.DM4,RKLX.LXMC,SPTHD.FPLX,FPLX.FPMC,
                                 SPTHD.BYZD13,isnull(SPTHD.YXRQ,'') AS YXRQ,
                                 SPTHD.SL,SPTHD.JE,SPTHD.BZJE,
                                 SPTHD.LL,SPTHD.JE_2,SPTHD.JE_3,SPTHD.FYJE,SPTHD.ZRJE,SPTHD.HXJE,SPTHD.YSJE,
                                 SPTHD.YS, SPTHD.YSR, SPTHD.YSRQ,SPTHD.JZ, SPTHD.JZR, SPTHD.JZRQ,SPTHD.JS, SPTHD.JSR, SPTHD.JSRQ,
                                 SPTHD.ZSR,SFKFS.FSMC,SPTHD.LLR,YHZH.ZHMC,SPTHD.BYZD8,SPTHD.PrintCount,
                                 SPTHD.ZDR, SPTHD.RQ_4,SPTHD.BYZD4,SPTHD.RQ_3,SPTHD.BZ
                            </select>
                            <from>
                                 SPTHD WITH (NOLOCK)
                                 INNER JOIN QUDAO on SPTHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on SPTHD.DM2 = CANGKU.CKDM 
                                 INNER JOIN GONGHUOSHANG on SPTHD.DM1 = GONGHUOSHANG.GHSDM 
                                 LEFT JOIN YUANGONG ON SPTHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN RKLX ON SPTHD.DM4 = RKLX.LXDM 
                                 INNER JOIN FPLX ON SPTHD.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS on SPTHD.ZSR =  SFKFS.FSDM 
                                 LEFT join YHZH on SPTHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='SPTHD.djbh' cp='like'></field>
                                <field name='SPTHD.rq' cp='daterange'></field>
                                <field name='SPTHD.dm2' cp='equal'></field>
                                <field name='SPTHD.dm1' cp='equal'></field>
                                <field name='SPTHD.ygdm' cp='equal'></field>
                                <field name='SPTHD.zdr' cp='like'></field>
                                <field name='SPTHD.bz' cp='like'></field>
                            </where>
                        </settings>";
            #endregion

            request.LoadSettingXmlString(setting);
            var paramQuery = request.ToParamQuery();

            var billStatus = request["billstatus"].To<int>();
            // Values 1 to 3 add a print-status condition and any other value adds none, as in the
            // SPJHD list.
            if (billStatus > 0)
                CreateStatusConditionForSPTHD(paramQuery, billStatus);
            if (!request["allchannels"].IsNull() && request["allchannels"] == "0")
            {
                paramQuery.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=SPTHD.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!request["stocksbrowse"].IsNull() && request["stocksbrowse"] == "0")
            {
                paramQuery.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=SPTHD.DM2)", EscapeSql(request["usercode"])));
            }

            var SysConnStr = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var SysdatabaseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = SysConnStr }["database"].ToString();
            // Applies the same self-bill and UserCoop permission rules as the SPJHD list, against
            // SPTHD.ZDR.
            if (!request["onlyeditselfbill"].IsNull() && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                paramQuery.AndWhere("", "", cp => string.Format("SPTHD.ZDR='{0}'", EscapeSql(request["username"])));
            }
            else if ((request["onlyeditselfbill"].IsNull() || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !request["vDefine3"].IsNull()) && request["vDefine3"] == "0")
            {
                //默认判断权限
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", SysdatabaseName, EscapeSql(request["usercode"]));
                paramQuery.AndWhere("", "", cp => "SPTHD.ZDR in " + condition);
            }
            // As in the SPJHD list, an explicit DJBH wins over spdm and spdm wins over ZJF.
            // Product matches come from the SPTHDMX lines.
            if (request["DJBH"].IsNull() && !request["spdm"].IsNull())
            {
                string condition = string.Format("(SELECT DJBH FROM dbo.SPTHDMX WITH (NOLOCK) WHERE SPTHDMX.SPDM = '{0}')", EscapeSql(request["spdm"]));
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            if (request["DJBH"].IsNull() && request["spdm"].IsNull() && !request["ZJF"].IsNull())
            {
                string condition = string.Format("(SELECT SPTHDMX.DJBH FROM dbo.SPTHDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON SPTHDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSql(request["ZJF"]));
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            // Uses the same djzt folding: below 2 tests YS, and 2 or more tests JZ with djzt minus
            // 2. For example, djzt=2 gives JZ='0'.
            if (!request["djzt"].IsNull() && int.Parse(request["djzt"]) < 2) //进货单中的结帐状态
            {
                string condition = string.Format("(SELECT DJBH FROM SPTHD WHERE YS ='{0}')", request["djzt"]);
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            else if (!request["djzt"].IsNull() && !(int.Parse(request["djzt"]) < 2))
            {
                string condition = string.Format("(SELECT DJBH FROM SPTHD WHERE JZ ='{0}')", int.Parse(request["djzt"]) - 2);
                paramQuery.AndWhere("", 0, data => "DJBH in " + condition);
            }
            

            paramQuery.Summary("Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD8), 0) as BYZD8,Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            var service = new SPJHDService();
            var result = service.GetDynamicListWithPaging(paramQuery);

            return GenRet.Success("商品退货单列表", result);
        }

        //清除打印的单据，是做打印验证用  清除标志：BYZD8=0 And PrintCount=0 
        private void CreateStatusConditionForSPJHD(ParamQuery param,int billStatus)
        {
            // Statuses 1, 2 and 3 map to three separate BYZD8/PrintCount combinations. A bill with
            // BYZD8<>0 and PrintCount>0 matches none of them.
            if (billStatus == 1)//未做打印验证的单据  BYZD8<>0 And PrintCount=0
            {
                param.AndWhere("", 0, data => "(SPJHD.BYZD8<>0 and SPJHD.PrintCount=0)");//未做打印验证
            }
            else if (billStatus == 2)//已做打印验证的单据  BYZD8=0 And PrintCount>0 
            {
                param.AndWhere("", 0, data => "(SPJHD.BYZD8=0 and SPJHD.PrintCount>0)");//已做打印验证
            }
            else if (billStatus == 3)//清除打印的单据  BYZD8=0 And PrintCount=0 
            {
                param.AndWhere("", 0, data => "(SPJHD.BYZD8=0 and SPJHD.PrintCount=0)");//清除打印
            }
        }

        /// <summary>
        /// Mirrors CreateStatusConditionForSPJHD with SPTHD columns. Keep the three conditions in
        /// step with it.
        /// </summary>
        private void CreateStatusConditionForSPTHD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)//未做打印验证的单据  BYZD8<>0 And PrintCount=0
            {
                param.AndWhere("", 0, data => "(SPTHD.BYZD8<>0 and SPTHD.PrintCount=0)");//未做打印验证
            }
            else if (billStatus == 2)//已做打印验证的单据  BYZD8=0 And PrintCount>0 
            {
                param.AndWhere("", 0, data => "(SPTHD.BYZD8=0 and SPTHD.PrintCount>0)");//已做打印验证
            }
            else if (billStatus == 3)//清除打印的单据  BYZD8=0 And PrintCount=0 
            {
                param.AndWhere("", 0, data => "(SPTHD.BYZD8=0 and SPTHD.PrintCount=0)");//清除打印
            }
        }

        //商品进货单明细单据
        public dynamic GetDetails(RequestWrapper request)
        {
            // Passes 0 as the fallback to To<int>, so a missing billtype reads as SPJHD details.
            // No argument check runs before this dispatch.
            var billtype = request["billtype"].To<int>(0);
            if (billtype == 0)
                return GetDetailsForSPJHD(request);
            else
                return GetDetailsForSPTHD(request);
        }

        //商品进货单明细单据
        private dynamic GetDetailsForSPJHD(RequestWrapper request)
        {
            // The whole request goes to the service, which chooses the bill from it.
            var service = new SPJHDService();
            var details = service.GetDetails(request);
            return GenRet.Success("商品进货单明细单据明细", details);
        }

        //商品退货单单据明细
        private dynamic GetDetailsForSPTHD(RequestWrapper request)
        {
            var service = new SPTHDService();
            var details = service.GetDetails(request);
            return GenRet.Success("商品退货单单据明细", details);
        }

        /// <summary>
        /// Runs no argument check and passes the request through with a fixed second argument of 0.
        /// </summary>
        public dynamic GetLedger(RequestWrapper request)
        {
            var service = new YSYFService();
            var result = service.GetDebtMoney(request, 0);
            return GenRet.Success("厂商结余和欠款", result);
        }

        //取产品信息
        public dynamic GetInfo(RequestWrapper request)
        {
            // When pricekind is empty, the check writes "BZSJ" into the request. This has to
            // happen before the services below read the request.
            var checkResult = CheckArgumentForGetInfo(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);
            // The five lookups are independent and all read the same request. ShangPinService and
            // SPKCBService are each created twice.
            var pic = new ShangPinService().GetGoodsPic(request);
            var priceInfo = new ShangPinService().GetPriceInfo(request);
            var SPJHD = new SPJHDService().GetLatestPrice(request);
            var inventory = new SPKCBService().GetInventory(request);
            var virtualInventory = new SPKCBService().GetVirtualInventory(request);
            // These property names become the response shape clients read, so renaming one changes
            // the API.
            var result = new
            {
                Pic = pic,
                PriceInfo = priceInfo,
                Records = SPJHD,
                Inventory = inventory,
                VirtualInventory = virtualInventory
            };
            return GenRet.Success("二维框取上次价和库存", result);
        }

        //取历史销售记录
        public dynamic GetHistorySale(RequestWrapper request)
        {
            // Requires qddm, ckdm, khdm and spdm before any lookup runs.
            var checkResult = CheckArgumentForGetHistorySale(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);

            var pic = new ShangPinService().GetGoodsPic(request);
            var kcb = new SPKCBService();
            // One SPKCBService supplies both the per-warehouse stock total and the overall total.
            var str = new
            {
                CkInventory = kcb.GetTotalByCKDM(request),
                Inventory = kcb.GetTotal(request)
            };
            var str1 = new SPJHDService().GetLatestSale(request);
            var str2 = new SPJHDService().GeTotalSale(request);
            var result = new
            {
                Pic = pic,
                Stocks = str,
                Records = str1,
                Total = str2
            };
            return GenRet.Success("产品信息和历史购买记录", result);
        }

        //更多采购记录
        public dynamic GetMoreHistorySale(RequestWrapper request)
        {
            // Lists past purchase lines from VW_SPJHMX. The A.dm1 filter is tied to the khdm
            // request variable rather than a dm1 parameter, and no argument check runs first.
            var setting = @"<settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                            <select>
                                A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.ZY
                            </select>
                            <from>
                                dbo.VW_SPJHMX A WITH (NOLOCK)
                                LEFT JOIN dbo.YUANGONG on A.YGDM = YUANGONG.YGDM  
                                INNER JOIN dbo.SHANGPIN ON A.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm1' cp='equal' variable='khdm'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.RQ' cp='daterange'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            ParamQuery paramQuery = request.ToParamQuery();
            // Keeps only rows whose YS, with null read as '0', is "1", so lines with no YS value
            // are left out.
            paramQuery.AndWhere("Isnull(A.YS,'0')", "1");
            // Every selected column that is not summed is grouped, so SUM(SL) and SUM(JE) merge
            // the lines of one bill that share product, employee, price and ZY. For example, two
            // lines with SL 2 and 3 become one row with SL 5.
            paramQuery.GroupBy("A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,A.ZY");
            var service = new DKGZTService();
            var result = service.GetDynamicListWithPaging(paramQuery);
            return GenRet.Success("更多采购记录", result);
        }

        //商品进货按明细汇总 前面参数就按产品汇总来
        public dynamic GetStatisticsDetails(RequestWrapper request)
        {
            // Groups purchase lines by bill, supplier, product, price, discount and spec. The
            // INNER JOINs on GUIGE1 and GUIGE2 drop lines whose GG1DM or GG2DM has no match.
            var setting = @"<settings defaultOrderBy='ShangPin.SPDM'>
                           <select>
                               A.DJBH,A.RQ,GongHuoShang.GHSDM,GongHuoShang.GHSMC,SHANGPIN.SPDM,SHANGPIN.SPMC,FJSX1.SXMC AS PPMC,
                               A.CKJ,A.ZK,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.ZDR,A.ZY,A.BZ, 
                               A.GG1DM,A.GG2DM,GUIGE1.GGMC AS GG1MC,GUIGE2.GGMC AS GG2MC
                           </select>
                            <from>
                                VW_SPJHMX AS A WITH (NOLOCK)
                                INNER JOIN GongHuoShang ON GongHuoShang.GHSDM = A.DM1 
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM 
                                INNER JOIN GUIGE1 ON GUIGE1.GGDM = A.GG1DM
                                INNER JOIN GUIGE2 ON GUIGE2.GGDM = A.GG2DM
                                LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm1' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                                <field name='A.djxz' cp='equal'></field>
                                <field name='A.ygdm' cp='equal'></field>
                                <field name='A.zdr' cp='like'></field>
                                <field name='A.ys' cp='equal'></field>
                                <field name='A.jz' cp='equal'></field>
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            ParamQuery paramQuery = request.ToParamQuery();

            // With allbreeds "0", only products whose FJSX1 appears in UserBreeds for the usercode
            // are kept. This method does not check that usercode is present.
            if (!request["allbreeds"].IsNull() && request["allbreeds"] == "0")
            {
                paramQuery.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", EscapeSql(request["usercode"])));
            }
            // The grouping also includes A.DM1, which is not selected. It must keep every
            // non-aggregated select column, or SQL Server rejects the query.
            paramQuery.GroupBy("A.DJBH,A.RQ,A.DM1,GongHuoShang.GHSDM,GongHuoShang.GHSMC,SHANGPIN.SPDM,SHANGPIN.SPMC,A.CKJ,A.ZK,A.DJ,A.ZDR,A.ZY,A.BZ,A.GG1DM,A.GG2DM,GUIGE1.GGMC,GUIGE2.GGMC,FJSX1.SXMC");
            // The summary totals SL and JE over the whole filtered set, not just the current page.
            paramQuery.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE");
            var service = new SDPHDService();
            var result = service.GetDynamicListWithPaging(paramQuery);
            // Adds a PIC value to each returned row by looking up one picture per row with a new
            // ShangPinService, so the cost grows with the page size.
            foreach(var t in result.rows)
            {
                var productsrv = new ShangPinService();
                t.PIC = productsrv.GetGoodsPicFromMulImages(t.SPDM);
            }
            return GenRet.Success("按明细查询",result);
        }

        //商品进货按汇总
        public dynamic GetSummaryByGoods(RequestWrapper request)
        {
            // Produces one row per product. CKJ is a ShangPin price column chosen by ckj, and CKJE
            // sums that price times SL. DJ starts as 0 and is filled after the query.
            var setting = @"<settings defaultOrderBy='ShangPin.SPDM'>
                           <select>
                               SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.SPBM,SHANGPIN.ZJF,DANWEI.DWMC,FJSX1.SXMC AS PPMC,
                               SHANGPIN.BZJJ AS CKJ,SUM(SHANGPIN.BZJJ * SL) AS CKJE,SUM(A.SL) AS SL,SUM(A.JE) AS JE,0 AS DJ
                           </select>
                            <from>
                                VW_SPJHMX AS A WITH (NOLOCK) 
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM 
                                INNER JOIN DanWei ON DanWei.DWDM = ShangPin.DWMC 
                                LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm1' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                                <field name='A.djxz' cp='equal'></field>
                                <field name='A.ygdm' cp='equal'></field>
                                <field name='A.zdr' cp='like'></field>
                                <field name='A.ys' cp='equal'></field>
                                <field name='A.jz' cp='equal'></field>
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            ParamQuery paramQuery = request.ToParamQuery();

            if (!request["allbreeds"].IsNull() && request["allbreeds"] == "0")
            {
                paramQuery.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", EscapeSql(request["usercode"])));
            }
            // When no ckj parameter is sent, the price column defaults to BZJJ.
            string ckj = (request["ckj"] ?? "BZJJ");
            // ckj is spliced into the select and group-by text as a column name, so any character
            // other than a letter, digit or underscore resets it to BZJJ. For example, "P1" is
            // kept but "P 1" falls back.
            if (!ckj.All(ch => char.IsLetterOrDigit(ch) || ch == '_'))
                ckj = "BZJJ";
            // Replace swaps every "BZJJ" in the select text, which changes both the CKJ column and
            // the CKJE sum. With ckj=P1 they become SHANGPIN.P1 AS CKJ and SUM(SHANGPIN.P1 * SL).
            paramQuery.GetData().Select = paramQuery.GetData().Select.Replace("BZJJ", ckj);
            // The grouped price column must match the one the select now uses, or the query would
            // select a column that is not grouped.
            paramQuery.GroupBy("SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.SPBM,SHANGPIN.ZJF,DANWEI.DWMC,FJSX1.SXMC,SHANGPIN." + ckj);
            paramQuery.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE,isnull(sum(CKJE),0) CKJE");
            var service = new SDPHDService();
            var result = service.GetDynamicListWithPaging(paramQuery);
            foreach (var t in result.rows)
            {
                // The average unit price is JE divided by SL. For example, JE 250 and SL 4 give
                // 62.5. A zero SL gives 0 instead of dividing by zero.
                var dj = t.SL != 0 ? GConvert.To<decimal>(t.JE) / GConvert.To<decimal>(t.SL) : 0;
                // Stores the price back on the row, passing 2 as the second argument to
                // GConvert.ToDecimal.
                t.DJ = GConvert.ToDecimal(dj, 2);
                ShangPinService srv = new ShangPinService();
                t.PIC = srv.GetGoodsPicFromMulImages(t.SPDM);
            }
            return GenRet.Success("按商品汇总", result);
        }

        #region Edit
        /// <summary>
        /// Reads BillType from inside the "form" object of the JSON body. 0 edits an SPJHD bill and
        /// anything else an SPTHD bill. No argument check runs, and the service result is returned
        /// unwrapped.
        /// </summary>
        public dynamic Edit(dynamic request)
        {
            JObject requestJob = request as JObject;
            var billType = requestJob["form"].Value<int>("BillType");

            if (billType == 0) //SPJHD
                return EditForSPJHD(request);
            else //SPTHD
                return EditForSPTHD(request);
        }

        private dynamic EditForSPJHD(dynamic request)
        {
            var service = new SPJHDService();
            var result = service.Edit(request);
            return result;
        }

        private dynamic EditForSPTHD(dynamic request)
        {
            var service = new SPTHDService();
            var result = service.Edit(request);
            return result;
        }
        #endregion

        #region Delete
        //前面 ：djbh(160) billType(0进货单1退货单)
        public dynamic EditDelete(dynamic request)
        {
            // Needs both djbh and billtype. The key here is lowercase "billtype", while Edit reads
            // "BillType" from form, and JObject keys are case-sensitive.
            var checkResult = CheckArgumentForEditDelete(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            var requestobj = request as JObject;
            var billType = requestobj.Value<int>("billtype");

            if (billType == 0)
                return EditDeleteForSPJHD(request);
            else
                return EditDeleteForSPTHD(request);
        }

        private dynamic EditDeleteForSPJHD(dynamic request)
        {
            // The service returns a count. Above 0 means success, and 0 or below returns the
            // failure message.
            var result = new SPJHDService().EditDelete(request);
            if (result > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        private dynamic EditDeleteForSPTHD(dynamic request)
        {
            var result = new SPTHDService().EditDelete(request);
            if (result > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }
        #endregion

        #region Print
        //前面 djbh(1287) billType(0)
        public dynamic EditPrint(dynamic request)
        {
            // Reuses the delete check because printing needs the same djbh and billtype keys.
            var checkResult = CheckArgumentForEditDelete(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            var requestobj = request as JObject;
            var billType = requestobj.Value<int>("billtype");

            if (billType == 0)
                return EditPrintForSPJHD(request);
            else
                return EditPrintForSPTHD(request);
        }

        private dynamic EditPrintForSPJHD(dynamic request)
        {
            // The result is treated like the delete count: above 0 is success, and anything else
            // is an error.
            var result = new SPJHDService().EditPrint(request);
            if (result > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        private dynamic EditPrintForSPTHD(dynamic request)
        {
            var result = new SPTHDService().EditPrint(request);
            if (result > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }
        #endregion

        #region check
        /// <summary>
        /// Checks run in a fixed order and return at the first missing value, with a message naming
        /// that parameter. Only presence is tested, not whether values are numeric.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            var rq = request["rq"];
            var billType = request["billtype"];
            var billstatus = request["billstatus"];
            var allchannels = request["allchannels"];
            var stocksbrowse = request["stocksbrowse"];
            var onlyeditselfbill = request["onlyeditselfbill"];
            var usercode = request["usercode"];
            if (string.IsNullOrEmpty(rq))
                return Tuple.Create(false, "对不起,缺少参数rq");

            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数biltype");

            if (string.IsNullOrEmpty(billstatus))
                return Tuple.Create(false, "对不起,缺少参数billstatus");

            if (string.IsNullOrEmpty(allchannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");

            if (string.IsNullOrEmpty(stocksbrowse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");

            if (string.IsNullOrEmpty(onlyeditselfbill))
                return Tuple.Create(false, "对不起,缺少参数onlyeditselfbill");

            if (string.IsNullOrEmpty(usercode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// qddm, ckdm, khdm and spdm are required. An empty pricekind is set to "BZSJ" on the
        /// request and the check returns success at once, so rebate and adjustprice are checked
        /// only when pricekind was sent.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetInfo(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var ckdm = request["ckdm"];
            var khdm = request["khdm"];
            var spdm = request["spdm"];
            var pricekind = request["pricekind"];
            var rebate = request["rebate"];
            var adjustprice = request["adjustprice"];

            if (string.IsNullOrEmpty(qddm))
                return Tuple.Create(false, "对不起,缺少参数qddm");

            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");

            if (string.IsNullOrEmpty(khdm))
                return Tuple.Create(false, "对不起,缺少参数khdm");

            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            if (string.IsNullOrEmpty(pricekind))
            {
                request["pricekind"] = "BZSJ";
                return Tuple.Create(true, "");
            }

            if (string.IsNullOrEmpty(rebate))
                return Tuple.Create(false, "对不起,缺少参数rebate");

            if (string.IsNullOrEmpty(adjustprice))
                return Tuple.Create(false, "对不起,缺少参数adjustprice");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Requires the same four codes as GetInfo, with no price checks.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetHistorySale(RequestWrapper request)
        {

            var qddm = request["qddm"];
            var ckdm = request["ckdm"];
            var khdm = request["khdm"];
            var spdm = request["spdm"];

            if (string.IsNullOrEmpty(qddm))
                return Tuple.Create(false, "对不起,缺少参数qddm");

            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");

            if (string.IsNullOrEmpty(khdm))
                return Tuple.Create(false, "对不起,缺少参数khdm");

            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Takes object so it can receive the dynamic body. Both keys are read as strings, so a
        /// JSON number such as 0 for billtype reads as "0" and passes.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            JObject requestObj = request as JObject;
            var djbh = requestObj.Value<string>("djbh");
            var billType = requestObj.Value<string>("billtype");

            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");

            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数billType");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, so it's
        /// becomes it''s. A null value comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
        #endregion
    }
}
