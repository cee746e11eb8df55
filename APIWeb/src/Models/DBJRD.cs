/*
 * DBJRD is a model of one DBJRD header row, derived from ModelBase, keyed by DJBH through the
 * [PrimaryKey] attribute. DBJRDService reads and writes these columns. The nullable properties can
 * hold NULL column values. RQ and BYZD12 cannot, because they are non-nullable value types.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using System;

    public class DBJRD : ModelBase
    {
        /// <summary>
        /// DBJRDService looks up, deletes and prints records by DJBH. For new records,
        /// OnBeforEditMaster fills it from GetNewKey.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM3 { get; set; }
        public string DM1 { get; set; }
        public string BYZD7 { get; set; }
        public string DM3_1 { get; set; }
        public string DM2 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
        public decimal? SCQK { get; set; }
        public DateTime? YXRQ { get; set; }
        public string LL { get; set; }
        public string FPLX { get; set; }
        public string ZSR { get; set; }
        public string LLR { get; set; }
        public string BYZD6 { get; set; }
        /// <summary>
        /// EditPrint adds its "count" value to this column for the matching DJBH.
        /// </summary>
        public decimal? BYZD9 { get; set; }
        public string JZ { get; set; }
        public DateTime? JZRQ { get; set; }
        public string JZR { get; set; }
        public string JS { get; set; }
        public DateTime? JSRQ { get; set; }
        public string JSR { get; set; }
        public string SP { get; set; }
        public DateTime? SPRQ { get; set; }
        public string SPR { get; set; }
        public string ZDR { get; set; }
        public DateTime? RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        public string BZ { get; set; }
    }
}
