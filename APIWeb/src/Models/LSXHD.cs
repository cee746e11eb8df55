/*
 * Turns one DKGZT document, chosen by the form's DJBH, into a retail sales document (LSXHD) when
 * DKGZT_FH has lines for it, and into a return document (LSTHD) when DKGZT_TH has lines for it.
 * Each branch runs the same steps in order: get a new DJBH, copy the header from DKGZT, copy the
 * detail lines, sum the details into the header, add one settlement row, run Pro_UpdateSpKc, then
 * mark the header with YS='1' and the form's YSRQ and YSR. The LSXHD class maps the columns of the
 * sales header table.
 */
using Bralalia.Data;
using System;
using System.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using System.Web;

namespace API.Web.Models
{
	public class LSXHDService : ServiceBase<LSXHD>
	{
		/// <summary>
		/// A DJBH with lines in both DKGZT_FH and DKGZT_TH gets one sales and one return document.
		/// If the return key is taken, the method returns that failure after the sales rows have
		/// already been written.
		/// </summary>
		public Tuple<bool, string> EditSettlement(EditEventArgs arg)
		{
			// The same code goes into DM1 and DM2 of the header, into DM1 of every detail line,
			// and into the last argument of Pro_UpdateSpKc.
			string DM1 = "T003";

			string sql = "SELECT COUNT(1) FROM dbo.DKGZT_FH WHERE DJBH = @0";
			int count = arg.db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
			if (count > 0) //销售
			{
				// On a duplicate key this returns (false, message) before any row for this branch
				// is written.
				Tuple<bool, string> getDkgzt = GetNewKey("007", "808", "80802002", "LSXHD");
				if (!getDkgzt.Item1) return getDkgzt;
				string newKey = getDkgzt.Item2;

				// The header starts with SL, JE, BZJE and BYZD9 at 0, which the update below fills
				// in. YDJH keeps the source DJBH, and YS='0' marks it as not yet done.
				sql = @"INSERT INTO dbo.LSXHD (DJBH,YDJH,RQ,QDDM,DM1,DM2,BYZD1,BYZD5,BYZD12,BYZD13,YGDM,SL,JE,BZJE,BYZD9,LL,SL_1,YS,ZDR,RQ_4,BZ)
			            SELECT @0 AS DJBH,DJBH AS YDJH,RQ,QDDM,@1 AS DM1, @1 AS DM2,BYZD1,BYZD5,BYZD12,1 AS BYZD13,YGDM,0 AS SL,0 AS JE,0 AS BZJE,0 AS BYZD9,1 AS LL,0 AS SL_1,'0' AS YS,ZDR,RQ_4,BZ FROM DKGZT where DJBH = @2";
				arg.db.Sql(sql, newKey, DM1, arg.form.Value<string>("DJBH")).Execute();

				// BZJE is worked out per line as SL*CKJ, for example 3 × 20 = 60, while BYZD9
				// copies JE unchanged.
				sql = @"insert into LSXHDMX (DJBH, DM1, HH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL, BYZD12, CKJ, ZK, DJ, JE,BZJE, BYZD8, BYZD9, BZ) 
                    select @0 AS DJBH, @1 AS DM1, HH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL,BYZD12, CKJ, ZK, DJ, JE,(SL*CKJ) AS BZJE, 1 AS BYZD8, JE AS BYZD9, BZ from DKGZT_FH where DJBH=@2";
				arg.db.Sql(sql, newKey, DM1, arg.form.Value<string>("DJBH")).Execute();

				// Each total is the sum over the new lines, with null counted as 0, so a document
				// with no lines gets totals of 0.
				sql = @"update LSXHD set SL=isnull((select sum(isnull(SL, 0)) from LSXHDMX where DJBH=@0), 0), 
                        JE=isnull((select sum(isnull(JE, 0)) from LSXHDMX where DJBH=@0), 0),
                        BZJE=isnull((select sum(isnull(BZJE, 0)) from LSXHDMX where DJBH=@0), 0),
                        BYZD9=isnull((select sum(isnull(BYZD9, 0)) from LSXHDMX where DJBH=@0), 0) where DJBH=@0";
				arg.db.Sql(sql, newKey).Execute();

				// Writes a single settlement row with JSFS '000' for the header's full JE. It has
				// to run after the total update, or it would copy the JE of 0.
				sql = @"insert into LSXHDJS(DJBH,DM1,MXBH,JSFS,JE,BZ) 
                        select DJBH, DM1, 1 AS MXBH, '000' AS JSFS, JE, '' AS BZ from LSXHD where DJBH=@0";
				arg.db.Sql(sql, newKey).Execute();

				sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
				// The second argument is 1 here and -1 in the return branch; the other arguments
				// name the detail table and the new document.
				arg.db.Sql(sql, 0, 1, "LSXHDMX", newKey, DM1).Execute();

				// Setting YS='1' is the last step, after the stock procedure has run.
				sql = "update LSXHD set YS='1',YSRQ=@1,YSR=@2 where DJBH=@0";
				arg.db.Sql(sql, newKey, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR")).Execute();
			}

			sql = "SELECT COUNT(1) FROM dbo.DKGZT_TH WHERE DJBH = @0";
			int count2 = arg.db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
			if (count2 > 0) //退货
			{
				// Same sequence as the sales branch, but with the LSTHD tables and function code
				// 80802003.
				Tuple<bool, string> getDkgzt = GetNewKey("007", "808", "80802003", "LSTHD");
				if (!getDkgzt.Item1) return getDkgzt;
				string newKey = getDkgzt.Item2;

				sql = @"INSERT INTO dbo.LSTHD (DJBH,YDJH,RQ,QDDM,DM1,DM2,BYZD1,BYZD5,BYZD12,BYZD13,YGDM,SL,JE,BZJE,BYZD9,LL,SL_1,YS,ZDR,RQ_4,BZ)
			            SELECT @0 AS DJBH,DJBH AS YDJH,RQ,QDDM,@1 AS DM1, @1 AS DM2,BYZD1,BYZD5,BYZD12,1 AS BYZD13,YGDM,0 AS SL,0 AS JE,0 AS BZJE,0 AS BYZD9,1 AS LL,0 AS SL_1,'0' AS YS,ZDR,RQ_4,BZ FROM DKGZT where DJBH = @2";
				arg.db.Sql(sql, newKey, DM1, arg.form.Value<string>("DJBH")).Execute();

				sql = @"insert into LSTHDMX (DJBH, DM1, HH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL, BYZD12, CKJ, ZK, DJ, JE,BZJE, BYZD8, BYZD9, BZ) 
                    select @0 AS DJBH, @1 AS DM1, HH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL,BYZD12, CKJ, ZK, DJ, JE,(SL*CKJ) AS BZJE, 1 AS BYZD8, JE AS BYZD9, BZ from DKGZT_TH where DJBH=@2";
				arg.db.Sql(sql, newKey, DM1, arg.form.Value<string>("DJBH")).Execute();

				sql = @"update LSTHD set SL=isnull((select sum(isnull(SL, 0)) from LSTHDMX where DJBH=@0), 0),
                    JE=isnull((select sum(isnull(JE, 0)) from LSTHDMX where DJBH=@0), 0),
                    BZJE=isnull((select sum(isnull(BZJE, 0)) from LSTHDMX where DJBH=@0), 0),
                    BYZD9=isnull((select sum(isnull(BYZD9, 0)) from LSTHDMX where DJBH=@0), 0) where DJBH=@0";
				arg.db.Sql(sql, newKey).Execute();

				sql = @"insert into LSTHDJS(DJBH,DM1,MXBH,JSFS,JE,BZ) 
                        select DJBH, DM1, 1 AS MXBH, '000' AS JSFS, JE, '' AS BZ from LSTHD where DJBH=@0";
				arg.db.Sql(sql, newKey).Execute();

				sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
				arg.db.Sql(sql, 0, -1, "LSTHDMX", newKey, DM1).Execute();

				sql = "update LSTHD set YS='1',YSRQ=@1,YSR=@2 where DJBH=@0";
				arg.db.Sql(sql, newKey, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR")).Execute();
			}
			// Also returns success when neither table has lines for the DJBH, in which case
			// nothing is written.
			return Tuple.Create(true, "");
		}

		/// <summary>
		/// Gets the next code from BillCodingRuleService, then looks it up in tableName; a result
		/// of 0 means the code is free. tableName is placed into the SQL text itself, and here it
		/// is only ever a literal. The lookup uses this service's own db, not arg.db.
		/// </summary>
		private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
		{
			string newKey = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
			string sql = $"select top 1 1 from {tableName} where DJBH = @0";
			int count = db.Sql(sql, newKey).QuerySingle<int>();
			if (count == 0) return Tuple.Create (true,newKey);

			return Tuple.Create(false, $"单号:{newKey}重复");
		}
	}


	public class LSXHD : ModelBase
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
		public decimal BYZD13 { get; set; }
		public string YGDM { get; set; }
		public decimal? SL { get; set; }
		public decimal? JE { get; set; }
		public decimal? BZJE { get; set; }
		public decimal? BYZD9 { get; set; }
		public string LL { get; set; }
		public decimal? SL_1 { get; set; }
		public string YS { get; set; }
		public DateTime? YSRQ { get; set; }
		public string YSR { get; set; }
		public string ZDR { get; set; }
		public DateTime? RQ_4 { get; set; }
		public string BYZD4 { get; set; }
		public DateTime? RQ_3 { get; set; }
		public string BZ { get; set; }
	}
}
