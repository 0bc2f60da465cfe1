/*
 * Makes four-character codes and draws a given code as a small JPEG, with light random lines under
 * dark-blue text. Both methods share one static Random and lock it while drawing numbers, because
 * Random is not thread-safe.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace MyVerifyCode
{
    public class VerifyCode
    {
        private static readonly Random rnd = new Random();
        /// <summary>
        /// Holds 31 symbols, so four characters give 31^4 = 923,521 possible codes.
        /// </summary>
        private const string chars = "23456789ABCDEFGHJKMNPQRSTUVWXYZ";

        /// <summary>Margin around the text, in pixels.</summary>
        public int Padding { get; set; }

        /// <summary>Four random characters without look-alikes.</summary>
        public string CreateVerifyCode()
        {
            char[] code = new char[4];
            lock (rnd)
            {
                for (int i = 0; i < code.Length; i++) code[i] = chars[rnd.Next(chars.Length)];
            }
            return new string(code);
        }

        /// <summary>The code drawn as a JPEG image.</summary>
        public byte[] CreateImage(string code)
        {
            using (Font font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                // The image size grows with the code: 4 characters at Padding 2 give 4*14+4 = 60
                // by 18+4 = 22 pixels.
                int width = code.Length * 14 + Padding * 2, height = 18 + Padding * 2;
                using (Bitmap bmp = new Bitmap(width, height))
                using (Graphics g = Graphics.FromImage(bmp))
                using (MemoryStream ms = new MemoryStream())
                {
                    g.Clear(Color.White);
                    lock (rnd)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Each channel falls in 120..219, which keeps the lines light against
                            // the dark text.
                            using (Pen pen = new Pen(Color.FromArgb(rnd.Next(120, 220), rnd.Next(120, 220), rnd.Next(120, 220))))
                                g.DrawLine(pen, rnd.Next(width), rnd.Next(height), rnd.Next(width), rnd.Next(height));
                        }
                    }
                    // The text is drawn after the lines, so it lies on top of them.
                    g.DrawString(code, font, Brushes.DarkBlue, Padding, Padding);
                    bmp.Save(ms, ImageFormat.Jpeg);
                    // ToArray copies the bytes out before the using blocks dispose the stream.
                    return ms.ToArray();
                }
            }
        }
    }
}
