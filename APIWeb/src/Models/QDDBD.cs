/*
 * Holds one record as plain auto-properties with no logic of its own, derives from ModelBase, and
 * marks DJBH as the primary key through the Bralalia.Core attribute.
 */
namespace API.Web.Models
{
    using System;
    using Bralalia.Core;
    
public class QDDBD: ModelBase
{
    /// <summary>
    /// The key is a string, so on a new instance DJBH is null until it is set.
    /// </summary>
    [PrimaryKey]
    public string DJBH { get; set; }
    /// <summary>
    /// RQ is a non-nullable DateTime, so a new instance holds DateTime.MinValue until it is set.
    /// </summary>
    public System.DateTime RQ { get; set; }
    public string QDDM { get; set; }
    public string DM3 { get; set; }
    public string DM1 { get; set; }
    public string BYZD7 { get; set; }
    public string DM3_1 { get; set; }
    public string DM2 { get; set; }
    public string BYZD1 { get; set; }
    public string BYZD5 { get; set; }
    /// <summary>
    /// Unlike the other decimal amounts, BYZD12 is non-nullable and starts at 0, so an unset value
    /// cannot be told apart from zero.
    /// </summary>
    public decimal BYZD12 { get; set; }
    public string YGDM { get; set; }
    public string DM4 { get; set; }
    /// <summary>
    /// This and the following nullable decimals start as null, which keeps no value distinct from
    /// 0.
    /// </summary>
    public Nullable<decimal> SL { get; set; }
    public Nullable<decimal> JE { get; set; }
    public Nullable<decimal> BZJE { get; set; }
    public Nullable<decimal> JE_2 { get; set; }
    public Nullable<decimal> FYJE { get; set; }
    public Nullable<decimal> ZRJE { get; set; }
    public Nullable<decimal> HXJE { get; set; }
    public Nullable<decimal> YSJE { get; set; }
    public Nullable<decimal> SSJE { get; set; }
    public string OutTradeID { get; set; }
    public string LL { get; set; }
    public string FPLX { get; set; }
    public string ZSR { get; set; }
    public string LLR { get; set; }
    public string BYZD6 { get; set; }
    public Nullable<decimal> BYZD9 { get; set; }
    public string YS { get; set; }
    /// <summary>
    /// YSRQ, SHRQ, RQ_4 and RQ_3 stay null when unset, unlike RQ.
    /// </summary>
    public Nullable<System.DateTime> YSRQ { get; set; }
    public string YSR { get; set; }
    public string SH { get; set; }
    public Nullable<System.DateTime> SHRQ { get; set; }
    public string SHR { get; set; }
    public string ZDR { get; set; }
    public Nullable<System.DateTime> RQ_4 { get; set; }
    public string BYZD4 { get; set; }
    public Nullable<System.DateTime> RQ_3 { get; set; }
    public string BZ { get; set; }
    public string SKBZ { get; set; }
}
}
