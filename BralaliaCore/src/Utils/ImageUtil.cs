using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Hosting;
using Bralalia.Data;

namespace Bralalia.Utils
{
    /// <summary>
    /// Goods pictures. The site keeps them as ~/GoodsImages/{spdm}/{file name} (the upload actions of
    /// ShangPinApi save them there); the other ("3000") ERP reads them by file name from its picture folder,
    /// which is MAIN.PICPATH (row ID '0') of the business database, as ShangPinService.GetGoodsPicFrom3000
    /// reads it. When that is empty the appSettings key "PicPath3000" names the folder, else App_Data/Pic3000.
    /// </summary>
    public static class ImageUtil
    {
        /// <summary>Longest side, in pixels, an uploaded picture is reduced to.</summary>
        private const int MaxSide = 800;

        private static string SiteRoot
        {
            get { return HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/") : AppDomain.CurrentDomain.BaseDirectory; }
        }

        private static string GoodsFolder(string spdm)
        {
            return Path.Combine(SiteRoot, "GoodsImages", spdm ?? string.Empty);
        }

        private static string Folder3000()
        {
            string path = null;
            if (ConfigurationManager.ConnectionStrings["Bus"] != null)
            {
                using (var db = Db.Context("Bus"))
                    path = db.Sql("SELECT PICPATH FROM dbo.MAIN WHERE ID ='0'").QuerySingle<string>();
            }
            if (string.IsNullOrWhiteSpace(path))
                path = GConfig.GetConfigString("PicPath3000", null);
            if (string.IsNullOrWhiteSpace(path))
                path = Path.Combine(SiteRoot, "App_Data", "Pic3000");
            return path.Trim().Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>Reduces ~/GoodsImages/{spdm}/{fileName} in place so that its longest side is at most
        /// 800 px, keeping the proportions and the file's format. A smaller picture is left as it is.</summary>
        public static void ResizeImage(string spdm, string fileName)
        {
            string path = Path.Combine(GoodsFolder(spdm), fileName);
            using (var image = Load(path))
            {
                int side = Math.Max(image.Width, image.Height);
                if (side <= MaxSide) return;
                int w = Math.Max(1, image.Width * MaxSide / side), h = Math.Max(1, image.Height * MaxSide / side);
                using (var small = new Bitmap(w, h))
                {
                    using (var g = Graphics.FromImage(small))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(image, 0, 0, w, h);
                    }
                    small.Save(path, FormatOf(image));
                }
            }
        }

        /// <summary>Copies the saved picture <paramref name="fullPath"/> into the 3000 picture folder as
        /// <paramref name="fileName"/>, overwriting a file of that name.</summary>
        public static void CopyImageTo3000J(string fullPath, string fileName)
        {
            string folder = Folder3000();
            Directory.CreateDirectory(folder);
            File.Copy(fullPath, Path.Combine(folder, Path.GetFileName(fileName)), true);
        }

        /// <summary>Deletes the folder of all the good's pictures, or (with <paramref name="pic"/>) the one
        /// picture; a name without extension is taken as "{pic}.jpg", as SPTPK stores names.</summary>
        public static void DeleteFromImageFolder(string spdm, string pic = null)
        {
            if (string.IsNullOrWhiteSpace(spdm)) return;
            string folder = GoodsFolder(spdm);
            if (pic == null)
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                return;
            }
            string path = Path.Combine(folder, Path.GetFileName(pic));
            if (!File.Exists(path) && !Path.HasExtension(path)) path += ".jpg";
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>Draws <paramref name="text"/> in the lower right corner of ~/GoodsImages/{spdm}/{fileName}
        /// (white on a dark shadow) and saves it in place.</summary>
        public static void CreateWatermark(string spdm, string fileName, string text)
        {
            string path = Path.Combine(GoodsFolder(spdm), fileName);
            using (var image = Load(path))
            using (var marked = new Bitmap(image.Width, image.Height))
            {
                using (var g = Graphics.FromImage(marked))
                using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(10, image.Height / 20), FontStyle.Bold, GraphicsUnit.Pixel))
                using (var shadow = new SolidBrush(Color.FromArgb(160, 0, 0, 0)))
                using (var brush = new SolidBrush(Color.FromArgb(220, 255, 255, 255)))
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                    var size = g.MeasureString(text, font);
                    float x = Math.Max(0, image.Width - size.Width - 10), y = Math.Max(0, image.Height - size.Height - 10);
                    g.DrawString(text, font, shadow, x + 1, y + 1);
                    g.DrawString(text, font, brush, x, y);
                }
                marked.Save(path, FormatOf(image));
            }
        }

        /// <summary>Makes sure ~/GoodsImages/{spdm}/{picName} is present: a missing picture is copied from
        /// the 3000 picture folder when it is there.</summary>
        public static void FindImage(string spdm, string picName)
        {
            if (string.IsNullOrWhiteSpace(spdm) || string.IsNullOrWhiteSpace(picName)) return;
            string name = Path.GetFileName(picName);
            string local = Path.Combine(GoodsFolder(spdm), name);
            if (File.Exists(local)) return;
            string source = Path.Combine(Folder3000(), name);
            if (!File.Exists(source)) return;
            Directory.CreateDirectory(GoodsFolder(spdm));
            File.Copy(source, local, true);
        }

        /// <summary>The picture read into memory, so that the file can be written over.</summary>
        private static Image Load(string path)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        private static ImageFormat FormatOf(Image image)
        {
            var raw = image.RawFormat;
            if (raw.Equals(ImageFormat.Png)) return ImageFormat.Png;
            if (raw.Equals(ImageFormat.Gif)) return ImageFormat.Gif;
            if (raw.Equals(ImageFormat.Bmp)) return ImageFormat.Bmp;
            return ImageFormat.Jpeg;
        }
    }
}
