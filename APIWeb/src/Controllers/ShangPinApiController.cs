/*
 * Serves the goods (ShangPin) records of the database over Web API: paged and single-record
 * queries, a delta download, goods image uploads and deletes, and record deletes. Each query
 * action builds an XML setting of select, from, where and default ordering, loads it into the
 * RequestWrapper, turns it into a ParamQuery, and hands that to ShangPinService. The service then
 * fills each returned dynamic row with extra fields such as colors, sizes and pictures. Upload
 * actions save files under ~/GoodsImages/{spdm}/, then pass them to ImageUtil and update the goods
 * row. A pinyin-initial helper supplies the search keys used by the delta download.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Routing;
using System.Xml.Serialization;
using API.Web.Models;
using System.Drawing;

namespace API.Web.Controllers
{
    /// <summary>
    /// Every action creates its own ShangPinService, so no state is shared between requests or
    /// between actions.
    /// </summary>
    public class ShangPinApiController : ApiController
    {
        /// <summary>
        /// Returns one page of goods, each row extended with colors, size group, pictures and
        /// barcodes, wrapped by GenRet.Success.
        /// </summary>
        public object Get(RequestWrapper request)
        {
            // Every FJSX1–FJSX10 and DANWEI join is an inner join, so a goods row with no match in
            // any of those tables is left out. GONGHUOSHANG is a left join, so rows without a
            // supplier stay and GHSMC comes back null. The goodsextend field is matched with
            // 'mullike' against code, name, ZJF and SPBM together. Each attribute filter is an
            // 'equal' match.
            string setting = @"<settings defaultOrderBy='ShangPin.iDefine1 Desc'>
                            <select>
                                ShangPin.iDefine1,ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM,ShangPin.DWMC,DANWEI.DWMC AS DWMC_MC,
                                ShangPin.FJSX1,FJSX1.SXMC AS SXMC1,ShangPin.FJSX2,FJSX2.SXMC AS SXMC2,ShangPin.FJSX3,FJSX3.SXMC AS SXMC3,
                                ShangPin.FJSX4,FJSX4.SXMC AS SXMC4,ShangPin.FJSX5,FJSX5.SXMC AS SXMC5,ShangPin.FJSX6,FJSX6.SXMC AS SXMC6,
                                ShangPin.FJSX7,FJSX7.SXMC AS SXMC7,ShangPin.FJSX8,FJSX8.SXMC AS SXMC8,ShangPin.FJSX9,FJSX9.SXMC AS SXMC9,
                                ShangPin.FJSX10,FJSX10.SXMC AS SXMC10,
                                ShangPin.BZJJ,ShangPin.JJ1,ShangPin.JJ2,ShangPin.BZSJ,ShangPin.SJ1,ShangPin.SJ2,ShangPin.SJ3,ShangPin.SJ4,ShangPin.SJ5,
                                ShangPin.CBJE,ShangPin.PIC,ShangPin.BZDW,ShangPin.BZSL,ShangPin.SPTM,ShangPin.KCSL,
                                ShangPin.BYZD1,ShangPin.BYZD2,ShangPin.BYZD3,ShangPin.BYZD10,
                                ShangPin.dtDefine2,ShangPin.vDefine5,GONGHUOSHANG.GHSMC,ShangPin.cDefine1,ShangPin.cDefine2,
                                ShangPin.BYZD14,ShangPin.vDefine9,ShangPin.BYZD15,ShangPin.vDefine10,ShangPin.vDefine1,ShangPin.vDefine2,ShangPin.vDefine3,
                                ISNULL(ShangPin.TZSY,'0') AS TZSY,BZHU
                            </select>
                            <from>
                                ShangPin 
                                inner join DANWEI on ShangPin.DWMC = DANWEI.DWDM 
                                inner join FJSX1 on ShangPin.FJSX1 = FJSX1.SXDM 
                                inner join FJSX2 on ShangPin.FJSX2 = FJSX2.SXDM 
                                inner join FJSX3 on ShangPin.FJSX3 = FJSX3.SXDM 
                                inner join FJSX4 on ShangPin.FJSX4 = FJSX4.SXDM 
                                inner join FJSX5 on ShangPin.FJSX5 = FJSX5.SXDM 
                                inner join FJSX6 on ShangPin.FJSX6 = FJSX6.SXDM 
                                inner join FJSX7 on ShangPin.FJSX7 = FJSX7.SXDM 
                                inner join FJSX8 on ShangPin.FJSX8 = FJSX8.SXDM 
                                inner join FJSX9 on ShangPin.FJSX9 = FJSX9.SXDM 
                                inner join FJSX10 on ShangPin.FJSX10 = FJSX10.SXDM 
                                left join GONGHUOSHANG on SHANGPIN.vDefine5 = GONGHUOSHANG.GHSDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='goodsextend' cp='mullike' extend='ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM'></field>
                                <field name='ShangPin.fjsx1' cp='equal'></field>
                                <field name='ShangPin.fjsx2' cp='equal'></field>
                                <field name='ShangPin.fjsx3' cp='equal'></field>
                                <field name='ShangPin.fjsx4' cp='equal'></field>
                                <field name='ShangPin.fjsx5' cp='equal'></field>
                                <field name='ShangPin.fjsx6' cp='equal'></field>
                                <field name='ShangPin.fjsx7' cp='equal'></field>
                                <field name='ShangPin.fjsx8' cp='equal'></field>
                                <field name='ShangPin.fjsx9' cp='equal'></field>
                                <field name='ShangPin.fjsx10' cp='equal'></field>
                                <field name='ShangPin.vdefine5' cp='equal'></field>
                            </where>
                        </settings>";
            // The setting has to be loaded before ToParamQuery, because the query's columns,
            // tables, filters and default order come from it.
            request.LoadSettingXmlString(setting);

            ParamQuery query = request.ToParamQuery();

            // The breed restriction applies only when allbreeds is exactly "0". A missing or other
            // value returns goods of every breed.
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                // Keeps only goods whose FJSX1 appears in UserBreeds for the given user code. A
                // missing usercode becomes an empty string. Single quotes are doubled so the value
                // stays inside the SQL literal, e.g. a'b becomes a''b.
                query.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", (request["usercode"] ?? "").Replace("'", "''")));
            }

            ShangPinService service = new ShangPinService();
            // Returns an object whose rows collection holds dynamic records, one per goods on the
            // requested page. The loop below adds properties to those records.
            var data = service.GetDynamicListWithPaging(query);

            // Runs several service lookups per row, so a page of N goods makes about 4N to 5N
            // extra calls.
            foreach (dynamic x in data.rows)
            {
                x.Color = service.GetGoodsColor2(x.SPDM);
                x.Size = service.GetSizeGroup(x.SPDM);
                // PIC is always replaced by the multi-image lookup. Only when that gives an empty
                // value does the row also get PICDATA from the second source.
                x.PIC = service.GetGoodsPicFromMulImages(x.SPDM);
                if (x.PIC.Length == 0)
                    x.PICDATA = service.GetGoodsPicFrom3000(x.SPDM);
                x.SPTMS = service.GetSPTMS(x.SPDM);
            }
            // The first argument is the message text returned with the data.
            return GenRet.Success("商品列表", data);
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDifference(RequestWrapper request)
        {
            // Delta download: the where field compares the bigint cast of LastChanged with the
            // request value lasttimestamp using 'greaterofnumber'. Rows are ordered by LastChanged
            // ascending, and each row's own value is returned as LastTimeStamp. That lets a client
            // pass the highest LastTimeStamp it has seen to fetch what follows. With
            // defaultIgnoreEmpty set, an empty lasttimestamp is meant to leave that filter out.
            string setting = @"<settings defaultOrderBy='LastChanged Asc'>
                            <select>
                                SPDM,SPMC,ZJF,SPBM,DWMC,FJSX1,FJSX2,FJSX3,FJSX4,FJSX5,FJSX6,FJSX7,FJSX8,FJSX9,FJSX10,
                                BZJJ,JJ1,JJ2,BZSJ,SJ1,SJ2,SJ3,SJ4,SJ5,
                                PIC,SPTM,ISNULL(TZSY,'0') AS TZSY,
                                CAST(LastChanged AS BIGINT) AS LastTimeStamp
                            </select>
                            <from>
                                ShangPin
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='cast(LastChanged as bigint)' cp='greaterofnumber' variable='lasttimestamp'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);

            ParamQuery query = request.ToParamQuery();

            ShangPinService service = new ShangPinService();
            // No breed restriction here; only the timestamp filter narrows the rows.
            var data = service.GetDynamicListWithPaging(query);

            // Uses GetGoodsColor and GetGoodsSize, not the ...2 and size-group variants that the
            // other list actions use.
            foreach (dynamic x in data.rows)
            {
                x.Color = service.GetGoodsColor(x.SPDM);
                x.Size = service.GetGoodsSize(x.SPDM);
                x.PIC = service.GetGoodsPicFromMulImages(x.SPDM);
                // SPMCPY and DMPY hold letter codes built one character at a time by GetSpellCode,
                // from the name and the code.
                x.SPMCPY = GetSpellCode(x.SPMC);
                x.DMPY = GetSpellCode(x.SPDM);
            }

            return GenRet.Success("商品差异下载", data);
        }

        /// <summary>
        /// 图片助手专用
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetOfImageAssistant(RequestWrapper request)
        {
            // Same joins and goodsextend search as Get, without the attribute and supplier filters
            // and with fewer columns.
            string setting = @"<settings defaultOrderBy='ShangPin.iDefine1 Desc'>
                            <select>
                                ShangPin.iDefine1,ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM,ShangPin.DWMC,DANWEI.DWMC AS DWMC_MC,
                                ShangPin.FJSX1,FJSX1.SXMC AS SXMC1,ShangPin.FJSX2,FJSX2.SXMC AS SXMC2,ShangPin.FJSX3,FJSX3.SXMC AS SXMC3,
                                ShangPin.FJSX4,FJSX4.SXMC AS SXMC4,ShangPin.FJSX5,FJSX5.SXMC AS SXMC5,ShangPin.FJSX6,FJSX6.SXMC AS SXMC6,
                                ShangPin.FJSX7,FJSX7.SXMC AS SXMC7,ShangPin.FJSX8,FJSX8.SXMC AS SXMC8,ShangPin.FJSX9,FJSX9.SXMC AS SXMC9,
                                ShangPin.FJSX10,FJSX10.SXMC AS SXMC10,
                                ShangPin.BZJJ,ShangPin.JJ1,ShangPin.JJ2,ShangPin.BZSJ,ShangPin.SJ1,ShangPin.SJ2,ShangPin.SJ3,ShangPin.SJ4,ShangPin.SJ5,
                                BZHU
                            </select>
                            <from>
                                ShangPin 
                                inner join DANWEI on ShangPin.DWMC = DANWEI.DWDM 
                                inner join FJSX1 on ShangPin.FJSX1 = FJSX1.SXDM 
                                inner join FJSX2 on ShangPin.FJSX2 = FJSX2.SXDM 
                                inner join FJSX3 on ShangPin.FJSX3 = FJSX3.SXDM 
                                inner join FJSX4 on ShangPin.FJSX4 = FJSX4.SXDM 
                                inner join FJSX5 on ShangPin.FJSX5 = FJSX5.SXDM 
                                inner join FJSX6 on ShangPin.FJSX6 = FJSX6.SXDM 
                                inner join FJSX7 on ShangPin.FJSX7 = FJSX7.SXDM 
                                inner join FJSX8 on ShangPin.FJSX8 = FJSX8.SXDM 
                                inner join FJSX9 on ShangPin.FJSX9 = FJSX9.SXDM 
                                inner join FJSX10 on ShangPin.FJSX10 = FJSX10.SXDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='goodsextend' cp='mullike' extend='ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);

            ParamQuery query = request.ToParamQuery();

            // Same user-breed restriction as in Get.
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                query.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", (request["usercode"] ?? "").Replace("'", "''")));
            }

            ShangPinService service = new ShangPinService();
            var data = service.GetDynamicListWithPaging(query);

            // Each row gets its full MulImages list in place of the barcode and fallback picture
            // data that Get adds.
            foreach (dynamic x in data.rows)
            {
                x.Color = service.GetGoodsColor2(x.SPDM);
                x.Size = service.GetGoodsSize2(x.SPDM);

                x.MulImages = service.GetMulImages(x.SPDM);

                // PIC becomes the PIC of the first entry in MulImages only when that list has
                // entries. Otherwise PIC keeps the value read from ShangPin.
                if (x.MulImages != null && x.MulImages.Count > 0)
                    x.PIC = x.MulImages[0].PIC;
            }
            return GenRet.Success("图片助手商品列表", data);
        }

        /// <summary>
        /// 获取单条商品
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetSingle(RequestWrapper request)
        {
            // "top 1" in the select together with the default order returns at most one row: the
            // one with the highest iDefine1 among the matches. The where section is empty, so
            // goodsextend is the only filter, added below.
            string setting = @"<settings defaultOrderBy='ShangPin.iDefine1 Desc'>
                            <select>
                                top 1 
                                ShangPin.iDefine1,ShangPin.SPDM,ShangPin.SPMC,ShangPin.ZJF,ShangPin.SPBM,ShangPin.DWMC,DANWEI.DWMC AS DWMC_MC,
                                ShangPin.FJSX1,FJSX1.SXMC AS SXMC1,ShangPin.FJSX2,FJSX2.SXMC AS SXMC2,ShangPin.FJSX3,FJSX3.SXMC AS SXMC3,
                                ShangPin.FJSX4,FJSX4.SXMC AS SXMC4,ShangPin.FJSX5,FJSX5.SXMC AS SXMC5,ShangPin.FJSX6,FJSX6.SXMC AS SXMC6,
                                ShangPin.FJSX7,FJSX7.SXMC AS SXMC7,ShangPin.FJSX8,FJSX8.SXMC AS SXMC8,ShangPin.FJSX9,FJSX9.SXMC AS SXMC9,
                                ShangPin.FJSX10,FJSX10.SXMC AS SXMC10,
                                ShangPin.BZJJ,ShangPin.JJ1,ShangPin.JJ2,ShangPin.BZSJ,ShangPin.SJ1,ShangPin.SJ2,ShangPin.SJ3,ShangPin.SJ4,ShangPin.SJ5,
                                BZHU
                            </select>
                            <from>
                                ShangPin 
                                inner join DANWEI on ShangPin.DWMC = DANWEI.DWDM 
                                inner join FJSX1 on ShangPin.FJSX1 = FJSX1.SXDM 
                                inner join FJSX2 on ShangPin.FJSX2 = FJSX2.SXDM 
                                inner join FJSX3 on ShangPin.FJSX3 = FJSX3.SXDM 
                                inner join FJSX4 on ShangPin.FJSX4 = FJSX4.SXDM 
                                inner join FJSX5 on ShangPin.FJSX5 = FJSX5.SXDM 
                                inner join FJSX6 on ShangPin.FJSX6 = FJSX6.SXDM 
                                inner join FJSX7 on ShangPin.FJSX7 = FJSX7.SXDM 
                                inner join FJSX8 on ShangPin.FJSX8 = FJSX8.SXDM 
                                inner join FJSX9 on ShangPin.FJSX9 = FJSX9.SXDM 
                                inner join FJSX10 on ShangPin.FJSX10 = FJSX10.SXDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);

            ParamQuery query = request.ToParamQuery();

            // Without goodsextend no condition is added, so the top-ranked goods of the whole
            // table is returned.
            if (!ValidateHelper.IsNull(request["goodsextend"]))
            {
                // Here goodsextend must equal SPDM, ZJF or SPBM exactly, unlike the 'mullike'
                // search in Get. Quotes are doubled before formatting, and the string is built
                // once and captured by the lambda.
                string condition = string.Format("(ShangPin.SPDM = '{0}' OR ShangPin.ZJF = '{0}' OR ShangPin.SPBM = '{0}')", (request["goodsextend"] ?? "").Replace("'", "''"));
                query.AndWhere("", "", cp => condition);
            }

            ShangPinService service = new ShangPinService();
            // Returns a single dynamic record, or null when nothing matches. Null is passed on
            // unchanged as the data of the success result.
            dynamic data = service.GetDynamic(query);

            if (data != null)
            {
                data.Color = service.GetGoodsColor2(data.SPDM);
                data.Size = service.GetSizeGroup(data.SPDM);
                data.MulImages = service.GetMulImages(data.SPDM);
                // Same first-image rule as in GetOfImageAssistant.
                if (data.MulImages != null && data.MulImages.Count > 0)
                    data.PIC = data.MulImages[0].PIC;
            }
            return GenRet.Success("单条商品", data);
        }

        /// <summary>
        /// Passes the request body straight to the service and returns the service's result
        /// unchanged, without a GenRet wrapper.
        /// </summary>
        public object Edit(dynamic request)
        {
            return new ShangPinService().Edit(request);
        }

        /// <summary>
        /// Single-image upload. With a file, it stores that file as the goods' main picture.
        /// Without a file, it clears PIC and calls ImageUtil.DeleteFromImageFolder for the goods.
        /// </summary>
        [HttpPost]
        public object UploadImg(RequestWrapper request)
        {
            // Item1 says whether spdm and uploadflag are both present, and Item2 holds the message
            // for the first one missing.
            var result = CheckParameterForPostSinglePicture(request);
            if (!result.Item1)
            {
                return GenRet.Error(result.Item2, "");
            }

            try
            {
                string spdm = request["spdm"];
                string uploadflag = request["uploadflag"];
                // The file count decides the branch: one or more files uploads, zero clears the
                // picture.
                if (HttpContext.Current.Request.Files.Count > 0)
                {
                    #region 重写
                    //重复上传直接覆盖

                    #region 文件上传
                    string serverPath = HttpContext.Current.Server.MapPath("~/GoodsImages/");
                    if (!Directory.Exists(serverPath))
                    {
                        //如果不存在创建目录
                        Directory.CreateDirectory(serverPath);
                    }
                    // spdm comes from the request and becomes a folder name. The result is checked
                    // before any directory is created. For example, ".." or a rooted path would
                    // resolve outside GoodsImages and is rejected.
                    string goodsPath = Path.Combine(serverPath, spdm);
                    if (!IsWithinFolder(serverPath, goodsPath))
                    {
                        return GenRet.Error("对不起,参数spdm无效", "");
                    }
                    if (!Directory.Exists(goodsPath))
                    {
                        //如果不存在创建目录
                        Directory.CreateDirectory(goodsPath);
                    }

                    HttpFileCollection files = HttpContext.Current.Request.Files;
                    // Only the first posted file is used; any further files in the request are not
                    // read.
                    HttpPostedFile file = files[0];
                    // GetFileName removes any folder part the client sent, so only the bare name
                    // is joined to the goods folder.
                    string fileName = Path.GetFileName(file.FileName);
                    string fullPath = Path.Combine(goodsPath, fileName);
                    if (string.IsNullOrEmpty(fileName) || !IsWithinFolder(goodsPath, fullPath))
                    {
                        return GenRet.Error("对不起,文件名无效", "");
                    }
                    // A file of the same name already in the folder is overwritten.
                    HttpContext.Current.Request.Files[0].SaveAs(fullPath);
                    #endregion

                    // Resizing runs after the save because it works on the stored file, found by
                    // spdm and file name.
                    ImageUtil.ResizeImage(spdm, fileName);

                    // PIC is updated only after the file is on disk, so the column names a file
                    // that exists.
                    ModifyPicName(spdm, fileName);

                    // fullPath is passed here, unlike ResizeImage, which takes spdm and the name.
                    ImageUtil.CopyImageTo3000J(fullPath, fileName);
                    #endregion
                }
                else
                {
                    // With no file, PIC is set to the empty default, and then the goods' images
                    // are removed through ImageUtil.
                    ModifyPicName(spdm);
                    ImageUtil.DeleteFromImageFolder(spdm);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and its message returned as an error result, so a
                // failure partway can leave earlier steps done.
                LogUtil.Error(e);
                return GenRet.Error(e.Message, "");
            }

            return GenRet.Success("上传成功", "");
        }

        /// <summary>
        /// 修改商品的pic字段
        /// </summary>
        /// <param name="spdm"></param>
        /// <param name="picName">图片名</param>
        /// <returns></returns>
        private int ModifyPicName(string spdm, string picName = "")
        {
            // Builds UPDATE ShangPin SET PIC = picName WHERE SPDM = spdm and returns the value
            // given by the service's Update. The default empty name clears the column.
            ParamUpdate query = ParamUpdate.Instance().Update("ShangPin").Column("PIC", picName).AndWhere("SPDM", spdm);
            int ret = new ShangPinService().Update(query);
            return ret;
        }

        /// <summary>
        /// 更新BYZD15字段为当前时间
        /// </summary>
        /// <param name="spdm"></param>
        /// <returns></returns>
        private int ModifyTime(string spdm)
        {
            // Stamps BYZD15 with the current time, formatted as yyyy-MM-dd HH:mm:ss text. The
            // upload and delete actions call it after images change.
            ParamUpdate query = ParamUpdate.Instance().Update("ShangPin").Column("BYZD15", GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss")).AndWhere("SPDM", spdm);
            int ret = new ShangPinService().Update(query);
            return ret;
        }

        /// <summary>
        /// Multi-image upload. It saves every posted file under the goods folder, resizes and
        /// copies each one, adds it to the goods' image list, and can also watermark it.
        /// </summary>
        [HttpPost]
        public object UploadMultipleImg(RequestWrapper request)
        {
            var result = CheckParameterForUploadMultipleImg(request);
            if (!result.Item1)
            {
                return GenRet.Error(result.Item2, "");
            }

            try
            {
                string spdm = request["spdm"];
                string uploadflag = request["uploadflag"];
                int fileCount = HttpContext.Current.Request.Files.Count;
                // No files is not an error: success is returned, and no folder, record or
                // timestamp is touched.
                if (fileCount < 1)
                {
                    return GenRet.Success("上传成功", "");
                }

                #region 2017-08-17 多图片上传
                string serverPath = HttpContext.Current.Server.MapPath("~/GoodsImages/");
                if (!Directory.Exists(serverPath))
                {
                    //如果不存在创建目录
                    Directory.CreateDirectory(serverPath);
                }
                string goodsPath = Path.Combine(serverPath, spdm);
                // Same containment check as in UploadImg, done once before the loop.
                if (!IsWithinFolder(serverPath, goodsPath))
                {
                    return GenRet.Error("对不起,参数spdm无效", "");
                }
                if (!Directory.Exists(goodsPath))
                {
                    //如果不存在创建目录
                    Directory.CreateDirectory(goodsPath);
                }
                // Files are handled one after another. If one has an invalid name, the action
                // returns an error at that point. Files handled before it stay saved and recorded,
                // and ModifyTime is not reached.
                for (int i = 0; i < fileCount; i++)
                {
                    var file = HttpContext.Current.Request.Files[i];
                    string fileName = Path.GetFileName(file.FileName);
                    string fullPath = Path.Combine(goodsPath, fileName);
                    // An empty name, or one that resolves outside the goods folder, stops the
                    // loop.
                    if (string.IsNullOrEmpty(fileName) || !IsWithinFolder(goodsPath, fullPath))
                    {
                        return GenRet.Error("对不起,文件名无效", "");
                    }
                    HttpContext.Current.Request.Files[i].SaveAs(fullPath);

                    ImageUtil.ResizeImage(spdm, fileName);

                    ImageUtil.CopyImageTo3000J(fullPath, fileName);
                    // The whole request is passed along with each file name, so the service reads
                    // its other fields (such as usercode) per file.
                    new ShangPinService().EditMulImages(request, fileName);

                    // Watermarking happens only when the watermark parameter is exactly "1". The
                    // text is the goods code after the 款号 label.
                    if (!ValidateHelper.IsNull(request["watermark"]) && request["watermark"].Equals("1"))
                    {
                        ImageUtil.CreateWatermark(spdm, fileName, string.Format("款号:{0}", spdm));
                    }
                }
                #endregion

                // The timestamp is written once, after all files are handled.
                ModifyTime(spdm);
            }
            catch (Exception e)
            {
                LogUtil.Error(e);
                return GenRet.Error(e.Message, "");
            }

            return GenRet.Success("上传成功", "");
        }

        /// <summary>
        /// Deletes one image of a goods. The dynamic request has to be a JObject at run time,
        /// because the check and the lookups below read it as one.
        /// </summary>
        public object EditDeleteMulImages(dynamic request)
        {
            var result = CheckParameterForEditDeleteMulImages(request);
            if (!result.Item1)
            {
                return GenRet.Error(result.Item2, "");
            }

            // The return value is the count the service reports. Below 1 means nothing was
            // removed, and the file and timestamp are then left untouched.
            var ret = new ShangPinService().EditDeleteMulImages(request);
            if (ret < 1)
            {
                // A failed removal is still reported through GenRet.Success, with the failure text
                // as message.
                return GenRet.Success("删除失败", "");
            }

            JObject data = request as JObject;
            // The database entry is removed first and the file second, both keyed by spdm and pic.
            ImageUtil.DeleteFromImageFolder(data.Value<string>("spdm"), data.Value<string>("pic"));
            ModifyTime(data.Value<string>("spdm"));
            return GenRet.Success("删除成功", "");
        }

        /// <summary>
        /// Deletes a goods record after checking for spdm and username. A service result of 0 or
        /// less is reported with the message that the record is in use.
        /// </summary>
        public object EditDelete(dynamic request)
        {
            var result = CheckParameterForEditDelete(request);
            if (!result.Item1)
            {
                return GenRet.Error(result.Item2, "");
            }

            var ret = new ShangPinService().EditDelete(request);
            if (ret > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败,该数据已被使用", "");
        }

        #region gets
        /// <summary>
        /// True only when path resolves to a location strictly inside folder. The folder itself
        /// does not count: spdm "." resolves to the GoodsImages folder itself, lacks the trailing
        /// separator, and fails.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path)
        {
            // Trailing separators are trimmed and exactly one is added back. Without that, a
            // sibling such as GoodsImages2 would match GoodsImages by prefix. The comparison
            // ignores case.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks run in order, and the first missing value decides the message. An empty string
        /// counts as missing.
        /// </summary>
        private Tuple<bool, string> CheckParameterForPostSinglePicture(RequestWrapper request)
        {
            if (string.IsNullOrEmpty(request["spdm"])) return Tuple.Create<bool, string>(false, "对不起,缺少参数spdm");

            if (string.IsNullOrEmpty(request["uploadflag"])) return Tuple.Create<bool, string>(false, "对不起,缺少参数uploadflag");

            return Tuple.Create<bool, string>(true, "");
        }

        /// <summary>
        /// Like the single-upload check, plus a required usercode, checked last.
        /// </summary>
        private Tuple<bool, string> CheckParameterForUploadMultipleImg(RequestWrapper request)
        {
            if (string.IsNullOrEmpty(request["spdm"])) return Tuple.Create<bool, string>(false, "对不起,缺少参数spdm");

            if (string.IsNullOrEmpty(request["uploadflag"])) return Tuple.Create<bool, string>(false, "对不起,缺少参数uploadflag");

            if (string.IsNullOrEmpty(request["usercode"])) return Tuple.Create<bool, string>(false, "对不起,缺少参数usercode");
            return Tuple.Create<bool, string>(true, "");
        }

        /// <summary>
        /// spdm is checked before pic. Value&lt;string&gt; returns null for an absent key, and that
        /// null counts as missing.
        /// </summary>
        private Tuple<bool, string> CheckParameterForEditDeleteMulImages(JObject data)
        {
            string spdm = data.Value<string>("spdm");
            string pic = data.Value<string>("pic");

            if (string.IsNullOrEmpty(spdm)) return Tuple.Create<bool, string>(false, "对不起,缺少参数spdm");

            if (string.IsNullOrEmpty(pic)) return Tuple.Create<bool, string>(false, "对不起,缺少参数pic");

            return Tuple.Create<bool, string>(true, "");
        }

        /// <summary>
        /// Requires spdm, then username. Neither value is used afterwards in EditDelete itself; the
        /// service reads the request on its own.
        /// </summary>
        private Tuple<bool, string> CheckParameterForEditDelete(JObject data)
        {
            string spdm = data.Value<string>("spdm");
            string username = data.Value<string>("username");

            if (string.IsNullOrEmpty(spdm)) return Tuple.Create<bool, string>(false, "对不起,缺少参数spdm");

            if (string.IsNullOrEmpty(username)) return Tuple.Create<bool, string>(false, "对不起,缺少参数username");

            return Tuple.Create<bool, string>(true, "");
        }

        /// <summary>
        /// Builds a string of one letter per input character by calling GetCharSpellCode on each.
        /// An empty input gives an empty result. Single-byte characters pass through upper-cased,
        /// e.g. "ab1" gives "AB1".
        /// </summary>
        public static string GetSpellCode(string CnStr)
        {
            string strTemp = "";
            int iLen = CnStr.Length;
            int i = 0;
            // The loop goes over UTF-16 chars one at a time, so each char is encoded on its own.
            for (i = 0; i <= iLen - 1; i++)
            {
                strTemp += GetCharSpellCode(CnStr.Substring(i, 1));
            }
            return strTemp;
        }
        /// <summary>
        /// Maps one character to a letter. A character that encodes to two bytes is turned into the
        /// number first byte × 256 + second byte. That number is then looked up in the ordered
        /// ranges below.
        /// </summary>
        private static string GetCharSpellCode(string CnChar)
        {
            long iCnChar;

            // The character is encoded in GB2312 (code page 936), whose codes the table below
            // ranges over. A character that encodes to one byte is returned upper-cased unchanged.
            byte[] ZW = System.Text.Encoding.GetEncoding(936).GetBytes(CnChar);
            if (ZW.Length == 1)
            {
                return CnChar.ToUpper();
            }
            else
            {
                // Each byte is 0–255, so the value is unsigned. For example, bytes 200 and 100
                // give 200*256+100 = 51300, which falls in the range that returns "Q".
                int i1 = (short)(ZW[0]);
                int i2 = (short)(ZW[1]);
                iCnChar = i1 * 256 + i2;
            }
            //table of the constant list
            if ((iCnChar >= 45217) && (iCnChar <= 45252))
            {
                // Ranges are checked from lowest to highest. Values outside every listed range,
                // including gaps between them, fall through to "?".
                return "A";
            }
            else if ((iCnChar >= 45253) && (iCnChar <= 45760))
            {
                return "B";
            }
            else if ((iCnChar >= 45761) && (iCnChar <= 46317))
            {
                return "C";
            }
            else if ((iCnChar >= 46318) && (iCnChar <= 46825))
            {
                return "D";
            }
            else if ((iCnChar >= 46826) && (iCnChar <= 47009))
            {
                return "E";
            }
            else if ((iCnChar >= 47010) && (iCnChar <= 47296))
            {
                return "F";
            }
            else if ((iCnChar >= 47297) && (iCnChar <= 47613))
            {
                return "G";
            }
            else if ((iCnChar >= 47614) && (iCnChar <= 48118))
            {
                return "H";
            }
            else if ((iCnChar >= 48119) && (iCnChar <= 49061))
            {
                return "J";
            }
            else if ((iCnChar >= 49062) && (iCnChar <= 49323))
            {
                return "K";
            }
            else if ((iCnChar >= 49324) && (iCnChar <= 49895))
            {
                return "L";
            }
            else if ((iCnChar >= 49896) && (iCnChar <= 50370))
            {
                return "M";
            }
            else if ((iCnChar >= 50371) && (iCnChar <= 50613))
            {
                return "N";
            }
            else if ((iCnChar >= 50614) && (iCnChar <= 50621))
            {
                return "O";
            }
            else if ((iCnChar >= 50622) && (iCnChar <= 50905))
            {
                return "P";
            }
            else if ((iCnChar >= 50906) && (iCnChar <= 51386))
            {
                return "Q";
            }
            else if ((iCnChar >= 51387) && (iCnChar <= 51445))
            {
                return "R";
            }
            else if ((iCnChar >= 51446) && (iCnChar <= 52217))
            {
                return "S";
            }
            else if ((iCnChar >= 52218) && (iCnChar <= 52697))
            {
                return "T";
            }
            else if ((iCnChar >= 52698) && (iCnChar <= 52979))
            {
                return "W";
            }
            else if ((iCnChar >= 52980) && (iCnChar <= 53688))
            {
                return "X";
            }
            else if ((iCnChar >= 53689) && (iCnChar <= 54480))
            {
                return "Y";
            }
            else if ((iCnChar >= 54481) && (iCnChar <= 55289))
            {
                // The last range ends the table; any higher value, or any value below the first
                // range, returns "?".
                return "Z";
            }
            else
                return ("?");
        }
        #endregion
    }
}
