using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;

namespace API.Web.Models
{
    public class ShangPinService : ServiceBase<ShangPin>
    {
        /// <summary>
        /// 删除商品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            // Stays 0 if the delete throws, because the empty catch discards the exception, so
            // callers get 0 both when no row matched and when the statement failed.
            int result = 0;
            try
            {
                string spdm = data.Value<string>("spdm");
                string sql = "delete from SHANGPIN where SPDM = @0";
                // Only the SHANGPIN row is removed here; SPTPK, SPGG1, SPGG2 and ShangPinTM rows
                // with the same SPDM are left as they are.
                result = db.Sql(sql, spdm).Execute();
            }
            catch { }
            return result;
        }

        /// <summary>
        ///修改商品图片
        /// </summary>
        /// <param name="request"></param>
        /// <param name="picName"></param>
        /// <returns></returns>
        public int EditMulImages(RequestWrapper request, string picName)
        {
            // NAME gets the file name without its extension, and the readers below append '.jpg'
            // back. CJR and XGR both receive @2 (the user code), and CJRQ and XGRQ both receive @3
            // (the same timestamp).
            string sql1 = @"insert into SPTPK(SPDM,NAME,GG1DM,LBDM,BZ1,BZ2,BYZD1,BYZD2,BYZD3,BYZD4,BYZD5,BYZD6,CJR,CJRQ,XGR,XGRQ) 
                        values(@0,@1,'','','','','1','2','ShangPin',4,5,6,@2,@3,@2,@3)";
            // Replace strips every '.jpg' occurrence and is case-sensitive, e.g. 'A01.jpg' is
            // stored as 'A01' but 'A01.JPG' is stored unchanged.
            int result = db.Sql(sql1, request["spdm"], picName.Replace(".jpg", ""), request["usercode"], GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss")).Execute();
            return result;
        }


        public int EditDeleteMulImages(JObject data)
        {
            string sql = "delete from SPTPK where SPDM = @0 and NAME = @1";
            string Pic = data.Value<string>("pic");
            // Matches the row by the same stripped name that EditMulImages stored, e.g. pic
            // 'A01_2.jpg' deletes the SPTPK row with NAME 'A01_2'. A missing "pic" value makes
            // Pic.Replace throw.
            int result = db.Sql(sql, data.Value<string>("spdm"), Pic.Replace(".jpg", "")).Execute();
            return result;

        }

        /// <summary>
        /// 获取款号图片
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetGoodsPic(RequestWrapper request)
        {
            // pic is the lowest-ID SPTPK image name for the SPDM, or an empty string; thum is
            // always returned empty.
            string result =  GetGoodsPicFromMulImages(request["spdm"]);
            string thum = "";
            return new
            {
                spdm = request["spdm"],
                pic = result,
                thum = thum
            };
        }



        /// <summary>
        /// 获取款号条码
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public object GetSPTMS(string spdm)
        {
            string sql = @"select ShangPinTM.SPDM as SPDM,ShangPinTM.TMID as TMID
                        from ShangPinTM
                        where ShangPinTM.SPDM = @0";
            // Returns every ShangPinTM row for the SPDM as dynamic objects carrying SPDM and TMID.
            var result = db.Sql(sql, spdm).QueryMany<dynamic>();
            return result;
        }

        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public string GetGoodsPicFromMulImages(string spdm)
        {
            // TOP 1 with ORDER BY ID picks the SPTPK row with the lowest ID, the same row that
            // comes first in GetMulImages.
            string sql = "SELECT TOP 1 (NAME + '.jpg') AS PIC FROM dbo.SPTPK WHERE SPDM = @0 ORDER BY ID";
            string result = db.Sql(sql, spdm).QuerySingle<string>();
            // FindImage is called only when a name came back, and its return value is not used.
            if (!ValidateHelper.IsNull(result))
                ImageUtil.FindImage(spdm,result);
            // QuerySingle gives null when the SPDM has no picture rows; that becomes an empty
            // string, so callers never see null.
            if (result == null)
                return string.Empty;
            return result;
        }

        /// <summary>
        /// 从3000根据商品代码获取商品图片的Base64字符串
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public object GetGoodsPicFrom3000(string spdm)
        {
            // The folder is read from the MAIN row with ID '0'. Without it an empty string is
            // returned, while a missing file name or a missing file returns null, so callers can
            // get two different empty results.
            string sql = "SELECT PICPATH  FROM dbo.MAIN WHERE ID ='0'";
            string serverPath = db.Sql(sql).QuerySingle<string>();
            if (serverPath == null)
                return string.Empty;
            //获取图片的前台显示路径
            sql = "select PIC from shangpin where SPDM = @0";
            string picName = db.Sql(sql, spdm).QuerySingle<string>();
            if (picName == null || picName.Length <= 0)
                return null;
            // Joins the folder and the file name, e.g. "D:\pics" + "A01.jpg" gives
            // "D:\pics\A01.jpg".
            serverPath = Path.Combine(serverPath, picName);
            //判断图片是否存在
            if (!File.Exists(serverPath))
                return null;
            // The image is decoded from disk and disposed by the using block once ImageToByteArray
            // has serialized it through ImageConverter. The bytes are then returned as Base64
            // text.
            using (Image image = Image.FromFile(serverPath))
            {
                byte[] data = ImageToByteArray(image);
                string result = Convert.ToBase64String(data);
                return result;
            }
        }

        /// <summary>
        /// ImageToByteArray
        /// </summary>
        /// <param name="img"></param>
        /// <returns></returns>
        private static byte[] ImageToByteArray(System.Drawing.Image img)
        {
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }

        /// <summary>
        /// 获取款号颜色
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public object GetGoodsColor(string spdm)
        {
            // The comma join with the WHERE condition acts as an inner join, so an SPGG1 code
            // without a matching GUIGE1 row is left out.
            string sql = @"select SPGG1.SPDM as SPDM,SPGG1.GGDM as GG1DM,GUIGE1.GGMC AS GG1MC
                        from SPGG1,GUIGE1
                        where SPGG1.GGDM=GUIGE1.GGDM AND SPGG1.SPDM = @0";
            var result = db.Sql(sql, spdm).QueryMany<dynamic>();
            return result;
        }

        /// <summary>
        /// 获取款号颜色
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public List<ColorAndSizeMX> GetGoodsColor2(string spdm)
        {
            // The aliases GGDM and GGMC map the columns onto ColorAndSizeMX, and rows come back
            // ordered by GGDM, which GetColorGroup relies on.
            string sql = @"select SPGG1.GGDM as GGDM,GUIGE1.GGMC AS GGMC
                        from SPGG1,GUIGE1
                        where SPGG1.GGDM=GUIGE1.GGDM AND SPGG1.SPDM = @0 order by SPGG1.GGDM";
            var result = db.Sql(sql, spdm).QueryMany<ColorAndSizeMX>();
            return result;
        }

        /// <summary>
        /// 获取商品颜色组信息
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public List<ColorAndSize> GetColorGroup(string spdm)
        {
            // Only the first code in the list decides the group, so the result holds at most one
            // entry, whose selectGroup is the whole list. For example, codes '01' and '05' give
            // the group of '01' with both codes attached. No codes, or no group row for the first
            // code, gives an empty list.
            List<ColorAndSize> result = new List<ColorAndSize>();
            List<ColorAndSizeMX> list = GetGoodsColor2(spdm);
            if (list != null && list.Count > 0)
            {
                ColorAndSize color = GetColorGroupSingle(list[0].GGDM);
                if (color != null)
                {
                    color.selectGroup = list;
                    result.Add(color);
                }
            }
            return result;
        }

        private ColorAndSize GetColorGroupSingle(string ggdm)
        {
            // TOP 1 has no ORDER BY, so if a code sits in several GPGG1 groups, the database
            // chooses which one is returned.
            string sql = @"SELECT TOP 1 Group1.GPDM,Group1.GPMC FROM dbo.GPGG1 INNER JOIN dbo.Group1 ON GPGG1.GPDM = Group1.GPDM WHERE GGDM = @0";
            var result = db.Sql(sql, ggdm).QuerySingle<ColorAndSize>();
            return result;
        }

        /// <summary>
        /// 获取款号尺码
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public object GetGoodsSize(string spdm)
        {
            // Rows are ordered by GUIGE2.GGWZ2 rather than by code, and GGWZ2 is also returned.
            string sql = @"select SPGG2.SPDM as SPDM,SPGG2.GGDM as GG2DM,GUIGE2.GGMC AS GG2MC,GUIGE2.GGWZ2 
                        from SPGG2,GUIGE2
                        where SPGG2.GGDM=GUIGE2.GGDM AND SPGG2.SPDM = @0 order by GUIGE2.GGWZ2";
            var result = db.Sql(sql, spdm).QueryMany<dynamic>();
            return result;
        }

        /// <summary>
        /// 获取款号尺码
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public List<ColorAndSizeMX> GetGoodsSize2(string spdm)
        {
            // Same join and GGWZ2 order as GetGoodsSize, mapped onto ColorAndSizeMX; GetSizeGroup
            // takes the group from the first row in this order.
            string sql = @"select SPGG2.GGDM as GGDM,GUIGE2.GGMC
                        from SPGG2,GUIGE2
                        where SPGG2.GGDM=GUIGE2.GGDM AND SPGG2.SPDM = @0 order by GUIGE2.GGWZ2";
            var result = db.Sql(sql, spdm).QueryMany<ColorAndSizeMX>();
            return result;
        }

        /// <summary>
        /// 获取商品尺码组信息
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public List<ColorAndSize> GetSizeGroup(string spdm)
        {
            // Mirrors GetColorGroup. The group comes from the first size in GGWZ2 order, and
            // selectGroup holds every size; otherwise the list is empty.
            List<ColorAndSize> result = new List<ColorAndSize>();
            List<ColorAndSizeMX> list = GetGoodsSize2(spdm);
            if (list != null && list.Count > 0)
            {
                ColorAndSize color = GetSizeGroupSingle(list[0].GGDM);
                if (color != null)
                {
                    color.selectGroup = list;
                    result.Add(color);
                }
            }
            return result;
        }

        private ColorAndSize GetSizeGroupSingle(string ggdm)
        {
            // As in GetColorGroupSingle, which group wins when a code belongs to several is left
            // to the database.
            string sql = @"SELECT TOP 1 Group2.GPDM,Group2.GPMC FROM GPGG2 INNER JOIN Group2 ON GPGG2.GPDM = Group2.GPDM WHERE GGDM = @0";
            var result = db.Sql(sql, ggdm).QuerySingle<ColorAndSize>();
            return result;
        }

        /// <summary>
        /// 获取款号多图
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        public List<object> GetMulImages(string spdm)
        {
            // Lists every picture name for the SPDM in ID order, with '.jpg' appended to the
            // stored NAME.
            string sql = "SELECT (NAME + '.jpg') AS PIC FROM dbo.SPTPK WHERE SPDM = @0 ORDER BY ID";
            List<object> result = db.Sql(sql, spdm).QueryMany<dynamic>();
            // A null or empty result is returned as it is, without any FindImage calls.
            if(result==null || 1>result.Count)
                return result;
            foreach (dynamic item in result)
            {
                // FindImage is called for each non-empty name; the names in the list are returned
                // unchanged.
                if(!ValidateHelper.IsNull(item.PIC))
                    ImageUtil.FindImage(spdm,Convert.ToString(item.PIC));
            }
            return result;
        }

        public object GetShangPinPrice(RequestWrapper request)
        {
            string sql = "SELECT BZSJ,SJ1,SJ2,SJ3,SJ4,SJ5 FROM SHANGPIN WHERE SPDM = @0";
            // Returns the single SHANGPIN row with BZSJ and SJ1 to SJ5 for request["spdm"].
            object result = db.Sql(sql, request["spdm"]).QuerySingle<dynamic>();
            return result;
        }
        /// <summary>
        /// 获取价格相关信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetPriceInfo(RequestWrapper request)
        {
            // Defaults of CKJ 0, ZK 1 and DiscountPrice 0 make sure a blank spdm or an empty
            // procedure result still yields a complete object. LatestPrice is filled before the
            // spdm check, so it is present in every case.
            dynamic Obj = new System.Dynamic.ExpandoObject();
            Obj.CKJ = 0m;
            Obj.ZK = 1m;
            Obj.DiscountPrice = 0m;
            //获取最近价格
            Obj.LatestPrice = new DKGZTService().GetLatestPrice(request);
            if (string.IsNullOrEmpty(request["spdm"]))
                return Obj;
            // Pro_GetInvPrice takes seven positional arguments in this order: qddm, khdm, today's
            // date, spdm, pricekind, rebate, adjustprice.
            string sql = "EXEC Pro_GetInvPrice @0,@1,@2,@3,@4,@5,@6";
            dynamic result = db.Sql(sql, new object[]{
                                               request["qddm"],
                                               request["khdm"],
                                               GDateTime.GetDate(),
                                               request["spdm"],
                                               request["pricekind"],
                                               request["rebate"],
                                               request["adjustprice"]
            }).QuerySingle<dynamic>();
            // A second call puts referencePricekind in the pricekind slot; its fRPrice becomes
            // BYZD12, or 0 when no row comes back. BYZD12 exists on the result only when
            // referencePricekind is given.
            if (!ValidateHelper.IsNull(request["referencePricekind"])) {
                dynamic result2 = db.Sql(sql, new object[]{
                                               request["qddm"],
                                               request["khdm"],
                                               GDateTime.GetDate(),
                                               request["spdm"],
                                               request["referencePricekind"],
                                               request["rebate"],
                                               request["adjustprice"]
                }).QuerySingle<dynamic>();
                Obj.BYZD12 = result2 == null ? 0m : result2.fRPrice;
            }
            if (result != null) {
                Obj.CKJ = result.fRPrice;
                Obj.ZK = result.fRRebate;
                // The row is read as a dictionary to test for the FRZHJ key before FRZHJ is read.
                // A null FRZHJ gives 0.
                var dict = (IDictionary<string, object>)result;
                if (dict.Keys.Contains("FRZHJ"))
                    Obj.DiscountPrice = result.FRZHJ ?? 0;
            }
            return Obj;
        }

        /// <summary>
        /// 修改商品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public object Edit(JObject data)
        {
            // verifyGood runs before anything is written. When it refuses, Msg already holds the
            // error and an empty SPDM is returned.
            if (!verifyGood(data))
                return GenRet.Msg(Msg, "");
            // These XML settings describe each table for RequestWrapper. ShangPin is matched on
            // SPDM with a 'top 1 1' existence select, and IsNew and AutoCodeFlag are listed as
            // ignored columns; those two are the flags read in OnBeforEditMaster. SPGG1 and SPGG2
            // are matched on SPDM and GGDM, and ShangPinTM on SPDM and TMID.
            string str1 = @"<settings>
                            <select>
                                top 1 1
                            </select>
                            <table>ShangPin</table>
                            <columns ignore='IsNew,AutoCodeFlag'></columns>
                            <where>
                                <field name='SPDM' cp='equal'></field>
                            </where>
                          </settings>";
            string str2 = @"<settings>
                            <table>SPGG1</table>
                            <where>
                                <field name='SPDM' cp='equal'></field>
                                <field name='GGDM' cp='equal'></field>
                            </where>
                          </settings>";
            string str3 = @"<settings>
                            <table>SPGG2</table>
                            <where>
                                <field name='SPDM' cp='equal'></field>
                                <field name='GGDM' cp='equal'></field>
                            </where>
                         </settings>";
            string str4 = @"<settings>
                            <table>ShangPinTM</table>
                            <where>
                                <field name='SPDM' cp='equal'></field>
                                <field name='TMID' cp='equal'></field>
                            </where>
                         </settings>";
            var goodsWrapper = RequestWrapper.Instance().LoadSettingXmlString(str1);
            var colorWrapper = RequestWrapper.Instance().LoadSettingXmlString(str2);
            var sizeWrapper = RequestWrapper.Instance().LoadSettingXmlString(str3);
            var tmWrapper = RequestWrapper.Instance().LoadSettingXmlString(str4);


            int result = Edit(goodsWrapper, colorWrapper, sizeWrapper,tmWrapper, data);
            // SPDM is read after the save because arg.form is this same token, so a code generated
            // in OnBeforEditMaster is what the caller gets back. The int result is not used; Msg
            // carries the outcome.
            string ret = data["goods"].Value<string>("SPDM");
            return GenRet.Msg(Msg, ret);
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int isNew = arg.form.Value<int>("IsNew");
            string spdm = arg.form.Value<string>("SPDM");
            string zjf = arg.form.Value<string>("ZJF");
            int autoCode = arg.form.Value<int>("AutoCodeFlag");
            // A code is generated only for a new row with AutoCodeFlag 1 and no SPDM typed in. ZJF
            // then takes the same code when it was left empty.
            if (isNew == 1 && autoCode==1 && string.IsNullOrEmpty(spdm))
            {
                //获取自动编码
                arg.form["SPDM"] = GetAutoCode(arg);
                if (string.IsNullOrEmpty(zjf))
                {
                    arg.form["ZJF"] = arg.form["SPDM"];
                }
            }

            // Uniqueness is checked after code generation, so generated codes are checked as well.
            // A duplicate stops the save with the error already set in Msg.
            if (isNew == 1)
            {
                bool ret = VerifyUniqueForInsert(arg);
                if (ret == false)
                    return false;
            }
            //是新增获取个序列号
            if (arg.formIsNew)
            {
                arg.form["iDefine1"] = GetNo(arg);
            }
            return base.OnBeforEditMaster(arg);
        }

        protected override void OnAfterEditMaster(EditEventArgs arg)
        {
            string spdm = arg.form.Value<string>("SPDM");
            // Deleting all SPGG1 and SPGG2 rows inside the master transaction lets the color and
            // size lists inserted next replace the stored ones entirely. verifyGood has already
            // confirmed that dropped codes are unused.
            arg.db.Delete("SPGG1").Where("SPDM", spdm, DataTypes.String).Execute();
            arg.db.Delete("SPGG2").Where("SPDM", spdm, DataTypes.String).Execute();
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // arg.row is the JSON detail token itself, so this writes the master SPDM, including a
            // generated one, into the row before it is inserted.
            arg.row["SPDM"] = arg.form["SPDM"];
            return base.OnBeforEditDetail(arg);
        }

        private int Edit(RequestWrapper goodsWrapper, RequestWrapper colorWrapper, RequestWrapper sizeWrapper, RequestWrapper tmWrapper, JObject data)
        {

            int rowsAffected = 0;
            // The first lambda does the work; the second, given the Exception, rolls the
            // transaction back and sets the save error.
            Logger("商品保存", () =>
            {
                
                // One transaction covers the ShangPin write, the SPGG1/SPGG2 deletes and the
                // detail inserts.
                db.UseTransaction();
                EditEventArgs arg = new EditEventArgs { db = db, form = data["goods"] };
                if (data["goods"] != null && goodsWrapper != null)
                {
                    arg.wrapper = goodsWrapper;
                    // GetDynamic runs the 'top 1 1' lookup by SPDM. With no row found, formOld
                    // becomes an empty JObject, and that type marks the save as an insert just
                    // below.
                    arg.formOld = ((object)GetDynamic(goodsWrapper.SetRequestData(arg.form).ToParamQuery()) ?? new JObject());
                    bool isContinute = OnBeforEdit(arg);

                    // A false from OnBeforEdit or OnBeforEditMaster ends the lambda, so no details
                    // are written and nothing is committed in this block.
                    if (isContinute == false)
                        return;
                    if (arg.formOld.GetType() == typeof(JObject))
                    {
                        arg.formIsNew = true;
                        arg.type = OptType.Add;
                    }

                    isContinute = OnBeforEditMaster(arg);

                    if (isContinute == false)
                        return;
                    goodsWrapper.SetRequestData(arg.form);
                    ParamInsert param = goodsWrapper.ToParamInsert();
                    if (arg.formIsNew)
                    {
                        rowsAffected = BuilderParse(goodsWrapper.ToParamInsert()).Execute();
                    }
                    else
                    {
                        rowsAffected = BuilderParse(goodsWrapper.ToParamUpdate()).Execute();
                    }

                    arg.executeValue = rowsAffected;

                    // Runs only when a goods section was sent; without one, the stored SPGG1/SPGG2
                    // rows are kept and the color and size rows are added to them.
                    OnAfterEditMaster(arg);
                }

                if (data["color"] != null && colorWrapper != null)
                {
                    // Each color token gets SPDM stamped by OnBeforEditDetail, then is inserted.
                    // rowsAffected adds up master and detail counts, e.g. 1 + 2 colors + 3 sizes =
                    // 6.
                    foreach (var item in data["color"].Children())
                    {
                        arg.row = item;
                        bool isContinute = OnBeforEditDetail(arg);
                        if (isContinute == false)
                            continue;
                        arg.executeValue = BuilderParse(colorWrapper.SetRequestData(item).ToParamInsert()).Execute();
                        rowsAffected += arg.executeValue;
                    }
                }

                if (data["size"] != null && sizeWrapper != null)
                {
                    foreach (var item in data["size"].Children())
                    {
                        arg.row = item;
                        bool isContinute = OnBeforEditDetail(arg);
                        if (isContinute == false)
                            continue;
                        arg.executeValue = BuilderParse(sizeWrapper.SetRequestData(item).ToParamInsert()).Execute();
                        rowsAffected += arg.executeValue;
                    }
                }
                db.Commit();
                // The success message is set only when something was written; otherwise Msg keeps
                // whatever an earlier step put there.
                if(rowsAffected>0)
                    Msg.Set(MsgType.SUCCESS,APP.MSG_SAVE_SUCCESS);
            },
            (Exception e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.ERROR, APP.MSG_SAVE_ERROR);
            }
            );

            Logger("条码规则保存", () =>
            {
                // Barcodes use their own transaction, so a failure here rolls back only ShangPinTM
                // changes, not the goods already committed.
                db.UseTransaction();
                EditEventArgs arg = new EditEventArgs { db = db, form = data["goods"] };
                if (data["tms"] != null && tmWrapper != null)
                {
                    // This loop only calls OnBeforEditDetail, which stamps the master SPDM into
                    // each tms token in place; the INSERT below reads it back as item["SPDM"].
                    foreach (var item in data["tms"].Children())
                    {
                        arg.row = item;
                        bool isContinute = OnBeforEditDetail(arg);
                        if (isContinute == false)
                            continue;
                    }
                }
                string sql = "SELECT TOP 1 1 FROM ShangPin WHERE SPDM = @0";
                // Barcodes are replaced only when the goods save went through, the product row
                // exists, e.g. after the first transaction committed it, and a barcode section is sent.
                int isnew = db.Sql(sql, Convert.ToString(data["goods"]["SPDM"])).QuerySingle<int>();
                if (isnew > 0 && rowsAffected > 0 && data["tms"] != null)
                {
                    // Delete-then-insert makes the stored barcodes exactly the tms list, e.g. two
                    // stored TMIDs and one sent leaves one row.
                    string delSql = "DELETE ShangPinTM WHERE SPDM = @0";
                    int i = db.Sql(delSql, Convert.ToString(data["goods"]["SPDM"])).Execute();
                    if (i >= 0)
                    {
                        foreach (var item in data["tms"].Children())
                        {
                            string insertSql = "INSERT INTO ShangPinTM(SPDM,TMID,bPrint) VALUES(@0,@1,@2)";
                            // Each barcode is inserted with its SPDM, TMID and bPrint values
                            // converted to strings.
                            int j = db.Sql(insertSql, Convert.ToString(item["SPDM"]), Convert.ToString(item["TMID"]), Convert.ToString(item["bPrint"])).Execute();

                        }
                    }
                }
                db.Commit();
            },
            (Exception e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.ERROR, APP.MSG_SAVE_ERROR);
            }
            );

            // Returns the first block's count; barcode rows are not added to it.
            return rowsAffected;
        }

        private bool VerifyUniqueForInsert(EditEventArgs arg)
        {
            string spdm = arg.form.Value<string>("SPDM");
            string sql = "SELECT TOP 1 1 FROM dbo.ShangPin WHERE SPDM = @0";
            // QuerySingle<int> on 'TOP 1 1' gives 1 when the SPDM is already stored and 0 when it
            // is not.
            int count = arg.db.Sql(sql, spdm).QuerySingle<int>();
            if (count > 0)
            {
                string msg = string.Format("对不起,款号:{0} 已存在,请重新输入", spdm);
                Msg.Set(MsgType.ERROR, msg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取下一个最大序号
        /// </summary>
        /// <returns></returns>
        private int GetNo(EditEventArgs arg)
        {
            // ISNULL makes an empty table start at 1; a current maximum of 41 gives 42.
            string sql = "SELECT ISNULL(MAX(iDefine1),0) + 1 FROM  dbo.ShangPin";
            int intx = arg.db.Sql(sql).QuerySingle<int>();
            return intx;

        }

        private string GetAutoCode(EditEventArgs arg)
        {
            // The key is built by SPEncodeSetService from the form. If it already exists in
            // ShangPin, the method calls itself for another key, querying through db rather than
            // arg.db.
            string spdm = new SPEncodeSetService().GetNewKey(arg.form as JObject);
            string sql = "SELECT TOP 1 1 FROM ShangPin WHERE SPDM=@0";
            int isExist = db.Sql(sql, spdm).QuerySingle<int>();
            if (isExist > 0)
            {
                return GetAutoCode(arg);
            }
            return spdm;
        }

        private bool verifyGood(JObject data)
        {
            // The goods section and its SPDM are required here; without them the ToString call
            // throws before any check runs.
            String spdm = data["goods"]["SPDM"].ToString();
            String sql = "select ggdm from SPGG1 where SPDM = @0";
            List<String> colors = db.Sql(sql, spdm).QueryMany<String>();
            sql = "select ggdm from SPGG2 where SPDM = @0";
            List<String> sizes = db.Sql(sql, spdm).QueryMany<String>();
            JToken colorToken = data["color"];
            JToken sizeToken = data["size"];
            List<String> ncolors = new List<String>();
            List<String> nsizes = new List<String>();
            List<String> delcolors = new List<String>();
            List<String> delsizes = new List<String>();
            // A missing color or size section counts as an empty list, so every stored code of
            // that kind is treated as dropped and checked.
            foreach(dynamic color in colorToken ?? new JArray())
            {
                ncolors.Add(color.GGDM.ToString());
            }
            foreach(dynamic size in sizeToken ?? new JArray())
            {
                nsizes.Add(size.GGDM.ToString());
            }
            //更新可能需要删除的列表，只有不存在的部分删除
            foreach (String gg1 in colors)
            {
                if (!ncolors.Contains(gg1))
                {
                    sql = "EXEC Pro_CheckColorUsed @0,@1";
                    int ret = db.Sql(sql, spdm, gg1).QuerySingle<int>();
                    if (ret > 0)
                    {
                        Msg.Set(MsgType.ERROR, "商品颜色已占用，无法修改");
                        return false;
                    }
                }
            }
            // Sizes follow the same rule with Pro_CheckSizeUsed, and they are checked only after
            // every dropped color has passed.
            foreach(String gg2 in sizes)
            {
                if (!nsizes.Contains(gg2))
                {
                    sql = "EXEC Pro_CheckSizeUsed @0,@1";
                    int ret = db.Sql(sql, spdm, gg2).QuerySingle<int>();
                    if (ret > 0)
                    {
                        Msg.Set(MsgType.ERROR, "商品尺码已占用，无法修改");
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
