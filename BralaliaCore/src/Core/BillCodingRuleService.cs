using System;

namespace Bralalia.Core
{
    /// <summary>
    /// 单据编码规则: document numbers from the numbering rules of the system database (SM_BillCodingRule,
    /// one row per listID/moduleID/funcID). A number is the prefix, the date in the rule's format and the
    /// running number padded with zeros to its length; the running number starts again at 1 when the date
    /// part changes. The functions without a rule row draw from one shared series (the row of empty ids):
    /// yyyyMMdd + four digits, so no two bills of any type share a number; that row is written the first
    /// time a number is taken.
    /// </summary>
    [Module("Sys")]
    public class BillCodingRuleService : ServiceBase<ModelBase>
    {
        /// <summary>
        /// The next document number; flag true takes it (the rule's counter moves on), false only shows it.
        /// </summary>
        public string GetNewKey(string listID, string moduleID, string funcID, bool flag = true)
        {
            string where = " WHERE vListID = @0 AND vModuleID = @1 AND vFuncID = @2";
            if (flag) db.UseTransaction(true);
            try
            {
                if (db.Sql("SELECT COUNT(1) FROM SM_BillCodingRule" + where, listID, moduleID, funcID).QuerySingle<int>() == 0)
                    listID = moduleID = funcID = "";
                // Taking the rule's row lock first keeps two saves from reading the same counter.
                if (flag) db.Sql("UPDATE SM_BillCodingRule SET iSerialNo = iSerialNo" + where, listID, moduleID, funcID).Execute();
                string sql = "SELECT vPrefix, vDateFormat, iSerialLen, iSerialNo, vSerialDate FROM SM_BillCodingRule" + where;
                dynamic rule = db.Sql(sql, listID, moduleID, funcID).QuerySingle<object>();

                string prefix = rule == null ? "" : (string)rule.vPrefix ?? "";
                string dateFormat = rule == null ? "yyyyMMdd" : (string)rule.vDateFormat ?? "";
                int serialLen = rule == null ? 4 : Convert.ToInt32(rule.iSerialLen ?? 4);
                int serialNo = rule == null ? 0 : Convert.ToInt32(rule.iSerialNo ?? 0);
                string serialDate = rule == null ? "" : (string)rule.vSerialDate ?? "";

                string datePart = dateFormat.Length == 0 ? "" : DateTime.Now.ToString(dateFormat);
                int next = datePart == serialDate ? serialNo + 1 : 1;
                string key = prefix + datePart + next.ToString().PadLeft(serialLen, '0');

                if (flag)
                {
                    if (rule == null)
                        sql = @"INSERT INTO SM_BillCodingRule(vListID, vModuleID, vFuncID, vPrefix, vDateFormat, iSerialLen, iSerialNo, vSerialDate)
                                VALUES(@0, @1, @2, '', 'yyyyMMdd', 4, @3, @4)";
                    else
                        sql = "UPDATE SM_BillCodingRule SET iSerialNo = @3, vSerialDate = @4" + where;
                    db.Sql(sql, listID, moduleID, funcID, next, datePart).Execute();
                    db.Commit();
                }
                return key;
            }
            catch
            {
                db.Rollback();
                throw;
            }
        }
    }
}
