/*
 * Image upload endpoints for signed-in users. upload_img stores the first posted file unchanged
 * under ~/From/Image. upload_img_with_wh redraws the first file at the requested width and height
 * with System.Drawing and stores the result through UploadImage.Upload. Both return the stored
 * path, and that path prefixed with Appsetting.Imgsvr.
 */
using Api.Helper;
using System;
using Api.Helper.Attributes;
using System.Web;
using Api.Helper.Exceptions;
using Db;
using System.Drawing;

namespace Api.SingOut.b2b.weixin
{
    /// <summary>
    /// 图片服务
    /// </summary>
    [MustLogin]
    public class imgser : BaseService
    {
        /// <summary>
        /// 上传图片，只上传原图
        /// </summary>
        public void upload_img()
        {
            // A request with zero files raises a RenritroException; otherwise only the first file
            // is read, and any extra files are ignored.
            if (_Context.Request.Files.Count == 0) throw new RenritroException(RestType.RestError, "图片为空");

            var file = _Context.Request.Files[0];

            UploadImage uploadImage = new UploadImage();
            var img_path = uploadImage.FileSaveAs(file, HttpContext.Current.Server.MapPath("~/From/Image"));
            Sing("img_url", Appsetting.Imgsvr + img_path);
            Sing("img_path", img_path);
        }

        /// <summary>
        /// 上传图片  指定大小
        /// </summary>
        public void upload_img_with_wh()
        {
            string type = _Context.Request.Form["img_type"];
            string width = _Context.Request.Form["img_width"];
            string height = _Context.Request.Form["img_height"];
            // Only an empty img_type is rejected at this step.
            if (type == "")
            {
                throw new RenritroException(RestType.RestError, "图片格式有误");
            }

            // The form values are echoed before the size checks below run.
            Sing("img_type", type);
            Sing("img_width", width);
            Sing("img_height", height);

            // Each size is converted to an int, so a width of "300" gives 300; a result of 0 or
            // below stops the upload with an exception.
            int targetWidth = width.ToInt();
            int targetHeight = height.ToInt();
            if (targetWidth <= 0) throw new Exception("图片指定宽度不正确");
            if (targetHeight <= 0) throw new Exception("图片指定高度不正确");

            System.IO.Stream stream = _Context.Request.Files[0].InputStream;
            using (Image originalImage = Image.FromStream(stream))
            using (Bitmap target = new Bitmap(targetWidth, targetHeight))
            using (Graphics g = Graphics.FromImage(target))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // The whole original is drawn into the target rectangle, so the image is scaled to
                // exactly the requested size without keeping its aspect ratio: an 800x600 source
                // drawn at 200x200 is squeezed more horizontally than vertically.
                g.DrawImage(originalImage, new Rectangle(0, 0, targetWidth, targetHeight));

                // The upload happens inside the using block because target and g are disposed when
                // the block ends.
                UploadImage uploadImage = new UploadImage();
                string img_path;
                uploadImage.Upload(target, type, out img_path);
                Sing("img_url", Appsetting.Imgsvr + img_path);
                Sing("img_path", img_path);
            }
        }


    }
}
