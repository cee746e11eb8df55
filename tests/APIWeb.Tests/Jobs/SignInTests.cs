/*
 * Sign-in and app-setup tests. Each test starts a TestApp, seeds users into the "Sys" database and
 * business rows into "Bus" where it needs them, and posts JSON to the login, store, device,
 * parameter, caption and print-template endpoints. It then checks both the replies and the rows
 * left behind. Login builds the sign-in body, and Seed returns the "Bus" context so a test can
 * query the device table afterwards. Several tests depend on call order: a device first appears at
 * sign-in, and later sign-ins read the store and template saved in between.
 */
using System.Linq;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Sign-in to the back office and to a shop, devices, the app's stores, app parameters, screen captions and
    /// the print template (LoginApi, DeviceInfoApi, StoreApi, ParamSettingApi, UIConfigureApi, PrintTemplateApi).</summary>
    public class SignInTests
    {
        /// <summary>
        /// Builds the body that VerifyLogin and VerifyLogin1 read; JObject quotes and escapes each
        /// value.
        /// </summary>
        private static string Login(string version, string user, string password, string token)
        {
            return new JObject { ["version"] = version, ["usercode"] = user, ["password"] = password, ["token"] = token }.ToString();
        }

        /// <summary>User admin / 123456 (stored as GEncypt gives it), a stopped user u2, price names in Main.</summary>
        private static IDbContext Seed()
        {
            // Both users share the one encrypted password passed as @0. Only admin has a role, R1,
            // with two granted functions, while R2's function belongs to no user.
            Db.Context("Sys").Sql(@"insert into SM_USER(vUserCode,vUserName,vPassword,bAdmin,bStop) values('admin','管理员',@0,1,0);
                insert into SM_USER(vUserCode,vUserName,vPassword,bAdmin,bStop) values('u2','二号',@0,0,1);
                insert into SM_Authority(vRoleCode,vUserCode) values('R1','admin');
                insert into SM_RoleFuncs(vRoleCode,vFuncID) values('R1','8110500305'); insert into SM_RoleFuncs(vRoleCode,vFuncID) values('R1','8020200307');
                insert into SM_RoleFuncs(vRoleCode,vFuncID) values('R2','8030500203')", Bralalia.Utils.GEncypt.Encrypt("123456")).Execute();
            // Main row 0 names two price columns, and admin's UserPrice row sets bBZJJ and bBZSJ.
            // Only Y1 is marked bWorkMan, and admin has two channels.
            var db = Db.Context("Bus");
            db.Sql(@"insert into Main(ID,SPJMC1,SPJMC4) values(0,'进价A','零售价');
                insert into UserPrice(vUserCode,bBZJJ,bBZSJ,bSJ1) values('admin',1,1,0);
                insert into YuanGong(YGDM,YGMC,bWorkMan) values('Y1','张',1); insert into YuanGong(YGDM,YGMC,bWorkMan) values('Y2','李',0);
                insert into YHZH(ZHDM,ZHMC) values('01','现金'); insert into YHZH(ZHDM,ZHMC) values('02','工行');
                insert into UserParams(vUserCode,bAllAreas,bAllChannels,bAllBreeds,bAllStocks,bAllCustomers,bAllVendors,BYZD10,BYZD12)
                    values('admin',1,0,1,1,1,1,'1','1');
                insert into USERCHANNELS(vUserCode,QDDM) values('admin','QD1'); insert into USERCHANNELS(vUserCode,QDDM) values('admin','QD2')").Execute();
            // Returned so the caller can query WangPu_DeviceInfo on the same context.
            return db;
        }

        [Fact]
        public void VerifyLogin_checks_the_user_registers_the_device_and_returns_the_user_context()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                var r = app.PostJson("api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "123456", "DEV-0001"));
                Assert.Equal("success", (string)r.Json["flag"]);
                var d = r.Json["data"];
                // A device not yet tied to a store signs in on store 1, which carries its default
                // name.
                Assert.Equal(1, (int)d["StoreCode"]);
                Assert.Equal("未定义", (string)d["StoreName"]);
                // Only the two price names seeded in Main come back with Enable 1.
                Assert.Equal(new[] { "进价A", "零售价" }, d["UserPrice"].Where(p => (int)p["Enable"] == 1).Select(p => (string)p["Name"]));
                // Y2 has bWorkMan 0, and Y1 is the only employee returned.
                Assert.Equal("Y1", (string)d["YuanGong"].Single()["YGDM"]);
                Assert.Equal(new[] { "QD1", "QD2" }, d["UserChannels"].Select(c => (string)c["QDDM"]));
                // UserAreas is null, even though admin's bAllAreas is 1.
                Assert.Equal(JTokenType.Null, d["UserAreas"].Type);
                // Only 8110500305 of R1's two function IDs is returned.
                Assert.Equal("8110500305", (string)d["Functions"].Single()["FuncCode"]);
                Assert.Equal(1, (int)d["ZXMAIN"]["UserRight"]["GoodsBrowse"]);
                Assert.Equal(1, (int)d["ParamSetting"]["ID"]);
                Assert.Equal("小票抬头", (string)d["PFTemplate"]["Title"]);
                // The new token is registered on store 1 under the user's name.
                Assert.Equal("管理员", db.Sql("select UsePerson from WangPu_DeviceInfo where DeviceID='DEV-0001' and StoreCode=1").QuerySingle<string>());

                // Signing in again through VerifyLogin1 with the same token leaves the device
                // table at one row.
                r = app.PostJson("api/LoginApi/VerifyLogin1", Login("V1.3.0", "admin", "123456", "DEV-0001"));
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal(1, db.Sql("select count(*) from WangPu_DeviceInfo").QuerySingle<int>());
            }
        }

        [Fact]
        public void VerifyLogin_refuses_an_old_app_an_unknown_or_stopped_user_and_a_wrong_password()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // Each case is an endpoint, a body and the expected message. The cases are an
                // older version, a lower-case version on VerifyLogin1, a body with no fields, an
                // unknown user, a stopped user, and a wrong and an empty password.
                var cases = new[]
                {
                    new[] { "api/LoginApi/VerifyLogin", Login("V1.2.8", "admin", "123456", "D"), "对不起,App版本过低,请升级!" },
                    new[] { "api/LoginApi/VerifyLogin1", Login("v1.2.8", "admin", "123456", "D"), "参数传递错误!" },
                    new[] { "api/LoginApi/VerifyLogin1", "{}", "参数传递错误!" },
                    new[] { "api/LoginApi/VerifyLogin", Login("V1.3.0", "nobody", "123456", "D"), "对不起,用户输入错误" },
                    new[] { "api/LoginApi/VerifyLogin", Login("V1.3.0", "u2", "123456", "D"), "对不起,用户[u2]已停用" },
                    new[] { "api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "1234567", "D"), "对不起,密码输入错误" },
                    new[] { "api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "", "D"), "对不起,密码输入错误" },
                };
                foreach (var c in cases)
                {
                    var r = app.PostJson(c[0], c[1]);
                    Assert.Equal("error", (string)r.Json["flag"]);
                    Assert.Equal(c[2], (string)r.Json["msg"]);
                }
                // None of the failed attempts registers a device.
                Assert.Equal(0, Db.Context("Bus").Sql("select count(*) from WangPu_DeviceInfo").QuerySingle<int>());
            }
        }

        [Fact]
        public void VerifyLoginShop_returns_the_shop_its_assistants_cashier_ways_and_price_column()
        {
            using (var app = new TestApp().Start())
            {
                // Shop users live in UR_USERS. shop01 is active in org O1, whose ORG_UNUSED1
                // points to shop S001; shop02 is inactive; shop03 is in O9, which has no
                // SYS_ORGANIZATION row.
                Db.Context("Bus").Sql(@"insert into Main(ID,SPJMC5) values(0,'门店价');
                    insert into UR_USERS(USER_ID,USER_LOGIN_NAME,USER_NAME,USER_ORG_ID,USER_ACTIVE,USER_LOGIN_PASSWD) values('1','shop01','店长','O1',1,@0);
                    insert into UR_USERS(USER_ID,USER_LOGIN_NAME,USER_NAME,USER_ORG_ID,USER_ACTIVE,USER_LOGIN_PASSWD) values('2','shop02','离职','O1',0,@0);
                    insert into UR_USERS(USER_ID,USER_LOGIN_NAME,USER_NAME,USER_ORG_ID,USER_ACTIVE,USER_LOGIN_PASSWD) values('3','shop03','无店','O9',1,@0);
                    insert into SYS_ORGANIZATION(ORG_ID,ORG_UNUSED1) values('O1','S001');
                    insert into KEHU(KHDM,KHMC,QYDM,QDDM,MRCK,JGSD,ZK) values('S001','一号店','QY1','QD1','CK1','sj1',0.9);
                    insert into DianYuan(DYDM,DYMC,XZDM,KHDM,DYXB,ZDZK) values('D1','甲','0','S001',null,0.8);
                    insert into DianYuan(DYDM,DYMC,XZDM,KHDM,DYXB,ZDZK) values('D2','乙','0','S001','1',0.7);
                    insert into DianYuan(DYDM,DYMC,XZDM,KHDM) values('D3','丙','1','S001');
                    insert into DianYuan(DYDM,DYMC,XZDM,KHDM) values('D4','丁','0','S002');
                    insert into PosJS(JSDM,JSMC,XZDM,JSZL) values('01','现金','0','0'); insert into PosJS(JSDM,JSMC,XZDM,JSZL) values('02','刷卡','0','1')", Bralalia.Utils.GEncypt.Encrypt("123456")).Execute();
                var r = app.PostJson("api/LoginApi/VerifyLoginShop", "{usercode:'shop01',password:'123456',token:'POS-01'}");
                Assert.Equal("success", (string)r.Json["flag"]);
                var shop = r.Json["data"]["ShopInfo"];
                Assert.Equal("S001", (string)shop["ShopCode"]);
                Assert.Equal("CK1", (string)shop["CKDM"]);
                // S001's JGSD of sj1 comes back as JGSDValue 4.
                Assert.Equal(4, (int)shop["JGSDValue"]);
                // D3 (XZDM 1) and D4 (shop S002) are left out.
                Assert.Equal(new[] { "D1", "D2" }, r.Json["data"]["DianYuan"].Select(x => (string)x["DYDM"]));
                Assert.Equal(new[] { "现金", "刷卡" }, r.Json["data"]["CashierWay"].Select(x => (string)x["JSMC"]));
                // Index 4 of UserPrice, the fifth entry, takes its name from SPJMC5.
                Assert.Equal("门店价", (string)r.Json["data"]["UserPrice"][4]["Name"]);

                // shop02 is refused as stopped even though no password is sent; shop03 sends the
                // password and fails on its missing shop.
                Assert.Equal("对不起,该用户已停用", (string)app.PostJson("api/LoginApi/VerifyLoginShop1", "{usercode:'shop02'}").Json["msg"]);
                Assert.Equal("对不起,关联门店不存在", (string)app.PostJson("api/LoginApi/VerifyLoginShop1", "{usercode:'shop03',password:'123456'}").Json["msg"]);
                Assert.Equal("对不起,用户输入错误", (string)app.PostJson("api/LoginApi/VerifyLoginShop", "{usercode:'nobody'}").Json["msg"]);
                Assert.Equal("对不起,密码输入错误", (string)app.PostJson("api/LoginApi/VerifyLoginShop", "{usercode:'shop01',password:'x'}").Json["msg"]);
            }
        }

        [Fact]
        public void Stores_get_new_codes_unique_names_and_devices_are_assigned_to_them()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // StoreCode 0 asks for a new code; store 1 already exists, so these two stores
                // become 2 and 3.
                Assert.Equal("success", (string)app.PostJson("api/StoreApi/Edit", "{form:{StoreCode:0,StoreName:'广州店'}}").Json["flag"]);
                Assert.Equal("success", (string)app.PostJson("api/StoreApi/Edit", "{form:{StoreCode:0,StoreName:'深圳店'}}").Json["flag"]);
                // A third store with a name already in use is refused.
                var r = app.PostJson("api/StoreApi/Edit", "{form:{StoreCode:0,StoreName:'深圳店'}}");
                Assert.Equal("对不起,深圳店已存在", (string)r.Json["msg"]);
                // A non-zero StoreCode renames that store in place.
                Assert.Equal("success", (string)app.PostJson("api/StoreApi/Edit", "{form:{StoreCode:2,StoreName:'广州一店'}}").Json["flag"]);
                r = app.Get("api/StoreApi/Get");
                // Get lists every store by code, including store 1.
                Assert.Equal(new[] { "1 未定义", "2 广州一店", "3 深圳店" }, r.Json["data"].Select(s => s["StoreCode"] + " " + s["StoreName"]));
                Assert.Equal("深圳店", (string)app.Get("api/StoreApi/Get?storecode=3").Json["data"].Single()["StoreName"]);

                // Signing in first registers DEV-0001 on store 1, so the Edit below moves an
                // existing device to store 2.
                app.PostJson("api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "123456", "DEV-0001"));
                Assert.Equal("success", (string)app.PostJson("api/DeviceInfoApi/Edit", "{form:{DeviceID:'DEV-0001',StoreCode:2,UsePerson:'admin'}}").Json["flag"]);
                // DEV-0002 is new and is created with the given store, user and RegDate.
                Assert.Equal("success", (string)app.PostJson("api/DeviceInfoApi/Edit", "{form:{DeviceID:'DEV-0002',StoreCode:3,UsePerson:'li',RegDate:'2026-12-01 09:00:00'}}").Json["flag"]);
                r = app.Get("api/DeviceInfoApi/Get");
                Assert.Equal(new[] { "DEV-0001 2 admin", "DEV-0002 3 li" }, r.Json["data"].Select(s => s["DeviceID"] + " " + s["StoreCode"] + " " + s["UsePerson"]));
                // Get joins each device with its store's name.
                Assert.Equal(new[] { "广州一店", "深圳店" }, r.Json["data"].Select(s => (string)s["StoreName"]));
                Assert.Equal(3, (int)app.Get("api/DeviceInfoApi/Get?deviceid=DEV-0002").Json["data"].Single()["StoreCode"]);
                // An unknown deviceid gives an empty data array, not an error.
                Assert.Empty(app.Get("api/DeviceInfoApi/Get?deviceid=NOPE").Json["data"]);

                // Signing in on the device now gives its store and that store's print template, created on first use.
                r = app.PostJson("api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "123456", "DEV-0001"));
                Assert.Equal("广州一店", (string)r.Json["data"]["StoreName"]);
                Assert.Equal(2, (int)r.Json["data"]["PFTemplate"]["ID"]);
            }
        }

        [Fact]
        public void App_parameters_and_enabled_functions_are_saved_and_read_back()
        {
            using (var app = new TestApp().Start())
            {
                // Only AutoJZForPF and EnablePFXHD are sent for setting row 1.
                var r = app.PostJson("api/ParamSettingApi/Edit", "{form:{ID:1,AutoJZForPF:0,EnablePFXHD:1}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                r = app.Get("api/ParamSettingApi/Get");
                Assert.Equal(0, (int)r.Json["data"]["AutoJZForPF"]);
                Assert.Equal(1, (int)r.Json["data"]["EnablePFXHD"]);
                // AutoJZForPH was not sent and reads 1.
                Assert.Equal(1, (int)r.Json["data"]["AutoJZForPH"]);

                var db = Db.Context("Bus");
                app.PostJson("api/ParamSettingApi/EditFunction", "{list:{inserted:[{FuncCode:'PFXHD'},{FuncCode:'SPJHD'}]}}");
                Assert.Equal(new[] { "PFXHD", "SPJHD" }, db.Sql("select FuncCode from WangPu_Function order by FuncCode").QueryMany<string>());
                // A second save replaces the whole set, leaving only DKGZT.
                r = app.PostJson("api/ParamSettingApi/EditFunction", "{list:{inserted:[{FuncCode:'DKGZT'}]}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal(new[] { "DKGZT" }, db.Sql("select FuncCode from WangPu_Function").QueryMany<string>());
                // A list with the same FuncCode twice is refused, and nothing of it is kept: the
                // set saved before stays as it was.
                r = app.PostJson("api/ParamSettingApi/EditFunction", "{list:{inserted:[{FuncCode:'PFXHD'},{FuncCode:'PFXHD'}]}}");
                Assert.Equal("error", (string)r.Json["flag"]);
                Assert.Equal(new[] { "DKGZT" }, db.Sql("select FuncCode from WangPu_Function").QueryMany<string>());
            }
        }

        [Fact]
        public void Screen_captions_replace_the_rows_of_one_screen_and_a_failed_save_keeps_them()
        {
            using (var app = new TestApp().Start())
            {
                var db = Db.Context("Bus");
                // This caption row belongs to another screen, SPJHD, and the PFXHD saves must
                // leave it alone.
                db.Sql("insert into WangPu_UIConfigure(TableName,NameKey,CaptionName,IsVisible) values('SPJHD','BZ','备注',1)").Execute();
                app.PostJson("api/UIConfigureApi/Edit", "{tablename:'PFXHD',list:[{TableName:'PFXHD',NameKey:'BZ',CaptionName:'Memo',IsVisible:1},{TableName:'PFXHD',NameKey:'YS',CaptionName:'Checked',IsVisible:0}]}");
                // The second save for PFXHD drops YS and rewrites BZ, so only its list remains for
                // that screen.
                var r = app.PostJson("api/UIConfigureApi/Edit", "{tablename:'PFXHD',list:[{TableName:'PFXHD',NameKey:'BZ',CaptionName:'Note',IsVisible:0}]}");
                Assert.Equal("success", (string)r.Json["flag"]);
                // Joins each row into TableName.NameKey=CaptionName followed by IsVisible, ordered
                // by table.
                const string rows = "select TableName||'.'||NameKey||'='||CaptionName||IsVisible from WangPu_UIConfigure order by TableName";
                Assert.Equal(new[] { "PFXHD.BZ=Note0", "SPJHD.BZ=备注1" }, db.Sql(rows).QueryMany<string>());

                // A save without list fails and leaves the rows of both screens unchanged.
                r = app.PostJson("api/UIConfigureApi/Edit", "{tablename:'PFXHD'}");
                Assert.Equal("error", (string)r.Json["flag"]);
                Assert.Equal(new[] { "PFXHD.BZ=Note0", "SPJHD.BZ=备注1" }, db.Sql(rows).QueryMany<string>());
            }
        }

        [Fact]
        public void Print_template_of_a_store_is_saved_and_given_at_sign_in()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // The first sign-in registers DEV-0001 on store 1 before the template is edited.
                app.PostJson("api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "123456", "DEV-0001"));
                var r = app.PostJson("api/PrintTemplateApi/Edit", "{form:{ID:1,Title:'ACME Apparel',Mobile:'13800000000',Address:'1 Main St',AccountName1:'ICBC',AccountNumber1:'6222001'}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                r = app.PostJson("api/LoginApi/VerifyLogin", Login("V1.3.0", "admin", "123456", "DEV-0001"));
                var t = r.Json["data"]["PFTemplate"];
                // TelPhone was not sent, so it comes back null or empty, and string.Join leaves
                // the text ending in a bare separator.
                Assert.Equal("ACME Apparel|13800000000|1 Main St|ICBC|6222001|",
                    string.Join("|", new[] { "Title", "Mobile", "Address", "AccountName1", "AccountNumber1", "TelPhone" }.Select(k => (string)t[k])));
            }
        }
    }
}
