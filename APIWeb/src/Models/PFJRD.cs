using System;
using Bralalia.Core;
using Bralalia.Data;

namespace API.Web.Models
{
    /// <summary>
    /// Maps one wholesale document row; DJBH is the primary key, so each document number occurs
    /// once. Each property's doc comment gives its column type and size, and values sent to the
    /// database are expected to fit them. For example, a JE amount holds two decimal places, so
    /// 12.345 cannot be stored exactly, while SL quantities keep four and SCQK keeps nine. RQ and
    /// BYZD12 are non-nullable, so a row missing either reads as DateTime.MinValue or zero rather
    /// than null. That makes an unset date indistinguishable from a real one unless callers check
    /// for it. The other numeric and date fields are nullable and can stay empty. The triples
    /// JZ/JZRQ/JZR, JS/JSRQ/JSR and SP/SPRQ/SPR each pair a status with its date and the staff
    /// member who set it. When one of them changes, the other two are normally updated with it. BZ
    /// is the widest text field at 255 characters; SKBZ is limited to 8.
    /// </summary>
    public class PFJRD : Bralalia.Core.ModelBase
    {

        /// <summary>
        /// DJBH[NVARCHAR(30)]
        /// </summary>
        [Bralalia.Core.PrimaryKeyAttribute()]
        public string DJBH { get; set; }

        /// <summary>
        /// RQ[DATE]
        /// </summary>
        public DateTime RQ { get; set; }

        /// <summary>
        /// QDDM[NVARCHAR(30)]
        /// </summary>
        public string QDDM { get; set; }

        /// <summary>
        /// DM1[NVARCHAR(30)]
        /// </summary>
        public string DM1 { get; set; }

        /// <summary>
        /// DM2[NVARCHAR(30)]
        /// </summary>
        public string DM2 { get; set; }

        /// <summary>
        /// BYZD1[NVARCHAR(12)]
        /// </summary>
        public string BYZD1 { get; set; }

        /// <summary>
        /// BYZD12[NUMERIC(18,5)]
        /// </summary>
        public decimal BYZD12 { get; set; }

        /// <summary>
        /// YGDM[NVARCHAR(30)]
        /// </summary>
        public string YGDM { get; set; }

        /// <summary>
        /// DM4[NVARCHAR(15)]
        /// </summary>
        public string DM4 { get; set; }

        /// <summary>
        /// BYZD5[NVARCHAR(12)]
        /// </summary>
        public string BYZD5 { get; set; }

        /// <summary>
        /// SL[NUMERIC(18,4)]
        /// </summary>
        public decimal? SL { get; set; }

        /// <summary>
        /// SL_1[NUMERIC(18,4)]
        /// </summary>
        public decimal? SL_1 { get; set; }

        /// <summary>
        /// SL_2[NUMERIC(18,4)]
        /// </summary>
        public decimal? SL_2 { get; set; }

        /// <summary>
        /// SL_3[NUMERIC(18,4)]
        /// </summary>
        public decimal? SL_3 { get; set; }

        /// <summary>
        /// JE[NUMERIC(18,2)]
        /// </summary>
        public decimal? JE { get; set; }

        /// <summary>
        /// JE_1[NUMERIC(18,2)]
        /// </summary>
        public decimal? JE_1 { get; set; }

        /// <summary>
        /// BZJE[MONEY]
        /// </summary>
        public decimal? BZJE { get; set; }

        /// <summary>
        /// YXRQ[DATE]
        /// </summary>
        public DateTime? YXRQ { get; set; }

        /// <summary>
        /// LL[NVARCHAR(12)]
        /// </summary>
        public string LL { get; set; }

        /// <summary>
        /// FPLX[NVARCHAR(30)]
        /// </summary>
        public string FPLX { get; set; }

        /// <summary>
        /// SCQK[NUMERIC(18,9)]
        /// </summary>
        public decimal? SCQK { get; set; }

        /// <summary>
        /// JE_2[NUMERIC(18,4)]
        /// </summary>
        public decimal? JE_2 { get; set; }

        /// <summary>
        /// DJB[NUMERIC(18,4)]
        /// </summary>
        public decimal? DJB { get; set; }

        /// <summary>
        /// JE_3[NUMERIC(18,4)]
        /// </summary>
        public decimal? JE_3 { get; set; }

        /// <summary>
        /// ZSR[NVARCHAR(30)]
        /// </summary>
        public string ZSR { get; set; }

        /// <summary>
        /// LLR[NVARCHAR(30)]
        /// </summary>
        public string LLR { get; set; }

        /// <summary>
        /// FYJE[NUMERIC(18,4)]
        /// </summary>
        public decimal? FYJE { get; set; }

        /// <summary>
        /// ZRJE[NUMERIC(18,4)]
        /// </summary>
        public decimal? ZRJE { get; set; }

        /// <summary>
        /// YSJE[NUMERIC(18,4)]
        /// </summary>
        public decimal? YSJE { get; set; }

        /// <summary>
        /// SSJE[NUMERIC(18,5)]
        /// </summary>
        public decimal? SSJE { get; set; }

        /// <summary>
        /// JZ[NVARCHAR(30)]
        /// </summary>
        public string JZ { get; set; }

        /// <summary>
        /// JZRQ[DATE]
        /// </summary>
        public DateTime? JZRQ { get; set; }

        /// <summary>
        /// JZR[NVARCHAR(30)]
        /// </summary>
        public string JZR { get; set; }

        /// <summary>
        /// JS[NVARCHAR(30)]
        /// </summary>
        public string JS { get; set; }

        /// <summary>
        /// JSRQ[DATE]
        /// </summary>
        public DateTime? JSRQ { get; set; }

        /// <summary>
        /// JSR[NVARCHAR(30)]
        /// </summary>
        public string JSR { get; set; }

        /// <summary>
        /// SP[NVARCHAR(30)]
        /// </summary>
        public string SP { get; set; }

        /// <summary>
        /// SPRQ[DATE]
        /// </summary>
        public DateTime? SPRQ { get; set; }

        /// <summary>
        /// SPR[NVARCHAR(30)]
        /// </summary>
        public string SPR { get; set; }

        /// <summary>
        /// ZDR[NVARCHAR(30)]
        /// </summary>
        public string ZDR { get; set; }

        /// <summary>
        /// RQ_4[DATE]
        /// </summary>
        public DateTime? RQ_4 { get; set; }

        /// <summary>
        /// BYZD4[NVARCHAR(30)]
        /// </summary>
        public string BYZD4 { get; set; }

        /// <summary>
        /// RQ_3[DATE]
        /// </summary>
        public DateTime? RQ_3 { get; set; }

        /// <summary>
        /// BZ[NVARCHAR(255)]
        /// </summary>
        public string BZ { get; set; }

        /// <summary>
        /// SKBZ[NVARCHAR(8)]
        /// </summary>
        public string SKBZ { get; set; }

    }
}
