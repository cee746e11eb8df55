/*
 * Serves customer records from the KeHu table over Web API. Get first checks four required request
 * values. It then builds a paged query from an XML settings string and narrows it by the caller's
 * channel, area and customer assignments. GetDifference returns rows whose LastChanged, cast to
 * bigint, is compared against a client-supplied timestamp. Edit passes a posted dynamic body
 * straight to KeHuService. Both query methods follow one order: load the settings into the
 * RequestWrapper, convert it to a ParamQuery, run it through KeHuService.GetDynamicListWithPaging
 * and wrap the result with GenRet.Success.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Linq;
using System.Web.Http;
using API.Web.Models;

namespace API.Web.Controllers
{
    public class KeHuApiController : ApiController
    {

        #region APIs For A18
        public object Get(RequestWrapper request)
        {
            // CheckArgumentForGet must run first, because the filters below call Replace on
            // request["usercode"]; a missing value is rejected here with the message in Item2
            // instead.
            var ret = CheckArgumentForGet(request);
            if (!ret.Item1)
                return GenRet.Error(ret.Item2, "");

            //include cDefine7 field, include TZSY field
            var setting = "<settings defaultOrderBy='KeHu.BYZD16 Desc,KeHu.KHDM Desc'>" +
                            "   <select>" +
                            "       KeHu.KHDM,KeHu.KHMC,KeHu.ZJF,KeHu.LBDM,KHLB.LBMC,KeHu.XZDM,KeHu.QDDM,QuDao.QDMC,KeHu.QYDM,QuYu.QYMC,KeHu.YGDM,YUANGONG.YGMC," +
                            "       KeHu.SJKHDM,Parent.KHMC AS SJKHMC,KeHu.BYZD5,KeHu.MRCK,KeHu.MRFHCK,KeHu.JGSD,KeHu.ZK,KeHu.JSXZ," +
                            "       KeHu.BYZD1,KeHu.BYZD2,KeHu.BYZD3,KeHu.BYZD4,KeHu.BYZD6,KeHu.BYZD7," +
                            "       KeHu.cDefine7,KeHu.YSJCKZ,KeHu.LXR,KeHu.SJ,KeHu.DZ,KeHu.DH1,KeHu.BYZD14," +
                            "       KeHu.BYZD15,KeHu.BYZD16,KeHu.TZSY,KeHu.BZ" +
                            "   </select>" +
                            "   <from>" +
                            "       KeHu " +
                            "       inner join QuDao on KeHu.QDDM = QuDao.QDDM " +
                            "       inner join KHLB on KeHu.LBDM = KHLB.LBDM " +
                            "       inner join QuYu on KeHu.QYDM = QuYu.QYDM " +
                            "       Left Join KeHu Parent on KeHu.SJKHDM = Parent.KHDM " +
                            "       left join YUANGONG on KeHu.YGDM = YUANGONG.YGDM " +
                            "   </from>" +
                            "   <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>" +
                            "       <field name='customerextend' cp='extendmullike' extend='KeHu.KHDM,KeHu.KHMC,KeHu.ZJF,KeHu.SJ'></field>" +
                            "       <field name='KeHu.ygdm' cp='equal'></field>" +
                            "       <field name='KeHu.dz' cp='like'></field>" + // adderss
                            "       <field name='KeHu.lbdm' cp='equal'></field>" +
                            "       <field name='KeHu.xzdm' cp='equal'></field>" +
                            "   </where>" +
                            "</settings>";
            // The where block sets defaultIgnoreEmpty, so a filter whose request value is empty is
            // left out of the query. The single customerextend value is compared with
            // extendmullike against the four columns in its extend attribute. Results are ordered
            // by BYZD16 and then KHDM, both descending.
            request.LoadSettingXmlString(setting);
            // ToParamQuery has to follow LoadSettingXmlString, since the query is built from the
            // loaded settings. The three filters below are then ANDed on: allchannels, allareas or
            // allcustomers equal to "0" adds an Exists subquery requiring a row for usercode in
            // UserChannels, UserAreas or UserCustomers. Any other value, such as "1", adds no
            // restriction for that dimension. Single quotes in usercode are doubled before it goes
            // inside the quoted SQL literal.
            ParamQuery pQuery = request.ToParamQuery();


            //where channels
            if (!ValidateHelper.IsNull(request["allchannels"]))
                if (request["allchannels"] == "0")
                    pQuery.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=KeHu.QDDM)", request["usercode"].Replace("'", "''"))); // support great amain of channels

            //where areas
            if (!ValidateHelper.IsNull(request["allareas"]))
                if (request["allareas"] == "0")
                    pQuery.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserAreas where UserAreas.vUserCode='{0}' and UserAreas.QYDM=KeHu.QYDM)", request["usercode"].Replace("'", "''")));

            //where customers
            if (!ValidateHelper.IsNull(request["allcustomers"]))
                if (request["allcustomers"] == "0")
                    pQuery.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode='{0}' and UserCustomers.KHDM=KeHu.KHDM)", request["usercode"].Replace("'", "''"))); // suport great amain of customers


            // The combined ParamQuery is paged and run by KeHuService. A failed argument check
            // never reaches this point; it returns GenRet.Error with the check's message instead.
            var ret2 = new KeHuService().GetDynamicListWithPaging(pQuery);
            return GenRet.Success("客户档案", ret2);
        }

        /// <summary>
        /// 客户差异下载
        /// </summary>
        /// <param name="request"></param>
        public object GetDifference(RequestWrapper request)
        {
            // Rows are ordered by LastChanged ascending, and each row carries the same value as
            // LastTimeStamp (bigint). A client can send the last one it received as lasttimestamp,
            // which is compared by greaterofnumber, to fetch later changes. Because
            // defaultIgnoreEmpty is set, an empty lasttimestamp drops the filter and returns all
            // rows. Isnull gives '' or '0' in place of NULL for the listed columns, and KHMC has
            // its single quotes removed.
            var setting = "<settings defaultOrderBy='LastChanged Asc'>" +
                                    "   <select>" +
                                    "       KHDM,Replace(KHMC,'''','') AS KHMC,ZJF,XZDM," +
                                    "       QYDM,QDDM,MRCK,YGDM,JGSD,ZK," +
                                    "       Isnull(MRFHCK,'') AS MRFHCK,Isnull(BYZD5,'') AS BYZD5,Isnull(JSXZ,'0') AS JSXZ," +
                                    "       SJ,DZ,DH1,Isnull(TZSY,'0') as TZSY," +
                                    "       SJKHDM," +
                                    "       CAST(LastChanged AS bigint) AS LastTimeStamp" +
                                    "   </select>" +
                                    "   <from>" +
                                    "       KeHu" +
                                    "   </from>" +
                                    "   <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>" +
                                    "       <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>" +
                                    "   </where>" +
                                    "</settings>";
            request.LoadSettingXmlString(setting);
            ParamQuery pQuery = request.ToParamQuery();
            var ret2 = new KeHuService().GetDynamicListWithPaging(pQuery);
            return GenRet.Success("客户差异下载", ret2);
        }
        #endregion

        #region APIs For KeHuDocument manage
        /// <summary>
        /// Takes the posted body as dynamic and returns whatever KeHuService.Edit returns, without
        /// the GenRet wrapping used by Get and GetDifference.
        /// </summary>
        [HttpPost]
        public object Edit(dynamic request)
        {
            var ret = new KeHuService().Edit(request);
            return ret;
        }
        #endregion

        #region Check Method of Arguments 检查参数
        /// <summary>
        /// Check argument of API For Get
        /// </summary>
        /// <param name="request"></param>
        public Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            // Returns (true, "") only when all four values are non-empty, so "0" counts as
            // present. Otherwise the first missing value, checked in the order allchannels,
            // allareas, allcustomers, usercode, decides the message in Item2.
            var allchannels = request["allchannels"];
            var allareas = request["allareas"];
            var allcustomers = request["allcustomers"];
            var usercode = request["usercode"];
            if (string.IsNullOrEmpty(allchannels)) { return Tuple.Create(false, "对不起,缺少参数allchannels"); }
            if (string.IsNullOrEmpty(allareas)) { return Tuple.Create(false, "对不起,缺少参数allareas"); }
            if (string.IsNullOrEmpty(allcustomers)) { return Tuple.Create(false, "对不起,缺少参数allcustomers"); }
            if (string.IsNullOrEmpty(usercode)) { return Tuple.Create(false, "对不起,缺少参数usercode"); }
            return Tuple.Create(true, "");
        }
        #endregion
    }
}
