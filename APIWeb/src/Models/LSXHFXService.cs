/*
 * Sums quantity and amount from two stock-movement views, keeping only DJXZ 6, 7 and XP, joined to
 * KeHu on the store code. The sum can be narrowed by the customer's QDDM and by a date window
 * chosen by dateType.
 */
using Bralalia.Data;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace API.Web.Models
{
	public class LSXHFXService : ServiceBase<ModelBase>
	{

		public new dynamic GetTotalByDate(RequestWrapper request, int dateType)
		{
			string sql = @"(SELECT CKDM,RQ,SL,JE FROM dbo.VW_CKJXCMX_XP WHERE DJXZ IN ('6', '7', 'XP')
                           UNION ALL
                           SELECT CKDM,RQ,SL,JE FROM dbo.VW_DLCKJXCMX WHERE DJXZ IN ('6', '7', 'XP')
                          ) AS LSD 
                          INNER JOIN dbo.KeHu ON LSD.CKDM = KeHu.KHDM";

			ParamQuery pq = ParamQuery.Instance().Select("SUM(SL) AS Quantity,SUM(JE) AS Money").From(sql);

			// The channel filter is added only when the request carries qddm.
			if (!request["qddm"].IsNull()) pq.AndWhere("KeHu.QDDM", request["qddm"]);

			if (dateType == 0)
			{
				pq.AndWhere("RQ", GDateTime.GetDate());
			}
			else if (dateType == 1)
			{
				pq.AndWhere("RQ", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
			}
			else if (dateType == 2)
			{
				// A 7-day window: from today minus 6 through today, inclusive at both ends because
				// of "between". dateType 3 works the same way over 30 days, and any other value
				// takes the range from request["rq"].
				pq.AndWhere("RQ", DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"), cp => $"({cp.Column} between '{cp.Value}' and '{((object[])cp.Extend)[0]}')", GDateTime.GetDate());
			}
			else if (dateType == 3)
			{
				pq.AndWhere("RQ", DateTime.Now.AddDays(-29).ToString("yyyy-MM-dd"), cp => $"({cp.Column} between '{cp.Value}' and '{((object[])cp.Extend)[0]}')", GDateTime.GetDate());
			}
			else
			{
				pq.AndWhere("RQ", request["rq"], Cp.DateRange);
			}


			var data = GetDynamic(pq);
			return data;
		}
	}
}
