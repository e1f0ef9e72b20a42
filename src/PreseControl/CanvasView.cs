/*
 * Shows one page at a time inside a scrolling panel. The page list holds every ZCanvas, but only
 * the selected page is a child of the panel, and `_shown` tracks it. Selection goes through
 * SetSelectedCanvas, which records the outgoing page's name for the just-before button, sets
 * SelectedCanvasIndex and then raises PageChanged. Setting SelectedCanvasIndex calls showSelected,
 * which swaps the panel child and restores that page's scroll position. Zoom is pushed to every
 * page, and panel resizes, zoom changes and selection changes all re-run
 * SetSelectedCanvasPositionCenter. The two page factories write PNG files and return pages without
 * adding them to the list.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// 選択したページを表示するビュー。
    /// スクロールできるパネル（CanvasPanel）の中央に、選択したページ（ZCanvas）を1枚だけ置きます。
    /// </summary>
    public class CanvasView : UserControl
    {
        /// <summary>ペン操作の種類。</summary>
        public enum MODE
        {
            /// <summary>用紙上のペン操作</summary>
            PreseCanvasState,
            /// <summary>投影シート上のペン操作</summary>
            PresenterCanvasState
        }

        /// <summary>表示ページが変わった時に発生します。</summary>
        public event ChangedEventHandler PageChanged;

        /// <summary>表示ページに選択できる図形がない時に発生します。</summary>
        public event ChangedEventHandler shapeBtnUnSelect;

        /// <summary>
        /// Holds every page, shown or not. `_selectedIndex` and the navigation methods are
        /// positions in this list.
        /// </summary>
        private readonly CanvasList _canvasList = new CanvasList();
        private readonly Panel _panel = new Panel();

        /// <summary>パネルに置いているページです。</summary>
        private ZCanvas _shown;
        /// <summary>
        /// Can point past the end of the list; GetSelectedCanvas clamps it when it is read, not
        /// when it is stored.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Kept here so that pages made later by CreateNewCanvas and CreateDocCameraCanvas start at
        /// the same zoom as the pages already listed.
        /// </summary>
        private float _zoom = 1f;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public CanvasView()
        {
            _panel.Dock = DockStyle.Fill;
            _panel.AutoScroll = true;
            // Re-placing on every resize keeps a page that is smaller than the panel in the middle
            // as the window grows or shrinks.
            _panel.Resize += (s, e) => SetSelectedCanvasPositionCenter();
            Controls.Add(_panel);
        }

        /// <summary>ページの一覧です。</summary>
        public CanvasList CanvasList { get { return _canvasList; } }
        /// <summary>ペン操作の種類です。</summary>
        public MODE Mode { get; set; }
        /// <summary>直前に表示していたページのアドレスです（「直前」ボタンで戻るページ）。</summary>
        public string JustBeforeCanvasName { get; set; }
        /// <summary>ページを置くスクロールできるパネルです。</summary>
        public Panel CanvasPanel { get { return _panel; } }

        /// <summary>
        /// 選択ページの位置です。設定すると（イベントを発生させずに）そのページを置き直します。
        /// </summary>
        public int SelectedCanvasIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                // There is no range check and no PageChanged here. showSelected resolves the index
                // through GetSelectedCanvas, which only clamps the upper end, so an index past the
                // end shows the last page.
                showSelected();
            }
        }

        /// <summary>
        /// 拡大・縮小の段階（ZCanvasProperties.zoomList の値）です。全ページに適用します。
        /// </summary>
        public float Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
                foreach (ZCanvas canvas in _canvasList)
                {
                    // Every page gets the value, not just the shown one, so switching pages keeps
                    // the same zoom step.
                    canvas.ViewZoom = value;
                }
                // The page's displayed size may change with its zoom, so its place in the panel is
                // computed again.
                SetSelectedCanvasPositionCenter();
            }
        }

        /// <summary>
        /// 選択ページの幅をペン座標の単位（677.28/インチ）で表したものです。
        /// 書画カメラ領域のペン座標を選択ページのペン座標へ換算する時に使います。
        /// </summary>
        public float SelectedCanvasW_85
        {
            // Width in pixels divided by the horizontal resolution gives inches, and multiplying
            // by PEN_UNITS_PER_INCH gives pen units; for example 1700 pixels at 200 per inch is
            // 8.5 inches. With no pages, GetSelectedCanvas returns null and this getter throws.
            get { ZCanvas c = GetSelectedCanvas(); return c.BaseImgSize.Width * ZCanvas.PEN_UNITS_PER_INCH / c.ResolutionW; }
        }

        /// <summary>
        /// 選択ページの高さをペン座標の単位（677.28/インチ）で表したものです。
        /// </summary>
        public float SelectedCanvasH_85
        {
            // Same conversion as the width, using the height and the vertical resolution.
            get { ZCanvas c = GetSelectedCanvas(); return c.BaseImgSize.Height * ZCanvas.PEN_UNITS_PER_INCH / c.ResolutionH; }
        }

        /// <summary>選択ページを返します。ページが無ければ null です。</summary>
        public ZCanvas GetSelectedCanvas()
        {
            // Clamps only to the last page, so a stored index past the end still yields a page;
            // for example index 5 with 3 pages returns the page at index 2.
            return _canvasList.Count == 0 ? null : _canvasList[Math.Min(_selectedIndex, _canvasList.Count - 1)];
        }

        /// <summary>
        /// index 番目のページを表示し、PageChanged を発生させます。それまでのページは直前のページになります。
        /// </summary>
        public void SetSelectedCanvas(int index)
        {
            // Compares against the page at index rather than the index itself. Re-selecting the
            // page already shown therefore leaves JustBeforeCanvasName unchanged, and the
            // just-before button still returns to the page before it.
            if (_shown != null && _shown != _canvasList[index])
            {
                JustBeforeCanvasName = _shown.PageName;
            }
            // Goes through the property so that showSelected has already swapped the panel child
            // before PageChanged handlers look at the view.
            SelectedCanvasIndex = index;
            if (PageChanged != null)
            {
                PageChanged();
            }
        }

        /// <summary>表示ページに選択できる図形が見つからなかったことを知らせます（shapeBtnUnSelect を発生させます）。</summary>
        public void OnShapeBtnUnSelect()
        {
            if (shapeBtnUnSelect != null)
            {
                shapeBtnUnSelect();
            }
        }

        /// <summary>次のページを表示します。</summary>
        public void NextPage()
        {
            // Stops at the last page; there is no wrap-around to the first.
            if (_selectedIndex < _canvasList.Count - 1)
            {
                SetSelectedCanvas(_selectedIndex + 1);
            }
        }

        /// <summary>前のページを表示します。</summary>
        public void PrevPage()
        {
            // Stops at the first page.
            if (_selectedIndex > 0)
            {
                SetSelectedCanvas(_selectedIndex - 1);
            }
        }

        /// <summary>直前に表示していたページを表示します。</summary>
        public void JustBeforePage()
        {
            // The name is looked up on every press, so if that page has since been deleted the
            // lookup finds nothing and the method does nothing.
            ZCanvas canvas = _canvasList.Find(JustBeforeCanvasName);
            if (canvas != null)
            {
                // Find on the page object gives the index that SetSelectedCanvas needs. That call
                // also makes the current page the new just-before page, so pressing repeatedly
                // toggles between two pages.
                SetSelectedCanvas(_canvasList.Find(canvas));
            }
        }

        /// <summary>選択ページを削除し、同じ位置（最後なら前）のページを表示します。</summary>
        public void DeletePage()
        {
            ZCanvas canvas = GetSelectedCanvas();
            // The page leaves the list and the panel before it is disposed, so nothing later in
            // this method reaches a disposed control through them.
            _canvasList.Remove(canvas);
            _panel.Controls.Remove(canvas);
            canvas.DeleteBackgroundImageFile();
            canvas.Dispose();
            // Clearing `_shown` stops the following SetSelectedCanvas from recording the deleted
            // page as the just-before page and from trying to remove it from the panel a second
            // time.
            _shown = null;
            // Keeps the same position, or steps back one when the last page was deleted; for
            // example deleting index 2 of 3 pages leaves 2 pages and index 1. An empty list gives
            // 0.
            _selectedIndex = Math.Max(0, Math.Min(_selectedIndex, _canvasList.Count - 1));
            if (_canvasList.Count > 0)
            {
                SetSelectedCanvas(_selectedIndex);
            }
            else if (PageChanged != null)
            {
                // With no pages left there is nothing to select, but listeners are still told that
                // the page changed.
                PageChanged();
            }
        }

        /// <summary>すべてのページを破棄します。</summary>
        public void Clear()
        {
            // Unlike DeletePage, this does not delete any page's background image file.
            _panel.Controls.Clear();
            foreach (ZCanvas canvas in _canvasList)
            {
                canvas.Dispose();
            }
            _canvasList.Clear();
            _shown = null;
            _selectedIndex = 0;
            // Cleared so that the just-before name no longer refers to a page that has been
            // disposed.
            JustBeforeCanvasName = "";
        }

        /// <summary>
        /// 基準ページと同じ大きさ・解像度の白紙ページを作業フォルダに作ります（一覧には加えません）。
        /// </summary>
        public ZCanvas CreateNewCanvas(string pageName, ZCanvas baseCanvas)
        {
            // The file is named after the page and placed in ZCanvasProperties.WORK_DIR.
            string path = Path.Combine(ZCanvasProperties.WORK_DIR, pageName + ".png");
            // The blank bitmap copies the base page's pixel size and resolution, so
            // SelectedCanvasW_85 and SelectedCanvasH_85 give the same pen-unit size for both
            // pages.
            using (Bitmap blank = new Bitmap(baseCanvas.BaseImgSize.Width, baseCanvas.BaseImgSize.Height))
            {
                blank.SetResolution(baseCanvas.ResolutionW, baseCanvas.ResolutionH);
                using (Graphics g = Graphics.FromImage(blank))
                {
                    // A new Bitmap starts fully transparent, so it is filled with white before it
                    // is saved.
                    g.Clear(Color.White);
                }
                blank.Save(path, ImageFormat.Png);
            }
            ZCanvas canvas = new ZCanvas(path);
            // The base zoom is copied from the base page rather than computed, so the new page
            // fits the view in the same way as that page.
            canvas.setBaseImgSize(canvas.BaseImgSize, baseCanvas.BaseZoom);
            // When saveZoomFile returns false the method returns null, so callers must check for
            // null before adding the page.
            if (!canvas.saveZoomFile())
            {
                return null;
            }
            // The view zoom is applied last, so the new page starts at the view's current zoom
            // step.
            canvas.ViewZoom = _zoom;
            return canvas;
        }

        /// <summary>
        /// 書画カメラの画像から、書画カメラ範囲に重なるページを作業フォルダに作ります（一覧には加えません）。
        /// 書画カメラ範囲のペン座標は SelectedCanvasW_85 / SelectedCanvasH_85 で画像全体に換算されます。
        /// </summary>
        /// <param name="pageName">書画カメラページのアドレス</param>
        /// <param name="dir">作業フォルダ</param>
        /// <param name="imagePath">書画カメラの画像から作ったPNGのパス</param>
        /// <param name="width">書画カメラ範囲の幅（ペン座標。換算はフォームが行うため使用しません）</param>
        /// <param name="height">書画カメラ範囲の高さ（ペン座標。同上）</param>
        /// <param name="zoom">呼び出し側の表示倍率（ページの拡大・縮小の段階はビューの段階に合わせます）</param>
        /// <param name="clientSize">ページを収める表示領域</param>
        public ZCanvas CreateDocCameraCanvas(string pageName, string dir, string imagePath, int width, int height, float zoom, Size clientSize)
        {
            string path = Path.Combine(dir, pageName + ".png");
            // The source image is copied with overwrite enabled, so the page uses its own PNG in
            // dir, separate from imagePath.
            File.Copy(imagePath, path, true);
            ZCanvas canvas = new ZCanvas(path);
            // Unlike CreateNewCanvas, the base zoom is computed by getImageZoom from the image
            // size and clientSize.
            canvas.setBaseImgSize(canvas.BaseImgSize, getImageZoom(canvas.BaseImgSize, clientSize));
            if (!canvas.saveZoomFile())
            {
                return null;
            }
            canvas.ViewZoom = _zoom;
            return canvas;
        }

        /// <summary>
        /// 画像が表示領域に収まる拡大率に基準の拡大率（ZCanvasProperties.BaseZoom）を掛けて返します。
        /// 表示領域が 0x0 ならこのビューの大きさに収めます。
        /// </summary>
        public float getImageZoom(Size imageSize, Size clientSize)
        {
            // A zero or negative size in either direction falls back to this control's client
            // size. Otherwise the fit ratio would become zero or negative.
            if (clientSize.Width <= 0 || clientSize.Height <= 0)
            {
                clientSize = ClientSize;
            }
            // Takes the smaller ratio so the whole image fits, then scales it by
            // ZCanvasProperties.BaseZoom; for example a 2000x1000 image in an 800x600 area gives
            // min(0.4, 0.6) = 0.4.
            return Math.Min((float)clientSize.Width / imageSize.Width, (float)clientSize.Height / imageSize.Height) * ZCanvasProperties.BaseZoom;
        }

        /// <summary>
        /// 選択ページを、パネルより小さい向きでは中央に、大きい向きではスクロール位置に合わせて置きます。
        /// </summary>
        public void SetSelectedCanvasPositionCenter()
        {
            // There is nothing to place before any page is shown, or right after DeletePage has
            // cleared `_shown`.
            if (_shown == null)
            {
                return;
            }
            Size client = _panel.ClientSize;
            // AutoScrollPosition reports negative offsets, so a page larger than the panel is
            // placed at the scrolled origin.
            Point scroll = _panel.AutoScrollPosition;
            // Each axis is decided separately; for example a 400-wide page in a 1000-wide panel
            // goes to x = 300, while a page taller than the panel takes the scroll offset for y.
            _shown.Location = new Point(_shown.Width < client.Width ? (client.Width - _shown.Width) / 2 : scroll.X,
                                        _shown.Height < client.Height ? (client.Height - _shown.Height) / 2 : scroll.Y);
        }

        /// <summary>画面座標の点がパネルのスクロールバー上にあるかを返します。</summary>
        public bool isOnScrollBar(int x, int y)
        {
            // Converted to screen coordinates so the rectangle can be compared with the x and y
            // passed in.
            Rectangle bounds = _panel.RectangleToScreen(new Rectangle(Point.Empty, _panel.Size));
            Rectangle inner = bounds;
            inner.Width -= _panel.VerticalScroll.Visible ? SystemInformation.VerticalScrollBarWidth : 0;
            inner.Height -= _panel.HorizontalScroll.Visible ? SystemInformation.HorizontalScrollBarHeight : 0;
            // A point counts as on a scroll bar when it lies inside the panel but outside the area
            // left after taking the visible bars off the right and bottom edges.
            return bounds.Contains(x, y) && !inner.Contains(x, y);
        }

        /// <summary>選択ページをパネルに置き、前に置いていたページを外します（スクロール位置はページごとに保持）。</summary>
        private void showSelected()
        {
            ZCanvas canvas = GetSelectedCanvas();
            if (_shown != null && _shown != canvas)
            {
                // The outgoing page remembers its scroll position, so coming back to it later
                // restores the same view.
                _shown.CurrentScrollPoint = _panel.AutoScrollPosition;
                _panel.Controls.Remove(_shown);
                // Runs only for the page that is leaving the panel, never for the page staying in
                // it.
                _shown.ReleaseBitmap();
            }
            _shown = canvas;
            if (canvas == null)
            {
                return;
            }
            // The page is re-added and its scroll restored only when it was not already in the
            // panel, so selecting the same index again keeps the current scroll position.
            if (canvas.Parent != _panel)
            {
                _panel.Controls.Add(canvas);
                // The stored position is negated because AutoScrollPosition reads back as negative
                // offsets but takes positive values when set.
                _panel.AutoScrollPosition = new Point(-canvas.CurrentScrollPoint.X, -canvas.CurrentScrollPoint.Y);
            }
            SetSelectedCanvasPositionCenter();
        }
    }
}
