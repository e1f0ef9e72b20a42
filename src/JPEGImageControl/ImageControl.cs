/*
 * Converts a document-camera JPEG to PNG. It returns false instead of throwing when the file is
 * missing, unreadable or not a JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace JPEGImageControl
{
    /// <summary>
    /// 書画カメラのJPEG画像を取り込むクラス。
    /// </summary>
    public class ImageControl
    {
        /// <summary>
        /// JPEG画像が読めればPNGとして書き出します。
        /// </summary>
        /// <param name="jpegPath">書画カメラが出力したJPEG画像のパス</param>
        /// <param name="pngPath">書き出すPNG画像のパス</param>
        /// <returns>JPEG画像として読めてPNGを書き出せた場合 true</returns>
        public bool CheckImage(string jpegPath, string pngPath)
        {
            try
            {
                // The stream stays open until after Save because GDI+ may read from it for the
                // whole life of an Image created by FromStream.
                using (FileStream stream = File.OpenRead(jpegPath))
                using (Image image = Image.FromStream(stream))
                {
                    // A readable image in another format, such as a PNG renamed to .jpg, is
                    // rejected here and no PNG file is written.
                    if (!image.RawFormat.Equals(ImageFormat.Jpeg))
                    {
                        return false;
                    }
                    image.Save(pngPath, ImageFormat.Png);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
