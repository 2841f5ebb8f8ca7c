/*
 * Accepts images posted in a request, stores them through UploadImage and reports where they went
 * through Sing. upload_img saves the first posted file unchanged under the From/Image folder.
 * upload_img_with_wh reads a type, width and height from the form, redraws the first file onto a
 * new bitmap of that size and uploads the bitmap. Both methods return img_url as Appsetting.Imgsvr
 * joined with the path the upload gives back.
 */
using Api.Helper;
using Api.Helper.Exceptions;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web;

namespace Api.SingOut.wingman.mina
{
    public class imgser : BaseService
    {
        public void upload_img()
        {
            // Only the first file is used, and any further files in the same request are ignored.
            if (_Context.Request.Files.Count == 0) throw new RenritroException("图片为空");
            var file = _Context.Request.Files[0];
            UploadImage up = new UploadImage();
            var url = up.FileSaveAs(file, HttpContext.Current.Server.MapPath("~/From/Image"));
            Sing("img_url", Appsetting.Imgsvr + url);
        }

        public void upload_img_with_wh()
        {
            var img_type = _Context.Request.Form["img_type"];
            var img_width = _Context.Request.Form["img_width"];
            var img_height = _Context.Request.Form["img_height"];

            if (img_type == "") throw new RenritroException();

            Sing("img_type", img_type);
            Sing("img_width", img_width);
            Sing("img_height", img_height);

            int width = int.Parse(img_width);
            int height = int.Parse(img_height);

            if (width <= 0) throw new RenritroException("图片指定宽度不正确");
            if (height <= 0) throw new RenritroException("图片指定高度不正确");

            var stream = _Context.Request.Files[0].InputStream;
            using (var image = Image.FromStream(stream))
            using (var bg = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bg))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // Drawing into the full rectangle stretches the source to exactly width by height
                // without keeping its aspect ratio, so an 800x600 photo sent with 200 and 200
                // comes out square and squashed.
                graphics.DrawImage(image, new Rectangle(0, 0, width, height));

                UploadImage up = new UploadImage();

                up.Upload(bg, img_type, out string img_path);
                Sing("img_url", Appsetting.Imgsvr + img_path);
                Sing("img_path", img_path);
            }
        }
    }
}
