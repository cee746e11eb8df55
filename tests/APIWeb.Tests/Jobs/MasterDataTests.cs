using System.Linq;
using Bralalia.Data;
using Xunit;
using Xunit.Abstractions;

namespace APIWeb.Tests.Jobs
{
    public class MasterDataTests
    {
        private readonly ITestOutputHelper output;
        public MasterDataTests(ITestOutputHelper output) { this.output = output; }

        private TestApp.Reply Log(TestApp.Reply r) { output.WriteLine(r.ToString()); return r; }

        [Fact]
        public void Scratch_J12_J15()
        {
            using (var app = new TestApp().Start())
            {
                var db = Db.Context("Bus");
                for (int i = 1; i <= 10; i++)
                {
                    Log(app.PostJson("api/FJSXApi/EditForFJSX" + i, "{\"form\":{\"IsNew\":1,\"SXDM\":\"\",\"SXMC\":\"A" + i + "\"}}"));
                    Log(app.PostJson("api/FJSXApi/EditForFJSX" + i, "{\"form\":{\"IsNew\":1,\"SXDM\":\"\",\"SXMC\":\"B" + i + "\"}}"));
                }
                Log(app.PostJson("api/FJSXApi/EditForFJSX3", "{\"form\":{\"IsNew\":0,\"SXDM\":\"002\",\"SXMC\":\"Changed\",\"BYZD1\":\"x\"}}"));
                Log(app.PostJson("api/FJSXApi/EditForFJSX3", "{\"form\":{\"IsNew\":0,\"SXDM\":\"\",\"SXMC\":\"nocode\"}}"));
                Log(app.PostJson("api/FJSXApi/EditForFJSX3", "{}"));
                output.WriteLine(string.Join(";", db.Sql("select SXDM||'='||SXMC||'/'||ifnull(BYZD1,'') from FJSX3").QueryMany<string>()));

                db.Sql("insert into QuDao(QDDM,QDMC) values('000','Main channel')").Execute();
                db.Sql("insert into KHLB(LBDM,LBMC) values('000','Retail')").Execute();
                db.Sql("insert into QuYu(QYDM,QYMC) values('000','North')").Execute();
                db.Sql("insert into YuanGong(YGDM,YGMC) values('001','Li')").Execute();
                Log(app.PostJson("api/KeHuApi/Edit", "{\"form\":{\"IsNew\":1,\"AutoCodeFlag\":1,\"KHDM\":\"\",\"KHMC\":\"张三商行\",\"QDDM\":\"000\",\"LBDM\":\"000\",\"QYDM\":\"000\",\"XZDM\":1,\"YGDM\":\"001\",\"JGSD\":\"BZSJ\",\"ZK\":1}}"));
                Log(app.PostJson("api/KeHuApi/Edit", "{\"form\":{\"IsNew\":1,\"AutoCodeFlag\":1,\"KHDM\":\"\",\"KHMC\":\"李四门店\",\"QDDM\":\"000\",\"LBDM\":\"000\",\"QYDM\":\"000\",\"XZDM\":2,\"YGDM\":\"001\",\"JGSD\":\"1\",\"ZK\":0.9,\"SJ\":\"13900000000\"}}"));
                Log(app.PostJson("api/KeHuApi/Edit", "{\"form\":{\"IsNew\":1,\"AutoCodeFlag\":1,\"KHDM\":\"\",\"KHMC\":\"张三商行\",\"QDDM\":\"000\",\"LBDM\":\"000\",\"QYDM\":\"000\",\"XZDM\":1}}"));
                Log(app.PostJson("api/KeHuApi/Edit", "{\"form\":{\"IsNew\":1,\"AutoCodeFlag\":0,\"KHDM\":\"000001\",\"KHMC\":\"X\",\"QDDM\":\"000\",\"LBDM\":\"000\",\"QYDM\":\"000\",\"XZDM\":1}}"));
                Log(app.PostJson("api/KeHuApi/Edit", "{\"form\":{\"IsNew\":0,\"AutoCodeFlag\":0,\"KHDM\":\"000002\",\"KHMC\":\"李四新店\",\"ZJF\":\"\",\"XZDM\":2,\"SJ\":\"13911111111\"}}"));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from KeHu").QueryMany<dynamic>()));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from CangKu").QueryMany<dynamic>()));
                Log(app.Get("api/KeHuApi/Get?usercode=admin&allchannels=1&allareas=1&allcustomers=1&customerextend=ZS&page=1&rows=20"));
                Log(app.Get("api/KeHuApi/Get?usercode=admin&allchannels=1&allareas=1&allcustomers=1&pageindex=0&pagesize=10"));
                Log(app.Get("api/KeHuApi/Get?usercode=u1&allchannels=0&allareas=1&allcustomers=0&xzdm=2"));
                Log(app.Get("api/KeHuApi/Get?allchannels=1&allareas=1&allcustomers=1"));
                Log(app.PostForm("api/KeHuApi/CheckArgumentForGet", "allchannels", "1"));

                db.Sql("insert into GHSLB(LBDM,LBMC) values('000','Fabric')").Execute();
                db.Sql("insert into GHSSX(SXDM,SXLX,SXMC,XTMR) values('A1','1','attr1','1')").Execute();
                db.Sql("insert into GHSSX(SXDM,SXLX,SXMC,XTMR) values('B9','3','attr3','1')").Execute();
                Log(app.PostJson("api/SupplierApi/Edit", "{\"form\":{\"IsNew\":1,\"GHSDM\":\"G001\",\"GHSMC\":\"Textile Mill\",\"LBDM\":\"000\",\"QDDM\":\"000\",\"QYDM\":\"000\",\"YGDM\":\"001\",\"SJ\":\"139\",\"DZ\":\"Road 1\"}}"));
                Log(app.PostJson("api/SupplierApi/Edit", "{\"form\":{\"IsNew\":1,\"GHSDM\":\"G002\",\"GHSMC\":\"Button Co\",\"LBDM\":\"000\",\"QDDM\":\"000\",\"QYDM\":\"000\",\"YGDM\":\"001\"}}"));
                Log(app.PostJson("api/SupplierApi/Edit", "{\"form\":{\"IsNew\":1,\"GHSDM\":\"G001\",\"GHSMC\":\"dup\"}}"));
                Log(app.PostJson("api/SupplierApi/Edit", "{\"form\":{\"IsNew\":0,\"GHSDM\":\"G002\",\"GHSMC\":\"Button Co Ltd\"}}"));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from GongHuoShang").QueryMany<dynamic>()));
                Log(app.Get("api/SupplierApi/Get?GHSMC=Mill&page=1&rows=20"));
                Log(app.Get("api/SupplierApi/Get?pageindex=0&pagesize=10"));
                Log(app.Get("api/SupplierApi/GetDetails?GHSDM=G002"));
                Log(app.Get("api/SupplierApi/GetDetails"));

                Log(app.PostJson("api/CangKuApi/Edit", "{\"form\":{\"CKDM\":\"000002\",\"CKMC\":\"Store renamed\",\"BZ\":\"memo\"}}"));
                Log(app.PostJson("api/CangKuApi/Edit", "{\"form\":{\"CKDM\":\"001\",\"CKMC\":\"Main warehouse\"}}"));
                Log(app.PostJson("api/CangKuApi/Edit", "{\"form\":{\"CKDM\":\"001\",\"CKMC\":\"Main warehouse 2\",\"NOPE\":1}}"));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from CangKu").QueryMany<dynamic>()));
            }
        }
    
        [Fact]
        public void Scratch_J16_J18()
        {
            using (var app = new TestApp().Start())
            {
                var db = Db.Context("Bus");
                db.Sql("insert into DanWei(DWDM,DWMC) values('001','piece')").Execute();
                for (int i = 1; i <= 10; i++)
                    db.Sql("insert into FJSX" + i + "(SXDM,SXMC) values('000','none" + i + "'),('001','one" + i + "'),('12','twelve" + i + "')").Execute();
                db.Sql("insert into GuiGe1(GGDM,GGMC) values('01','Red'),('02','Blue')").Execute();
                db.Sql("insert into GuiGe2(GGDM,GGMC,GGWZ2) values('S','Small',1),('M','Medium',2),('L','Large',3)").Execute();
                db.Sql("insert into Group2(GPDM,GPMC) values('G1','Adult')").Execute();
                db.Sql("insert into GPGG2(GGDM,GPDM) values('S','G1'),('M','G1'),('L','G1')").Execute();
                db.Sql("insert into SPENCODESET(ID,QZF,L1,D1,SX1,L2,D2,SX2,L3,D3,L6,D6,LSH) values(0,'P',1,0,0,3,1,2,2,1,3,1,1)").Execute();
                string goods = "{\"goods\":{\"IsNew\":1,\"AutoCodeFlag\":0,\"SPDM\":\"A1001\",\"SPMC\":\"Tee\",\"DWMC\":\"001\",\"FJSX1\":\"001\",\"FJSX2\":\"001\",\"FJSX3\":\"001\",\"FJSX4\":\"001\",\"FJSX5\":\"000\",\"FJSX6\":\"000\",\"FJSX7\":\"000\",\"FJSX8\":\"000\",\"FJSX9\":\"000\",\"FJSX10\":\"000\",\"BZSJ\":99},\"color\":[{\"GGDM\":\"01\"},{\"GGDM\":\"02\"}],\"size\":[{\"GGDM\":\"M\"},{\"GGDM\":\"S\"}],\"tms\":[{\"TMID\":\"6900000000011\",\"bPrint\":0},{\"TMID\":\"6900000000028\",\"bPrint\":1}]}";
                Log(app.PostJson("api/ShangPinApi/Edit", goods));
                Log(app.PostJson("api/ShangPinApi/Edit", goods));
                Log(app.PostJson("api/ShangPinApi/Edit", goods.Replace("A1001", "").Replace("\"AutoCodeFlag\":0", "\"AutoCodeFlag\":1").Replace("\"FJSX3\":\"001\"", "\"FJSX3\":\"12\"")));
                Log(app.PostJson("api/ShangPinApi/Edit", goods.Replace("A1001", "").Replace("\"AutoCodeFlag\":0", "\"AutoCodeFlag\":1").Replace("\"FJSX3\":\"001\"", "\"FJSX3\":\"12\"")));
                Log(app.PostJson("api/ShangPinApi/Edit", goods.Replace("A1001", "").Replace("\"AutoCodeFlag\":0", "\"AutoCodeFlag\":1")));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from SPENCODESETLSH").QueryMany<dynamic>()));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from ShangPin").QueryMany<dynamic>()));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from ShangPinTM").QueryMany<dynamic>()));
                // edit: drop colour 02 while it is in stock
                db.Sql("insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL) values('001','A1001','02','M',5),('001','A1001','01','M',7)").Execute();
                Log(app.PostJson("api/ShangPinApi/Edit", goods.Replace("\"IsNew\":1", "\"IsNew\":0").Replace(",{\"GGDM\":\"02\"}", "")));
                Log(app.PostJson("api/ShangPinApi/Edit", goods.Replace("\"IsNew\":1", "\"IsNew\":0").Replace("\"SPMC\":\"Tee\"", "\"SPMC\":\"Tee2\"").Replace("{\"GGDM\":\"S\"}", "{\"GGDM\":\"L\"}")));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from SPGG2").QueryMany<dynamic>()));
                Log(app.PostJson("api/ShangPinApi/Edit", "{\"goods\":{\"SPMC\":\"x\"},\"color\":[],\"size\":[]}"));
                Log(app.Get("api/ShangPinApi/Get?goodsextend=A10&fjsx1=001&pageindex=0&pagesize=20"));
                Log(app.Get("api/ShangPinApi/Get?allbreeds=0&usercode=u1"));
                Log(app.Get("api/ShangPinApi/GetSingle?goodsextend=A1001"));
                Log(app.Get("api/ShangPinApi/GetSingle?goodsextend=NOPE"));
                Log(app.PostJson("api/ShangPinApi/EditDelete", "{\"spdm\":\"P0011201\",\"username\":\"admin\"}"));
                Log(app.PostJson("api/ShangPinApi/EditDelete", "{\"spdm\":\"NOPE\",\"username\":\"admin\"}"));
                Log(app.PostJson("api/ShangPinApi/EditDelete", "{\"spdm\":\"A1001\"}"));

                // J18
                db.Sql("insert into TM(TMID,GRADE,MODE,MINLEN,MAXLEN,SEPA,P1,L1,F1,P2,L2,F2,P3,L3,F3,STATE,PROJECT) values('1','1',0,8,8,'',1,5,'SPDM',6,2,'GG1DM',8,1,'GG2DM','0','0')").Execute();
                db.Sql("insert into TMDZB(SPTM,SPDM,GG1DM,GG2DM) values('6900000000011','A1001','01','M')").Execute();
                db.Sql("update SHANGPIN set SJ1=80 where SPDM='A1001'").Execute();
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=A100101M&qddm=000&khdm=K0001&ckdm=001"));
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=6900000000011&qddm=000&khdm=K0001&ckdm=001&pricekind=SJ1&rebate=0.9&adjustprice=0&referencePricekind=BZSJ"));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(db.Sql("select * from WangPu_BarCodeRecord").QueryMany<dynamic>()));
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=6900000000011&qddm=000&khdm=K0001&ckdm=001"));
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=999&qddm=000&khdm=K0001&ckdm=001"));
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=999&qddm=000"));
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=999&qddm=000&khdm=K1&pricekind=SJ1"));
                Log(app.Get("api/BarCodeApi/GetInfo?barcode=A100101M&qddm=000&khdm=K0001"));
                output.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(Db.Context("Sys").Sql("select * from Sys_Api_Log").QueryMany<dynamic>()));
            }
        }
    }
}
