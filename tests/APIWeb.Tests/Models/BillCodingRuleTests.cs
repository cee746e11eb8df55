using System;
using API.Web.Models;
using Bralalia.Data;
using Xunit;

namespace APIWeb.Tests.Models
{
    /// <summary>The document numbering every new bill takes its DJBH from.</summary>
    public class BillCodingRuleTests
    {
        [Fact]
        public void GetNewKey_takes_the_next_number_of_the_rule_and_a_look_does_not_take_it()
        {
            using (new TestApp())
            {
                var rules = new BillCodingRuleService();
                string day = DateTime.Now.ToString("yyyyMMdd");

                // No rule row yet: date + four digits, and the counter is kept from then on.
                Assert.Equal(day + "0001", rules.GetNewKey("005", "806", "80602003", true));
                Assert.Equal(day + "0002", rules.GetNewKey("005", "806", "80602003", false));
                Assert.Equal(day + "0002", new BillCodingRuleService().GetNewKey("005", "806", "80602003"));

                // A rule with prefix, date format and length; a counter of another period starts again at 1.
                using (var sys = Db.Context("Sys"))
                    sys.Sql("INSERT INTO SM_BillCodingRule(vListID, vModuleID, vFuncID, vPrefix, vDateFormat, iSerialLen, iSerialNo, vSerialDate) VALUES(@0, @1, @2, 'PF', 'yyMM', 3, 41, '0001')",
                        "004", "805", "80502003").Execute();
                string month = DateTime.Now.ToString("yyMM");
                Assert.Equal("PF" + month + "001", rules.GetNewKey("004", "805", "80502003", true));
                Assert.Equal("PF" + month + "002", rules.GetNewKey("004", "805", "80502003", true));
                Assert.Equal(day + "0003", rules.GetNewKey("005", "806", "80602003", true));
            }
        }
    }
}
