/*
 * Tests the master-data endpoints (attribute values, customers, suppliers, warehouses, goods with
 * colours, sizes and barcodes, goods pictures) and the barcode scan through the app. Most tests
 * start a TestApp, seed lookup tables with raw SQL through the "Bus" context, post JSON forms
 * built by the Customer and Goods helpers and check replies or table contents. Picture uploads
 * instead run in a TestSite and send real multipart bodies built by Form and Post. Log writes each
 * reply it is given to the xunit output.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Master data (attribute values, customers, suppliers, warehouses, goods, goods pictures) and the
    /// barcode scan, through the app's own Web API registration on the SQL Server stand-in.</summary>
    public class MasterDataTests
    {
        private readonly ITestOutputHelper output;
        public MasterDataTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>
        /// Writes the reply to the test output and returns it unchanged, so it can wrap any call
        /// inline.
        /// </summary>
        private TestApp.Reply Log(TestApp.Reply r) { output.WriteLine(r.ToString()); return r; }
        /// <summary>
        /// Each call opens the "Bus" context again and expects exactly one scalar, often a
        /// group_concat of many rows.
        /// </summary>
        private static string Scalar(string sql) { return Db.Context("Bus").Sql(sql).QuerySingle<string>(); }
        private static void Sql(string sql) { Db.Context("Bus").Sql(sql).Execute(); }

        [Fact]
        public void Attribute_values_of_FJSX1_to_10_get_the_next_free_code_and_are_edited_by_code()
        {
            using (var app = new TestApp().Start())
            {
                // The same rules are checked on each of the ten attribute tables FJSX1..FJSX10.
                for (int i = 1; i <= 10; i++)
                {
                    string url = "api/FJSXApi/EditForFJSX" + i;
                    // A taken code '002' is planted, so a new code based only on row count would
                    // collide.
                    Sql("insert into FJSX" + i + "(SXDM,SXMC) values('002','Taken')");
                    // one row: count + 1 = "002" is taken, so "003"; then count 2 + 1 = "003" is taken, so "004"
                    Assert.Equal("003", (string)Log(app.PostJson(url, "{\"form\":{\"IsNew\":1,\"SXDM\":\"\",\"SXMC\":\"A\"}}")).Json["data"]["SXDM"]);
                    Assert.Equal("004", (string)app.PostJson(url, "{\"form\":{\"IsNew\":1,\"SXDM\":\"\",\"SXMC\":\"B\"}}").Json["data"]["SXDM"]);
                    // An edit with IsNew 0 finds the row by its SXDM and updates its name and
                    // BYZD1.
                    Assert.Equal("success", (string)app.PostJson(url, "{\"form\":{\"IsNew\":0,\"SXDM\":\"003\",\"SXMC\":\"A2\",\"BYZD1\":\"x\"}}").Json["flag"]);
                    Assert.Equal("002=Taken,003=A2/x,004=B", Scalar("select group_concat(SXDM||'='||SXMC||ifnull('/'||BYZD1,''),',') from (select * from FJSX" + i + " order by SXDM)"));
                }
            }
        }

        /// <summary>
        /// Writes the lookup rows that the Customer forms refer to: channels 000 and 001, category
        /// 000, areas 000 and 001, and employee 001.
        /// </summary>
        private static void SeedCustomerCodes()
        {
            Sql("insert into QuDao(QDDM,QDMC) values('000','Main'),('001','East')");
            Sql("insert into KHLB(LBDM,LBMC) values('000','Retail')");
            Sql("insert into QuYu(QYDM,QYMC) values('000','North'),('001','South')");
            Sql("insert into YuanGong(YGDM,YGMC) values('001','Li')");
        }

        /// <summary>
        /// Builds a customer edit form. XZDM 2 puts the customer in channel 001 and any other value
        /// in 000. The extra text is appended raw inside the form, so it must start with a comma.
        /// </summary>
        private static string Customer(int isNew, int auto, string code, string name, string qydm, int xzdm, string more = "")
        {
            return "{\"form\":{\"IsNew\":" + isNew + ",\"AutoCodeFlag\":" + auto + ",\"KHDM\":\"" + code + "\",\"KHMC\":\"" + name
                + "\",\"QDDM\":\"" + (xzdm == 2 ? "001" : "000") + "\",\"LBDM\":\"000\",\"QYDM\":\"" + qydm + "\",\"XZDM\":" + xzdm
                + ",\"YGDM\":\"001\",\"JGSD\":\"1\",\"ZK\":0.9" + more + "}}";
        }

        [Fact]
        public void Customers_get_a_code_and_a_pinyin_mnemonic_a_store_gets_its_warehouse_and_search_finds_them()
        {
            using (var app = new TestApp().Start())
            {
                SeedCustomerCodes();
                // With AutoCodeFlag 1 and no code, the first customer gets 000001.
                Assert.Equal("000001", (string)Log(app.PostJson("api/KeHuApi/Edit", Customer(1, 1, "", "张三商行", "000", 1))).Json["data"]);
                // The second gets 000002. XZDM 2 makes it a store, and SJ is its phone.
                Assert.Equal("000002", (string)Log(app.PostJson("api/KeHuApi/Edit", Customer(1, 1, "", "王五专卖店", "000", 2, ",\"SJ\":\"139\""))).Json["data"]);
                // ZJF holds the initials of the Chinese name (张三商行 → ZSSX). Only the store gets
                // MRCK, set to its own code.
                Assert.Equal("000001=ZSSX/,000002=WWZMD/000002", Scalar("select group_concat(KHDM||'='||ZJF||'/'||ifnull(MRCK,''),',') from KeHu"));
                // The store also gets a CangKu row with the same code and name.
                Assert.Equal("000002=王五专卖店/000", Scalar("select group_concat(CKDM||'='||CKMC||'/'||LBDM) from CangKu"));

                // an edit with an empty mnemonic makes it again, and the store's warehouse follows the customer
                Assert.Equal("success", (string)Log(app.PostJson("api/KeHuApi/Edit", Customer(0, 0, "000002", "王五旗舰店", "000", 2, ",\"ZJF\":\"\",\"SJ\":\"138\""))).Json["flag"]);
                // 王五旗舰店 gives WWQJD.
                Assert.Equal("WWQJD", Scalar("select ZJF from KeHu where KHDM='000002'"));
                // The store's warehouse takes the new name, mnemonic and phone 138.
                Assert.Equal("王五旗舰店/WWQJD/138", Scalar("select CKMC||'/'||ZJF||'/'||SJ from CangKu where CKDM='000002'"));

                // The mnemonic finds the store. Its row joins channel 001 East, area 000 North and
                // employee Li.
                var r = Log(app.Get("api/KeHuApi/Get?usercode=admin&allchannels=1&allareas=1&allcustomers=1&customerextend=WWQJD&pageindex=0&pagesize=20"));
                Assert.Equal(new[] { "000002/East/North/Li" }, r.Json["data"]["rows"].Select(x => x["KHDM"] + "/" + x["QDMC"] + "/" + x["QYMC"] + "/" + x["YGMC"]));
                // With allchannels 0, user u1 only sees customers in the channels listed for it,
                // here 000.
                Sql("insert into UserChannels(vUserCode,QDDM) values('u1','000')");
                r = app.Get("api/KeHuApi/Get?usercode=u1&allchannels=0&allareas=1&allcustomers=1&pageindex=0&pagesize=20");
                Assert.Equal(new[] { "000001" }, r.Json["data"]["rows"].Select(x => (string)x["KHDM"]));
                Assert.Equal("对不起,缺少参数usercode", (string)app.Get("api/KeHuApi/Get?allchannels=1&allareas=1&allcustomers=1").Json["msg"]);
            }
        }

        [Fact]
        public void A_typed_customer_code_must_be_new_and_an_auto_coded_name_must_be_new_within_its_area()
        {
            using (var app = new TestApp().Start())
            {
                SeedCustomerCodes();
                // The first auto-coded "Zhang Trading" in area 000 gets 000001.
                app.PostJson("api/KeHuApi/Edit", Customer(1, 1, "", "Zhang Trading", "000", 1));
                // An auto-coded name is refused when it already exists in the same area.
                Assert.Equal("对不起,名称:Zhang Trading 已存在,请重新输入", (string)Log(app.PostJson("api/KeHuApi/Edit", Customer(1, 1, "", "Zhang Trading", "000", 1))).Json["msg"]);
                // In area 001 the same name is accepted and takes the next code, 000002.
                Assert.Equal("000002", (string)app.PostJson("api/KeHuApi/Edit", Customer(1, 1, "", "Zhang Trading", "001", 1)).Json["data"]);
                // A typed code is refused when that code exists.
                Assert.Equal("对不起,代码:000001 已存在,请重新输入", (string)app.PostJson("api/KeHuApi/Edit", Customer(1, 0, "000001", "Other", "000", 1)).Json["msg"]);
                // A typed new code is accepted even though its name repeats.
                Assert.Equal("success", (string)app.PostJson("api/KeHuApi/Edit", Customer(1, 0, "K9", "Zhang Trading", "000", 1)).Json["flag"]);
                Assert.Equal("000001,000002,K9", Scalar("select group_concat(KHDM) from (select KHDM from KeHu order by KHDM)"));
            }
        }

        [Fact]
        public void Suppliers_are_added_with_the_attribute_defaults_searched_viewed_and_edited()
        {
            using (var app = new TestApp().Start())
            {
                SeedCustomerCodes();
                // GHSSX rows with XTMR '1' are the defaults for a new supplier. Type 1 is A1 and
                // type 3 is C3; X, of type 2, is not a default.
                Sql("insert into GHSLB(LBDM,LBMC) values('000','Fabric')");
                Sql("insert into GHSSX(SXDM,SXLX,SXMC,XTMR) values('A1','1','a','1'),('C3','3','c','1'),('X','2','x','0')");
                const string g = "{\"form\":{\"IsNew\":1,\"GHSDM\":\"G001\",\"GHSMC\":\"Textile Mill\",\"LBDM\":\"000\",\"QDDM\":\"000\",\"QYDM\":\"000\",\"YGDM\":\"001\",\"SJ\":\"139\"}}";
                Assert.Equal("success", (string)Log(app.PostJson("api/SupplierApi/Edit", g)).Json["flag"]);
                // A second supplier with a different code and name, used by the edit and detail
                // checks.
                Assert.Equal("success", (string)app.PostJson("api/SupplierApi/Edit", g.Replace("G001", "G002").Replace("Textile Mill", "Button Co")).Json["flag"]);
                // Re-posting G001 as new is refused with its code in the message.
                Assert.Equal("对不起,厂商:G001 已存在,请重新输入", (string)app.PostJson("api/SupplierApi/Edit", g).Json["msg"]);
                // The type 1 default lands in vDefine6 and the type 3 default in vDefine8.
                // vDefine7 stays empty because type 2 has no default. The other fields show the
                // values a new supplier starts with.
                Assert.Equal("A1//C3/0/1/0/0/1", Scalar("select vDefine6||'/'||ifnull(vDefine7,'')||'/'||vDefine8||'/'||ABC||'/'||ZK||'/'||cDefine1||'/'||TZSY||'/'||BYZD3 from GongHuoShang where GHSDM='G001'"));
                // An edit sends only some fields. The detail read below shows that ZK still holds
                // 1.
                Assert.Equal("success", (string)app.PostJson("api/SupplierApi/Edit", "{\"form\":{\"IsNew\":0,\"GHSDM\":\"G002\",\"GHSMC\":\"Button Co Ltd\",\"LXR\":\"Zhao\"}}").Json["flag"]);

                // GHSMC filters on part of the name, so only G001 "Textile Mill" matches.
                var rows = Log(app.Get("api/SupplierApi/Get?GHSMC=Mill&pageindex=0&pagesize=20")).Json["data"]["rows"];
                Assert.Equal(new[] { "G001/Fabric/Main/North/Li" }, rows.Select(x => x["GHSDM"] + "/" + x["LBMC"] + "/" + x["QDMC"] + "/" + x["QYMC"] + "/" + x["YGMC"]));
                var one = Log(app.Get("api/SupplierApi/GetDetails?GHSDM=G002")).Json["data"];
                Assert.Equal("Button Co Ltd/Zhao/1", one["GHSMC"] + "/" + one["LXR"] + "/" + one["ZK"]);
                // Without GHSDM the detail call answers with null data.
                Assert.Equal(JTokenType.Null, app.Get("api/SupplierApi/GetDetails").Json["data"].Type);
            }
        }

        [Fact]
        public void A_warehouse_row_is_updated_by_its_code_and_a_new_code_is_added()
        {
            using (var app = new TestApp().Start())
            {
                Sql("insert into CangKu(CKDM,CKMC,QDDM) values('001','Main','000')");
                // Saving an existing code updates that row. QDDM, absent from the form, stays 000,
                // and the reply carries the code.
                Assert.Equal("001", (string)Log(app.PostJson("api/CangKuApi/Edit", "{\"form\":{\"CKDM\":\"001\",\"CKMC\":\"Main warehouse\",\"BZ\":\"memo\"}}")).Json["data"]);
                // An unknown code is inserted. The CKDM,CKMC check below shows that its QDDM stays
                // empty.
                Assert.Equal("success", (string)app.PostJson("api/CangKuApi/Edit", "{\"form\":{\"CKDM\":\"002\",\"CKMC\":\"Store\",\"XZDM\":\"1\"}}").Json["flag"]);
                Assert.Equal("001=Main warehouse/000/memo,002=Store//", Scalar("select group_concat(CKDM||'='||CKMC||'/'||ifnull(QDDM,'')||'/'||ifnull(BZ,'')) from (select * from CangKu order by CKDM)"));
            }
        }

        /// <summary>
        /// Writes the lookup rows that the Goods forms refer to. Every FJSX table gets codes '001'
        /// and '12', and the size group G1 holds S, M and L.
        /// </summary>
        private static void SeedGoodsCodes()
        {
            Sql("insert into DanWei(DWDM,DWMC) values('001','piece')");
            for (int i = 1; i <= 10; i++) Sql("insert into FJSX" + i + "(SXDM,SXMC) values('001','one" + i + "'),('12','twelve" + i + "')");
            Sql("insert into GuiGe1(GGDM,GGMC) values('01','Red'),('02','Blue')");
            Sql("insert into GuiGe2(GGDM,GGMC,GGWZ2) values('S','Small',1),('M','Medium',2),('L','Large',3)");
            Sql("insert into Group2(GPDM,GPMC) values('G1','Adult')");
            Sql("insert into GPGG2(GGDM,GPDM) values('S','G1'),('M','G1'),('L','G1')");
        }

        /// <summary>
        /// Builds a goods edit body with goods fields, colour and size lists and two barcodes.
        /// Every FJSX is '001' except FJSX3, which takes the given value because the encode rule
        /// below reads it. Sizes and colours are comma-joined quoted codes.
        /// </summary>
        private static string Goods(int isNew, int auto, string spdm, string fjsx3 = "001", string sizes = "\"S\",\"M\"", string colors = "\"01\",\"02\"")
        {
            var g = new JObject { ["IsNew"] = isNew, ["AutoCodeFlag"] = auto, ["SPDM"] = spdm, ["SPMC"] = "Tee", ["DWMC"] = "001", ["BZSJ"] = 99, ["SJ1"] = 80 };
            for (int i = 1; i <= 10; i++) g["FJSX" + i] = i == 3 ? fjsx3 : "001";
            // Each code in the list becomes an object {GGDM: code}.
            Func<string, JArray> specs = list => new JArray(JArray.Parse("[" + list + "]").Select(c => new JObject { ["GGDM"] = c }));
            return new JObject { ["goods"] = g, ["color"] = specs(colors), ["size"] = specs(sizes),
                ["tms"] = JArray.Parse("[{\"TMID\":\"6900000000011\",\"bPrint\":0},{\"TMID\":\"6900000000028\",\"bPrint\":1}]") }.ToString();
        }

        [Fact]
        public void Goods_are_added_with_colours_sizes_and_barcodes_searched_viewed_edited_and_deleted()
        {
            using (var app = new TestApp().Start())
            {
                SeedGoodsCodes();
                Assert.Equal("A1001", (string)Log(app.PostJson("api/ShangPinApi/Edit", Goods(1, 0, "A1001"))).Json["data"]);
                Assert.Equal("success", (string)app.PostJson("api/ShangPinApi/Edit", Goods(1, 0, "A1002")).Json["flag"]);
                // The duplicate add carries a different barcode, to show whether a refused add
                // still writes barcodes.
                var refused = JObject.Parse(Goods(1, 0, "A1001"));
                refused["tms"] = JArray.Parse("[{\"TMID\":\"6900000000099\",\"bPrint\":0}]");
                Assert.Equal("对不起,款号:A1001 已存在,请重新输入", (string)app.PostJson("api/ShangPinApi/Edit", refused.ToString()).Json["msg"]);
                // A1001 keeps only its first two barcodes, so the refused add wrote none.
                Assert.Equal("6900000000011,6900000000028", Scalar("select group_concat(TMID) from (select TMID from ShangPinTM where SPDM='A1001' order by TMID)"));
                // The edit replaces sizes S,M with M,L.
                Assert.Equal("success", (string)Log(app.PostJson("api/ShangPinApi/Edit", Goods(0, 0, "A1001", sizes: "\"M\",\"L\""))).Json["flag"]);
                var noBarcodes = JObject.Parse(Goods(0, 0, "A1001", sizes: "\"M\",\"L\""));
                noBarcodes.Remove("tms");
                // An edit without the tms list is accepted. The search below still shows both
                // barcodes.
                Assert.Equal("success", (string)app.PostJson("api/ShangPinApi/Edit", noBarcodes.ToString()).Json["flag"]);

                // goodsextend matches codes containing A100, and fjsx1 filters on that attribute.
                var rows = Log(app.Get("api/ShangPinApi/Get?goodsextend=A100&fjsx1=001&pageindex=0&pagesize=20")).Json["data"]["rows"];
                Assert.Equal(new[] { "A1002", "A1001" }, rows.Select(x => (string)x["SPDM"]));
                var a = rows[1];
                // SXMC1 and DWMC_MC are the joined names of FJSX1 and the unit. Sizes come grouped
                // by size group, here G1 with M,L after the edit.
                Assert.Equal("one1/piece/01,02/G1:M,L/6900000000011,6900000000028", a["SXMC1"] + "/" + a["DWMC_MC"] + "/" + string.Join(",", a["Color"].Select(c => c["GGDM"]))
                    + "/" + a["Size"][0]["GPDM"] + ":" + string.Join(",", a["Size"][0]["selectGroup"].Select(c => c["GGDM"])) + "/" + string.Join(",", a["SPTMS"].Select(c => c["TMID"])));
                var one = Log(app.Get("api/ShangPinApi/GetSingle?goodsextend=A1002")).Json["data"];
                Assert.Equal("A1002/Tee/99", one["SPDM"] + "/" + one["SPMC"] + "/" + one["BZSJ"]);

                // The delete reply text is checked. Deleting the same code again gives the message
                // shown, and A1001 stays.
                Assert.Equal("删除成功", (string)Log(app.PostJson("api/ShangPinApi/EditDelete", "{\"spdm\":\"A1002\",\"username\":\"admin\"}")).Json["msg"]);
                Assert.Equal("删除失败,该数据已被使用", (string)app.PostJson("api/ShangPinApi/EditDelete", "{\"spdm\":\"A1002\",\"username\":\"admin\"}").Json["msg"]);
                // Without username the delete is refused before anything is removed.
                Assert.Equal("对不起,缺少参数username", (string)app.PostJson("api/ShangPinApi/EditDelete", "{\"spdm\":\"A1001\"}").Json["msg"]);
                Assert.Equal("A1001", Scalar("select group_concat(SPDM) from ShangPin"));
            }
        }

        [Fact]
        public void Auto_codes_follow_SPEncodeSet_with_a_running_number_per_attribute_combination_and_a_colour_in_use_stays()
        {
            using (var app = new TestApp().Start())
            {
                SeedGoodsCodes();
                // prefix "P" (1), FJSX1 in 3 padded, FJSX3 in 2 (the last 2), running number in 3 padded, from 1
                Sql("insert into SPENCODESET(ID,QZF,L1,D1,SX1,L2,D2,SX2,L3,D3,L6,D6,LSH) values(0,'P',1,0,0,3,1,2,2,1,3,1,1)");
                // P + FJSX1 '001' padded to 3 + the last 2 of FJSX3 '12' + running number 001
                // gives P00112001.
                Assert.Equal("P00112001", (string)Log(app.PostJson("api/ShangPinApi/Edit", Goods(1, 1, "", "12"))).Json["data"]);
                // The same attribute combination takes the next running number, 002.
                Assert.Equal("P00112002", (string)app.PostJson("api/ShangPinApi/Edit", Goods(1, 1, "", "12")).Json["data"]);
                // FJSX3 '001' gives '01', a new combination, so its running number starts again at
                // 001.
                Assert.Equal("P00101001", (string)app.PostJson("api/ShangPinApi/Edit", Goods(1, 1, "", "001")).Json["data"]);
                // Each auto-coded goods also gets its code as its ZJF.
                Assert.Equal("P00101001=P00101001,P00112001=P00112001,P00112002=P00112002", Scalar("select group_concat(SPDM||'='||ZJF) from (select * from ShangPin order by SPDM)"));

                // Stock now exists for colour 02 of P00101001.
                Sql("insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL) values('001','P00101001','02','S',5)");
                // An edit dropping colour 02, which has stock, is refused.
                Assert.Equal("商品颜色已占用，无法修改", (string)Log(app.PostJson("api/ShangPinApi/Edit", Goods(0, 0, "P00101001", colors: "\"01\""))).Json["msg"]);
                var noSpecs = JObject.Parse(Goods(0, 0, "P00101001"));
                noSpecs.Remove("color");
                noSpecs.Remove("size");
                // Leaving out the colour and size lists is refused the same way.
                Assert.Equal("商品颜色已占用，无法修改", (string)app.PostJson("api/ShangPinApi/Edit", noSpecs.ToString()).Json["msg"]);
                // Keeping only 02 is accepted, and 01 is removed from SPGG1.
                Assert.Equal("success", (string)app.PostJson("api/ShangPinApi/Edit", Goods(0, 0, "P00101001", colors: "\"02\"")).Json["flag"]);
                Assert.Equal("02", Scalar("select group_concat(GGDM) from SPGG1 where SPDM='P00101001'"));
            }
        }

        [Fact]
        public void The_goods_list_sends_the_main_picture_from_the_3000_folder_when_there_is_no_gallery()
        {
            using (var app = new TestApp().Start())
            {
                SeedGoodsCodes();
                app.PostJson("api/ShangPinApi/Edit", Goods(1, 0, "A1001"));
                // The main picture file is placed in a pic3000 folder under the app's data
                // directory.
                string folder = Path.Combine(app.DataDirectory, "pic3000");
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, "A1001.jpg"), Jpeg(300, 200));
                // Main.PICPATH points the app at that folder, and ShangPin.PIC names the file.
                Sql("insert into Main(ID,PICPATH) values(0,'" + folder + "')");
                Sql("update ShangPin set PIC='A1001.jpg'");
                var row = app.Get("api/ShangPinApi/Get?goodsextend=A1001").Json["data"]["rows"][0];
                // PICDATA is Base64 of the picture, and it decodes to the full 300-pixel width.
                using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)row["PICDATA"]))))
                    Assert.Equal(300, image.Width);
            }
        }

        [Fact]
        public void A_barcode_resolves_by_its_rule_or_mapping_to_goods_price_and_stock()
        {
            using (var app = new TestApp().Start())
            {
                SeedGoodsCodes();
                app.PostJson("api/ShangPinApi/Edit", Goods(1, 0, "A1001"));
                // rule: 8 characters, goods code at 1 (5), colour at 6 (2), size at 8 (1)
                Sql("insert into TM(TMID,GRADE,MODE,MINLEN,MAXLEN,SEPA,P1,L1,F1,P2,L2,F2,P3,L3,F3,STATE,PROJECT) values('1','1',0,8,8,'',1,5,'SPDM',6,2,'GG1DM',8,1,'GG2DM','0','0')");
                Sql("insert into TMDZB(SPTM,SPDM,GG1DM,GG2DM) values('6900000000011','A1001','01','M')");
                // Stock rows for A1001 02/S (SL 12) and 01/M (SL 4).
                Sql("insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('001','A1001','02','S',12,2,1),('001','A1001','01','M',4,0,0)");
                // X1 and X2 are accepted sales to K1. X3, newest and cheapest at 60, is
                // unaccepted.
                Sql("insert into PFXHD(DJBH,RQ,QDDM,DM1,YS) values('X1','2026-12-01','000','K1','1'),('X2','2026-12-05','000','K1','1'),('X3','2026-12-09','000','K1','0')");
                Sql("insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,DJ,SL) values('X1',1,'A1001','01','S',70,1),('X2',1,'A1001','01','S',75,1),('X3',1,'A1001','01','S',60,1)");

                // A100102S splits by the rule into A1001, 02 and S. Result 0 is a hit, the price
                // is BZSJ 99 at ZK 1, and the latest price is 75 from X2, not 60 from X3. The
                // stock fields come from the 02/S row.
                var d = Log(app.Get("api/BarCodeApi/GetInfo?barcode=A100102S&qddm=000&khdm=K1&ckdm=001")).Json["data"];
                Assert.Equal("0/A1001/02/S/99/1/99/75/12/11", string.Join("/", d["Result"], d["GoodsInfo"]["GoodsCode"], d["GoodsInfo"]["ColorCode"], d["GoodsInfo"]["SizeCode"],
                    d["Price"]["CKJ"], d["Price"]["ZK"], d["Price"]["DiscountPrice"], d["Price"]["LatestPrice"], d["Inventory"]["SL"], d["Inventory"]["SL_1"]));
                // 6900000000011 matches no rule and resolves through TMDZB to 01/M. SJ1 80 × 0.9
                // gives 72, and BYZD12 is the BZSJ 99 named by referencePricekind.
                d = Log(app.Get("api/BarCodeApi/GetInfo?barcode=6900000000011&qddm=000&khdm=K1&ckdm=001&pricekind=SJ1&rebate=0.9&adjustprice=0&referencePricekind=BZSJ")).Json["data"];
                Assert.Equal("0/A1001/01/M/80/0.9/72/99/4", string.Join("/", d["Result"], d["GoodsInfo"]["GoodsCode"], d["GoodsInfo"]["ColorCode"], d["GoodsInfo"]["SizeCode"],
                    d["Price"]["CKJ"], d["Price"]["ZK"], d["Price"]["DiscountPrice"], d["Price"]["BYZD12"], d["Inventory"]["SL"]));
                // The resolution is stored in WangPu_BarCodeRecord under the scanned barcode.
                Assert.Equal("A1001/01/M", Scalar("select GoodsCode||'/'||ColorCode||'/'||SizeCode from WangPu_BarCodeRecord where BarCode='6900000000011'"));

                // An unmatched barcode gives Result -1, an empty goods code, price 0 and empty
                // inventory.
                d = app.Get("api/BarCodeApi/GetInfo?barcode=0000&qddm=000&khdm=K1&ckdm=001").Json["data"];
                Assert.Equal("-1//0/", string.Join("/", d["Result"], d["GoodsInfo"]["GoodsCode"], d["Price"]["CKJ"], d["Inventory"]));
                Assert.Equal("对不起,缺少参数rebate", (string)app.Get("api/BarCodeApi/GetInfo?barcode=A100102S&qddm=000&khdm=K1&ckdm=001&pricekind=SJ1").Json["msg"]);
                // qddm is required even with no price parameters.
                Assert.Equal("对不起,缺少参数qddm", (string)app.Get("api/BarCodeApi/GetInfo?barcode=A100102S&khdm=K1&ckdm=001").Json["msg"]);
            }
        }

        /// <summary>
        /// Returns a solid SteelBlue JPEG of the given size, used both as upload content and for
        /// byte comparisons.
        /// </summary>
        private static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap)) g.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        /// <summary>The upload actions read the posted files through HttpContext, so the site runs as ASP.NET hosts it
        /// (<see cref="TestSite"/>) and gets real multipart requests.</summary>
        [Fact]
        public void Pictures_are_uploaded_resized_watermarked_listed_and_deleted_under_the_sites_GoodsImages()
        {
            // The site is disposed at the end of the using block. Execute and Scalar run SQL
            // against it.
            using (var site = new TestSite())
            {
                site.Execute("insert into DanWei(DWDM,DWMC) values('001','piece')");
                for (int i = 1; i <= 10; i++) site.Execute("insert into FJSX" + i + "(SXDM,SXMC) values('001','one')");
                // The goods row with all ten attributes set to '001' is written directly, not
                // through the edit endpoint.
                site.Execute("insert into ShangPin(SPDM,SPMC,DWMC,FJSX1,FJSX2,FJSX3,FJSX4,FJSX5,FJSX6,FJSX7,FJSX8,FJSX9,FJSX10) values('A1001','Tee','001','001','001','001','001','001','001','001','001','001','001')");
                string goods = Path.Combine(site.Root, "GoodsImages", "A1001");

                // A single upload sends a 1600x1000 picture. It is stored under GoodsImages\A1001
                // at 800x500, copied to App_Data\Pic3000 and set as ShangPin.PIC.
                Assert.Equal("200 上传成功", Post(site, "UploadImg", Form("spdm", "A1001", "uploadflag", "1"), "big.jpg"));
                using (var image = Image.FromFile(Path.Combine(goods, "big.jpg"))) Assert.Equal("800x500", image.Width + "x" + image.Height);
                Assert.True(File.Exists(Path.Combine(site.Root, "App_Data", "Pic3000", "big.jpg")));
                Assert.Equal("big.jpg", site.Scalar("select PIC from ShangPin"));

                // Two 400x300 pictures go up with watermark on.
                Assert.Equal("200 上传成功", Post(site, "UploadMultipleImg", Form("spdm", "A1001", "uploadflag", "1", "usercode", "admin", "watermark", "1"), "b.jpg", "c.jpg"));
                // SPTPK stores each name without its extension and usercode as CJR.
                Assert.Equal("b,c/admin", site.Scalar("select group_concat(NAME)||'/'||max(CJR) from SPTPK where SPDM='A1001'"));
                Assert.NotNull(site.Scalar("select BYZD15 from ShangPin"));
                Assert.NotEqual(Jpeg(400, 300), File.ReadAllBytes(Path.Combine(goods, "c.jpg")));  // stamped with 款号:A1001
                // The HTTP status stays 200 and the refusal comes in msg.
                Assert.Equal("200 对不起,缺少参数usercode", Post(site, "UploadMultipleImg", Form("spdm", "A1001", "uploadflag", "1"), "d.jpg"));

                // Replies start with a three-digit status and a space, so Substring(4) leaves the
                // JSON.
                var reply = JToken.Parse(site.Send("POST", "api/ShangPinApi/EditDeleteMulImages", "application/json", System.Text.Encoding.UTF8.GetBytes("{\"spdm\":\"A1001\",\"pic\":\"b.jpg\"}")).Substring(4));
                Assert.Equal("删除成功", (string)reply["msg"]);
                Assert.False(File.Exists(Path.Combine(goods, "b.jpg")));
                // After b.jpg is deleted, the image list shows c.jpg as PIC and as the only extra
                // picture.
                var list = JToken.Parse(site.Send("GET", "api/ShangPinApi/GetOfImageAssistant?goodsextend=A1001").Substring(4))["data"]["rows"][0];
                Assert.Equal("c.jpg/c.jpg", list["PIC"] + "/" + string.Join(",", list["MulImages"].Select(x => x["PIC"])));
            }
        }

        /// <summary>
        /// Takes names and values in pairs. A trailing name with no value is dropped by the i + 1
        /// &lt; Length test.
        /// </summary>
        private static MultipartFormDataContent Form(params string[] namesAndValues)
        {
            var form = new MultipartFormDataContent();
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2) form.Add(new StringContent(namesAndValues[i + 1]), namesAndValues[i]);
            return form;
        }

        /// <summary>"status msg" of a multipart upload of the named pictures (the first 1600x1000, the others 400x300).</summary>
        private static string Post(TestSite site, string action, MultipartFormDataContent form, params string[] files)
        {
            // A lone file is sent as 1600x1000 and each file of a set as 400x300. Files go in
            // fields file0, file1, … under the given names.
            for (int i = 0; i < files.Length; i++) form.Add(new ByteArrayContent(i == 0 && files.Length == 1 ? Jpeg(1600, 1000) : Jpeg(400, 300)), "file" + i, files[i]);
            // The body is read out whole, so it can be sent with its Content-Type, which includes
            // the multipart boundary.
            byte[] body = form.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            string reply = site.Send("POST", "api/ShangPinApi/" + action, form.Headers.ContentType.ToString(), body);
            // Keeps the "200 " prefix and appends the reply's msg.
            return reply.Substring(0, 4) + JToken.Parse(reply.Substring(4))["msg"];
        }
    }
}
