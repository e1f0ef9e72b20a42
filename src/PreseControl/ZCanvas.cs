using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// 1ページを表示し、その描画を保持するコントロール。
    /// </summary>
    public class ZCanvas : Control
    {
        public string PageName;
        public string OrgImagePath;
        public float ResolutionW;
        public float ResolutionH;
        public Size BaseImgSize;
        public Point CurrentScrollPoint;

        /// <summary>ページに描かれた図形です。</summary>
        public List<Shape> Shapes = new List<Shape>();

        public float Zoom { get; set; }
        public Bitmap BackgroundBitmap { get; set; }

        public void setBaseImgSize(Size size, float zoom) { throw new NotImplementedException("issue 3"); }
        public bool saveZoomFile() { throw new NotImplementedException("issue 3"); }
        public void ReleaseBitmap() { throw new NotImplementedException("issue 3"); }
        public void DeleteBackgroundImageFile() { throw new NotImplementedException("issue 3"); }
        public void Clear() { throw new NotImplementedException("issue 3"); }
        public bool isExistShapes() { throw new NotImplementedException("issue 3"); }
        public void PasteShape(string imagePath) { throw new NotImplementedException("issue 3"); }
        public void SavePageImage(string path) { throw new NotImplementedException("issue 3"); }
        public void DrawPageImage(Graphics g, Rectangle bounds, bool isSelected) { throw new NotImplementedException("issue 3"); }
        public void SavePageData(string binPath) { throw new NotImplementedException("issue 3"); }
        public void PenVisibleChenged(List<string> penSerials) { throw new NotImplementedException("issue 3"); }
        public void clearMouseEvent() { throw new NotImplementedException("issue 3"); }

        /// <summary>ペン座標（677.28/インチ）をページ画像の画素座標に変換します。</summary>
        public PointF PenToImagePoint(int x, int y) { throw new NotImplementedException("issue 3"); }
        /// <summary>図形を追加します。</summary>
        public void AddShape(Shape shape) { throw new NotImplementedException("issue 3"); }
        /// <summary>点に当たる一番上の図形を返します。</summary>
        public Shape FindShape(PointF p) { throw new NotImplementedException("issue 3"); }
        /// <summary>描画中の図形を含めて再描画します。</summary>
        public void RefreshShapes() { throw new NotImplementedException("issue 3"); }
        /// <summary>ページの内容が変わったことを知らせます（再描画、変更あり、PPGSaveEvent）。</summary>
        public void ShapeChanged() { throw new NotImplementedException("issue 3"); }
    }
}
