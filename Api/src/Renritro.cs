/*
 * Front HTTP handler that turns the request's path segments into a class name under Api.SingOut
 * and creates that class. If it is an IHttpHandler it passes the request on; otherwise it writes a
 * fixed 404 JSON body.
 */
using Api.Helper.Attributes;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace Api
{
    public class Renritro: IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            var path = context.Request.PathInfo.Split('/').Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            string classPath = GetType().Namespace + ".SingOut." + string.Join(".", path);
            // Type.GetType with a namespace-qualified name searches the calling assembly and
            // mscorlib, case-sensitively, and returns null when nothing matches;
            // /wingman/mina/barcode becomes Api.SingOut.wingman.mina.barcode.
            Type type = Type.GetType(classPath);
            if (type == null)
                NotFound(context);
            else
            {
                // The handler's constructor runs here, outside any try block, so a failure there
                // escapes ProcessRequest.
                object obj = Activator.CreateInstance(type);
                if (obj is IHttpHandler handler)
                {
                    handler.ProcessRequest(context);
                }
                else NotFound(context);
            }
        }

        public void NotFound(HttpContext context)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(@"{""errId"":""404"",""errMsg"":""接口不存在""}");
            Stream ostrm = context.Response.OutputStream;
            ostrm.Write(buffer, 0, buffer.Length);
        }
    }
}
