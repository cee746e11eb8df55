/*
 * Both GetLJFHS overloads sum SL from VW_CKJXCMX rows with DJXZ '0' whose warehouse belongs to the
 * request's qddm through CANGKU, for one product and optionally one warehouse and qr; the second
 * also filters on GG1DM.
 */
using System.Linq;
using Bralalia.Core;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using Bralalia.Data;

namespace API.Web.Models
{
    public class SPKCHZTJService : ServiceBase<SPKCHZTJ>
    {
        public object GetLJFHS(RequestWrapper request, string spdm,string ckdm)
        {
            #region SQL规范
            // NULLIF turns an empty ckdm or qr into NULL and ISNULL then compares the column with
            // itself, so an empty value drops that filter, though rows whose column is NULL still
            // fail the equality.
            string strSQL = @"select SUM(SL) AS LJFHS from VW_CKJXCMX  A WITH (NOLOCK) INNER JOIN CANGKU on A.CKDM = CANGKU.CKDM WHERE CANGKU.QDDM =@0 AND A.CKDM = ISNULL(NULLIF(@1,''),A.CKDM)
                        AND A.QR = ISNULL(NULLIF(@2,''),A.QR) AND A.SPDM = @3 AND A.DJXZ = '0'";

            #endregion

            dynamic total_ljfhs = db.Sql(strSQL, request["qddm"], ckdm, request["qr"], spdm).QuerySingle<decimal>();

            return total_ljfhs;
        }

        public object GetLJFHS(RequestWrapper request, string spdm, string ckdm,string gg1dm)
        {
            #region SQL规范
            string strSQL = @"select SUM(SL) AS LJFHS from VW_CKJXCMX  A WITH (NOLOCK) INNER JOIN CANGKU on A.CKDM = CANGKU.CKDM WHERE CANGKU.QDDM =@0 AND A.CKDM = ISNULL(NULLIF(@1,''),A.CKDM)
                        AND A.QR = ISNULL(NULLIF(@2,''),A.QR) AND A.SPDM = @3 AND A.DJXZ = '0' AND A.GG1DM = @4";

            #endregion

            // gg1dm has no NULLIF guard, so an empty value matches only rows whose GG1DM is empty.
            dynamic total_ljfhs = db.Sql(strSQL, request["qddm"], ckdm, request["qr"], spdm, gg1dm).QuerySingle<decimal>();

            return total_ljfhs;
        }
    }
}
