/*
 * Shows one page image as a WinForms control and keeps the shapes drawn on it, with shape
 * coordinates in page-image pixels. Display size is the base zoom, which fits the view, times a
 * view step, and the control resizes itself whenever Zoom is set. On screen it paints a cached
 * background, pre-shrunk to the base zoom and saved as a PNG in the image work folder. Printing
 * and image export instead reload the full page image. Every path goes through render, which draws
 * the background and then scales the shapes onto the same rectangle. Shapes are saved to and read
 * from a count-prefixed binary stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using iwb.OpenSTAGE.Common;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// 1ページを表示し、その描画を保持するコントロール。
    /// ページ画像を Zoom 倍で表示し、その上に図形（座標はページ画像の画素単位）を描きます。
    /// </summary>
    public class ZCanvas : Control
    {
        /// <summary>ペン座標の1インチあたりの単位数です。</summary>
        public const float PEN_UNITS_PER_INCH = 677.28f;

        /// <summary>ページアドレス（"a.b.c.d"）です。</summary>
        public string PageName;
        /// <summary>作業フォルダ内のページ画像（PNG）のパスです。</summary>
        public string OrgImagePath;
        /// <summary>ページ画像の横の解像度（画素/インチ）です。</summary>
        public float ResolutionW;
        /// <summary>ページ画像の縦の解像度（画素/インチ）です。</summary>
        public float ResolutionH;
        /// <summary>ページ画像の大きさ（画素）です。</summary>
        public Size BaseImgSize;
        /// <summary>このページを最後に表示していた時のスクロール位置（AutoScrollPosition）です。</summary>
        public Point CurrentScrollPoint;

        /// <summary>ページに描かれた図形です。</summary>
        public List<Shape> Shapes = new List<Shape>();

        /// <summary>選択で掴んでいる図形です（その制御点を表示します。無ければ null）。</summary>
        public Shape SelectedShape;

        /// <summary>このページを持つ一覧です（PPGSaveEvent の発生元）。</summary>
        internal CanvasList Owner;

        /// <summary>ビューに収まる基準の拡大率です。</summary>
        private float _baseZoom = 1f;

        /// <summary>拡大・縮小の段階（zoomList の値）です。</summary>
        private float _viewZoom = 1f;

        /// <summary>基準の拡大率に縮小した背景画像です。</summary>
        private Bitmap _background;

        /// <summary>
        /// 空のページを作ります。
        /// </summary>
        public ZCanvas()
        {
            // Double buffering and AllPaintingInWmPaint stop flicker while shapes are redrawn.
            // ResizeRedraw makes the Size change done by Zoom repaint the whole control.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// ページ画像からページを作ります。
        /// </summary>
        /// <param name="pngPath">ページアドレスを名前とするページ画像のパス</param>
        public ZCanvas(string pngPath) : this()
        {
            PageName = Path.GetFileNameWithoutExtension(pngPath);
            OrgImagePath = pngPath;
            // The bitmap is opened only to read its dpi and pixel size and is disposed at once.
            // The base zoom stays 1 until setBaseImgSize is called.
            using (Bitmap img = LoadBitmap(pngPath))
            {
                ResolutionW = img.HorizontalResolution;
                ResolutionH = img.VerticalResolution;
                BaseImgSize = img.Size;
            }
        }

        /// <summary>
        /// 表示の拡大率（ページ画像の画素から画面の画素への倍率）です。
        /// 基準の拡大率 × 拡大・縮小の段階で、設定すると段階を保ったまま大きさを変えます。
        /// </summary>
        public float Zoom
        {
            // Example: base 0.5 and view step 2 give a Zoom of 1.0.
            get { return _baseZoom * _viewZoom; }
            set
            {
                // The view step is worked back from the new value so the base zoom is unchanged.
                // With base 0.5, setting 1.5 stores a step of 3.
                _viewZoom = value / _baseZoom;
                // The control's size tracks the zoomed page, so a 2000x1000 page at 1.5 becomes
                // 3000x1500. The enclosing scroll area depends on this size.
                Size = new Size((int)(BaseImgSize.Width * value), (int)(BaseImgSize.Height * value));
                Invalidate();
            }
        }

        /// <summary>拡大・縮小の段階を設定します。</summary>
        internal float ViewZoom
        {
            set { Zoom = _baseZoom * value; }
        }

        /// <summary>ビューに収まる基準の拡大率です。</summary>
        internal float BaseZoom
        {
            get { return _baseZoom; }
        }

        /// <summary>
        /// 背景画像（基準の拡大率に縮小したページ画像）です。
        /// 解放後に取得すると縮小画像ファイルから読み直します（無ければ作り直します）。
        /// </summary>
        public Bitmap BackgroundBitmap
        {
            get
            {
                if (_background == null)
                {
                    // An existing file is reused whatever base zoom it was made at. After the base
                    // zoom changes, the file must be deleted (DeleteBackgroundImageFile) so that
                    // this getter rebuilds it.
                    if (!File.Exists(zoomFilePath))
                    {
                        saveZoomFile();
                    }
                    // The file is loaded through LoadBitmap, so it is not held open and can later
                    // be deleted or overwritten.
                    _background = LoadBitmap(zoomFilePath);
                }
                return _background;
            }
            set
            {
                // The old bitmap is disposed only when a different instance is assigned. Assigning
                // the current bitmap again does not dispose it while it is still in use.
                if (_background != value)
                {
                    ReleaseBitmap();
                    _background = value;
                }
                Invalidate();
            }
        }

        /// <summary>縮小画像ファイルのパスです。</summary>
        private string zoomFilePath
        {
            get { return Path.Combine(ZCanvasProperties.WORKFORIMG_DIR, PageName + ".png"); }
        }

        /// <summary>
        /// ページ画像の大きさと、ビューに収まる基準の拡大率を設定します。
        /// </summary>
        public void setBaseImgSize(Size size, float zoom)
        {
            BaseImgSize = size;
            _baseZoom = zoom;
        }

        /// <summary>
        /// 基準の拡大率に縮小したページ画像を画像フォルダに保存します。
        /// </summary>
        /// <returns>保存できたか</returns>
        public bool saveZoomFile()
        {
            try
            {
                // A 2000x1000 page at base zoom 0.4 gives 800x400. Math.Max keeps each side at
                // least 1 pixel when the zoom is very small.
                Size size = new Size(Math.Max(1, (int)(BaseImgSize.Width * _baseZoom)), Math.Max(1, (int)(BaseImgSize.Height * _baseZoom)));
                using (Bitmap org = LoadBitmap(OrgImagePath))
                using (Bitmap zoomed = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics g = Graphics.FromImage(zoomed))
                    {
                        // Bicubic resampling keeps the shrunk background readable. It costs time
                        // only here, once per cached file.
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(org, new Rectangle(Point.Empty, size));
                    }
                    zoomed.Save(zoomFilePath, ImageFormat.Png);
                }
                return true;
            }
            catch (Exception)
            {
                // Any load, draw or write failure gives false. In that case the BackgroundBitmap
                // getter fails when it then tries to load the missing file.
                return false;
            }
        }

        /// <summary>背景画像を解放します。</summary>
        public void ReleaseBitmap()
        {
            if (_background != null)
            {
                _background.Dispose();
                _background = null;
            }
        }

        /// <summary>縮小画像ファイルを削除します。</summary>
        public void DeleteBackgroundImageFile()
        {
            // A null work folder is checked first, before the folder is used to build the path.
            if (ZCanvasProperties.WORKFORIMG_DIR != null && File.Exists(zoomFilePath))
            {
                File.Delete(zoomFilePath);
            }
        }

        /// <summary>ページの描画をすべて消去します。</summary>
        public void Clear()
        {
            // Clearing only redraws. It does not notify the owner or mark the page as changed,
            // unlike ShapeChanged.
            Shapes.Clear();
            Invalidate();
        }

        /// <summary>ページに描画があるかを返します。</summary>
        public bool isExistShapes()
        {
            return Shapes.Count > 0;
        }

        /// <summary>
        /// 画像をページの中央に（大きい時はページに収まるよう縮小して）貼り付けます。
        /// </summary>
        /// <param name="imagePath">png/jpg/bmp 画像のパス</param>
        public void PasteShape(string imagePath)
        {
            Bitmap img = LoadBitmap(imagePath);
            // The scale is never above 1, so small images keep their size. Example: a 2000x400
            // image on a 1000x800 page gives min(1, 0.5, 2) = 0.5.
            float scale = Math.Min(1f, Math.Min((float)BaseImgSize.Width / img.Width, (float)BaseImgSize.Height / img.Height));
            SizeF size = new SizeF(img.Width * scale, img.Height * scale);
            // Continuing the example, the 1000x200 result is placed at (0, 300), centred on the
            // page.
            PointF location = new PointF((BaseImgSize.Width - size.Width) / 2, (BaseImgSize.Height - size.Height) / 2);
            AddShape(new ImageShape(ZCanvasProperties.CurrentPen, img, new RectangleF(location, size)));
            ShapeChanged();
        }

        /// <summary>
        /// 描画を含むページ画像を原寸で保存します。形式は拡張子（png/jpg/bmp）で決まります。
        /// </summary>
        public void SavePageImage(string path)
        {
            // A 24-bit format with a white clear means areas without pixels come out white in
            // every output format.
            using (Bitmap page = new Bitmap(BaseImgSize.Width, BaseImgSize.Height, PixelFormat.Format24bppRgb))
            {
                // The saved image carries the original page dpi rather than the screen dpi.
                page.SetResolution(ResolutionW, ResolutionH);
                using (Graphics g = Graphics.FromImage(page))
                using (Bitmap org = LoadBitmap(OrgImagePath))
                {
                    g.Clear(Color.White);
                    // Shapes are drawn at full page resolution, because the destination equals
                    // BaseImgSize and the render scale is 1.
                    render(g, org, new RectangleF(0, 0, page.Width, page.Height));
                }
                string ext = Path.GetExtension(path).ToLowerInvariant();
                // Mono の GDI+ はパスの「\」を区切りとして扱わないため、.NET のファイル操作で開いて書き込む
                using (FileStream fs = File.Create(path))
                {
                    if (ext == ".jpg" || ext == ".jpeg")
                    {
                        // JPEG は設定の画質（CommonProperties.quality）で保存します
                        using (EncoderParameters quality = new EncoderParameters(1))
                        {
                            quality.Param[0] = new EncoderParameter(Encoder.Quality, (long)CommonProperties.quality);
                            // The JPEG encoder is looked up by its format GUID so that the quality
                            // parameter can be passed.
                            page.Save(fs, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid), quality);
                        }
                    }
                    else
                    {
                        page.Save(fs, ext == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png);
                    }
                }
            }
        }

        /// <summary>
        /// 描画を含むページを、縦横比を保って印刷範囲の中央に描きます。
        /// </summary>
        /// <param name="g">印刷の Graphics</param>
        /// <param name="bounds">印刷範囲</param>
        /// <param name="isSelected">表示中のページか（描く内容は変わりません）</param>
        public void DrawPageImage(Graphics g, Rectangle bounds, bool isSelected)
        {
            // Example: bounds 800x600 and a 2000x1000 page give min(0.4, 0.6) = 0.4, so the page
            // is drawn at 800x400 and offset 100 down.
            float scale = Math.Min((float)bounds.Width / BaseImgSize.Width, (float)bounds.Height / BaseImgSize.Height);
            SizeF size = new SizeF(BaseImgSize.Width * scale, BaseImgSize.Height * scale);
            using (Bitmap org = LoadBitmap(OrgImagePath))
            {
                // The full page image is used instead of the cached background, so printed output
                // is not limited to screen resolution.
                render(g, org, new RectangleF(bounds.X + (bounds.Width - size.Width) / 2, bounds.Y + (bounds.Height - size.Height) / 2, size.Width, size.Height));
            }
        }

        /// <summary>
        /// ページの描画を .bin ファイルに保存します（描画が無ければファイルを削除します）。
        /// CanvasList.Add(pngPath, binData) で読み戻せます。
        /// </summary>
        public void SavePageData(string binPath)
        {
            if (Shapes.Count == 0)
            {
                // Deleting a file that does not exist does not throw, so an empty page never
                // leaves an old .bin behind.
                File.Delete(binPath);
                return;
            }
            using (BinaryWriter w = new BinaryWriter(File.Create(binPath)))
            {
                // The layout is an Int32 count followed by each shape's own serialised form.
                // LoadPageData reads it back in the same order.
                w.Write(Shapes.Count);
                foreach (Shape shape in Shapes)
                {
                    shape.Write(w);
                }
            }
        }

        /// <summary>.bin の内容から描画を読み込みます。</summary>
        internal void LoadPageData(byte[] binData)
        {
            using (BinaryReader r = new BinaryReader(new MemoryStream(binData)))
            {
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    // Loaded shapes are appended to any already present, in file order, which is
                    // also their drawing order.
                    Shapes.Add(Shape.Read(r));
                }
            }
        }

        /// <summary>
        /// 選択したペンの描画だけを表示します（ペンに依らない図形は常に表示します）。
        /// </summary>
        /// <param name="penSerials">表示するペンのシリアル番号</param>
        public void PenVisibleChenged(List<string> penSerials)
        {
            foreach (Shape shape in Shapes)
            {
                // Shapes without a pen serial, such as pasted images, stay visible whatever the
                // selection.
                shape.Visible = string.IsNullOrEmpty(shape.PenSerial) || penSerials.Contains(shape.PenSerial);
            }
            Invalidate();
        }

        /// <summary>
        /// マウス操作の途中状態を解除します（描画途中の図形はペン操作側が持つため、キャプチャの解放のみ）。
        /// </summary>
        public void clearMouseEvent()
        {
            // Releasing capture ends any drag still in progress, so later mouse events are no
            // longer routed to this control.
            Capture = false;
        }

        /// <summary>ペン座標（677.28/インチ）をページ画像の画素座標に変換します。</summary>
        public PointF PenToImagePoint(int x, int y)
        {
            // Example: at 300 dpi, x = 1354 pen units gives 1354 × 300 / 677.28 ≈ 600 pixels,
            // before the shared offset is added.
            return new PointF(x * ResolutionW / PEN_UNITS_PER_INCH + ZCanvasProperties.offsetX,
                              y * ResolutionH / PEN_UNITS_PER_INCH + ZCanvasProperties.offsetY);
        }

        /// <summary>図形を追加します。</summary>
        public void AddShape(Shape shape)
        {
            Shapes.Add(shape);
            // Only the display is refreshed here. Callers that need saving or change tracking call
            // ShapeChanged afterwards.
            Invalidate();
        }

        /// <summary>点に当たる一番上の（表示中の）図形を返します。無ければ null です。</summary>
        public Shape FindShape(PointF p)
        {
            // Searching from the end finds the topmost shape first, because render draws the list
            // front to back and later shapes cover earlier ones.
            for (int i = Shapes.Count - 1; i >= 0; i--)
            {
                if (Shapes[i].Visible && Shapes[i].HitTest(p))
                {
                    return Shapes[i];
                }
            }
            return null;
        }

        /// <summary>描画中の図形を含めて再描画します。</summary>
        public void RefreshShapes()
        {
            Invalidate();
        }

        /// <summary>ページの内容が変わったことを知らせます（再描画、PPGSaveEvent、変更あり）。</summary>
        public void ShapeChanged()
        {
            // Besides redrawing, this raises the owner's save event and sets the global changed
            // flag, both of which AddShape and Clear skip.
            Invalidate();
            if (Owner != null)
            {
                Owner.OnPPGSave(this);
            }
            ZCanvasProperties.IsUpdate = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Getting BackgroundBitmap may load or rebuild the cached file during painting, the
            // first time after a release.
            render(e.Graphics, BackgroundBitmap, new RectangleF(0, 0, Width, Height));
            if (SelectedShape != null)
            {
                // 選択中の図形の制御点（囲む矩形の四隅）を handlesize 画素の四角で描きます
                RectangleF r = SelectedShape.Bounds;
                // The control is sized to BaseImgSize times Zoom, so this scale is roughly Zoom.
                // Handles keep a fixed screen size whatever the zoom.
                float scale = (float)Width / BaseImgSize.Width, size = CommonProperties.handlesize;
                foreach (PointF corner in new[] { r.Location, new PointF(r.Right, r.Top), new PointF(r.Left, r.Bottom), new PointF(r.Right, r.Bottom) })
                {
                    // Example: corner (100, 50), scale 0.5 and a handle size of 8 give a square at
                    // (46, 21), 8 by 8, centred on the corner.
                    RectangleF handle = new RectangleF(corner.X * scale - size / 2, corner.Y * scale - size / 2, size, size);
                    e.Graphics.FillRectangle(Brushes.White, handle);
                    e.Graphics.DrawRectangle(Pens.Black, handle.X, handle.Y, handle.Width, handle.Height);
                }
            }
        }

        /// <summary>背景を dest に描き、その上に表示中の図形を同じ倍率で描きます。</summary>
        private void render(Graphics g, Image background, RectangleF dest)
        {
            g.DrawImage(background, dest);
            // Saving the state lets the transform and smoothing be undone, so callers such as
            // OnPaint draw afterwards in plain control pixels.
            GraphicsState state = g.Save();
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TranslateTransform(dest.X, dest.Y);
            // The scale maps page pixels to dest: drawing a 2000-pixel-wide page into an 800-wide
            // rectangle scales shapes by 0.4, matching the background.
            g.ScaleTransform(dest.Width / BaseImgSize.Width, dest.Height / BaseImgSize.Height);
            foreach (Shape shape in Shapes)
            {
                if (shape.Visible)
                {
                    shape.Draw(g);
                }
            }
            g.Restore(state);
        }

        /// <summary>ファイルを開いたままにせずに画像を読み込みます。</summary>
        internal static Bitmap LoadBitmap(string path)
        {
            // The bytes are read into memory and then copied into a new Bitmap. The returned image
            // does not depend on the stream or keep the file locked.
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            using (Bitmap loaded = new Bitmap(ms))
            {
                Bitmap copy = new Bitmap(loaded);
                // 解像度を持たない画像（libgdiplus では 0 dpi）は画面と同じ 96 dpi とします
                bool hasResolution = loaded.HorizontalResolution > 0 && loaded.VerticalResolution > 0;
                // The copy's dpi is set explicitly, so PenToImagePoint and SavePageImage always
                // get a positive resolution.
                copy.SetResolution(hasResolution ? loaded.HorizontalResolution : 96, hasResolution ? loaded.VerticalResolution : 96);
                return copy;
            }
        }

        /// <summary>
        /// Only the in-memory background is released. The cached PNG stays in the work folder for
        /// later reuse.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseBitmap();
            }
            base.Dispose(disposing);
        }
    }
}
