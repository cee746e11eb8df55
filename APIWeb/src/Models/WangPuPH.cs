using System;
using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using Bralalia.Core;
namespace API.Web.Models
{
	/// <summary>
	/// 旺铺订货表 PH(DJBH)
	/// </summary>
	public class WangPuPH : ModelBase
	{
		/// <summary>
		/// 单据编号
		/// </summary>
		[PrimaryKey]
		public string DJBH
		{
			// This is the only property marked PrimaryKey, so the document number alone identifies
			// a record; two orders sharing a number are treated as one.
			get;
			set;
		}
		/// <summary>
		/// 日期
		/// </summary>
		public DateTime RQ
		{
			// Not nullable, so an order built without a date carries DateTime.MinValue rather than
			// null; code that checks for a missing date must test that value.
			get;
			set;
		}
		/// <summary>
		/// 渠道
		/// </summary>
		public string QDDM
		{
			get;
			set;
		}
		/// <summary>
		/// 部门(店1,仓1,货位1)
		/// </summary>
		public string DM1
		{
			get;
			set;
		}
		/// <summary>
		/// 客商(店2)
		/// </summary>
		public string DM2
		{
			get;
			set;
		}
		/// <summary>
		/// 往来科目(店4)
		/// </summary>
		public string DM4
		{
			get;
			set;
		}
		/// <summary>
		/// 备用1
		/// </summary>
		public string BYZD1
		{
			get;
			set;
		}
		/// <summary>
		/// 备用5
		/// </summary>
		public string BYZD5
		{
			get;
			set;
		}
		/// <summary>
		/// 备用12
		/// </summary>
		public decimal BYZD12
		{
			// Unlike the other amount fields this is a plain decimal, so an unset value reads as 0
			// and cannot be told apart from a real zero.
			get;
			set;
		}
		/// <summary>
		/// 员工(操作员)
		/// </summary>
		public string YGDM
		{
			get;
			set;
		}
		/// <summary>
		/// 备用13
		/// </summary>
		public decimal? BYZD13
		{
			// Nullable, so null means not set, distinct from 0; callers summing it must handle
			// null explicitly.
			get;
			set;
		}
		/// <summary>
		/// 发货数量
		/// </summary>
		public decimal? FHSL
		{
			// Quantities and amounts from here on are all nullable; arithmetic across them yields
			// null if any operand is null, so totals need defaults.
			get;
			set;
		}
		/// <summary>
		/// 退货数量
		/// </summary>
		public decimal? THSL
		{
			get;
			set;
		}
		/// <summary>
		/// 数量
		/// </summary>
		public decimal? SL
		{
			get;
			set;
		}
		/// <summary>
		/// 发货金额
		/// </summary>
		public decimal? FHJE
		{
			get;
			set;
		}
		/// <summary>
		/// 退货金额
		/// </summary>
		public decimal? THJE
		{
			get;
			set;
		}
		/// <summary>
		/// 金额
		/// </summary>
		public decimal? JE
		{
			get;
			set;
		}
		/// <summary>
		/// 折让金额
		/// </summary>
		public decimal? ZRJE
		{
			get;
			set;
		}
		/// <summary>
		/// 费用金额
		/// </summary>
		public decimal? FYJE
		{
			get;
			set;
		}
		/// <summary>
		/// 核销金额
		/// </summary>
		public decimal? HXJE
		{
			get;
			set;
		}
		/// <summary>
		/// 应收金额
		/// </summary>
		public decimal? YSJE
		{
			get;
			set;
		}
		/// <summary>
		/// 实收金额
		/// </summary>
		public decimal? SSJE
		{
			get;
			set;
		}
		/// <summary>
		/// 平货单据编号
		/// </summary>
		public string PHDJBH
		{
			get;
			set;
		}
		/// <summary>
		/// 退货单据编号
		/// </summary>
		public string THDJBH
		{
			get;
			set;
		}
		/// <summary>
		/// 备用1
		/// </summary>
		public string LL
		{
			get;
			set;
		}
		/// <summary>
		/// 金额3
		/// </summary>
		public decimal? JE_3
		{
			get;
			set;
		}
		/// <summary>
		/// 转生人(验证人)
		/// </summary>
		public string ZSR
		{
			get;
			set;
		}
		/// <summary>
		/// 登记人
		/// </summary>
		public string LLR
		{
			get;
			set;
		}
		/// <summary>
		/// 金额2
		/// </summary>
		public decimal? JE_2
		{
			get;
			set;
		}
		/// <summary>
		/// 发票类型
		/// </summary>
		public string FPLX
		{
			get;
			set;
		}
		/// <summary>
		/// 制单人
		/// </summary>
		public string ZDR
		{
			get;
			set;
		}
		/// <summary>
		/// 日期4
		/// </summary>
		public DateTime? RQ_4
		{
			get;
			set;
		}
		/// <summary>
		/// 备用4
		/// </summary>
		public string BYZD4
		{
			get;
			set;
		}
		/// <summary>
		/// 日期3
		/// </summary>
		public DateTime? RQ_3
		{
			get;
			set;
		}
		/// <summary>
		/// 备用9
		/// </summary>
		public decimal? BYZD9
		{
			get;
			set;
		}
		/// <summary>
		/// 验收人
		/// </summary>
		public string YS
		{
			get;
			set;
		}
		/// <summary>
		/// 验收日期
		/// </summary>
		public DateTime? YSRQ
		{
			// Null here means the inspection date has not been recorded.
			get;
			set;
		}
		/// <summary>
		/// Kept separate from YS; both exist on the record and are set independently.
		/// </summary>
		public string YSR
		{
			get;
			set;
		}
		/// <summary>
		/// 备注
		/// </summary>
		public string BZ
		{
			get;
			set;
		}
	}
}
