/*
 * Web API controller that serves two parallel kinds of notice bill, and a billtype value of 0
 * picks the FSEND path while any other number picks the FTSND path. The list action builds a paged
 * query from an XML settings block. It then adds WHERE fragments to the ParamQuery for bill
 * status, the user's channel, customer and warehouse rights, bill ownership and goods filters,
 * before the matching service runs it and marks each row with an EXEIST flag. The detail, edit,
 * batch copy, posting, print, delete and settlement actions read the bill type and pass the raw
 * request to FSENDService or FTSNDService; some of them turn an integer result into a success or
 * error reply. The argument checkers return a flag and a message so a caller can reply with the
 * first missing parameter, and SqlEscape doubles quotes in the request values placed into SQL
 * text.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using API.Web.Models;

namespace API.Web.Controllers
{
    /// <summary>
    /// Each public action only dispatches. The private FSEND and FTSND pairs below mirror each
    /// other line for line, with only table and service names changed, so a change to one path
    /// usually needs the same change to the other.
    /// </summary>
    public class FSENDApiController : ApiController
    {
        /// <summary>
        /// 通知单列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(RequestWrapper request)
        {
            // The request is rejected before any query is built if rq, billtype, billstatus,
            // allchannels, stocksbrowse or usercode is empty, and only the first missing name is
            // reported.
            var check = CheckArgumentForGet(request);
            if (!check.Item1) return GenRet.Error(check.Item2);
            // A billtype of 0 selects the FSEND list and any other integer, for example 1, selects
            // FTSND; 0 is also the default passed to GConvert.
            int vBillType = GConvert.To<int>(request["billtype"], 0);

            if (vBillType == 0) return GetFSEND(request);
            else return GetFTSND(request);
        }


        private object GetFSEND(RequestWrapper request)
        {
            // The select list fixes BillType to 0 so each row carries its kind. The inner joins
            // drop a bill whose channel, warehouse, customer, DM4 or invoice type has no matching
            // lookup row, while the left join keeps a bill with no matching employee. The where
            // block lists the request fields allowed as filters and their comparisons, such as
            // like for djbh and daterange for rq.
            string settingXmlString = @"<settings defaultOrderBy='FSEND.RQ Desc,FSEND.DJBH Desc'>
                            <select>
                                 FSEND.DJBH, 0 AS BillType, FSEND.RQ, FSEND.YDJH, isnull(FSEND.YXRQ,'') AS YXRQ, FSEND.QDDM,QUDAO.QDMC,
                                 FSEND.DM1,KEHU.KHMC as KHMC,FSEND.DM2,CANGKU.CKMC as CKMC,
                                 FSEND.BYZD1, FSEND.BYZD5, FSEND.BYZD12, FSEND.YGDM,YUANGONG.YGMC,FSEND.DM4,FHLX.LXMC,FSEND.FPLX,FPLX.FPMC,FSEND.LXDJ,
                                 FSEND.SL,FSEND.JE,FSEND.BZJE,
                                 FSEND.LL,FSEND.JE_2,FSEND.JE_3,
                                 FSEND.YS, FSEND.YSR, FSEND.YSRQ,FSEND.JZ, FSEND.JZR, FSEND.JZRQ,FSEND.JS, FSEND.JSR, FSEND.JSRQ,FSEND.SP, FSEND.SPR, FSEND.SPRQ,
                                 FSEND.ZDR, FSEND.RQ_4,FSEND.BYZD4,FSEND.RQ_3,FSEND.BZ
                            </select>
                            <from>
                                 FSEND WITH (NOLOCK)
                                 INNER JOIN QUDAO on FSEND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on FSEND.DM2 = CANGKU.CKDM
                                 INNER JOIN KEHU on FSEND.DM1 = KEHU.KHDM 
                                 LEFT JOIN YUANGONG ON FSEND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON FSEND.DM4 = FHLX.LXDM 
                                 INNER JOIN FPLX ON FSEND.FPLX = FPLX.FPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='FSEND.djbh' cp='like'></field>
                                <field name='FSEND.rq' cp='daterange'></field>
                                <field name='FSEND.dm2' cp='equal'></field>
                                <field name='FSEND.dm1' cp='equal'></field>
                                <field name='FSEND.ygdm' cp='equal'></field>
                                <field name='FSEND.zdr' cp='like'></field>
                                <field name='FSEND.bz' cp='like'></field>
                            </where>
                        </settings>";
            // The settings are loaded onto the request first and the ParamQuery is then built from
            // that request; every later AndWhere adds to this query.
            request.LoadSettingXmlString(settingXmlString);

            ParamQuery param = request.ToParamQuery();


            // Only billstatus 1 to 4 produces a status condition; 0 and negatives skip the helper,
            // and values above 4 reach it but match no branch.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0) CreateStatusConditionForFSEND(param, billStatus);


            // Each rights flag restricts rows only when it is exactly "0". Here the EXISTS
            // subquery keeps a bill only if USERCHANNELS maps the user's code to the bill's QDDM;
            // any other value applies no restriction.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere(
                    data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=FSEND.QDDM)",
                        SqlEscape(request["usercode"]))
                    );
            }

            // allcustomers is not among the required Get parameters, so when it is absent no
            // customer rights apply; "0" keeps only bills whose DM1 is mapped to the user in
            // USERCUSTOMERS.
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere(
                    data => string.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=FSEND.DM1)",
                        SqlEscape(request["usercode"]))
                    );
            }

            // stocksbrowse "0" keeps only bills whose warehouse DM2 is mapped to the user in
            // UserStocksBrowse.
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere(
                    data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=FSEND.DM2)",
                        SqlEscape(request["usercode"]))
                    );
            }

            //主帐套名称
            string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The database name from the Sys connection string is needed because the subquery
            // below reaches SM_USER in that database by a three-part name; the connection string
            // needs a database entry for this indexer to return one.
            string dbname = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connstr }["database"].ToString();

            // With onlyeditselfbill "1", a non-admin sees only their own bills. The admin test
            // lower-cases usercode first, so "Admin" or "ADMIN" is exempt as well; usercode is
            // known to be non-empty here because of the earlier check.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // The user's username, not usercode, is compared with ZDR.
                param.AndWhere(cp => string.Format("FSEND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])) && request["vDefine3"] == "0")
            {
                // Otherwise, when onlyeditselfbill is absent or "0", the user is not admin and
                // vDefine3 is exactly "0", ZDR must be one of the user names linked to this user
                // code through UserCoop. If vDefine3 is absent, this condition is not added.
                string condition = string.Format(
                    @"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')",
                    dbname, SqlEscape(request["usercode"]));
                param.AndWhere(cp => "FSEND.ZDR in " + condition);
            }

            // The goods filters follow a precedence. spdm is used only when DJBH is empty, and ZJF
            // only when both DJBH and spdm are empty, so a request carrying both spdm and ZJF
            // filters by spdm alone.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Bills are matched through their FSENDMX detail lines; a bill with several lines
                // of the same goods still matches once through IN.
                string condition = string.Format(@"(SELECT DJBH FROM dbo.FSENDMX WITH (NOLOCK) WHERE FSENDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere(data => "DJBH in " + condition);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF is compared on the ShangPin table, which is reached by joining the detail
                // lines on SPDM.
                string condition = string.Format(@"(SELECT FSENDMX.DJBH FROM dbo.FSENDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON FSENDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                param.AndWhere(data => "DJBH in " + condition);
            }

            // djzt narrows bills by their YS column through a subquery on FSEND itself; the value
            // is compared as text, for example djzt=1 yields YS ='1'.
            if (!ValidateHelper.IsNull(request["djzt"]))
            {
                string condition = string.Format(@"(SELECT DJBH FROM FSEND WHERE YS ='{0}')", SqlEscape(request["djzt"]));
                param.AndWhere(data => "DJBH in " + condition);
            }

            // Totals of SL, JE and BZJE are requested over the filtered set; Isnull turns the NULL
            // sums of an empty set into 0.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            FSENDService fsendService = new FSENDService();
            // The service runs the assembled query and returns the page; rows are dynamic, which
            // is why EXEIST can be assigned to them below.
            var result = fsendService.GetDynamicListWithPaging(param);

            // VerifyStatusForEXEIST is called once per row on the page, by bill number, so the
            // number of calls grows with page size.
            foreach (var r in result.rows)
            {
                r.EXEIST = fsendService.VerifyStatusForEXEIST(r.DJBH);
            }
            return GenRet.Success("批发销货通知单列表", result);
        }


        private object GetFTSND(RequestWrapper request)
        {
            // These are the FSEND settings with every table reference switched to FTSND and
            // BillType fixed to 1, so both lists return the same column set.
            string settingXmlString = @"<settings defaultOrderBy='FTSND.RQ Desc,FTSND.DJBH Desc'>
                            <select>
                                 FTSND.DJBH, 1 AS BillType, FTSND.RQ, FTSND.YDJH, isnull(FTSND.YXRQ,'') AS YXRQ, FTSND.QDDM,QUDAO.QDMC,
                                 FTSND.DM1,KEHU.KHMC as KHMC,FTSND.DM2,CANGKU.CKMC as CKMC,
                                 FTSND.BYZD1, FTSND.BYZD5, FTSND.BYZD12, FTSND.YGDM,YUANGONG.YGMC,FTSND.DM4,FHLX.LXMC,FTSND.FPLX,FPLX.FPMC,FTSND.LXDJ,
                                 FTSND.SL,FTSND.JE,FTSND.BZJE,
                                 FTSND.LL,FTSND.JE_2,FTSND.JE_3,
                                 FTSND.YS, FTSND.YSR, FTSND.YSRQ,FTSND.JZ, FTSND.JZR, FTSND.JZRQ,FTSND.JS, FTSND.JSR, FTSND.JSRQ,FTSND.SP, FTSND.SPR, FTSND.SPRQ,
                                 FTSND.ZDR, FTSND.RQ_4,FTSND.BYZD4,FTSND.RQ_3,FTSND.BZ
                            </select>
                            <from>
                                 FTSND WITH (NOLOCK)
                                 INNER JOIN QUDAO on FTSND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on FTSND.DM2 = CANGKU.CKDM
                                 INNER JOIN KEHU on FTSND.DM1 = KEHU.KHDM 
                                 LEFT JOIN YUANGONG ON FTSND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON FTSND.DM4 = FHLX.LXDM 
                                 INNER JOIN FPLX ON FTSND.FPLX = FPLX.FPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='FTSND.djbh' cp='like'></field>
                                <field name='FTSND.rq' cp='daterange'></field>
                                <field name='FTSND.dm2' cp='equal'></field>
                                <field name='FTSND.dm1' cp='equal'></field>
                                <field name='FTSND.ygdm' cp='equal'></field>
                                <field name='FTSND.zdr' cp='like'></field>
                                <field name='FTSND.bz' cp='like'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);

            ParamQuery param = request.ToParamQuery();

            // The status codes are the same as for FSEND, applied to FTSND columns.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0) CreateStatusConditionForFTSND(param, billStatus);


            // The rights, ownership, goods and djzt filters repeat the FSEND rules against FTSND
            // and its detail table FTSNDMX; keep both lists in step when changing either one.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere(
                    data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=FTSND.QDDM)",
                        SqlEscape(request["usercode"]))
                    );
            }

            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere(
                    data => string.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=FTSND.DM1)",
                        SqlEscape(request["usercode"]))
                    );
            }

            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere(
                    data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=FTSND.DM2)",
                        SqlEscape(request["usercode"]))
                    );
            }

            //主帐套名称
            string connstr = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The name is read the same way as in the FSEND list, and only the cooperation branch
            // below uses it.
            string dbname = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connstr }["database"].ToString();

            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                param.AndWhere(cp => string.Format("FTSND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])) && request["vDefine3"] == "0")
            {
                string condition = string.Format(
                    @"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')",
                    dbname, SqlEscape(request["usercode"]));
                param.AndWhere(cp => "FTSND.ZDR in " + condition);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                string condition = string.Format(@"(SELECT DJBH FROM dbo.FTSNDMX WITH (NOLOCK) WHERE FTSNDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere(data => "DJBH in " + condition);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                string condition = string.Format(@"(SELECT FTSNDMX.DJBH FROM dbo.FTSNDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON FTSNDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                param.AndWhere(data => "DJBH in " + condition);
            }

            if (!ValidateHelper.IsNull(request["djzt"]))
            {
                string condition = string.Format(@"(SELECT DJBH FROM FTSND WHERE YS ='{0}')", SqlEscape(request["djzt"]));
                param.AndWhere(data => "DJBH in " + condition);
            }

            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            FTSNDService ftsndService = new FTSNDService();
            var result = ftsndService.GetDynamicListWithPaging(param);

            foreach (var r in result.rows)
            {
                r.EXEIST = ftsndService.VerifyStatusForEXEIST(r.DJBH);
            }
            return GenRet.Success("批发退货通知单列表", result);
        }



        /// <summary>
        /// 单据状态
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusConditionForFSEND(ParamQuery param, int billStatus)
        {
            // The codes form a ladder over the flags YS, JZ, JS and SP, and isnull treats a NULL
            // flag as 0. Code 2 needs YS=1 with JZ=0, code 3 needs JZ=1 with JS=0, and code 4
            // needs both JS and SP set to 1. Only one branch runs, and an unknown code adds
            // nothing.
            if (billStatus == 1)// 单据状态 ：未审核
                param.AndWhere(data => "(isnull(FSEND.YS,0) = 0 and isnull(FSEND.SP,0) = 0)");

            else if (billStatus == 2)// 单据状态 ：已审核
                param.AndWhere(data => "(isnull(FSEND.YS,0) = 1 and isnull(FSEND.JZ,0) = 0 and isnull(FSEND.SP,0) = 0)");

            else if (billStatus == 3)// 单据状态 :已记账
                param.AndWhere(data => "(isnull(FSEND.JZ,0) = 1 and isnull(FSEND.JS,0) = 0 and isnull(FSEND.SP,0) = 0)");

            else if (billStatus == 4) //单据状态 :已结算
                param.AndWhere(data => "(isnull(FSEND.JS,0) = 1 and isnull(FSEND.SP,0) = 1)");
        }

        private void CreateStatusConditionForFTSND(ParamQuery param, int billStatus)
        {
            // This mirrors the FSEND status ladder column for column on the FTSND table.
            if (billStatus == 1)// 单据状态 ：未审核
                param.AndWhere(data => "(isnull(FTSND.YS,0) = 0 and isnull(FTSND.SP,0) = 0)");

            else if (billStatus == 2)// 单据状态 ：已审核
                param.AndWhere(data => "(isnull(FTSND.YS,0) = 1 and isnull(FTSND.JZ,0) = 0 and isnull(FTSND.SP,0) = 0)");

            else if (billStatus == 3)// 单据状态 :已记账
                param.AndWhere(data => "(isnull(FTSND.JZ,0) = 1 and isnull(FTSND.JS,0) = 0 and isnull(FTSND.SP,0) = 0)");

            else if (billStatus == 4) //单据状态 :已结算
                param.AndWhere(data => "(isnull(FTSND.JS,0) = 1 and isnull(FTSND.SP,0) = 1)");
        }



        /// <summary>
        /// 通知单单据明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request)
        {
            // No argument check runs here; the whole request goes to the chosen service's
            // GetDetails, which does its own reading of the request.
            int vBillType = GConvert.To<int>(request["billtype"], 0);

            if (vBillType == 0) return GetDetailsForFSEND(request);
            else return GetDetailsForFTSND(request);
        }

        private object GetDetailsForFSEND(RequestWrapper request)
        {
            var result = new FSENDService().GetDetails(request);
            return GenRet.Success("批发销货通知单单据明细", result);
        }

        private object GetDetailsForFTSND(RequestWrapper request)
        {
            var result = new FTSNDService().GetDetails(request);
            return GenRet.Success("批发退货通知单单据明细", result);
        }
        


        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Edit(object request)
        {
            JObject data = request as JObject;
            // Edit reads BillType from the nested form object. EditBatchCopy reads it at the top
            // level, and the print, delete and settlement actions read a lower-case billtype, so
            // clients must send the shape each action expects.
            int vBillType = GConvert.To<int>(data["form"].Value<int>("BillType"), 0);
            if (vBillType == 0) return EditForFSEND(request);
            else return EditForFTSND(request);
        }
        
        private object EditForFSEND(dynamic request)
        {
            // The service's return value is passed back as is, without the success or error
            // wrapping used by Update.
            var result = new FSENDService().Edit(request);
            return result;
        }

        private object EditForFTSND(dynamic request)
        {
            var result = new FTSNDService().Edit(request);
            return result;
        }

        /// <summary>
        /// 整批复制
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditBatchCopy(object request)
        {
            JObject data = request as JObject;
            // Here BillType sits at the top level of the body, not under form.
            int vBillType = GConvert.To<int>(data.Value<int>("BillType"), 0);
            if (vBillType == 0) return EditBatchCopyForFSEND(request);
            else return EditBatchCopyForFTSND(request);
        }

        private object EditBatchCopyForFSEND(dynamic request)
        {
            var result = new FSENDService().EditBatchCopy(request);
            return result;
        }

        private object EditBatchCopyForFTSND(dynamic request)
        {
            var result = new FTSNDService().EditBatchCopy(request);
            return result;
        }

        /// <summary>
        /// 记账
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Update(object request)
        {
            JObject data = request as JObject;
            // Posting uses the same form.BillType location as Edit.
            int vBillType = GConvert.To<int>(data["form"].Value<int>("BillType"), 0);
            if (vBillType == 0) return UpadateForFSEND(request);
            else return UpdateForFTSND(request);
        }

        private object UpadateForFSEND(dynamic request)
        {
            // The service result is converted to an integer and any value above 0 counts as
            // success; 0 or a negative number gives the failure reply.
            var result = new FSENDService().Update(request);
            if (GConvert.To<int>(result) > 0)
                return GenRet.Success("记账成功");
            else
                return GenRet.Error("记账失败");
        }

        private object UpdateForFTSND(dynamic request)
        {
            // This follows the same success rule as the FSEND posting path.
            var result = new FTSNDService().Update(request);
            if (GConvert.To<int>(result) > 0)
                return GenRet.Success("记账成功");
            else
                return GenRet.Error("记账失败");
        }


        /// <summary>
        /// 打印成功
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditPrint(object request)
        {
            JObject data = request as JObject;
            // Print reads a lower-case billtype at the top level and, like Update, treats a result
            // above 0 as success.
            int vBillType = GConvert.To<int>(data.Value<int>("billtype"), 0);
            if (vBillType == 0) return EditPrintForFSEND(request);
            else return EditPrintForFTSND(request);
        }

        private object EditPrintForFSEND(dynamic request)
        {
            var result = new FSENDService().EditPrint(request);
            if (GConvert.To<int>(result) > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        private object EditPrintForFTSND(dynamic request)
        {
            var result = new FTSNDService().EditPrint(request);
            if (GConvert.To<int>(result) > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditDelete(object request)
        {
            // djbh and billtype must both be present before the bill type is read, and djbh is
            // reported first when both are missing.
            var checkData = CheckArgumentForEditDelete(request);
            if (!checkData.Item1) return GenRet.Error(checkData.Item2);

            JObject data = request as JObject;
            int vBillType = GConvert.To<int>(data.Value<int>("billtype"), 0);
            if (vBillType == 0) return EditDeleteForFSEND(request);
            else return EditDeleteForFTSND(request);
        }

        private object EditDeleteForFSEND(dynamic request)
        {
            // The delete result is held as object and converted, so any positive count reports
            // success.
            object vResult = new FSENDService().EditDelete(request);

            if (GConvert.To<int>(vResult) > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        private object EditDeleteForFTSND(dynamic request)
        {
            object vResult = new FTSNDService().EditDelete(request);

            if (GConvert.To<int>(vResult) > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }


        /// <summary>
        /// 结算
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditJS(dynamic request)
        {
            // request is dynamic, so this call binds at run time and needs a JObject for the typed
            // check to be chosen; djbh, ckdm, gentype, username and billtype must all be
            // non-empty.
            var data = CheckArgumentForEditJS(request);
            if (!data.Item1) return GenRet.Error(data.Item2);

            JObject vobj = request as JObject;
            int vBillType = GConvert.To<int>(vobj.Value<int>("billtype"), 0);
            if (vBillType == 0) return EditJSForFSEND(request);
            else return EditJSForFTSND(request);
        }

        private object EditJSForFSEND(dynamic request)
        {
            // The settlement result is returned without wrapping, so the service decides the shape
            // of the reply.
            var result = new FSENDService().EditJS(request);
            return result;
        }

        private object EditJSForFTSND(dynamic request)
        {
            var result = new FTSNDService().EditJS(request);
            return result;
        }


        /// <summary>
        /// 通知单单据明细汇总 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            // The goods summary uses the same billtype split as GetDetails and also passes the
            // whole request on unchecked.
            int vBillType = GConvert.To<int>(request["billtype"], 0);

            if (vBillType == 0) return GetDetailsByGoodsForFSEND(request);
            else return GetDetailsByGoodsForFTSND(request);
        }

        private object GetDetailsByGoodsForFSEND(RequestWrapper request)
        {
            var result = new FSENDService().GetDetailsByGoods(request);
            return GenRet.Success("采购通知单商品汇总明细", result);
        }

        private object GetDetailsByGoodsForFTSND(RequestWrapper request)
        {
            var result = new FTSNDService().GetDetailsByGoods(request);
            return GenRet.Success("采购退货申请单商品汇总明细", result);
        }
        

        /// <summary>
        /// Edit参数检查
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForEditJS(JObject data)
        {
            // Each value is read as a string, so a numeric billtype such as 1 still passes the
            // empty check. The first empty parameter, in the order below, is the one reported.
            string djbId = data.Value<string>("djbh");
            string ckdm = data.Value<string>("ckdm");
            string gentype = data.Value<string>("gentype");
            string username = data.Value<string>("username");
            string vBillType = data.Value<string>("billtype");

            if (string.IsNullOrEmpty(djbId)) return Tuple.Create<bool, string>(false, "对不起,缺少参数djbh");
            else if (string.IsNullOrEmpty(ckdm)) return Tuple.Create<bool, string>(false, "对不起,缺少参数ckdm");
            else if (string.IsNullOrEmpty(gentype)) return Tuple.Create<bool, string>(false, "对不起,缺少参数gentype");
            else if (string.IsNullOrEmpty(username)) return Tuple.Create<bool, string>(false, "对不起,缺少参数username");
            else if (string.IsNullOrEmpty(vBillType)) return Tuple.Create<bool, string>(false, "对不起,缺少参数billType");

            return Tuple.Create<bool, string>(true, "");
        }

        /// <summary>
        /// 参数检查
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            // Only presence is tested here, so a value such as billstatus=abc passes and is
            // converted later by GConvert.
            string vRq = request["rq"];
            string vBillType = request["billtype"];
            string vBillStatus = request["billstatus"];
            string vAllChannels = request["allchannels"];
            string vStocksBrowse = request["stocksbrowse"];
            string vUsercode = request["usercode"];

            if (string.IsNullOrEmpty(vRq)) return Tuple.Create<bool, string>(false, "对不起,缺少参数rq");
            else if (string.IsNullOrEmpty(vBillType)) return Tuple.Create<bool, string>(false, "对不起,缺少参数biltype");
            else if (string.IsNullOrEmpty(vBillStatus)) return Tuple.Create<bool, string>(false, "对不起,缺少参数billstatus");
            else if (string.IsNullOrEmpty(vAllChannels)) return Tuple.Create<bool, string>(false, "对不起,缺少参数allchannels");
            else if (string.IsNullOrEmpty(vStocksBrowse)) return Tuple.Create<bool, string>(false, "对不起,缺少参数stocksbrowse");
            else if (string.IsNullOrEmpty(vUsercode)) return Tuple.Create<bool, string>(false, "对不起,缺少参数usercode");

            return Tuple.Create<bool, string>(true, "");
        }


        /// <summary>
        /// 删除参数检查
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            // Only djbh and billtype are required for a delete; any other field is left to the
            // service.
            JObject data = request as JObject;
            string djbId = data.Value<string>("djbh");
            string vBillType = data.Value<string>("billtype");

            if (string.IsNullOrEmpty(djbId)) return Tuple.Create<bool, string>(false, "对不起,缺少参数djbh");
            else if (string.IsNullOrEmpty(vBillType)) return Tuple.Create<bool, string>(false, "对不起,缺少参数billType");

            return Tuple.Create<bool, string>(true, "");
        }


        /// <summary>
        /// SQL字符串转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Each single quote is doubled so a value stays inside its quoted SQL literal, for
            // example O'Brien becomes O''Brien; null is returned as null, which string.Format
            // renders as empty text.
            return value == null ? null : value.Replace("'", "''");
        }


    }
}
