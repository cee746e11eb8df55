/*
 * Resolves a barcode to goods, color and size codes by trying three sources in turn: the
 * WangPu_BarCodeRecord table of earlier lookups, the active rows of the TM rule table run one by
 * one through the Pro_GetInvINfoFromInvBar procedure, and the TMDZB mapping table. Each lookup
 * yields a dynamic object whose Result is 0 on a match and -1 otherwise, with GoodsCode, ColorCode
 * and SizeCode defaulting to empty strings. Only a TMDZB match is written back to
 * WangPu_BarCodeRecord; matches found through the TM rules are returned without being stored. All
 * SQL runs through db.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;

namespace API.Web.Models
{
    public class TMService : ServiceBase<TM>
    {
        /// <summary>
        /// Returns the first lookup whose Result converts to 0. If all three fail, the caller gets
        /// the TMDZB miss object, with Result -1 and empty codes.
        /// </summary>
        public dynamic BarCodeDiscern(string barCode)
        {
            dynamic iReturnInfo = GetBarCodeFromRecord(barCode);
            if (GConvert.To<int>(iReturnInfo.Result) == 0)
                return iReturnInfo;

            iReturnInfo = FindTM(barCode);
            if (GConvert.To<int>(iReturnInfo.Result) == 0)
                return iReturnInfo;

            iReturnInfo = FindTMDZB(barCode);
            // A TMDZB miss is returned as is, so nothing is written to the record table.
            if (GConvert.To<int>(iReturnInfo.Result) != 0)
                return iReturnInfo;
            else
            {
                // Storing this match lets later calls for the same barcode end at the first
                // lookup. The row count returned by SaveBarCodeRecord is ignored.
                SaveBarCodeRecord(barCode, iReturnInfo.GoodsCode, iReturnInfo.ColorCode, iReturnInfo.SizeCode);
                return iReturnInfo;
            }
        }

        private int SaveBarCodeRecord(string barCode, string goodsCode, string colorCode, string sizeCode)
        {
            // Checks the record table again before inserting. If the barcode is already there it
            // returns 1 without writing; otherwise it returns the row count from the insert.
            dynamic iReturnInfo = GetBarCodeFromRecord(barCode);
            if (GConvert.To<int>(iReturnInfo.Result) == 0)
                return 1;

            string sql = "Insert Into WangPu_BarCodeRecord(BarCode,GoodsCode,ColorCode,SizeCode) Values(@0,@1,@2,@3)";
            int iCount = db.Sql(sql, barCode, goodsCode, colorCode, sizeCode).Execute();
            return iCount;
        }

        private dynamic GetBarCodeFromRecord(string barCode)
        {
            // These defaults give a miss the same members as a hit, so callers can read Result and
            // the codes either way.
            dynamic result = new System.Dynamic.ExpandoObject();
            result.Result = -1;
            result.GoodsCode = "";
            result.ColorCode = "";
            result.SizeCode = "";
            // The literal 0 aliased as Result gives a found row the same success marker the
            // callers test for.
            string sql = "select 0 AS Result,GoodsCode,ColorCode,SizeCode from WangPu_BarCodeRecord where BarCode = @0";
            dynamic iReturnInfo = db.Sql(sql, barCode).QuerySingle<dynamic>();
            // When no row is found the query result is null, and the -1 default is kept.
            if (iReturnInfo != null)
                result = iReturnInfo;
            return result;
        }

        private dynamic FindTMDZB(string barCode)
        {
            dynamic result = new System.Dynamic.ExpandoObject();
            result.Result = -1;
            result.GoodsCode = "";
            result.ColorCode = "";
            result.SizeCode = "";
            // The joins also require the goods code to exist in SHANGPIN and the color and size
            // codes to exist for that goods code in SPGG1 and SPGG2. A TMDZB row that lacks any of
            // these is treated as a miss.
            string sql = @"SELECT  0 AS Result, TMDZB.SPDM AS GoodsCode, TMDZB.GG1DM AS ColorCode, TMDZB.GG2DM  AS SizeCode FROM TMDZB,SHANGPIN,SPGG1,SPGG2 
                        WHERE TMDZB.SPTM = @0 
                              AND TMDZB.SPDM = SHANGPIN.SPDM 
                              AND TMDZB.SPDM = SPGG1.SPDM 
                              AND TMDZB.SPDM = SPGG2.SPDM 
                              AND TMDZB.GG1DM = SPGG1.GGDM 
                              AND TMDZB.GG2DM = SPGG2.GGDM";
            dynamic iReturnInfo = db.Sql(sql, barCode).QuerySingle<dynamic>();
            if (iReturnInfo != null)
                result = iReturnInfo;
            return result;
        }

        private dynamic FindTM(string barCode)
        {
            dynamic result = new System.Dynamic.ExpandoObject();
            result.Result = -1;
            result.GoodsCode = "";
            result.ColorCode = "";
            result.SizeCode = "";
            // Rules are tried in GRADE, then TMID order, and the loop stops at the first rule that
            // matches.
            List<TM> tmList = GetTMList();
            foreach (TM tm in tmList)
            {
                dynamic iReturnInfo = FindTM(barCode, tm);
                // The procedure names its fields iReturnInfo, vInvCode, vColorCode and vSizeCode,
                // and they are copied here into the shared Result and code members.
                if (GConvert.To<int>(iReturnInfo.iReturnInfo) == 0)
                {
                    result.Result = iReturnInfo.iReturnInfo;
                    result.GoodsCode = iReturnInfo.vInvCode;
                    result.ColorCode = iReturnInfo.vColorCode;
                    result.SizeCode = iReturnInfo.vSizeCode;
                    break;
                }
            }
            return result;
        }

        private List<TM> GetTMList()
        {
            // Only rows with STATE null or 0 and PROJECT 0 are loaded. A null MODE becomes 0 and a
            // null SEPA becomes an empty string.
            string sql = @"SELECT TMID,GRADE,
                            ISNULL(TM.MODE,0) AS MODE, TM.MINLEN , TM.MAXLEN AS MAXLEN,
                            ISNULL(SEPA,'') AS SEPA, TM.LASTDEF AS LASTDEF,
                            TM.F1, TM.D1, TM.C1, TM.P1, TM.L1,
                            TM.F2, TM.D2, TM.C2, TM.P2, TM.L2,
                            TM.F3, TM.D3, TM.C3, TM.P3, TM.L3,
                            TM.F4, TM.D4, TM.C4, TM.P4, TM.L4,
                            TM.F5, TM.D5, TM.C5, TM.P5, TM.L5,
                            TM.F6, TM.D6, TM.C6, TM.P6, TM.L6 
                            FROM TM WHERE ISNULL(STATE,'0') = 0 AND PROJECT = 0 
                            ORDER BY GRADE,TMID";
            List<TM> tmList = db.Sql(sql).QueryMany<TM>();
            return tmList;
        }

        private dynamic FindTM(string barCode, TM tm)
        {
            string sql = @"EXEC Pro_GetInvINfoFromInvBar @0, @1, @2, @3, @4, @5,
                                                      @6, @7, @8, @9, @10,
                                                      @11, @12, @13, @14, @15,
                                                      @16, @17, @18, @19, @20,
                                                      @21, @22, @23, @24, @25,
                                                      @26, @27, @28, @29, @30,
                                                      @31, @32, @33, @34, @35";
            // Arguments are passed by position. After barCode, MODE, MINLEN, MAXLEN, SEPA and
            // LASTDEF, each segment passes P, L, D, F, C in that order, unlike the F, D, C, P, L
            // order of the select. For example, @6 to @10 are P1, L1, D1, F1 and C1.
            dynamic iReturnInfo = db.Sql(sql, barCode,
                                    tm.MODE, tm.MINLEN,
                                    tm.MAXLEN, tm.SEPA,
                                    tm.LASTDEF,
                                    tm.P1, tm.L1, tm.D1,
                                    tm.F1, tm.C1,
                                    tm.P2, tm.L2, tm.D2,
                                    tm.F2, tm.C2,
                                    tm.P3, tm.L3, tm.D3,
                                    tm.F3, tm.C3,
                                    tm.P4, tm.L4, tm.D4,
                                    tm.F4, tm.C4,
                                    tm.P5, tm.L5, tm.D5,
                                    tm.F5, tm.C5,
                                    tm.P6, tm.L6, tm.D6,
                                    tm.F6, tm.C6).QuerySingle<dynamic>();
            return iReturnInfo;
        }
    }
}
