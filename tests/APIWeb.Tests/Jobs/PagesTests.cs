using System.Text.RegularExpressions;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The MVC pages (home, API test, reports and bill details): the site is hosted in-process by ASP.NET
    /// (<see cref="TestSite"/>), and pages are rendered by their real Razor views. The statement page's data URL is then
    /// answered by the same hosted program from rows put in its database.</summary>
    public class PagesTests
    {
        [Fact]
        public void Pages_render_with_their_values_and_the_statement_url_gives_the_stored_rows()
        {
            using (var site = new TestSite())
            {
                Assert.StartsWith("200 ", site.Send("GET", "Home/ApiTest"));
                Assert.Contains("<span id=\"port\">80</span>", site.Send("GET", "Home/Index"));
                Assert.Contains("djlx=8&amp;djbh=XS1", site.Send("GET", "Report/BillDetail?tenantcode=T01&djbh=XS1&djlx=8"));

                string page = site.Send("GET", "Report/KHWLZMX?tenantcode=T01&khdm=K0001&rq_s=2024-05-01&rq_e=2024-05-31");
                Assert.StartsWith("200 ", page);
                // (System.Web's HttpUtility would switch this domain to the web configuration: Mono.)
                string url = System.Net.WebUtility.HtmlDecode(Regex.Match(page, "data-url=\"/([^\"]*)\"").Groups[1].Value);
                Assert.Equal("api/DKGZTApi/GetWLZMX?tenantcode=T01&khdm=K0001&rq_s=2024-05-01&rq_e=2024-05-31", url);

                site.Execute("INSERT INTO ShangPin (SPDM, SPMC) VALUES ('A1001', 'Shirt')");
                site.Execute("INSERT INTO PFXHD (DJBH, RQ, DM1, SL, JE, BZ) VALUES ('XS1', '2024-05-20', 'K0001', 3, 30, '')");
                site.Execute("INSERT INTO PFXHDMX (DJBH, MXBH, SPDM, CKJ, ZK, DJ, SL, JE) VALUES ('XS1', 1, 'A1001', 10, 1, 10, 3, 30)");
                string reply = site.Send("GET", url);
                Assert.StartsWith("200 ", reply);
                var data = Newtonsoft.Json.Linq.JToken.Parse(reply.Substring(4))["data"];
                Assert.Equal(30m, (decimal)data["totalForSale"]);
                Assert.Equal("XS1", (string)data["orders"]["SummaryOfDate"][0]["orders"][0]["DJBH"]);
            }
        }
    }
}
