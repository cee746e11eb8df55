/*
 * Declares the GHSLB model, with strings LBDM, LBMC and vMemo plus an int XTMR, and a service that
 * uses only ServiceBase behavior.
 */
using Bralalia.Core;
using Bralalia.Data;
using System.Data.SqlClient;

namespace API.Web.Models
{
     public class GHSLBService : ServiceBase<GHSLB>
     {
     }
     public class GHSLB : ModelBase
     {
         public string LBDM { get; set; }
         public string LBMC { get; set; }
         public int XTMR { get; set; }
         public string vMemo { get; set; }
     }
}
