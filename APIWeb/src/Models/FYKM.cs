/*
 * Pairs a model holding KMDM and KMMC with a service that adds nothing to ServiceBase.
 */
using Bralalia.Core;
using Bralalia.Data;
using System.Data.SqlClient;

namespace API.Web.Models
{
     public class FYKMService : ServiceBase<FYKM>
     {
     }
     public class FYKM : ModelBase
     {
         public string KMDM { get; set; }
         public string KMMC { get; set; }
     }
}
