/*
 * Declares SDTHDService, a partial ServiceBase over SDTHD with no members in this declaration,
 * together with the SDTHD row model that it works on.
 */
using System;
using Bralalia.Core;

namespace API.Web.Models
{ 
    
    #region 服务类

    public partial class SDTHDService : ServiceBase<SDTHD>
    {
    }

    #endregion 服务类

    #region 模型类

    /// <summary>
    /// A master row keyed by DJBH that shares the audit columns YS, YSRQ and YSR, as well as BYZD9,
    /// with DTSND, and adds several amount columns and OutTradeID.
    /// </summary>
    public class SDTHD : ModelBase
    {
		[PrimaryKey]
		public string DJBH { get; set; }
		public DateTime RQ { get; set; }
		public string QDDM { get; set; }
		public string DM1 { get; set; }
		public string DM2 { get; set; }
		public string BYZD1 { get; set; }
		public string BYZD5 { get; set; }
		public decimal BYZD12 { get; set; }
		public string YGDM { get; set; }
		public string DM4 { get; set; }
		/// <summary>
		/// The amount columns are nullable, so a row can hold NULL instead of zero.
		/// </summary>
		public decimal? SL { get; set; }
		public decimal? JE { get; set; }
		public decimal? BZJE { get; set; }
		public decimal? JE_2 { get; set; }
		public decimal? FYJE { get; set; }
		public decimal? ZRJE { get; set; }
		public decimal? HXJE { get; set; }
		public decimal? YSJE { get; set; }
		public decimal? BYZD8 { get; set; }
		public decimal? JE_1 { get; set; }
		public string OutTradeID { get; set; }
		public string LL { get; set; }
		public string FPLX { get; set; }
		public string ZSR { get; set; }
		public string LLR { get; set; }
		public string BYZD6 { get; set; }
		public decimal? BYZD9 { get; set; }
		public string YS { get; set; }
		public DateTime? YSRQ { get; set; }
		public string YSR { get; set; }
		public string ZDR { get; set; }
		public DateTime? RQ_4 { get; set; }
		public string BYZD4 { get; set; }
		public DateTime? RQ_3 { get; set; }
		public string BZ { get; set; }
    }
	#endregion 模型类
}
