/*
 * Serves list, detail, edit, delete and print requests for two kinds of bills, one stored in the
 * QDDBD tables and one in the QDTHD tables, and picks between them by a billtype value where 0
 * means QDDBD and any other number means QDTHD. List queries load an XML settings block into the
 * RequestWrapper and turn it into a ParamQuery. They then append raw SQL conditions from request
 * flags before a service runs a paged query with summed totals. Product info, inventory and
 * history calls gather several service results into one anonymous object. Argument checks return a
 * (passed, message) tuple that the caller turns into GenRet.Error.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Data;
using API.Web.Models;
using System.Data.SqlClient;
using System.IO;
using System.Drawing.Imaging;
using System.Configuration;

namespace API.Web.Controllers
{
    /// <summary>
    /// Every bill-specific action has a QDDBD and a QDTHD twin that differ only in table names,
    /// service class and status order, so a change to one usually needs the same change in the
    /// other.
    /// </summary>
    public class QDDBDApiController : ApiController
    {
        /// <summary>
        /// Validation runs before routing, so billtype is known to be non-empty here. Because only
        /// 0 selects QDDBD, billtype "1" or "7" both go to QDTHD, and 0 is also the fallback value
        /// handed to GConvert.
        /// </summary>
        public object Get(RequestWrapper request)
        {
            Tuple<bool, string> tupleResult = CheckArgumentForGet(request);
            if (!tupleResult.Item1)
                return GenRet.Error(tupleResult.Item2);

            int iBillType = GConvert.To<int>(request["billtype"], 0);
            if (iBillType == 0)
                return GetForQDDBD(request);
            else
                return GetForQDTHD(request);
        }

        private object GetForQDDBD(RequestWrapper request)
        {
            #region 配置参数
            // The constant 0 AS BillType tags each row so the client can send it back, which Edit
            // reads from form.BillType. Inner joins drop any bill whose channel, either warehouse
            // or DM4 type has no matching row. Left joins keep bills without an employee, payment
            // method or account match, and those names come back null. Each where field names the
            // column and comparison used when the request carries a value for it.
            string settingXml = @"<settings defaultOrderBy='QDDBD.RQ Desc,QDDBD.DJBH Desc'>
                            <select>
                                 QDDBD.DJBH,0 AS BillType,QDDBD.RQ,
                                 QDDBD.QDDM,QUDAO.QDMC,QDDBD.DM3,QDDBD.DM1,DRCK.CKMC AS DRCKMC,
                                 QDDBD.BYZD7,QDDBD.DM3_1,QDDBD.DM2,DCCK.CKMC AS DCCKMC,
                                 QDDBD.BYZD1,QDDBD.BYZD5,QDDBD.BYZD12,QDDBD.YGDM,YUANGONG.YGMC,QDDBD.DM4,FHLX.LXMC,
                                 QDDBD.SL,QDDBD.JE,QDDBD.BZJE,QDDBD.FYJE,QDDBD.ZRJE,QDDBD.HXJE,QDDBD.YSJE,QDDBD.SSJE,QDDBD.JE_2,
                                 QDDBD.ZSR,SFKFS.FSMC,QDDBD.LLR,YHZH.ZHMC,QDDBD.LL,QDDBD.BYZD9,
                                 QDDBD.YS,QDDBD.YSR,QDDBD.YSRQ,QDDBD.SH,QDDBD.SHR,QDDBD.SHRQ,QDDBD.JS,
                                 QDDBD.ZDR,QDDBD.RQ_4,QDDBD.BYZD4,QDDBD.RQ_3,QDDBD.BZ,QDDBD.SKBZ
                            </select>
                            <from>
                                 QDDBD WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON QDDBD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU AS DRCK ON QDDBD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU AS DCCK ON QDDBD.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON QDDBD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON QDDBD.DM4 = FHLX.LXDM 
                                 LEFT JOIN SFKFS ON QDDBD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON QDDBD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='QDDBD.djbh' cp='like'></field>
                                <field name='QDDBD.rq' cp='daterange'></field>
                                <field name='QDDBD.qddm' cp='equal'></field>
                                <field name='QDDBD.dm1' cp='equal'></field>
                                <field name='QDDBD.dm2' cp='equal'></field>
                                <field name='QDDBD.ygdm' cp='equal'></field>
                                <field name='QDDBD.ys' cp='equal'></field>
                                <field name='QDDBD.bz' cp='like'></field>
                            </where>
                        </settings>";
            #endregion

            // The settings must be loaded first, because ToParamQuery builds its select, from,
            // order and field conditions from them.
            request.LoadSettingXmlString(settingXml);

            ParamQuery param = request.ToParamQuery();

            // No fallback is given here, and only 1, 2 and 3 produce a filter, so 0, negatives and
            // values above 3 list bills of every status.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
                CreateStatusConditionForQDDBD(param, billStatus);

            // 过滤渠道
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // With allchannels "0" the list keeps only channels paired with this user in
                // USERCHANNELS, and any other value leaves channels unrestricted. The user code is
                // quote-doubled by EscapeSql before it is placed in the literal.
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=QDDBD.QDDM)", EscapeSql(request["usercode"])));
            }

            // 过滤库存部门
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // Restricts by DM2, the warehouse joined as DCCK, to those listed for the user in
                // UserStocksBrowse.
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=QDDBD.DM2)", EscapeSql(request["usercode"])));
            }

            // A missing "Sys" connection string entry makes this line throw, even when the owner
            // filter below does not use the database name.
            string connectionString_Sys = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The database name qualifies the SM_USER table in the owner subquery, which lives in
            // the Sys database rather than the current one.
            string databaseName_Sys = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString_Sys }["database"].ToString();

            // 过滤制单人
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // The match is on ZDR against username, not usercode. The usercode cannot be null
                // here because CheckArgumentForGet requires it. For example, usercode "Admin"
                // lowers to "admin" and fails both branches, so an admin sees every maker's bills.
                param.AndWhere("", "", cp => string.Format("QDDBD.ZDR='{0}'", EscapeSql(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])) && request["vDefine3"] == "0")
            {
                // When onlyeditselfbill is "0", the user is not admin and vDefine3 is "0", ZDR
                // must be one of the user names that UserCoop links to this user code, looked up
                // through SM_USER.
                string name_subquery = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", databaseName_Sys, EscapeSql(request["usercode"]));
                param.AndWhere("", "", cp => "QDDBD.ZDR in " + name_subquery);
            }

            // 模糊查询明细摘要
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                // Matches bills with at least one detail line whose BZ contains the text. Only
                // quotes are doubled, so % and _ typed by the user still act as LIKE wildcards.
                string exists_condition = string.Format("EXISTS(SELECT TOP 1 1 FROM dbo.QDDBDMX WITH (NOLOCK) WHERE QDDBDMX.DJBH = QDDBD.DJBH AND QDDBDMX.BZ LIKE '%{0}%')", EscapeSql(request["mxzy"]));
                param.AndWhere("", "", data => exists_condition);
            }

            // 产品单据定位优化
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Used only when no DJBH is given, and it keeps bills that have a detail line for
                // this product code.
                string exists_condition = string.Format("(SELECT DJBH FROM dbo.QDDBDMX WITH (NOLOCK) WHERE QDDBDMX.SPDM = '{0}')", EscapeSql(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + exists_condition);
            }

            // 助记符单据定位优化
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Applies only when both DJBH and spdm are absent, so the precedence is DJBH, then
                // spdm, then ZJF. ShangPin maps the mnemonic to product codes, and a bill
                // qualifies if any of its detail lines carries one of them.
                string exists_condition = string.Format("(SELECT QDDBDMX.DJBH FROM dbo.QDDBDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON QDDBDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSql(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + exists_condition);
            }

            // 添加汇总字段
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(FYJE), 0) as FYJE,Isnull(sum(ZRJE), 0) as ZRJE,Isnull(sum(HXJE), 0) as HXJE,Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(SSJE), 0) as SSJE");

            // The paged query runs with every condition added above. The Summary expressions wrap
            // each sum in Isnull, so an empty result yields 0 totals rather than nulls.
            var service = new QDDBDService();
            var list = service.GetDynamicListWithPaging(param);

            return GenRet.Success("批发销货单列表", list);
        }

        /// <summary>
        /// Status stages for this bill run YS, then SH, then JS. For example, billstatus 2 gives
        /// (QDDBD.YS=1 and QDDBD.SH=0), and billstatus 3 treats a null JS as 0.
        /// </summary>
        private void CreateStatusConditionForQDDBD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", "", data => "QDDBD.YS=0");
            else if (billStatus == 2)
                param.AndWhere("", "", data => "(QDDBD.YS=1 and QDDBD.SH=0)");
            else if (billStatus == 3)
                param.AndWhere("", "", data => "(QDDBD.SH=1 and Isnull(QDDBD.JS,0)=0)");
        }

        /// <summary>
        /// Mirrors GetForQDDBD against QDTHD and QDTHDMX, tagging rows with BillType 1 and querying
        /// through QDTHDService.
        /// </summary>
        private object GetForQDTHD(RequestWrapper request)
        {
            #region 配置参数
            // The columns, joins and where fields match the QDDBD settings one for one, so the
            // client can read both lists with the same row shape.
            string settingXml = @"<settings defaultOrderBy='QDTHD.RQ Desc,QDTHD.DJBH Desc'>
                            <select>
                                 QDTHD.DJBH,1 AS BillType,QDTHD.RQ,
                                 QDTHD.QDDM,QUDAO.QDMC,QDTHD.DM3,QDTHD.DM1,DRCK.CKMC AS DRCKMC,
                                 QDTHD.BYZD7,QDTHD.DM3_1,QDTHD.DM2,DCCK.CKMC AS DCCKMC,
                                 QDTHD.BYZD1,QDTHD.BYZD5,QDTHD.BYZD12,QDTHD.YGDM,YUANGONG.YGMC,QDTHD.DM4,FHLX.LXMC,
                                 QDTHD.SL,QDTHD.JE,QDTHD.BZJE,QDTHD.FYJE,QDTHD.ZRJE,QDTHD.HXJE,QDTHD.YSJE,QDTHD.SSJE,QDTHD.JE_2,
                                 QDTHD.ZSR,SFKFS.FSMC,QDTHD.LLR,YHZH.ZHMC,QDTHD.LL,QDTHD.BYZD9,
                                 QDTHD.YS,QDTHD.YSR,QDTHD.YSRQ,QDTHD.SH,QDTHD.SHR,QDTHD.SHRQ,QDTHD.JS,
                                 QDTHD.ZDR,QDTHD.RQ_4,QDTHD.BYZD4,QDTHD.RQ_3,QDTHD.BZ,QDTHD.SKBZ
                            </select>
                            <from>
                                 QDTHD WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON QDTHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU AS DRCK ON QDTHD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU AS DCCK ON QDTHD.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON QDTHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON QDTHD.DM4 = FHLX.LXDM 
                                 LEFT JOIN SFKFS ON QDTHD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON QDTHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='QDTHD.djbh' cp='like'></field>
                                <field name='QDTHD.rq' cp='daterange'></field>
                                <field name='QDTHD.qddm' cp='equal'></field>
                                <field name='QDTHD.dm1' cp='equal'></field>
                                <field name='QDTHD.dm2' cp='equal'></field>
                                <field name='QDTHD.ygdm' cp='equal'></field>
                                <field name='QDTHD.ys' cp='equal'></field>
                                <field name='QDTHD.bz' cp='like'></field>
                            </where>
                        </settings>";
            #endregion

            // This must run before ToParamQuery, as in the QDDBD path.
            request.LoadSettingXmlString(settingXml);

            ParamQuery param = request.ToParamQuery();

            // Status is mapped by CreateStatusConditionForQDTHD, whose stage order differs from
            // the QDDBD one.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
                CreateStatusConditionForQDTHD(param, billStatus);

            // 过滤渠道
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // Channel restriction on QDTHD.QDDM, active only when allchannels is "0".
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=QDTHD.QDDM)", EscapeSql(request["usercode"])));
            }

            // 过滤库存部门
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // Warehouse restriction on QDTHD.DM2, active only when stocksbrowse is "0".
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=QDTHD.DM2)", EscapeSql(request["usercode"])));
            }

            string connectionString_Sys = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The Sys database name is extracted exactly as in the QDDBD path and used only by the
            // subquery below.
            string databaseName_Sys = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString_Sys }["database"].ToString();

            // 过滤制单人
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // The same self-bill rule as for QDDBD: non-admin users see only bills whose ZDR
                // equals their username.
                param.AndWhere("", "", cp => string.Format("QDTHD.ZDR='{0}'", EscapeSql(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])) && request["vDefine3"] == "0")
            {
                // The UserCoop-linked maker list applies under the same flags as the QDDBD path.
                string name_subquery = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", databaseName_Sys, EscapeSql(request["usercode"]));
                param.AndWhere("", "", cp => "QDTHD.ZDR in " + name_subquery);
            }

            // 模糊查询明细摘要
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                // Searches detail summaries in QDTHDMX, linked to the header by DJBH.
                string exists_condition = string.Format("EXISTS(SELECT TOP 1 1 FROM dbo.QDTHDMX WITH (NOLOCK) WHERE QDTHDMX.DJBH = QDTHD.DJBH AND QDTHDMX.BZ LIKE '%{0}%')", EscapeSql(request["mxzy"]));
                param.AndWhere("", "", data => exists_condition);
            }

            // 产品单据定位优化
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Product lookup in QDTHDMX, skipped whenever a DJBH is supplied.
                string exists_condition = string.Format("(SELECT DJBH FROM dbo.QDTHDMX WITH (NOLOCK) WHERE QDTHDMX.SPDM = '{0}')", EscapeSql(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + exists_condition);
            }

            // 助记符单据定位优化
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Mnemonic lookup, used only when neither DJBH nor spdm is present.
                string exists_condition = string.Format("(SELECT QDTHDMX.DJBH FROM dbo.QDTHDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON QDTHDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSql(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + exists_condition);
            }

            // 添加汇总字段
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(FYJE), 0) as FYJE,Isnull(sum(ZRJE), 0) as ZRJE,Isnull(sum(HXJE), 0) as HXJE,Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(SSJE), 0) as SSJE");

            // The result goes through QDTHDService, and it carries the same summary columns as the
            // QDDBD list.
            var service = new QDTHDService();
            var list = service.GetDynamicListWithPaging(param);

            return GenRet.Success("批发销货单列表", list);
        }

        /// <summary>
        /// The stage order is reversed from QDDBD: 1 gives SH=0, 2 gives SH=1 with YS=0, and 3
        /// gives YS=1 with JS null or 0.
        /// </summary>
        private void CreateStatusConditionForQDTHD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", "", data => "QDTHD.SH=0");
            else if (billStatus == 2)
                param.AndWhere("", "", data => "(QDTHD.SH=1 and QDTHD.YS=0)");
            else if (billStatus == 3)
                param.AndWhere("", "", data => "(QDTHD.YS=1 and Isnull(QDTHD.JS,0)=0)");
        }

        /// <summary>
        /// Doubles single quotes so a value like O'Neil becomes O''Neil and stays inside its SQL
        /// literal. A null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// No arguments are checked here. The whole request is routed by billtype, with the same 0
        /// versus other rule as Get.
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            int iBillType = GConvert.To<int>(request["billtype"], 0);
            if (iBillType == 0)
                return GetDetailsForQDDBD(request);
            else
                return GetDetailsForQDTHD(request);
        }

        private object GetDetailsForQDDBD(RequestWrapper request)
        {
            var service = new QDDBDService();
            var list = service.GetDetails(request);

            return GenRet.Success("调拨发货单单据明细", list);
        }

        private object GetDetailsForQDTHD(RequestWrapper request)
        {
            var service = new QDTHDService();
            var list = service.GetDetails(request);

            return GenRet.Success("调拨退货单单据明细", list);
        }

        /// <summary>
        /// The request always goes to YSYFService.GetDebtMoney with a fixed second argument of 1,
        /// whatever the bill type.
        /// </summary>
        public object GetLedger(RequestWrapper request)
        {
            var service = new YSYFService();
            var json = service.GetDebtMoney(request, 1);

            return GenRet.Success("客户欠款", json);
        }

        /// <summary>
        /// The check may write a default pricekind into the request, so it must run before the
        /// service calls below for them to see that value.
        /// </summary>
        public object GetInfo(RequestWrapper request)
        {
            Tuple<bool, string> tupleResult = CheckArgumentForGetInfo(request);
            if (!tupleResult.Item1)
                return GenRet.Error(tupleResult.Item2);

            // The five lookups are independent and each gets the same request. The latest price
            // always comes from QDDBDService, since no bill type is read here.
            var picObj = new ShangPinService().GetGoodsPic(request);
            var priceObj = new ShangPinService().GetPriceInfo(request);
            var lastestPrice = new QDDBDService().GetLatestPrice(request);
            var inventoryObj = new SPKCBService().GetInventory(request);
            var virInventoryObj = new SPKCBService().GetVirtualInventory(request);

            var obj = new
            {
                pic = picObj,
                priceinfo = priceObj,
                lastestprice = lastestPrice,
                inventory = inventoryObj,
                virinventory = virInventoryObj,
            };

            return GenRet.Success("二维框取上次价和库存", obj);
        }

        /// <summary>
        /// Only ckdm and spdm are required, and the response pairs the real and virtual inventory
        /// results.
        /// </summary>
        public object GetInventory(RequestWrapper request)
        {
            Tuple<bool, string> tupleResult = CheckArgumentForGetInventory(request);
            if (!tupleResult.Item1)
                return GenRet.Error(tupleResult.Item2);

            var inventory = new SPKCBService().GetInventory(request);
            var virInventoryObj = new SPKCBService().GetVirtualInventory(request);

            var obj = new
            {
                inventory = inventory,
                virinventory = virInventoryObj,
            };

            return GenRet.Success("查询库存", obj);
        }

        /// <summary>
        /// Combines the product picture, stock totals and QDDBD sale history for one channel,
        /// warehouse, customer and product.
        /// </summary>
        public object GetHistorySale(RequestWrapper request)
        {
            Tuple<bool, string> tupleResult = CheckArgumentForGetHistorySale(request);
            if (!tupleResult.Item1)
                return GenRet.Error(tupleResult.Item2);

            var spkcbService = new SPKCBService();

            var picObj = new ShangPinService().GetGoodsPic(request);
            // The total field nests two results, per-warehouse totalinfo and an overall total, so
            // clients read total.totalinfo and total.total.
            var totalObj = new { totalinfo = spkcbService.GetTotalByCKDM(request), total = spkcbService.GetTotal(request) };
            var lastestSale = new QDDBDService().GetLatestSale(request);
            var totalSale = new QDDBDService().GeTotalSale(request);

            var obj = new
            {
                pic = picObj,
                total = totalObj,
                lastestsale = lastestSale,
                totalsale = totalSale,
            };

            return GenRet.Success("产品信息和历史调拨记录", obj);
        }

        /// <summary>
        /// Lists detail history from VW_QDDBMX. The request key khdm is mapped onto column A.dm1
        /// through the variable attribute, and RQ can take a date range.
        /// </summary>
        public object GetMoreHistorySale(RequestWrapper request)
        {
            #region 配置参数
            string settingXml = @"
                        <settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                           <select>
                                A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.BZ
                           </select>
                            <from>
                                VW_QDDBMX A WITH (NOLOCK) 
                                LEFT JOIN dbo.YUANGONG on A.YGDM = YUANGONG.YGDM  
                                INNER JOIN dbo.ShangPin ON A.SPDM = shangpin.SPDM
                            </from>
                            <where defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm1' cp='equal' variable='khdm'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.RQ' cp='daterange'></field>
                            </where>
                        </settings>";
            #endregion

            request.LoadSettingXmlString(settingXml);

            ParamQuery param = request.ToParamQuery();
            // Isnull maps a null YS to '0', so only rows with YS equal to 1 pass this condition.
            param.AndWhere("Isnull(A.YS,'0')", "1");
            // The group by lists every non-aggregated column. For example, two lines of one bill
            // with the same product, employee, price and note, with SL 3 and SL 2, merge into one
            // row with SL 5.
            param.GroupBy("A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,A.BZ");

            var service = new QDDBDService();
            var list = service.GetDynamicListWithPaging(param);

            return GenRet.Success("更多调拨记录", list);
        }

        /// <summary>
        /// Like GetMoreHistorySale, but khdm filters on KEHU.SJKHDM, so rows belong to customers
        /// whose SJKHDM equals that code. There is no date filter here, and the inner join drops
        /// rows without a KEHU match.
        /// </summary>
        public object GetMoreHistorySaleBySJ(RequestWrapper request)
        {
            #region 配置参数
            string settingXml = @"
                        <settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                           <select>
                                A.DJBH,KEHU.KHMC,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.BZ
                           </select>
                            <from>
                                VW_QDDBMX A WITH (NOLOCK) 
                                INNER JOIN dbo.KEHU ON A.DM1 = KEHU.KHDM 
                                INNER JOIN dbo.ShangPin ON A.SPDM = shangpin.SPDM 
                                LEFT JOIN dbo.YUANGONG on A.YGDM = YUANGONG.YGDM 
                            </from>
                            <where defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='KEHU.SJKHDM' cp='equal' variable='khdm'></field>
                                <field name='A.spdm' cp='equal'></field>
                            </where>
                        </settings>";
            #endregion

            request.LoadSettingXmlString(settingXml);

            ParamQuery param = request.ToParamQuery();
            // This applies the same YS=1 rule as GetMoreHistorySale.
            param.AndWhere("Isnull(A.YS,'0')", "1");
            param.GroupBy("A.DJBH,KEHU.KHMC,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,A.BZ");

            var service = new QDDBDService();
            var list = service.GetDynamicListWithPaging(param);

            return GenRet.Success("更多拿货记录下级", list);
        }

        /// <summary>
        /// Reads BillType from the nested form object with a capital B, unlike EditDelete and
        /// EditPrint, which read a top-level lowercase billtype. The service result is returned as
        /// is, without GenRet wrapping.
        /// </summary>
        public object Edit(dynamic request)
        {
            JObject jObjReqFrom = (request as JObject);

            int iBillType = jObjReqFrom["form"].Value<int>("BillType");
            if (iBillType == 0)
                return EditForQDDBD(request);
            else
                return EditForQDTHD(request);
        }

        private object EditForQDDBD(dynamic request)
        {
            var service = new QDDBDService();
            object ret = service.Edit(request);

            return ret;
        }

        private object EditForQDTHD(dynamic request)
        {
            var service = new QDTHDService();
            object ret = service.Edit(request);

            return ret;
        }

        /// <summary>
        /// djbh is checked before billtype is read. A missing billtype then comes back from
        /// Value&lt;int&gt; as 0 and routes to QDDBD.
        /// </summary>
        public object EditDelete(dynamic request)
        {
            var argCheckResult = CheckArgumentForEditDelete(request);
            if (!argCheckResult.Item1)
                return GenRet.Error(argCheckResult.Item2);

            int iBillType = (request as JObject).Value<int>("billtype");
            if (iBillType == 0)
                return EditDeleteForQDDBD(request);
            else
                return EditDeleteForQDTHD(request);
        }

        /// <summary>
        /// The dynamic comparison is resolved at run time. A result above 0 maps to success, and 0
        /// or less maps to the failure message.
        /// </summary>
        private object EditDeleteForQDDBD(dynamic request)
        {
            var service = new QDDBDService();
            dynamic ret = service.EditDelete(request);

            if (ret > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        /// <summary>
        /// The result is interpreted the same way as for QDDBD, with only values above 0 counting
        /// as success.
        /// </summary>
        private object EditDeleteForQDTHD(dynamic request)
        {
            var service = new QDTHDService();
            dynamic ret = service.EditDelete(request);

            if (ret > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        /// <summary>
        /// No arguments are checked here, and routing uses the top-level billtype key.
        /// </summary>
        public object EditPrint(dynamic request)
        {
            JObject jObjReqFrom = (request as JObject);

            int iBillType = jObjReqFrom.Value<int>("billtype");
            if (iBillType == 0)
                return EditPrintForQDDBD(request);
            else
                return EditPrintForQDTHD(request);
        }

        /// <summary>
        /// The print result is treated as a number, where above 0 means success.
        /// </summary>
        private object EditPrintForQDDBD(dynamic request)
        {
            var service = new QDDBDService();
            dynamic ret = service.EditPrint(request);

            if (ret > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        private object EditPrintForQDTHD(dynamic request)
        {
            var service = new QDTHDService();
            dynamic ret = service.EditPrint(request);

            if (ret > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first gap. For example, a request missing
        /// both rq and usercode reports only rq.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            string sRQ = request["rq"];
            string sBillType = request["billtype"];
            string sBillStatus = request["billstatus"];
            string sAllChannels = request["allchannels"];
            string sAllCustomers = request["allcustomers"];
            string sStocksBrowse = request["stocksbrowse"];
            string sOnlyEditSelfBill = request["onlyeditselfbill"];
            string sUserCode = request["usercode"];

            if (string.IsNullOrEmpty(sRQ))
                return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(sBillType))
                return Tuple.Create(false, "对不起,缺少参数biltype");
            if (string.IsNullOrEmpty(sBillStatus))
                return Tuple.Create(false, "对不起,缺少参数billstatus");
            if (string.IsNullOrEmpty(sAllChannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(sStocksBrowse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            if (string.IsNullOrEmpty(sOnlyEditSelfBill))
                return Tuple.Create(false, "对不起,缺少参数onlyeditselfbill");
            if (string.IsNullOrEmpty(sUserCode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// An empty pricekind is set to "BZSJ" and the check passes at once, so rebate and
        /// adjustprice are only required when the caller supplies a pricekind. For example, a
        /// request with qddm, ckdm, khdm and spdm but nothing else passes.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetInfo(RequestWrapper request)
        {
            string sQDDM = request["qddm"];
            string sCKDM = request["ckdm"];
            string sKHDM = request["khdm"];
            string sSPDM = request["spdm"];
            string sPriceKind = request["pricekind"];
            string sRebate = request["rebate"];
            string sAdjustPrice = request["adjustprice"];

            if (string.IsNullOrEmpty(sQDDM))
                return Tuple.Create(false, "对不起,缺少参数qddm");
            if (string.IsNullOrEmpty(sCKDM))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(sKHDM))
                return Tuple.Create(false, "对不起,缺少参数khdm");
            if (string.IsNullOrEmpty(sSPDM))
                return Tuple.Create(false, "对不起,缺少参数spdm");
            if (string.IsNullOrEmpty(sPriceKind))
            {
                request["pricekind"] = "BZSJ";
                return Tuple.Create(true, "");
            }
            if (string.IsNullOrEmpty(sRebate))
                return Tuple.Create(false, "对不起,缺少参数rebate");
            if (string.IsNullOrEmpty(sAdjustPrice))
                return Tuple.Create(false, "对不起,缺少参数adjustprice");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// All four keys must be non-empty, checked in the order qddm, ckdm, khdm, spdm.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetHistorySale(RequestWrapper request)
        {
            string sQDDM = request["qddm"];
            string sCKDM = request["ckdm"];
            string sKHDM = request["khdm"];
            string sSPDM = request["spdm"];

            if (string.IsNullOrEmpty(sQDDM))
                return Tuple.Create(false, "对不起,缺少参数qddm");
            if (string.IsNullOrEmpty(sCKDM))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(sKHDM))
                return Tuple.Create(false, "对不起,缺少参数khdm");
            if (string.IsNullOrEmpty(sSPDM))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// The request is read as a JObject, and only the lowercase key djbh is checked, as a
        /// string.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            JObject jObjReq = (request as JObject);
            string sDJBH = jObjReq.Value<string>("djbh");
            if (string.IsNullOrEmpty(sDJBH))
                return Tuple.Create(false, "对不起,缺少参数djbh");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Only warehouse and product codes are required, checked ckdm first.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetInventory(RequestWrapper request)
        {
            string sCKDM = request["ckdm"];
            string sSPDM = request["spdm"];
            if (string.IsNullOrEmpty(sCKDM))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(sSPDM))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }
    }
}
