/*
 * Runs the master-data download endpoints against seeded tables and checks their incremental
 * behaviour: a full download, then downloads after the highest LastTimeStamp seen, before and
 * after an SQL edit. The helpers read data.rows from the JSON answer, and EditedRowComesBack
 * drives that common round trip. The tests add paging, channel filtering, a greater-or-equal stamp
 * rule for the attribute lists and derived fields such as colours, pictures and pinyin. Each test
 * starts its own TestApp and writes through the Bus database context.
 */
using System.Linq;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Offline sync: the GetDifference downloads of master data changed since the client's last LastTimeStamp
    /// (LastChanged is the rowversion column the program's start adds).</summary>
    public class SyncTests
    {
        /// <summary>The codes of the downloaded rows, in answer order.</summary>
        private static string[] Codes(TestApp.Reply r, string key)
        {
            // Every call must report flag success, so an empty row list means nothing matched
            // rather than a failed request.
            Assert.Equal("success", (string)r.Json["flag"]);
            return r.Json["data"]["rows"].Select(x => (string)x[key]).ToArray();
        }

        private static long Last(TestApp.Reply r)
        {
            // This is the stamp to send on the next call. Max throws on an empty sequence, so it
            // is only called after a download that returned rows.
            return r.Json["data"]["rows"].Max(x => (long)x["LastTimeStamp"]);
        }

        /// <summary>Downloads all, edits the second row, and checks that only that row comes back after the last stamp.</summary>
        private static void EditedRowComesBack(TestApp app, string url, string key, string[] all, string edit, string edited)
        {
            // An empty lasttimestamp asks for every row, and pagesize 500 keeps all seeded rows on
            // one page.
            var r = app.Get(url + "?lasttimestamp=&pageindex=0&pagesize=500");
            Assert.Equal(all, Codes(r, key));
            long last = Last(r);
            // Nothing has changed since the last stamp, so these endpoints must compare strictly
            // after it.
            Assert.Empty(Codes(app.Get(url + "?lasttimestamp=" + last), key));
            Db.Context("Bus").Sql(edit).Execute();
            // The edit gives that row a new rowversion, so only it passes the filter.
            r = app.Get(url + "?lasttimestamp=" + last + "&pageindex=0&pagesize=500");
            Assert.Equal(new[] { edited }, Codes(r, key));
            // The edited row's new stamp exceeds the old maximum, so a client's marker moves
            // forward.
            Assert.True(Last(r) > last);
        }

        [Fact]
        public void Categories_regions_channels_warehouses_and_barcode_rules_download_their_changes()
        {
            using (var app = new TestApp().Start())
            {
                Db.Context("Bus").Sql(@"insert into KHLB(LBDM,LBMC) values('01','批发'); insert into KHLB(LBDM,LBMC) values('02','零售'); insert into KHLB(LBDM,LBMC) values('03','团购');
                    insert into QuYu(QYDM,QYMC) values('01','华南'); insert into QuYu(QYDM,QYMC) values('02','华东');
                    insert into QuDao(QDDM,QDMC,QDXZ,SJQD) values('000','总部','0',''); insert into QuDao(QDDM,QDMC,QDXZ,SJQD) values('001','广州','0','000');
                    insert into QuDao(QDDM,QDMC,QDXZ,SJQD) values('002','加盟','1','000'); insert into QuDao(QDDM,QDMC,QDXZ,SJQD) values('003','深圳','0','000');
                    insert into CangKu(CKDM,CKMC) values('001','一仓'); insert into CangKu(CKDM,CKMC) values('002','二仓');
                    insert into TM(TMID,PROJECT,STATE) values('02','2','0'); insert into TM(TMID,PROJECT,STATE) values('01','1','1')").Execute();

                // One page per call, in LastChanged order, with the count of all changed rows.
                var r = app.Get("api/KHLBApi/GetDifference?lasttimestamp=0&pageindex=0&pagesize=2");
                Assert.Equal(new[] { "01", "02" }, Codes(r, "LBDM"));
                Assert.Equal(3, (int)r.Json["data"]["total"]);
                // Page index 1 with size 2 skips the first two rows, leaving '03'.
                Assert.Equal(new[] { "03" }, Codes(app.Get("api/KHLBApi/GetDifference?lasttimestamp=0&pageindex=1&pagesize=2"), "LBDM"));
                // A stamp that is not a number still answers success, but with no rows.
                Assert.Empty(Codes(app.Get("api/KHLBApi/GetDifference?lasttimestamp=abc"), "LBDM"));

                EditedRowComesBack(app, "api/KHLBApi/GetDifference", "LBDM", new[] { "01", "02", "03" }, "update KHLB set LBMC='零售2' where LBDM='02'", "02");
                EditedRowComesBack(app, "api/QuYuApi/GetDifference", "QYDM", new[] { "01", "02" }, "update QuYu set QYMC='华南2' where QYDM='01'", "01");
                // Channels: only QDXZ '0' under '000'.
                EditedRowComesBack(app, "api/QuDaoApi/GetDifference", "QDDM", new[] { "001", "003" },
                    "update QuDao set QDMC='改' where QDDM in ('000','001','002')", "001");
                EditedRowComesBack(app, "api/CangKuApi/GetDifference", "CKDM", new[] { "001", "002" }, "update CangKu set CKMC='一仓2' where CKDM='001'", "001");

                // TM is called without lasttimestamp. With one row per page, page 1 is expected to
                // hold '02', the row inserted first, while total still counts both rows.
                r = app.Get("api/TM/GetDifference?pageindex=1&pagesize=1");
                Assert.Equal(new[] { "02" }, Codes(r, "TMID"));
                Assert.Equal(2, (int)r.Json["data"]["total"]);
            }
        }

        [Fact]
        public void Goods_attribute_lists_download_changes_from_the_last_stamp_on()
        {
            using (var app = new TestApp().Start())
            {
                var db = Db.Context("Bus");
                // FJSX1 to FJSX10 each get '001' and '002'; only '002' sets BYZD5.
                for (int i = 1; i <= 10; i++)
                    db.Sql("insert into FJSX" + i + "(SXDM,SXMC) values('001','A'); insert into FJSX" + i + "(SXDM,SXMC,BYZD5) values('002','B','1')").Execute();
                for (int i = 1; i <= 10; i++)
                {
                    string url = "api/FJSXApi/GetDifferenceForFJSX" + i + "?lasttimestamp=";
                    var r = app.Get(url + "0&pageindex=0&pagesize=500");
                    Assert.Equal(new[] { "001", "002" }, Codes(r, "SXDM"));
                    // The BYZD5 value of '002' is answered under the name TZSY.
                    Assert.Equal("1", (string)r.Json["data"]["rows"][1]["TZSY"]);
                    long last = Last(r);
                    // greaterequal: the row with the last stamp comes again; an edited row follows it.
                    Assert.Equal(new[] { "002" }, Codes(app.Get(url + last), "SXDM"));
                    db.Sql("update FJSX" + i + " set SXMC='A2' where SXDM='001'").Execute();
                    // Editing '001' gives it a stamp above last, so it now follows '002'.
                    Assert.Equal(new[] { "002", "001" }, Codes(app.Get(url + last), "SXDM"));
                }
            }
        }

        [Fact]
        public void Customers_suppliers_and_supplier_brands_download_their_changes()
        {
            using (var app = new TestApp().Start())
            {
                // The doubled quote stores an apostrophe in K0001's name, and BYZD3 is set only on
                // G002.
                Db.Context("Bus").Sql(@"insert into KeHu(KHDM,KHMC) values('K0001','客户''一'); insert into KeHu(KHDM,KHMC) values('K0002','客户二');
                    insert into GongHuoShang(GHSDM,GHSMC) values('G001','供一'); insert into GongHuoShang(GHSDM,GHSMC,BYZD3) values('G002','供二','1');
                    insert into GHSPP(GHSDM,PPDM) values('G001','001'); insert into GHSPP(GHSDM,PPDM) values('G001','002')").Execute();
                // The downloaded KHMC is expected without the apostrophe.
                Assert.Equal("客户一", (string)app.Get("api/KeHuApi/GetDifference").Json["data"]["rows"][0]["KHMC"]);
                // G002's BYZD3 value is answered as AllBreeds.
                Assert.Equal("1", (string)app.Get("api/SupplierApi/GetDifference").Json["data"]["rows"][1]["AllBreeds"]);

                EditedRowComesBack(app, "api/KeHuApi/GetDifference", "KHDM", new[] { "K0001", "K0002" }, "update KeHu set DZ='新地址' where KHDM='K0001'", "K0001");
                EditedRowComesBack(app, "api/SupplierApi/GetDifference", "GHSDM", new[] { "G001", "G002" }, "update GongHuoShang set SJ='139' where GHSDM='G001'", "G001");
                // Brand rows are keyed by PPDM, so the edited row comes back under its new code
                // '003'.
                EditedRowComesBack(app, "api/SupplierApi/GetDifferenceOfGHSPP", "PPDM", new[] { "001", "002" }, "update GHSPP set PPDM='003' where PPDM='001'", "003");
            }
        }

        [Fact]
        public void Goods_download_their_changes_with_colours_sizes_picture_and_pinyin()
        {
            using (var app = new TestApp().Start())
            {
                // Only A1001 gets colours, a size and pictures, and SPTPK ID 2 is inserted before
                // ID 1.
                Db.Context("Bus").Sql(@"insert into ShangPin(SPDM,SPMC,ZJF,BZSJ) values('A1001','衬衫','CS',100); insert into ShangPin(SPDM,SPMC,ZJF,BZSJ) values('A1002','长裤','CK',120);
                    insert into GuiGe1(GGDM,GGMC) values('01','红'); insert into GuiGe1(GGDM,GGMC) values('02','蓝'); insert into GuiGe2(GGDM,GGMC) values('M','中');
                    insert into SPGG1(SPDM,GGDM) values('A1001','01'); insert into SPGG1(SPDM,GGDM) values('A1001','02'); insert into SPGG2(SPDM,GGDM) values('A1001','M');
                    insert into SPTPK(ID,SPDM,NAME) values(2,'A1001','A1001_2'); insert into SPTPK(ID,SPDM,NAME) values(1,'A1001','A1001_1')").Execute();
                var r = app.Get("api/ShangPinApi/GetDifference?lasttimestamp=&pageindex=0&pagesize=200");
                var goods = r.Json["data"]["rows"][0];
                Assert.Equal(new[] { "红", "蓝" }, goods["Color"].Select(c => (string)c["GG1MC"]));
                Assert.Equal("M", (string)goods["Size"].Single()["GG2DM"]);
                // The picture is the ID 1 entry, not the first one inserted, with '.jpg' appended
                // to its NAME.
                Assert.Equal("A1001_1.jpg", (string)goods["PIC"]);
                // SPMCPY holds the name's initials and DMPY the code. A1002 has no picture, so its
                // PIC is empty.
                Assert.Equal("CS|A1001|CK|", goods["SPMCPY"] + "|" + goods["DMPY"] + "|" + r.Json["data"]["rows"][1]["SPMCPY"] + "|" + r.Json["data"]["rows"][1]["PIC"]);

                // Changing only BZSJ on A1002 is enough to make it a changed row.
                EditedRowComesBack(app, "api/ShangPinApi/GetDifference", "SPDM", new[] { "A1001", "A1002" }, "update ShangPin set BZSJ=99 where SPDM='A1002'", "A1002");
                // GB2312's X runs from 选 to 迅.
                Db.Context("Bus").Sql("update ShangPin set SPMC='迅捷雪纺衫' where SPDM='A1002'").Execute();
                // ZJF still holds 'CK', so XJXFS shows that SPMCPY is built from the new name,
                // with 迅 at the edge of the range still mapped to X.
                Assert.Equal("XJXFS", (string)app.Get("api/ShangPinApi/GetDifference?pageindex=0&pagesize=200").Json["data"]["rows"][1]["SPMCPY"]);
            }
        }
    }
}
