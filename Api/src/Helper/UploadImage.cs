/*
 * Saves uploaded files and bitmaps under a per-day folder with a new GUID file name, creating
 * folders as needed, and returns the relative path with forward slashes. FileSaveAs writes under
 * the given dir and keeps the upload's extension. Upload encodes a bitmap in the requested format
 * under From/Image in the site root.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace Api.Helper
{
    /// <summary>
    /// 图片保存：存到站点的 From/Image 下按天分的文件夹，返回相对该文件夹的路径（前面加 Appsetting.Imgsvr 即为地址）
    /// </summary>
    public class UploadImage
    {
        /// <summary>
        /// 保存上传的文件到 dir 下
        /// </summary>
        public string FileSaveAs(HttpPostedFile file, string dir)
        {
            string path = NewPath(Path.GetExtension(file.FileName));
            string full = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            file.SaveAs(full);
            // Path.Combine uses the platform separator, so backslashes are turned into URL
            // slashes, giving for example yyyyMMdd/<32 hex>.png.
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// 按 img_type（jpg、png、gif、bmp）保存图片到站点的 From/Image 下
        /// </summary>
        public void Upload(Bitmap bitmap, string img_type, out string img_path)
        {
            // Dots and case are dropped, so '.PNG' becomes png; empty or unknown types are saved
            // as JPEG with a jpg extension.
            string type = (img_type ?? "").Trim('.').ToLower();
            ImageFormat format;
            switch (type)
            {
                case "png": format = ImageFormat.Png; break;
                case "gif": format = ImageFormat.Gif; break;
                case "bmp": format = ImageFormat.Bmp; break;
                default: format = ImageFormat.Jpeg; type = "jpg"; break;
            }
            string path = NewPath("." + type);
            // When the application path is null, the process base directory is used.
            string root = HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory;
            string full = Path.Combine(root, "From", "Image", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            bitmap.Save(full, format);
            img_path = path.Replace('\\', '/');
        }

        /// <summary>
        /// yyyyMMdd/新文件名
        /// </summary>
        private static string NewPath(string ext)
        {
            // A fresh GUID on each call keeps names unique, so two saves on the same day don't
            // overwrite each other.
            return Path.Combine(DateTime.Now.ToString("yyyyMMdd"), Guid.NewGuid().ToString("N") + ext);
        }
    }
}
