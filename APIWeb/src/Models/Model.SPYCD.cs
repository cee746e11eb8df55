/*
 * Plain data model for one record keyed by DJBH. It inherits from ModelBase, and
 * PrimaryKeyAttribute marks DJBH as its key. The class holds only auto-properties and has no logic
 * of its own.
 */
using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// 商品预存单
    /// </summary>
    public class SPYCD:ModelBase
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [PrimaryKeyAttribute]
        public string	DJBH	{get;set;}
        /// <summary>
        /// 业务日期
        /// </summary>
        public System.DateTime	RQ	{get;set;}

        public string	QDDM	{get;set;}

        public string	DM1	{get;set;}

        public string	DM2	{get;set;}

        public string	BYZD1 {get;set;}

        /// <summary>
        /// Unlike SL, JE and BZJE, this decimal is not nullable, so an unset value reads as 0
        /// rather than null.
        /// </summary>
        public decimal	BYZD12 {get;set;}

        public string	YGDM	{get;set;}

        public string	FPLX	{get;set;}

        public string	DM4	{get;set;}

        public string	LXDJ	{get;set;}

        public string	BYZD3	{get;set;}

        public decimal? SL {get;set;}

        public decimal? JE {get;set;}

        public decimal? BZJE	{get;set;}

        public string	YS	{get;set;}

        /// <summary>
        /// Nullable, so an unset value stays null instead of DateTime.MinValue, as do SHRQ, RQ_4
        /// and RQ_3.
        /// </summary>
        public DateTime? YSRQ {get;set;}

        public string	YSR	{get;set;}

        public string	SH	{get;set;}

        public DateTime? SHRQ {get;set;}

        public string	SHR	{get;set;}

        public string	ZDR	{get;set;}

        public DateTime? RQ_4 {get;set;}

        public string	BYZD4	{get;set;}

        public DateTime? RQ_3 {get;set;}

        public string	BZ	{get;set;}

    }
}
