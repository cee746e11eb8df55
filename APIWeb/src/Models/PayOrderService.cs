/*
 * Records payment orders in WangPu_PayOrder. An OutTradeID comes from GetOutTradeID, StartPay
 * inserts the row with a start time, and FinishPay later adds the TransactionID and finish time to
 * the row with that OutTradeID.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;

namespace API.Web.Models
{
    public class PayOrderService : ServiceBase<WangPu_PayOrder>
    {
		public string GetOutTradeID()
		{
			// Uses the "dateplus" rule of the base GetNewKey.
			string outTradeID = GetNewKey("OutTradeID", "dateplus");
			return outTradeID;
		}

		public int StartPay(WangPu_PayOrder payOrder)
		{
			int result = 0;
			// Logger wraps the insert under a label; result stays 0 unless the lambda runs.
			Logger("生成预支付订单", () =>
			{
				string sql = "insert into WangPu_PayOrder(OutTradeID,BillName,StartTime) values(@0,@1,@2)";
				result = db.Sql(sql, payOrder.OutTradeID, payOrder.BillName, GDateTime.GetDateTime()).Execute();
			});
			return result;
		}

		public int FinishPay(WangPu_PayOrder payOrder)
		{
			int result = 0;
			Logger("支付完成", () =>
			{
				// The match is on OutTradeID alone, so the returned count is 0 when no order was
				// started with it.
				string sql = "update WangPu_PayOrder set TransactionID = @0,FinishTime = @1 where OutTradeID = @2";
				result = db.Sql(sql, payOrder.TransactionID, GDateTime.GetDateTime(), payOrder.OutTradeID).Execute();
			});
			return result;
		}
    }

	public class WangPu_PayOrder : ModelBase
	{
		public long ID { get; set; }
		public string OutTradeID { get; set; }
		public string TransactionID { get; set; }
		public string BillName { get; set; }
		public System.DateTime? StartTime { get; set; }
		public System.DateTime? FinishTime { get; set; }
	}
}
