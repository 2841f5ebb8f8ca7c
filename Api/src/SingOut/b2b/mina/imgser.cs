/*
 * Image upload endpoints. One stores the first posted file as it is; the other redraws it at a
 * requested width and height before storing it. Both reply with the stored path and with that path
 * prefixed by Appsetting.Imgsvr.
 */
using Api.BLL.b2b;
using Api.Helper;
using Api.Helper.Exceptions;
using Db;
using Db.DbModels;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Web;

namespace Api.SingOut.b2b.mina
{
    public class imgser : BaseService
    {
        /// <summary>
        /// 图片上传
        /// </summary>
        public void upload_img()
        {
            if (_Context.Request.Files.Count == 0)
                throw new RenritroException(RestType.RestError, "图片为空");

            // Only the first posted file is used, and any others are ignored.
            HttpPostedFile file = this._Context.Request.Files[0];
            UploadImage image = new UploadImage();
            // The file is saved under the physical folder mapped from ~/From/Image.
            string imgPath = image.FileSaveAs(file, HttpContext.Current.Server.MapPath("~/From/Image"));
            this.Sing("img_url", Appsetting.Imgsvr + imgPath);
            this.Sing("img_path", imgPath);
            
        }
        /// <summary>
        /// 图片上传，并指定宽高
        /// </summary>
        public void upload_img_with_wh()
        {
            String img_type = _Context.Request.Form["img_type"];
            String img_width = _Context.Request.Form["img_width"];
            String img_height = _Context.Request.Form["img_height"];
            if (img_type == "")
            {
                throw new RenritroException(RestType.RestError, "图片格式有误");
            }
            Sing("img_type", img_type);
            Sing("img_width", img_width);
            Sing("img_height", img_height);

            int width = Conv.ToInt(img_width);
            int height = Conv.ToInt(img_height);
            // Both sizes must be positive after conversion, or the request fails with a plain
            // Exception.
            if (width <= 0)
                throw new Exception("图片指定宽度不正确");
            if (height <= 0)
                throw new Exception("图片指定高度不正确");
            Stream stream = this._Context.Request.Files[0].InputStream;
            // The using blocks release the graphics, the bitmap and the source image in reverse
            // order once the upload is done.
            using (System.Drawing.Image originalImage = System.Drawing.Image.FromStream(stream))
            using (System.Drawing.Bitmap bitmap = new Bitmap(width, height))
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;//设置高质量插值法  

                // The image is drawn into the whole target rectangle, so its aspect ratio is not
                // kept: a 400×300 source asked for at 100×100 is squeezed into a square.
                graphics.DrawImage(originalImage, new System.Drawing.Rectangle(0, 0, width, height));

                UploadImage image = new UploadImage();
                string img_path;
                // Called inside the using blocks, because the bitmap is disposed when they end.
                image.Upload(bitmap, img_type, out img_path);
                this.Sing("img_url", Appsetting.Imgsvr + img_path);
                this.Sing("img_path", img_path);
            }
        }
    }
}
