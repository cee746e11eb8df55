/*
 * Reports balances and credit settings from the YSYF, KeHu and MAIN2 tables. GetDebtMoney either
 * reads one YSYF row for khdm or sums the rows of customers whose SJKHDM is khdm. Either way it
 * subtracts JE1 from JE and takes SFZ and XYJE from GetXyxx. Two more methods total that same
 * difference over every SFLX '1' or '0' row.
 */
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using System;

namespace API.Web.Models
{
    public class YSYFService : ServiceBase<YSYF>
    {
        /// <summary>
        ///  获取欠款金额，
        /// </summary>
        public dynamic GetDebtMoney(RequestWrapper request, int sflx = 1)
        {
            // With sflx 0 the child-customer check is skipped, so the single row is always read.
            if (sflx == 0)
                return GetDebtMoneyForSingle(request, sflx);

            // A non-zero count sends the request to the summed path, which ignores sflx and always
            // uses SFLX '1'.
            string sql = "select count(1) from KeHu where SJKHDM = @0";
            int count = db.Sql(sql,request["khdm"]).QuerySingle<int>(null);

            if (count == 0)
                return GetDebtMoneyForSingle(request, sflx);
            else
                return GetDebtMoneyForMultiple(request["khdm"]);
        }
        /// <summary>
        /// With no matching row the amounts stay zero. Example: JE 500 and JE1 200 give Arrears and
        /// DebtMoney 300 and ArrearsMoney 200.
        /// </summary>
        private Object GetDebtMoneyForSingle(RequestWrapper request, int sflx)
        {
            string sql = "select isnull(JE, 0) as JE, isnull(JE1, 0) as JE1 from YSYF where DM=@0 and SFLX=@1";
            YSYF debtMoney = db.Sql(sql, request["khdm"], sflx).QuerySingle<YSYF>();

            if (debtMoney == null)
                debtMoney = new YSYF();

            dynamic xyxx = GetXyxx(request["khdm"]);
            decimal arrears = debtMoney.JE - debtMoney.JE1; //应付金额-已经付款金额
            decimal arrearsMoney = debtMoney.JE1; //已经付款金额

            return new
            {
                Arrears = arrears,
                DebtMoney = arrears,
                ArrearsMoney = arrearsMoney,
                SFZ = xyxx.SFZ,
                XYJE = xyxx.XYJE
            };
        }
        /// <summary>
        /// Only rows of customers that list khdm as SJKHDM are summed, yet the credit fields come
        /// from khdm itself.
        /// </summary>
        public Object GetDebtMoneyForMultiple(string khdm)
        {
            string sql = @"select 
                sum(ISNULL(JE,0)) as JE, 
                sum(ISNULL(JE1,0)) as JE1 
                from YSYF 
                where 
                    SFLX='1' 
                    and exists(
                        select top 1 1 
                            from dbo.KeHu 
                            where dbo.KeHu.KHDM = YSYF.DM 
                                and dbo.KeHu.SJKHDM = @0)";
            YSYF debtMoney = db.Sql(sql, khdm).QuerySingle<YSYF>();

            if (debtMoney == null)
                debtMoney = new YSYF();

            dynamic xyxx = GetXyxx(khdm);
            decimal arrears = debtMoney.JE - debtMoney.JE1; //应付金额-已经付款金额
            decimal arrearsMoney = debtMoney.JE1; //已经付款金额

            return new
            {
                Arrears = arrears,
                DebtMoney = arrears,
                ArrearsMoney = arrearsMoney,
                SFZ = xyxx.SFZ,
                XYJE = xyxx.XYJE
            };
        }
        /// <summary>
        /// 客户的信用起始值，获取信誉信息
        /// 如果没有则信用值为零，信用金额为0
        /// </summary>
        /// <param name="khdm"></param>
        public dynamic GetXyxx(string khdm)
        {
            string sqlXY = "SELECT ISNULL(SFZ,0) AS SFZ ,ISNULL(XYJE,0) AS XYJE FROM dbo.KeHu where khdm = @0";
            YSYF xyxx = db.Sql(sqlXY, khdm).QuerySingle<YSYF>();
            if (xyxx == null)
            {
                xyxx = new YSYF();
                xyxx.SFZ = 0;
                xyxx.XYJE = 0;
            }

            // When MAIN2 row '2' has FLAG7 0, its BFLT3 replaces every customer's XYJE while SFZ
            // keeps the KeHu value; for example, a KeHu XYJE of 1000 with BFLT3 5000 yields 5000.
            sqlXY = "SELECT FLAG7,BFLT3 FROM dbo.MAIN2 WHERE ID='2'";
            YSYF mainFlag = db.Sql(sqlXY).QuerySingle<YSYF>();

            if (mainFlag.FLAG7 == 0)
            {
                xyxx.XYJE = mainFlag.BFLT3;
            }
            return xyxx;
        }

        /// <summary>
        /// 获取客户总欠款
        /// </summary>
        public object GetTotalDebtMoneyOfCustomer()
        {
            // ISNULL is applied per column, so a row with JE 100 and JE1 NULL adds 100 to the
            // total.
            const string sql = "SELECT SUM(ISNULL(JE, 0) - ISNULL(JE1, 0)) DebtMoney FROM YSYF WHERE SFLX = '1'";
            var debtMoney = db.Sql(sql).QuerySingle<decimal>();

            return debtMoney;
        }

        /// <summary>
        /// 供应商货款
        /// </summary>
        public object GetTotalDebtMoneyOfVendors()
        {
            // Same per-row difference as the customer total, taken over SFLX '0' rows instead.
            const string sql = "SELECT SUM(ISNULL(JE, 0) - ISNULL(JE1, 0)) DebtMoney FROM YSYF WHERE SFLX = '0'";
            var debtMoney = db.Sql(sql).QuerySingle<decimal>();

            return debtMoney;
        }
    }
}
