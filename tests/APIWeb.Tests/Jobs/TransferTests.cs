using System.Linq;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace APIWeb.Tests.Jobs
{
    public class TransferScratch
    {
        private readonly ITestOutputHelper o;
        public TransferScratch(ITestOutputHelper o) { this.o = o; }

        private const string Rq = "rq=2026-12-01~2026-12-31&billstatus=0&usercode=admin&allchannels=1&allcustomers=1&stocksbrowse=1&onlyeditselfbill=0&pageindex=0&pagesize=10";
        private const string Head = "RQ:'2026-12-01',QDDM:'QD1',DM1:'CK2',DM2:'CK1',DM3:'KH1',DM4:'01',FPLX:'0',ZDR:'admin',BYZD9:0";
        private const string Lines = "inserted:[{MXBH:1,HH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:4,CKJ:10,ZK:1,DJ:10,JE:40},"
                                   + "{MXBH:2,HH:2,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:3,CKJ:20,ZK:1,DJ:20,JE:60}]";

        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM,BYZD8) values('CK1','总仓','QD1','1');
                     insert into CANGKU(CKDM,CKMC,QDDM,BYZD8) values('CK2','分店','QD1','1');
                     insert into KEHU(KHDM,KHMC,JSXZ,XYJE,SFZ) values('KH1','客户','0',1000,1);
                     insert into FHLX(LXDM,LXMC) values('01','发货');
                     insert into DDLX(DDDM,DDMC,BYZD1) values('01','订货','01');
                     insert into FPLX(FPDM,FPMC) values('0','普通');
                     insert into SFKFS(FSDM,FSMC) values('01','现金');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ) values('SP1','衬衫','CS','B1',10);
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ) values('SP2','裤子','KZ','B2',20);
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP2','01','01',5,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK2','SP1','01','01',1,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK2','SP2','01','01',1,0,0);
                     insert into MAIN(ID,BYZD10) values('0','0');
                     insert into MAIN2(ID,BFLT5) values('0',2);
                     insert into MAIN2(ID,FLAG7) values('2',1)").Execute();
            foreach (var rule in new[] { "003,804,80402003,DB", "003,804,80403003,DT", "003,804,80402001,DD", "003,804,80403001,DS", "003,804,80402002,DF", "003,804,80403002,DN",
                                         "011,81103,81103001,TZ", "011,81103,81103002,FY", "011,81103,81103004,SK" })
            {
                var v = rule.Split(',');
                Db.Context("Sys").Sql("insert into SM_BillCodingRule(vListID,vModuleID,vFuncID,vPrefix,vDateFormat,iSerialLen,iSerialNo,vSerialDate) values(@0,@1,@2,@3,'',3,0,'')",
                    v[0], v[1], v[2], v[3]).Execute();
            }
            return db;
        }

        private TestApp.Reply P(TestApp app, string url, string body) { var r = app.PostJson(url, body); o.WriteLine("POST " + url + " " + body + "\n=> " + r); return r; }
        private TestApp.Reply G(TestApp app, string url) { var r = app.Get(url); o.WriteLine("GET " + url + "\n=> " + r); return r; }
        private void Q(IDbContext db, string sql) { o.WriteLine(sql + " => " + JToken.FromObject(db.Sql(sql).QueryMany<object>()).ToString(Newtonsoft.Json.Formatting.None)); }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void Qddbd(int bt)
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                string t = bt == 0 ? "QDDBD" : "QDTHD";
                var r = P(app, "api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:''," + Head + ",YS:0,SH:0,SL:7,JE:100},list:{" + Lines + "},receipt:[{MXBH:1,KMDM:'01',JE:50,BZ:''}],cost:[{MXBH:1,KMDM:'01',JE:5,BZ:''}]}");
                string djbh = (string)r.Json["data"]["DJBH"];
                Q(Db.Context("Sys"), "select * from Sys_Api_Log");
                r = P(app, "api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',BZ:'改'},list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:2,JE:20}],deleted:[{DJBH:'" + djbh + "',MXBH:2}],inserted:[{MXBH:3,HH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:1,CKJ:20,ZK:1,DJ:20,JE:20}]}}");
                G(app, "api/QDDBDApi/GetDetails?billtype=" + bt + "&djbh=" + djbh + "&dm1=KH1");
                G(app, "api/QDDBDApi/Get?billtype=" + bt + "&" + Rq);
                G(app, "api/QDDBDApi/Get?billtype=" + bt + "&spdm=SP2&mxzy=&bz=改&" + Rq.Replace("billstatus=0", "billstatus=1"));
                G(app, "api/QDDBDApi/Get?billtype=" + bt + "&" + Rq.Replace("usercode=admin", "usercode=u1&username=u1&vDefine3=0").Replace("allchannels=1", "allchannels=0").Replace("stocksbrowse=1", "stocksbrowse=0"));
                G(app, "api/QDDBDApi/Get?billtype=" + bt + "&" + Rq.Replace("rq=2026-12-01~2026-12-31&", ""));
                P(app, "api/QDDBDApi/EditPrint", "{djbh:'" + djbh + "',billtype:" + bt + ",count:2}");
                Q(db, "select * from " + t);
                Q(db, "select * from " + t + "MX");
                // settle out
                string settle = bt == 0 ? "YS:1,SH:0,YSR:'admin'" : "YS:0,SH:1,SHR:'admin'";
                r = P(app, "api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "'," + Head + "," + settle + ",LL:1,ZSR:'01',SL:3,JE:40,ZRJE:1,FYJE:5,SSJE:30,SKBZ:'收'}}");
                Q(db, "select * from SPKCB");
                Q(db, "select * from YSYF");
                Q(db, "select * from XHSKD");
                Q(db, "select * from XHSKDMX");
                Q(db, "select * from XHSKDMX1");
                Q(db, "select * from YSTZD");
                Q(db, "select * from XHFYD");
                Q(db, "select * from " + t);
                P(app, "api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "'," + settle + "}}");
                r = P(app, "api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',YS:1,SH:1,YSR:'admin',SHR:'admin'}}");
                Q(db, "select * from SPKCB");
                Q(db, "select * from " + t);
                P(app, "api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',YS:1,SH:1,YSR:'admin',SHR:'admin'}}");
                G(app, "api/QDDBDApi/GetLedger?khdm=KH1");
                G(app, "api/QDDBDApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                G(app, "api/QDDBDApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=CK2");
                G(app, "api/QDDBDApi/GetInventory?ckdm=CK1&spdm=SP1");
                G(app, "api/QDDBDApi/GetHistorySale?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                G(app, "api/QDDBDApi/GetMoreHistorySale?qddm=QD1&khdm=CK2&spdm=SP1&pageindex=0&pagesize=10");
                G(app, "api/QDDBDApi/GetMoreHistorySaleBySJ?qddm=QD1&khdm=CK2&spdm=SP1&pageindex=0&pagesize=10");
                P(app, "api/QDDBDApi/EditDelete", "{billtype:" + bt + "}");
                P(app, "api/QDDBDApi/EditDelete", "{djbh:'" + djbh + "',billtype:" + bt + "}");
                Q(db, "select count(*) from " + t + "MX");
            }
        }
    }
}
