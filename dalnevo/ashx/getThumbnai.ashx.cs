/*
 * Makes a thumbnail of an image under /upload/ and replies with the new image's virtual path as
 * plain text. The requested path is resolved to a physical path and must lie inside the upload
 * root. The new file goes into a folder from Html.foldername. Any failure is reported as the
 * exception message in the response body.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using TextHelper;
namespace dalnevo.ashx
{
    public class getThumbnai : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            try
            {
                // A missing img parameter throws here, and the catch returns that message.
                string img = context.Request.QueryString["img"].ToString();
                string savepath = "/upload/";
                string uploadRoot = Path.GetFullPath(context.Server.MapPath(savepath));
                // The trailing separator keeps a sibling folder such as /upload2/ from passing the
                // prefix test below.
                if (!uploadRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    uploadRoot += Path.DirectorySeparatorChar;
                }
                string sourcePath = Path.GetFullPath(context.Server.MapPath(img));
                if (!sourcePath.StartsWith(uploadRoot, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("img");
                }
                savepath += Html.foldername();
                Html.checkOrCreateFloder(savepath);
                // Name is Html.filename plus the source image's extension.
                string newImg = savepath + Html.filename()+ImageHelper.getEx(img);
                ImageHelper.MakeThumbnail(sourcePath, context.Server.MapPath(newImg), 200, 0, "W");
                context.Response.Write(newImg);
            }
            catch (Exception e)
            {
                // Errors are not signalled by status code, so callers must tell a path from a
                // message.
                context.Response.Write(e.Message);
            }
           
        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
