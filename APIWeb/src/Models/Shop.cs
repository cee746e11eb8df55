/*
 * ShopService.GetByCode loads one KEHU row by KHDM into a Shop, renaming columns through aliases
 * and filling KWCode and KWName with constants.
 */
using Bralalia.Core;

namespace API.Web.Models
{ 
    #region 服务类

    public class ShopService : ServiceBase<Shop>
	{
		public Shop GetByCode(string shopCode)
		{
			// JGSDValue is not in the select list. ShopCode, ShopName and CKDM come from the KHDM,
			// KHMC and MRCK aliases.
			var query = ParamQuery.Instance()
				.Select("QYDM,QDDM,KHDM AS ShopCode,KHMC AS ShopName,MRCK AS CKDM,'000' as KWCode,'未定义' as KWName,JGSD,ZK")
				.From("KEHU")
				.AndWhere("KHDM", shopCode);
			return this.GetModel(query);
		}
    }

    #endregion 服务类

    #region 模型类

    public class Shop : ModelBase
	{
		public string QYDM { get; set; }
		public string QDDM { get; set; }
		public string ShopCode { get; set; }
		public string ShopName { get; set; }
		public string CKDM { get; set; }
		public string KWCode { get; set; }
		public string KWName { get; set; }
		public string JGSD { get; set; }
		public int JGSDValue { get; set; }
		public decimal ZK { get; set; }
	}
	#endregion 模型类
}
