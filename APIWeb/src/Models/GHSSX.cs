/*
 * Declares the GHSSX model, holding strings SXDM, SXMC and BZ plus ints SXLX and XTMR, served by
 * an empty ServiceBase subclass.
 */
using Bralalia.Core;
using Bralalia.Data;
using System.Data.SqlClient;

namespace API.Web.Models
{
     public class GHSSXService : ServiceBase<GHSSX>
     {
     }
     public class GHSSX : ModelBase
     {
         public string SXDM { get; set; }
         public string SXMC { get; set; }
         public int SXLX { get; set; }
         public int XTMR { get; set; }
         public string BZ { get; set; }
     }
}
