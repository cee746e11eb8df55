/*
 * Builds a user's permission flags by asking whether any role assigned to that user grants a given
 * function code. SetPricePrivilege and SetUserRight fill an ExpandoObject with one GetByUserCode
 * result per fixed code, and usePFXHD picks between two code sets for some entries. GetReportRight
 * instead fetches every matching report code in one query and appends them to a list the caller
 * passes in. All queries go through the inherited db and link SM_RoleFuncs to SM_Authority by role
 * code.
 */
using Bralalia.Core;
using Bralalia.Data;
using System.Collections.Generic;


namespace API.Web.Models
{
    [Module("Sys")]
    public class RoleFuncsService : ServiceBase<RoleFuncs>
    {
        public dynamic SetPricePrivilege(string userCode, int usePFXHD)
        {
            // Properties are added at runtime, so callers read them by name; reading a name that
            // was never set throws a runtime binder error rather than failing at compile time.
            dynamic right = new System.Dynamic.ExpandoObject();

            right.BrowseMoneyForSPJHD = GetByUserCode(userCode, "8030300308");
            right.EditMoneyForSPJHD = GetByUserCode(userCode, "8030300309");

            // Only zero selects the first code pair; any other value, negatives included, selects
            // the second.
            if (usePFXHD == 0)
            {
                right.BrowseMoneyForPFXHD = GetByUserCode(userCode, "8100600607");
                right.EditMoneyForPFXHD = GetByUserCode(userCode, "8100600608");
            }
            else
            {
                right.BrowseMoneyForPFXHD = GetByUserCode(userCode, "8050200308");
                right.EditMoneyForPFXHD = GetByUserCode(userCode, "8050200309");
            }
            right.BrowseMoneyForFSEND = GetByUserCode(userCode, "8050200210");
            right.EditMoneyForFSEND = GetByUserCode(userCode, "8050200211");

            right.BrowseMoneyForSPYCD = GetByUserCode(userCode, "8100200307");
            right.EditMoneyForSPYCD = GetByUserCode(userCode, "8100200308");

            right.BrowseMoneyForJHTJReport = GetByUserCode(userCode, "803050020303");
            right.BrowseMoneyForPFTJReport = GetByUserCode(userCode, "805040020303");
            right.BrowseMoneyForPHTJReport = GetByUserCode(userCode, "806040020303");

            return right;
        }

        public dynamic SetUserRight(string userCode, int usePFXHD)
        {
            dynamic right = new System.Dynamic.ExpandoObject();

            //商品资料
            right.GoodsBrowse = GetByUserCode(userCode, "8020200307");
            right.GoodsEdit = GetByUserCode(userCode, "802020030702");
            right.GoodsDelete = GetByUserCode(userCode, "802020030703");
            right.GoodsPrice = GetByUserCode(userCode, "802020030706");

            //客户资料
            right.CustomerBrowse = GetByUserCode(userCode, "8020200207");
            right.CustomerEdit = GetByUserCode(userCode, "802020020701");

            //计算方式
            var checkCode = 0;
            // The same usePFXHD rule as in SetPricePrivilege applies; the initial 0 is always
            // overwritten by one branch.
            if (usePFXHD == 0)
            {
                checkCode = GetByUserCode(userCode, "8100600604");
            }
            else
            {
                checkCode = GetByUserCode(userCode, "8050200304");
            }

            right.JSForPF = checkCode;


            //进货单--订单
            right.OutForQDDBD = GetByUserCode(userCode, "8040200304");
            right.InForQDDBD = GetByUserCode(userCode, "8040200311");

            //进货单--退货单
            right.OutForQDTHD = GetByUserCode(userCode, "8040300311");
            right.InForQDTHD = GetByUserCode(userCode, "8040300304");

            //往来账
            right.WLZForSupplier = GetByUserCode(userCode, "8110400305");


            //成本
            right.JZForYCJRD = GetByUserCode(userCode, "8100200104"); //原材进入单


            //批发销货单
            right.KDForPFXHD = GetByUserCode(userCode, "8050200301");
            right.KDForPFTZD = GetByUserCode(userCode, "8050200201");
            right.KDForPFDD = GetByUserCode(userCode, "8050200101");
            return right;
        }

        /// <summary>
        /// The query yields a single row holding 1 only when some role linked to the user in
        /// SM_Authority lists vFuncID, and no row otherwise; the int returned for the no-row case
        /// comes from QuerySingle.
        /// </summary>
        private int GetByUserCode(string userCode, string vFuncID)
        {
            var sql = @"SELECT TOP 1 1 FROM SM_RoleFuncs WHERE EXISTS(SELECT TOP 1 1 FROM SM_Authority WHERE SM_Authority.vRoleCode = dbo.SM_RoleFuncs.vRoleCode AND dbo.SM_Authority.vUserCode =@0) AND vFuncID = @1";

            // Arguments bind by position: userCode to @0 and vFuncID to @1.
            var result = db.Sql(sql, userCode, vFuncID).QuerySingle<int>();

            return result;
        }

        public void GetReportRight(List<Function> functions, string userCode)
        {
            // DISTINCT keeps a code granted through several roles from appearing twice, and the IN
            // list limits the result to these report codes.
            var sql = @"SELECT distinct vFuncID AS FuncCode FROM SM_RoleFuncs WHERE EXISTS(SELECT TOP 1 1 FROM SM_Authority WHERE SM_Authority.vRoleCode = dbo.SM_RoleFuncs.vRoleCode AND dbo.SM_Authority.vUserCode = @0) 
                        AND vFuncID IN ('8110500305','8110400305', '8110500308','8030500203','8050400203','8060400203','8100500206','8080300403','8100500405','8050400411','8030500301','8050400301')";

            var reportFunc = db.Sql(sql, userCode).QueryMany<Function>();

            // A null result leaves functions unchanged; an empty result also adds nothing.
            if (reportFunc == null) return;

            // Codes are appended without checking what functions already holds, so calling twice
            // with the same list adds each code twice.
            foreach (var func in reportFunc)
            {
                functions.Add(func);
            }
        }
    }
}
