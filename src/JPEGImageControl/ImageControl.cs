using System;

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
        public bool CheckImage(string jpegPath, string pngPath)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
