/*
 * Lists, shows details of, edits, copies, deletes and prints two kinds of bill, switching on a
 * bill type value. A type of 0 goes to the PFXHD table and PFXHDService, and any other value goes
 * to PFTHD and PFTHDService. The list path checks the required query parameters and loads an XML
 * setting into the RequestWrapper. It converts that setting to a ParamQuery, appends raw SQL
 * conditions built from request flags, and then asks the service for a paged result with a totals
 * row. The other actions hand the request to the matching service, and delete and print wrap its
 * count in a GenRet result.
 */
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Xml.XPath;

namespace API.Web.Controllers
{
    public class PFXHDApiController : ApiController
    {
        #region 批发销货单/批发退货单 查询/列表

        //
        // GET /PFXHDApi/Get
        public object Get(RequestWrapper request)
        {
            // Parameters are checked before anything is converted, so a missing rq, billstatus,
            // usercode and so on returns an error result and never reaches the query builder.
            // Item2 names the first missing parameter, in the order the check tests them.
            var paraCheck = CheckArgumentForGet(request);
            if (!paraCheck.Item1)
            {
                return GenRet.Error(paraCheck.Item2);
            }

            // Only 0 selects sales bills (PFXHD). Every other value, such as 1, falls to the
            // return-bill path (PFTHD).
            var billType = GConvert.To<int>(request["billtype"], 0);

            if (billType == 0)
                return GetForPFXHD(request);
            else
                return GetForPFTHD(request);

        }

        object GetForPFXHD(RequestWrapper request)
        {
            // BillType is a constant 0, so rows carry their kind. BCQK = JE+FYJE+HXJE−ZRJE−BYZD11
            // and LJQK = BCQK+JE_2−HXJE. For example, JE=100, FYJE=10, HXJE=5, ZRJE=3 and BYZD11=2
            // give BCQK=110, and JE_2=50 then gives LJQK=155. The INNER JOINs on QUDAO, KEHU,
            // CANGKU and FHLX drop bills whose codes have no match there. The LEFT JOINs keep
            // bills without an employee, payment method or bank account. djbh and bz filter with
            // like, rq with daterange, and the other listed fields with equal.
            var setting = @"<settings defaultOrderBy='PFXHD.RQ Desc,PFXHD.DJBH Desc'>
                            <select>
                                 PFXHD.DJBH, 0 AS BillType, PFXHD.RQ, PFXHD.QDDM,QUDAO.QDMC,
                                 PFXHD.DM1,KEHU.KHMC,PFXHD.DM2,CANGKU.CKMC as CKMC,PFXHD.DM3,
                                 PFXHD.BYZD1, PFXHD.BYZD5, PFXHD.BYZD12, PFXHD.YGDM,YUANGONG.YGMC,PFXHD.DM4,FHLX.LXMC,
                                 PFXHD.SL,PFXHD.JE,PFXHD.BZJE,PFXHD.FYJE,PFXHD.ZRJE,PFXHD.HXJE, PFXHD.YSJE,PFXHD.BYZD8,PFXHD.JE_1,(PFXHD.JE+PFXHD.FYJE+PFXHD.HXJE-PFXHD.ZRJE - PFXHD.BYZD11) AS BCQK,PFXHD.JE_2,
                                (PFXHD.JE+PFXHD.FYJE+PFXHD.HXJE-PFXHD.ZRJE - PFXHD.BYZD11 + PFXHD.JE_2 - PFXHD.HXJE) AS LJQK,
                                 PFXHD.ZSR,SFKFS.FSMC,PFXHD.BYZD3,PFXHD.LLR,YHZH.ZHMC,PFXHD.LL,PFXHD.BYZD9,PFXHD.BYZD11,
                                 PFXHD.YS,PFXHD.YSR,PFXHD.YSRQ,
                                 PFXHD.ZDR,PFXHD.RQ_4,PFXHD.BYZD4,PFXHD.RQ_3,PFXHD.BZ,PFXHD.SKBZ
                            </select>
                            <from>
                                 PFXHD WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON PFXHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN KEHU ON PFXHD.DM1 = KEHU.KHDM 
                                 INNER JOIN CANGKU ON PFXHD.DM2 = CANGKU.CKDM 
                                 LEFT JOIN YUANGONG ON PFXHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON PFXHD.DM4 = FHLX.LXDM 
                                 LEFT JOIN SFKFS ON PFXHD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON PFXHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='PFXHD.djbh' cp='like'></field>
                                <field name='PFXHD.rq' cp='daterange'></field>
                                <field name='PFXHD.dm1' cp='equal'></field>
                                <field name='PFXHD.dm2' cp='equal'></field>
                                <field name='PFXHD.dm4' cp='equal'></field>
                                <field name='PFXHD.ygdm' cp='equal'></field>
                                <field name='PFXHD.ys' cp='equal'></field>
                                <field name='PFXHD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // The setting is loaded before ToParamQuery is called, so the query built next carries
            // these columns, joins, field filters and default order.
            request.LoadSettingXmlString(setting);

            //转为查询参数
            var param = request.ToParamQuery();

            //输出特殊条件
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // Values 1 to 3 add a status condition. A value of 0 or less skips the call, and
            // values above 3 reach the helper but match none of its branches, so they add nothing.
            if (billStatus > 0)
                CreateStatusConditionForPFXHD(param, billStatus);

            // When allchannels is "0", rows are kept only if USERCHANNELS lists the bill's channel
            // QDDM for this usercode. Any other value leaves channels unrestricted.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=PFXHD.QDDM)", SqlEscape(request["usercode"])));
            }

            // Same rule for customers: when allcustomers is "0", the bill's DM1 must appear in
            // USERCUSTOMERS for the user.
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=PFXHD.DM1)", SqlEscape(request["usercode"])));
            }

            // Same rule for warehouses: when stocksbrowse is "0", the bill's DM2 must appear in
            // UserStocksBrowse for the user.
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=PFXHD.DM2)", SqlEscape(request["usercode"])));
            }

            // The "Sys" connection string is read only for its database name, which qualifies the
            // SM_USER table in the collaborator condition below. It is read on every list call,
            // even when that branch is not taken.
            string sysConnectionString = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // DbConnectionStringBuilder parses the key=value pairs, and the "database" indexer
            // returns that key's value.
            string sysDB = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sysConnectionString }["database"].ToString();

            // 仅编辑自己制单的单据
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // This applies when onlyeditselfbill is "1" and usercode is not admin in any
                // letter case. The bill maker ZDR is then compared with the request's username,
                // not its usercode. ToLower on usercode relies on CheckArgumentForGet having
                // required usercode.
                param.AndWhere("", "", cp => string.Format("PFXHD.ZDR='{0}'", SqlEscape(request["username"])));
            }
            //仅查看协作人制单的单据
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // This branch is reached only when onlyeditselfbill is empty or "0", the user is
                // not admin, and vDefine3 is "0". Makers are then limited to the user names of
                // this user's collaborators, found by joining UserCoop with SM_USER in the system
                // database, whose name is bracketed.
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", sysDB, SqlEscape(request["usercode"]));

                param.AndWhere("", "", cp => "PFXHD.ZDR in " + condition);
            }

            //明细摘要查询
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                // Keeps bills with at least one PFXHDMX detail line whose BZ contains the mxzy
                // text. The % on both sides makes this a substring match.
                string Condition = string.Format("EXISTS(SELECT TOP 1 1 FROM dbo.PFXHDMX WITH (NOLOCK) WHERE PFXHDMX.DJBH = PFXHD.DJBH AND PFXHDMX.BZ LIKE '%{0}%')", SqlEscape(request["mxzy"]));
                param.AndWhere("", "", data => Condition);
            }

            //明细商品查询
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // The product filter is used only when DJBH is empty. It keeps bills that have any
                // detail line with this product code.
                string Condition = string.Format("(SELECT DJBH FROM dbo.PFXHDMX WITH (NOLOCK) WHERE PFXHDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }

            //明细证件号码查询
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Runs only when both DJBH and spdm are empty, so a product code takes precedence.
                // It matches products through ShangPin by their ZJF value.
                string Condition = string.Format("(SELECT PFXHDMX.DJBH FROM dbo.PFXHDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON PFXHDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }

            //单据状态条件查询
            if (!ValidateHelper.IsNull(request["djzt"]) && int.Parse(request["djzt"]) < 2)
            {
                // djzt below 2 is matched against YS as it is, so 0 gives YS='0'. int.Parse throws
                // if djzt is not numeric.
                string Condition = string.Format("(SELECT DJBH FROM PFXHD WHERE YS ='{0}')", request["djzt"]);
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }
            else if (!ValidateHelper.IsNull(request["djzt"]) && int.Parse(request["djzt"]) >= 2)
            {
                // djzt of 2 or more is shifted down by 2 and matched against JZ. For example,
                // djzt=2 gives JZ='0' and djzt=3 gives JZ='1'.
                string Condition = string.Format("(SELECT DJBH FROM PFXHD WHERE JZ ='{0}')", int.Parse(request["djzt"]) - 2);
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }

            // 输出汇总
            param.Summary(@"Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(FYJE), 0) as FYJE,Isnull(sum(ZRJE), 0) as ZRJE,Isnull(sum(HXJE), 0) as HXJE,Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD8), 0) as BYZD8,Isnull(sum(JE_1), 0) as JE_1,Isnull(sum(BCQK), 0) as BCQK");

            //业务逻辑
            var service = new PFXHDService();
            // Returns one page together with the Summary totals from just above. Each total is
            // wrapped in Isnull so an empty result yields 0 rather than NULL, and BCQK totals the
            // computed alias.
            dynamic ret = service.GetDynamicListWithPaging(param);
            // Wraps the paged data with the list title for the sales-bill list.
            return GenRet.Success("批发销货单列表", ret);
        }

        /// <summary>
        /// Status 1 means BYZD8 is non-zero and BYZD9 is 0. Status 2 means BYZD8 is 0 and BYZD9 is
        /// positive. Status 3 means both are 0. A NULL BYZD9 counts as 0 through Isnull, but BYZD8
        /// is compared as it is, so a NULL BYZD8 matches none of the three.
        /// </summary>
        void CreateStatusConditionForPFXHD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", "", data => "(PFXHD.BYZD8<>0 and Isnull(PFXHD.BYZD9,0)=0)");
            else if (billStatus == 2)
                param.AndWhere("", "", data => "(PFXHD.BYZD8=0 and Isnull(PFXHD.BYZD9,0)>0)");
            else if (billStatus == 3)
                param.AndWhere("", "", data => "(PFXHD.BYZD8=0 and Isnull(PFXHD.BYZD9,0)=0)");
        }

        /// <summary>
        /// Same steps as the sales path, but against PFTHD and PFTHDMX with BillType 1, and with no
        /// ZJF search. LJQK has its signs reversed: JE_2−BCQK−HXJE. With the earlier numbers
        /// (BCQK=110, JE_2=50, HXJE=5) that gives −65.
        /// </summary>
        object GetForPFTHD(RequestWrapper request)
        {
            var setting = @"<settings defaultOrderBy='PFTHD.RQ Desc,PFTHD.DJBH Desc'>
                            <select>
                                 PFTHD.DJBH, 1 AS BillType, PFTHD.RQ, PFTHD.QDDM,QUDAO.QDMC,
                                 PFTHD.DM1,KEHU.KHMC,PFTHD.DM2,CANGKU.CKMC as CKMC,PFTHD.DM3,
                                 PFTHD.BYZD1, PFTHD.BYZD5, PFTHD.BYZD12, PFTHD.YGDM,YUANGONG.YGMC,PFTHD.DM4,FHLX.LXMC,
                                 PFTHD.SL,PFTHD.JE,PFTHD.BZJE,PFTHD.FYJE,PFTHD.ZRJE,PFTHD.HXJE,PFTHD.YSJE,PFTHD.BYZD8,PFTHD.JE_1,(PFTHD.JE+PFTHD.FYJE+PFTHD.HXJE-PFTHD.ZRJE - PFTHD.BYZD11) AS BCQK,PFTHD.JE_2,
                                (PFTHD.JE_2 - PFTHD.JE-PFTHD.FYJE-PFTHD.HXJE+PFTHD.ZRJE + PFTHD.BYZD11 - PFTHD.HXJE) AS LJQK,
                                 PFTHD.ZSR,SFKFS.FSMC,PFTHD.BYZD3,PFTHD.LLR,YHZH.ZHMC,PFTHD.LL,PFTHD.BYZD9,PFTHD.BYZD11,
                                 PFTHD.YS,PFTHD.YSR,PFTHD.YSRQ,
                                 PFTHD.ZDR,PFTHD.RQ_4,PFTHD.BYZD4,PFTHD.RQ_3,PFTHD.BZ,PFTHD.SKBZ
                            </select>
                            <from>
                                 PFTHD WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON PFTHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN KEHU ON PFTHD.DM1 = KEHU.KHDM 
                                 INNER JOIN CANGKU ON PFTHD.DM2 = CANGKU.CKDM 
                                 LEFT JOIN YUANGONG ON PFTHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON PFTHD.DM4 = FHLX.LXDM 
                                 LEFT JOIN SFKFS ON PFTHD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON PFTHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='PFTHD.djbh' cp='like'></field>
                                <field name='PFTHD.rq' cp='daterange'></field>
                                <field name='PFTHD.dm1' cp='equal'></field>
                                <field name='PFTHD.dm2' cp='equal'></field>
                                <field name='PFTHD.dm4' cp='equal'></field>
                                <field name='PFTHD.ygdm' cp='equal'></field>
                                <field name='PFTHD.ys' cp='equal'></field>
                                <field name='PFTHD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // Must run before ToParamQuery so the return-bill columns and filters reach the query.
            request.LoadSettingXmlString(setting);

            //转为查询参数
            var param = request.ToParamQuery();

            //输出特殊条件
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // As on the sales side, only values 1 to 3 add a condition.
            if (billStatus > 0)
                CreateStatusConditionForPFTHD(param, billStatus);

            // Channel, customer and warehouse limits apply when their flag is "0", matching
            // PFTHD.QDDM, DM1 and DM2 respectively.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=PFTHD.QDDM)", SqlEscape(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=PFTHD.DM1)", SqlEscape(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=PFTHD.DM2)", SqlEscape(request["usercode"])));
            }

            string sysConnectionString = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            string sysDB = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sysConnectionString }["database"].ToString();

            // 仅编辑自己制单的单据
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // Limits return bills to those whose maker matches the requesting username.
                param.AndWhere("", "", cp => string.Format("PFTHD.ZDR='{0}'", SqlEscape(request["username"])));
            }
            //仅查看协作人制单的单据
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // Uses the same collaborator subquery as the sales path, applied to PFTHD.ZDR.
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", sysDB, SqlEscape(request["usercode"]));

                param.AndWhere("", "", cp => "PFTHD.ZDR in " + condition);
            }

            //明细摘要查询
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                // Substring match on the BZ field of the return-bill detail lines.
                string Condition = string.Format("EXISTS(SELECT TOP 1 1 FROM dbo.PFTHDMX WITH (NOLOCK) WHERE PFTHDMX.DJBH = PFTHD.DJBH AND PFTHDMX.BZ LIKE '%{0}%')", SqlEscape(request["mxzy"]));
                param.AndWhere("", "", data => Condition);
            }

            //明细商品查询
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Used only when no DJBH is given. It keeps return bills containing the product.
                string Condition = string.Format("(SELECT DJBH FROM dbo.PFTHDMX WITH (NOLOCK) WHERE PFTHDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }

            //单据状态条件查询
            if (!ValidateHelper.IsNull(request["djzt"]) && int.Parse(request["djzt"]) < 2)
            {
                // djzt 0 or 1 is matched against YS, and 2 or more is shifted by 2 and matched
                // against JZ, as on the sales side.
                string Condition = string.Format("(SELECT DJBH FROM PFTHD WHERE YS ='{0}')", request["djzt"]);
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }
            else if (!ValidateHelper.IsNull(request["djzt"]) && int.Parse(request["djzt"]) >= 2)
            {
                string Condition = string.Format("(SELECT DJBH FROM PFTHD WHERE JZ ='{0}')", int.Parse(request["djzt"]) - 2);
                param.AndWhere("", 0, data => "DJBH in " + Condition);
            }

            // 输出汇总
            param.Summary(@"Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(FYJE), 0) as FYJE,Isnull(sum(ZRJE), 0) as ZRJE,Isnull(sum(HXJE), 0) as HXJE,Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD8), 0) as BYZD8,Isnull(sum(JE_1), 0) as JE_1,Isnull(sum(BCQK), 0) as BCQK");

            //业务逻辑
            var service = new PFTHDService();
            // Returns the page and the same totals columns as the sales list.
            dynamic ret = service.GetDynamicListWithPaging(param);
            return GenRet.Success("批发退货单列表", ret);
        }

        /// <summary>
        /// Uses the same three BYZD8/BYZD9 status rules as the sales helper, applied to PFTHD.
        /// </summary>
        void CreateStatusConditionForPFTHD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", "", data => "(PFTHD.BYZD8<>0 and Isnull(PFTHD.BYZD9,0)=0)");
            else if (billStatus == 2)
                param.AndWhere("", "", data => "(PFTHD.BYZD8=0 and Isnull(PFTHD.BYZD9,0)>0)");
            else if (billStatus == 3)
                param.AndWhere("", "", data => "(PFTHD.BYZD8=0 and Isnull(PFTHD.BYZD9,0)=0)");
        }
         #endregion

        #region 批发销货单/批发退货单 单据明细
        //
        // GET /PFXHDApi/GetDetails
        public object GetDetails(RequestWrapper request)
        {
            // No parameter check runs here. billtype 0 gives sales-bill details, and anything else
            // gives return-bill details.
            var billType = GConvert.To<int>(request["billtype"], 0);
            
            if (billType == 0)
                return GetDetailsForPFXHD(request);
            else
                return GetDetailsForPFTHD(request);
        }

        object GetDetailsForPFXHD(RequestWrapper request)
        {
            var service = new PFXHDService();
            // The whole request is passed on, and the service reads whatever keys it needs.
            dynamic ret = service.GetDetails(request);
            return GenRet.Success("批发销货单单据明细", ret);
        }
        object GetDetailsForPFTHD(RequestWrapper request)
        {
            var service = new PFTHDService();
            dynamic ret = service.GetDetails(request);
            return GenRet.Success("批发退货单单据明细", ret);
        }
        
         #endregion

        #region 编辑

        //
        // POST /PFXHDApi/Edit
        public object Edit(dynamic request)
        {
            // The bill type is read from the nested "form" object's BillType. The full request,
            // including form, goes to the service.
            var jObj = request as JObject;

            var billType = jObj["form"].Value<int>("BillType");

            if (billType == 0)
                return EditForPFXHD(request);
            else
                return EditForPFTHD(request);
        }

        object EditForPFXHD(dynamic request)
        {
            var service = new PFXHDService();
            // The service result is returned unwrapped, so the service decides the response shape.
            var result = service.Edit(request);
            return result;
        }

        object EditForPFTHD(dynamic request)
        {
            var service = new PFTHDService();
            var result = service.Edit(request);
            return result;
        }

        #endregion

        #region 复制

        //
        // POST /PFXHDApi/EditBatchCopy
        public object EditBatchCopy(dynamic request)
        {
            var jObj = request as JObject;

            // Copy reads BillType from the top level of the body, not from a form object.
            var billType = jObj.Value<int>("BillType");

            if (billType == 0)
                return EditBatchCopyForPFXHD(request);
            else
                return EditBatchCopyForPFTHD(request);
        }

        object EditBatchCopyForPFXHD(dynamic request)
        {
            var service = new PFXHDService();
            var result = service.EditBatchCopy(request);
            return result;
        }

        object EditBatchCopyForPFTHD(dynamic request)
        {
            var service = new PFTHDService();
            var result = service.EditBatchCopy(request);
            return result;
        }
        #endregion

        #region 删除


        /// <summary>
        /// djbh is checked first, so a body without it is rejected before the bill type is read.
        /// </summary>
        public object EditDelete(dynamic request)
        {

            // 检查参数
            var preCheck = CheckArgumentForEditDelete(request);

            if (!preCheck.Item1)
            {
                return GenRet.Error(preCheck.Item2);
            }
            var jObj = request as JObject;

            // Delete reads the lowercase key "billtype".
            var billType = jObj.Value<int>("billtype");

            if (billType == 0)
                return EditDeleteForPFXHD(request);
            else
                return EditDeleteForPFTHD(request);
        }

        object EditDeleteForPFXHD(dynamic request)
        {
            var service = new PFXHDService();
            var result = service.EditDelete(request);
            // A count above 0 counts as success. Zero or a negative count returns the failure
            // message.
            if (result > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");

            
        }

        object EditDeleteForPFTHD(dynamic request)
        {
            var service = new PFTHDService();
            var result = service.EditDelete(request);
            if (result > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        #endregion

        #region 打印单据

        //
        // POST /PFXHDApi/EditPrint
        public object EditPrint(dynamic request)
        {
            var jObj = request as JObject;

            // Print reads lowercase "billtype" and, unlike delete, checks no other parameter
            // first.
            var billType = jObj.Value<int>("billtype");

            if (billType == 0)
                return EditPrintForPFXHD(request);
            else
                return EditPrintForPFTHD(request);
        }

        object EditPrintForPFXHD(dynamic request)
        {
            var service = new PFXHDService();
            var result = service.EditPrint(request);
            // As with delete, only a count above 0 is reported as printed.
            if (result > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        object EditPrintForPFTHD(dynamic request)
        {
            var service = new PFTHDService();
            var result = service.EditPrint(request);
            if (result > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }
        #endregion




        #region Privates
        /// <summary>
        /// Tests rq, billtype, billstatus, allchannels, stocksbrowse, onlyeditselfbill and usercode
        /// in that order. It returns (false, message) for the first empty or null one and (true,
        /// "") when all are present. Only presence is checked, not format.
        /// </summary>
        Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            var rq = request["rq"];
            var billType = request["billtype"];
            var billStatus = request["billstatus"];
            var allChannels = request["allchannels"];
            var allCustomers = request["allcustomers"];
            var stocksBrowse = request["stocksbrowse"];
            var onlyEditSelfBill = request["onlyeditselfbill"];
            var userCode = request["usercode"];

            if (string.IsNullOrEmpty(rq)) return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(billType)) return Tuple.Create(false, "对不起,缺少参数biltype");
            if (string.IsNullOrEmpty(billStatus)) return Tuple.Create(false, "对不起,缺少参数billstatus");
            if (string.IsNullOrEmpty(allChannels)) return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(stocksBrowse)) return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            if (string.IsNullOrEmpty(onlyEditSelfBill)) return Tuple.Create(false, "对不起,缺少参数onlyeditselfbill");
            if (string.IsNullOrEmpty(userCode)) return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// qddm, ckdm, khdm and spdm are required.
        /// </summary>
        Tuple<bool, string> CheckArgumentForGetInfo(RequestWrapper request)
        {
            var qdDm = request["qddm"];
            var ckDm = request["ckdm"];
            var khDm = request["khdm"];
            var spDm = request["spdm"];
            var priceKind = request["pricekind"];
            var rebate = request["rebate"];
            var adjustPrice = request["adjustprice"];


            if (string.IsNullOrEmpty(qdDm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            if (string.IsNullOrEmpty(ckDm)) return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(khDm)) return Tuple.Create(false, "对不起,缺少参数khdm");
            if (string.IsNullOrEmpty(spDm)) return Tuple.Create(false, "对不起,缺少参数spdm");
            if (string.IsNullOrEmpty(priceKind))
            {
                // An empty pricekind is replaced with "BZSJ" in the request, and success is
                // returned at once. So rebate and adjustprice are required only when pricekind was
                // supplied.
                request["pricekind"] = "BZSJ";
                return Tuple.Create(true, "");
            }
            if (string.IsNullOrEmpty(rebate)) return Tuple.Create(false, "对不起,缺少参数rebate");
            if (string.IsNullOrEmpty(adjustPrice)) return Tuple.Create(false, "对不起,缺少参数adjustprice");


            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Requires the channel, warehouse, customer and product codes, and reports the first one
        /// that is missing.
        /// </summary>
        Tuple<bool, string> CheckArgumentForGetHistorySale(RequestWrapper request)
        {
            var qdDm = request["qddm"];
            var ckDm = request["ckdm"];
            var khDm = request["khdm"];
            var spDm = request["spdm"];

            if (string.IsNullOrEmpty(qdDm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            if (string.IsNullOrEmpty(ckDm)) return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(khDm)) return Tuple.Create(false, "对不起,缺少参数khdm");
            if (string.IsNullOrEmpty(spDm)) return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Takes the raw body, views it as a JObject and requires a non-empty lowercase "djbh".
        /// </summary>
        Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {

            var jObj = request as JObject;
            var djbh = jObj.Value<string>("djbh");

            if (string.IsNullOrEmpty(djbh)) return Tuple.Create(false, "对不起,缺少参数djbh");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Requires both the warehouse code and the product code.
        /// </summary>
        Tuple<bool, string> CheckArgumentForGetInventory(RequestWrapper request)
        {
            var ckDm = request["ckdm"];
            var spDm = request["spdm"];
        
            if (string.IsNullOrEmpty(ckDm)) return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(spDm)) return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Doubles each single quote so the value sits inside a '...' SQL literal; for example, a'b
        /// becomes a''b. Null stays null, and string.Format renders null as empty text, so the
        /// condition then compares against ''.
        /// </summary>
        static string SqlEscape(string value)
        {
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }

        #endregion

    }
}
