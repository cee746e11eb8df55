/*
 * Holds two string fields, SXDM and SXMC, on top of ModelBase.
 */
using Bralalia.Core;
namespace API.Web.Models
{
    public class FJSX1 : ModelBase
    {
        public string SXDM { get; set; }
        public string SXMC { set; get; }

    }
}
