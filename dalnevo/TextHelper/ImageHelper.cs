/*
 * Image utilities with no shared state: one picks a file extension from a path or URL, one writes
 * a resized or cropped JPEG copy of an image file, and one pulls the first image source out of an
 * HTML string. Each method works only on its arguments and the files they name.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;

namespace TextHelper
{
    public static class ImageHelper
    {
        /// <summary>Lowercase image extension with the dot (.jpg .jpeg .png .gif .bmp), ".jpg" for any other or none.</summary>
        public static string getEx(string path)
        {
            // Drops any query string first, so "b.PNG?v=2" yields ".png" instead of an extension
            // that runs on past the question mark.
            int q = path.IndexOf('?');
            if (q >= 0) path = path.Substring(0, q);
            string ex = Path.GetExtension(path).ToLower();
            // ".jpeg" is returned as it is, not mapped to ".jpg"; an unlisted extension such as
            // ".webp", or none at all, falls back to ".jpg".
            return ex == ".jpeg" || ex == ".png" || ex == ".gif" || ex == ".bmp" ? ex : ".jpg";
        }

        /// <summary>Saves a JPEG thumbnail: "W" keeps the ratio at the given width, "Cut" crops to width x height.</summary>
        public static void MakeThumbnail(string srcPath, string dstPath, int width, int height, string mode)
        {
            using (Image src = Image.FromFile(srcPath))
            {
                int x = 0, y = 0, w = src.Width, h = src.Height;
                if (mode == "Cut")
                {
                    // Integer math multiplies before dividing. Example: an 800x400 source cut to
                    // 200x200 has 2.0 > 1.0, so w = 400*200/200 = 400 and x = (800-400)/2 = 200,
                    // which takes the central 400x400 square.
                    if ((double)w / h > (double)width / height)
                    {
                        w = src.Height * width / height;
                        x = (src.Width - w) / 2;
                    }
                    else
                    {
                        h = src.Width * height / width;
                        y = (src.Height - h) / 2;
                    }
                }
                else
                {
                    // Any mode other than "Cut" ignores the height argument and keeps the ratio:
                    // 1000x500 at width 200 gives 100. Math.Max keeps a very wide image at least 1
                    // pixel tall.
                    height = Math.Max(1, src.Height * width / src.Width);
                }
                using (Bitmap dst = new Bitmap(width, height))
                using (Graphics g = Graphics.FromImage(dst))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    // JPEG has no alpha, so a white fill shows wherever the source is transparent.
                    g.Clear(Color.White);
                    g.DrawImage(src, new Rectangle(0, 0, width, height), new Rectangle(x, y, w, h), GraphicsUnit.Pixel);
                    dst.Save(dstPath, ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>The src of the first img in html, without a leading siteUrl; "error!" when none.</summary>
        public static string GetImgUrl(string html, string siteUrl)
        {
            // Matches the first img tag that has a src attribute, quoted or not. The value stops
            // at a quote, whitespace or '>'. Null html is searched as "" and so yields "error!".
            Match m = Regex.Match(html ?? "", "<img[^>]*?\\ssrc\\s*=\\s*[\"']?([^\"'\\s>]+)", RegexOptions.IgnoreCase);
            if (!m.Success) return "error!";
            string src = m.Groups[1].Value;
            if (!string.IsNullOrEmpty(siteUrl))
            {
                string site = siteUrl.TrimEnd('/');
                // Trimming the trailing slash lets siteUrl be given with or without one. The
                // leading "/" of the path is kept, so "X/img/a.jpg" with site "X" becomes
                // "/img/a.jpg". Case is ignored.
                if (src.StartsWith(site + "/", StringComparison.OrdinalIgnoreCase)) src = src.Substring(site.Length);
            }
            return src;
        }
    }
}
