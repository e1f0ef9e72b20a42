/*
 * A floating, always-on-top tool window whose buttons mostly just raise events for the main form
 * to handle. Drawing-tool buttons instead set ZCanvasProperties.CanvasState and enter presentation
 * mode. Every named button is also registered in `_functions`, so an action on paper can run the
 * same function by name through m_Actions_ActionToolBoxEvent on the UI thread. Two submenus (trash
 * and pen list) open beside their buttons, and pressing any button first closes an open submenu.
 * The window keeps separate locations for its vertical and horizontal layouts, plus one for
 * restoring from minimised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using iwb.OpenSTAGE.Common;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// プレゼン画面を操作するフローティングのツールボックス。
    /// ボタンはイベントを発生させ、処理はメイン画面のハンドラが行います。
    /// </summary>
    public class ToolBox : Form
    {
        /// <summary>プレゼンモードに入った時に発生します。</summary>
        public event EventHandler PreseModeClick;
        /// <summary>開くボタンで発生します。</summary>
        public event EventHandler OpenFileClick;
        /// <summary>画像保存ボタンで発生します。</summary>
        public event EventHandler SaveImageClick;
        /// <summary>全画像保存ボタンで発生します。</summary>
        public event EventHandler SaveAllImageClick;
        /// <summary>保存ボタンで発生します。</summary>
        public event EventHandler SaveAllClick;
        /// <summary>印刷ボタンで発生します。</summary>
        public event EventHandler PrintClick;
        /// <summary>拡大ボタンで発生します。</summary>
        public event EventHandler MagnifyClick;
        /// <summary>縮小ボタンで発生します。</summary>
        public event EventHandler ReduceClick;
        /// <summary>画像貼付ボタンで発生します。</summary>
        public event EventHandler PastedImageClick;
        /// <summary>直前ボタンで発生します。</summary>
        public event EventHandler JustBeforePageClick;
        /// <summary>前へボタンで発生します。</summary>
        public event EventHandler PrevPageClick;
        /// <summary>次へボタンで発生します。</summary>
        public event EventHandler NextPageClick;
        /// <summary>新規ボタンで発生します。</summary>
        public event EventHandler NewPageClick;
        /// <summary>ゴミ箱ボタンで発生します（クリアボタンの有効・無効を設定してもらいます）。</summary>
        public event EventHandler DustBoxClick;
        /// <summary>ゴミ箱のページクリアで発生します。</summary>
        public event EventHandler ClearPageClick;
        /// <summary>ゴミ箱のすべてクリアで発生します。</summary>
        public event EventHandler ClearAllClick;
        /// <summary>ゴミ箱のページ削除で発生します。</summary>
        public event EventHandler DeletePageClick;
        /// <summary>図面ボタンで発生します。</summary>
        public event EventHandler DiagramClick;
        /// <summary>閉じるボタンとタイトルバーの×で発生します（FormClosingEventArgs を渡します）。</summary>
        public event EventHandler CloseClick;
        /// <summary>ペン一覧を開いた時とチェックを変えた時に発生します。</summary>
        public event EventHandler PenListClick;
        /// <summary>表示ページが変わり、新規ボタンの有効・無効を設定してもらう時に発生します。</summary>
        public event EventHandler btnNewPageEnabled;
        /// <summary>ツールボックスがアクティブになった時に発生します。</summary>
        public event EventHandler ToolBoxActivated;

        /// <summary>ボタンを並べるパネルです。</summary>
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel();

        /// <summary>現在の表示形態です。</summary>
        private FormType.ControlType _controlType = FormType.ControlType.Vertical;

        /// <summary>機能名（用紙のアクション名）ごとの処理です。</summary>
        private readonly Dictionary<string, Action> _functions = new Dictionary<string, Action>();

        /// <summary>ツールボタンと、そのボタンで作るステートです。</summary>
        private readonly Dictionary<ToolBoxButton, Func<ZCanvasState>> _tools = new Dictionary<ToolBoxButton, Func<ZCanvasState>>();

        /// <summary>
        /// Only buttons whose state or use changes later are kept in fields; the rest are reached
        /// only through their click actions and `_functions`.
        /// </summary>
        private readonly ToolBoxButton _btnFormTypeChange;
        private readonly ToolBoxButton _btnPreseMode;
        private readonly ToolBoxButton _btnNewPage;
        private readonly ToolBoxButton _btnMagnify;
        private readonly ToolBoxButton _btnReduce;
        private readonly ToolBoxButton _btnDustBox;
        private readonly ToolBoxButton _btnPenList;
        private readonly ToolBoxButton _btnPen;
        private readonly ToolBoxButton _btnMarker;

        /// <summary>選択中のツールボタンです。</summary>
        private ToolBoxButton _selectedTool;

        /// <summary>プレゼンモードかどうかです。</summary>
        private bool _isPreseMode;

        /// <summary>表示中のページです。</summary>
        private ZCanvas _canvas;

        /// <summary>レイアウト後のクライアントサイズです。</summary>
        public Size _clientSize;

        /// <summary>縦型で表示する位置です。</summary>
        public Point FormVLocation;

        /// <summary>横型で表示する位置です。</summary>
        public Point FormHLocation;

        /// <summary>最小化する前の位置です。</summary>
        public Point BeforeLocation;

        /// <summary>ボタンのイベントを処理している間（ダイアログ表示中）は true です。</summary>
        public bool IsShowDialog;

        /// <summary>次のページボタンです。</summary>
        public ToolBoxButton NextPageButton;

        /// <summary>前のページボタンです。</summary>
        public ToolBoxButton PrevPageButton;

        /// <summary>ゴミ箱のサブメニューです。</summary>
        public ToolBoxDust toolBoxDust;

        /// <summary>ペン一覧のサブメニューです。</summary>
        private readonly ToolBoxPenList _toolBoxPenList;

        /// <summary>開いているサブメニューです（閉じていれば null）。</summary>
        public Control SubMenuCtr;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="workingAreaLocation">作業領域の位置</param>
        /// <param name="workingAreaSize">作業領域の大きさ</param>
        public ToolBox(Point workingAreaLocation, Size workingAreaSize)
        {
            Text = "ToolBox";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            // Kept out of the taskbar and above other windows so it floats over the presentation.
            ShowInTaskbar = false;
            MaximizeBox = false;
            TopMost = true;
            _panel.Dock = DockStyle.Fill;
            _panel.Padding = new Padding(0);
            Controls.Add(_panel);
            toolBoxDust = new ToolBoxDust(this);
            // Both submenus are created once here and reused; closing one with its title-bar close
            // only hides it.
            _toolBoxPenList = new ToolBoxPenList(this);

            // The order of these calls is the order of the buttons in the flow layout. The second
            // argument is the name that paper actions use to reach each button.
            addButton("開く", "OpenFile", () => raise(OpenFileClick));
            addButton("保存", "SaveAll", () => raise(SaveAllClick));
            addButton("画像保存", "SaveImage", () => raise(SaveImageClick));
            addButton("全画像保存", "SaveAllImage", () => raise(SaveAllImageClick));
            addButton("印刷", "Print", () => raise(PrintClick));
            _btnMagnify = addButton("拡大", "Magnify", () => raise(MagnifyClick));
            _btnReduce = addButton("縮小", "Reduce", () => raise(ReduceClick));
            addButton("画像貼付", "PastedImage", () => raise(PastedImageClick));
            addButton("直前", "JustBeforePage", () => raise(JustBeforePageClick));
            PrevPageButton = addButton("前へ", "PrevPage", () => raise(PrevPageClick));
            NextPageButton = addButton("次へ", "NextPage", () => raise(NextPageClick));
            _btnNewPage = addButton("新規", "NewPage", () => raise(NewPageClick));
            // The lambda reads `_btnDustBox` when clicked, after this assignment has finished, so
            // it refers to the finished button.
            _btnDustBox = addButton("ゴミ箱", "DustBox", () => openSubMenu(toolBoxDust, _btnDustBox, DustBoxClick));
            addButton("図面", "Diagram", () => raise(DiagramClick));
            _btnPenList = addButton("ペン一覧", "PenList", () => openSubMenu(_toolBoxPenList, _btnPenList, PenListClick));
            _btnPreseMode = addButton("プレゼン", "PreseMode", () => btnPreseMode_Click(this, EventArgs.Empty));
            // Each tool stores a factory, so choosing a tool always creates a fresh state object.
            _btnPen = addTool("ペン", "Pen", () => new ZCanvasStatePen());
            _btnMarker = addTool("マーカー", "Marker", () => new ZCanvasStateMarker());
            addTool("直線", "Line", () => new ZCanvasStateLine());
            addTool("矢印", "ArrowLine", () => new ZCanvasStateArrowLine());
            addTool("矩形", "Rectangle", () => new ZCanvasStateRectangle());
            addTool("円", "Circle", () => new ZCanvasStateCircle());
            addTool("三角", "Triangle", () => new ZCanvasStateTriangle());
            addTool("選択", "Select", () => new ZCanvasStateSelect());
            // A null name keeps this button out of `_functions`, so paper actions cannot switch
            // the layout.
            _btnFormTypeChange = addButton("縦横", null, () => btnFormTypeChange_Click(_controlType == FormType.ControlType.Vertical ? FormType.ControlType.Horizontal : FormType.ControlType.Vertical));
            // Closing goes through CloseClick with a cancellable FormClosingEventArgs instead of
            // closing the form; the title-bar close takes the same path.
            addButton("閉じる", "Close", () => raise(CloseClick, new FormClosingEventArgs(CloseReason.UserClosing, false)));
            // The trash items have functions here but no buttons on the tool box; each closes the
            // submenu before raising its event.
            _functions["ClearPage"] = () => { closeSubMenu(); raise(ClearPageClick); };
            _functions["ClearAll"] = () => { closeSubMenu(); raise(ClearAllClick); };
            _functions["DeletePage"] = () => { closeSubMenu(); raise(DeletePageClick); };
            // Runs the first layout once every button exists. The form is not visible yet, so no
            // location is saved by this call.
            btnFormTypeChange_Click(_controlType);
            // Set after the layout call, which moved the window to FormVLocation, so the
            // working-area position is the one used for first display.
            Location = workingAreaLocation;
            Activated += (s, e) => { if (ToolBoxActivated != null) ToolBoxActivated(this, EventArgs.Empty); };
        }

        /// <summary>
        /// ボタンを追加します。押すと開いているサブメニューを閉じてから処理します。
        /// </summary>
        private ToolBoxButton addButton(string text, string name, Action click)
        {
            ToolBoxButton button = new ToolBoxButton();
            button.Text = text;
            button.Size = new Size(72, 32);
            button.Margin = new Padding(1);
            button.Click += (s, e) =>
            {
                // The open submenu is captured before it is closed. Pressing the button that
                // opened it therefore only closes it and does not reopen it.
                Control opened = SubMenuCtr;
                closeSubMenu();
                if (opened == null || button.Tag != opened)
                {
                    click();
                }
            };
            _panel.Controls.Add(button);
            if (name != null)
            {
                // Paper actions skip disabled buttons, as a click would. They always run after
                // closing any submenu, so a paper action for a submenu button reopens it instead
                // of toggling it closed.
                _functions[name] = () => { if (button.Enabled) { closeSubMenu(); click(); } };
            }
            return button;
        }

        /// <summary>
        /// ツールボタンを追加します。押すとそのステートを選び、プレゼンモードに入ります。
        /// </summary>
        private ToolBoxButton addTool(string text, string name, Func<ZCanvasState> state)
        {
            // Declared before the call so the lambda can capture the button that addButton
            // returns; the lambda reads it only when clicked, after the assignment.
            ToolBoxButton button = null;
            button = addButton(text, name, () => selectTool(button));
            _tools.Add(button, state);
            return button;
        }

        /// <summary>
        /// ツールを選び、ZCanvasProperties.CanvasState に設定してプレゼンモードに入ります。
        /// </summary>
        private void selectTool(ToolBoxButton button)
        {
            _selectedTool = button;
            // A new state object is created on every selection, even when the same tool is chosen
            // again.
            ZCanvasProperties.CanvasState = _tools[button]();
            // Choosing a tool always continues into presentation mode. Since `_selectedTool` and
            // CanvasState are set by now, btnPreseMode_Click does not loop back here.
            btnPreseMode_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// 選択中のツールとプレゼンモードをボタンに表示します。
        /// </summary>
        private void showSelection()
        {
            foreach (ToolBoxButton button in _tools.Keys)
            {
                // Tool highlights show only in presentation mode. Leaving it clears every tool
                // button's highlight while `_selectedTool` is kept.
                button.Selected = _isPreseMode && button == _selectedTool;
            }
            _btnPreseMode.Selected = _isPreseMode;
        }

        /// <summary>
        /// UI スレッドで処理します（用紙のアクションはペンの受信スレッドから届きます）。
        /// </summary>
        private void ui(Action action)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the action.
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// イベントを発生させます。処理中は IsShowDialog を true にします。
        /// </summary>
        internal void raise(EventHandler handler, EventArgs e = null)
        {
            if (handler == null)
            {
                return;
            }
            // The earlier value is restored rather than set to false. A raise nested inside a
            // handler, such as Canvas raising btnNewPageEnabled, therefore leaves the flag true
            // until the outermost raise ends.
            bool before = IsShowDialog;
            IsShowDialog = true;
            try
            {
                // A null argument becomes EventArgs.Empty, so handlers never receive null.
                handler(this, e ?? EventArgs.Empty);
            }
            finally
            {
                IsShowDialog = before;
            }
        }

        /// <summary>
        /// サブメニューをボタンの横（横型では下）に開き、そのイベントを発生させます。
        /// </summary>
        private void openSubMenu(ToolBoxSubMenu subMenu, ToolBoxButton button, EventHandler handler)
        {
            // The Tag records which submenu this button opened; the click handler compares it to
            // decide whether a second press only closes the submenu.
            button.Tag = subMenu;
            // Filled before it is positioned so the submenu already has its final size.
            subMenu.Fill();
            Point p = button.PointToScreen(Point.Empty);
            // In the vertical layout the submenu opens to the right of the tool box at the
            // button's height. In the horizontal layout it opens below the tool box at the
            // button's left edge.
            subMenu.Location = _controlType == FormType.ControlType.Vertical ? new Point(Right, p.Y) : new Point(p.X, Bottom);
            SubMenuCtr = subMenu;
            // Shown with the tool box as owner, so it stays above the tool box.
            subMenu.Show(this);
            raise(handler);
        }

        /// <summary>
        /// 開いているサブメニューを閉じます。
        /// </summary>
        internal void closeSubMenu()
        {
            if (SubMenuCtr != null)
            {
                // Hidden, not closed, so the same submenu form can be shown again.
                SubMenuCtr.Hide();
                SubMenuCtr = null;
            }
        }

        /// <summary>サブメニューを開いているかどうかです。</summary>
        public bool isOpened
        {
            // Unlike checking SubMenuCtr alone, this also requires the submenu to be visible.
            get { return SubMenuCtr != null && SubMenuCtr.Visible; }
        }

        /// <summary>プレゼンモード（ペンで描画する状態）かどうかです。プレゼンボタンと選択中のツールに表示します。</summary>
        public bool IsPreseMode
        {
            get { return _isPreseMode; }
            set
            {
                _isPreseMode = value;
                showSelection();
            }
        }

        /// <summary>
        /// 表示中のページです。ページがあればゴミ箱を、設定されると拡大・縮小ボタンを有効にし、新規ボタンの状態を問い合わせます。
        /// </summary>
        public ZCanvas Canvas
        {
            get { return _canvas; }
            set
            {
                _canvas = value;
                // The trash button follows whether a page exists. The zoom buttons are only
                // switched on here; btnZoomInitialize switches them off.
                _btnDustBox.BtnEnabled = value != null;
                if (value != null)
                {
                    _btnMagnify.BtnEnabled = true;
                    _btnReduce.BtnEnabled = true;
                }
                // Listeners are asked for the new-page button state on every assignment, including
                // null.
                raise(btnNewPageEnabled);
            }
        }

        /// <summary>ツールボックスのウィンドウ状態です。</summary>
        public FormWindowState TBWindowState
        {
            get { return WindowState; }
            set { WindowState = value; }
        }

        /// <summary>
        /// ツールボックスの表示形態を切替え、その形態の位置へ移動します。
        /// </summary>
        public void btnFormTypeChange_Click(FormType.ControlType controlType)
        {
            // The current position is saved under the old layout before switching, but only once
            // the window is visible, so the constructor's call saves nothing.
            if (Visible)
            {
                saveLocation();
            }
            _controlType = controlType;
            layout();
            Location = controlType == FormType.ControlType.Vertical ? FormVLocation : FormHLocation;
        }

        /// <summary>
        /// 表示形態に合わせてボタンを2列（横型では2行）に並べます。
        /// </summary>
        private void layout()
        {
            // Half the button count, rounded up, sets the length of each of the two columns or
            // rows; for example 25 buttons give 13.
            int half = (_panel.Controls.Count + 1) / 2;
            bool vertical = _controlType == FormType.ControlType.Vertical;
            _panel.FlowDirection = vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight;
            // Each cell is 74 by 34: the 72 by 32 button plus its 1-pixel margin on every side.
            // For example 13 per column gives a 148 by 442 vertical client area.
            ClientSize = vertical ? new Size(74 * 2, 34 * half) : new Size(74 * half, 34 * 2);
            _clientSize = ClientSize;
        }

        /// <summary>現在の位置を表示形態ごとの位置として保持します。</summary>
        private void saveLocation()
        {
            // Positions seen while minimised or maximised are not stored as layout positions.
            if (WindowState != FormWindowState.Normal)
            {
                return;
            }
            if (_controlType == FormType.ControlType.Vertical)
            {
                FormVLocation = Location;
            }
            else
            {
                FormHLocation = Location;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // ページの無い間はページを扱うボタンを押せないようにします
            _btnDustBox.BtnEnabled = Canvas != null;
            raise(btnNewPageEnabled);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // ×で閉じる時も閉じるボタンと同じく CloseClick で確かめます（終了する時はメイン画面のハンドラが破棄します）
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // The close is cancelled, and CloseClick is raised later through BeginInvoke, so
                // its handler runs outside this closing event and decides for itself whether to
                // close.
                e.Cancel = true;
                BeginInvoke(new Action(() => raise(CloseClick, new FormClosingEventArgs(CloseReason.UserClosing, false))));
            }
            base.OnFormClosing(e);
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            if (WindowState == FormWindowState.Normal)
            {
                // 最小化から戻す位置として、通常表示の最後の位置を覚えておきます
                BeforeLocation = Location;
            }
            // Every move while the window is shown is stored under the current layout, so
            // switching back returns to where the user left it.
            if (Visible)
            {
                saveLocation();
            }
        }

        /// <summary>
        /// 現在の表示形態を返します。
        /// </summary>
        public FormType.ControlType getCurrentControlType(FormType.ControlType defaultType)
        {
            return _controlType;
        }

        /// <summary>
        /// アプリケーションが選択された時、最小化していれば元の位置に戻します。
        /// </summary>
        public void AppSelectedEvent()
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
                // Restores the last normal-state location recorded in OnMove.
                Location = BeforeLocation;
            }
        }

        /// <summary>
        /// プレゼンモードに入ります（ツールが未選択ならペンを選びます）。
        /// </summary>
        public void btnPreseMode_Click(object sender, EventArgs e)
        {
            // If no tool has been chosen yet, the pen is chosen first. selectTool then calls back
            // here with a tool set, and that call does the actual entry.
            if (_selectedTool == null || ZCanvasProperties.CanvasState == null)
            {
                selectTool(_btnPen);
                return;
            }
            IsPreseMode = true;
            // setBtnPreseMode changes only the display; this path is the only one that raises
            // PreseModeClick.
            raise(PreseModeClick);
        }

        /// <summary>プレゼンボタンの表示（プレゼンモードかどうか）を設定します。</summary>
        public void setBtnPreseMode(bool isPreseMode) { IsPreseMode = isPreseMode; }

        /// <summary>縦横切替えボタンを表示しません。</summary>
        public void setBtnFTCNotVisible()
        {
            // Removing the button shortens the grid, so the layout is computed again.
            _panel.Controls.Remove(_btnFormTypeChange);
            layout();
        }

        /// <summary>アプリケーション設定ファイルが使えないため、縦横切替えボタンを無効にします。</summary>
        public void setDisabledtAppSetting() { _btnFormTypeChange.BtnEnabled = false; }

        /// <summary>
        /// 図形・選択ツールを選んでいれば解除し、ペンに戻します。
        /// </summary>
        public void setBtnShapesUnSelect()
        {
            ui(() =>
            {
                // Pen and marker stay selected. Any shape or select tool falls back to the pen,
                // which also re-enters presentation mode.
                if (_selectedTool != null && _selectedTool != _btnPen && _selectedTool != _btnMarker)
                {
                    selectTool(_btnPen);
                }
            });
        }

        /// <summary>新規ボタンの有効・無効を設定します。</summary>
        public void setBtnNewPageEnabled(bool enabled) { _btnNewPage.BtnEnabled = enabled; }

        /// <summary>拡大率に依存するボタン（拡大・縮小）を無効にします（ページが無くなった時）。</summary>
        public void btnZoomInitialize()
        {
            // Only this method turns the zoom buttons off; setting Canvas to a page turns them on
            // again.
            _btnMagnify.BtnEnabled = false;
            _btnReduce.BtnEnabled = false;
        }

        /// <summary>既定のツール（ペン）を選び、プレゼンモードに入ります。</summary>
        public void setDefaultButtonSelect() { ui(() => selectTool(_btnPen)); }

        /// <summary>ペン一覧でチェックされている（表示する）ペンのシリアル番号を返します。</summary>
        public List<string> getToolBoxPenListSelected() { return _toolBoxPenList.Selected(); }

        /// <summary>
        /// 用紙のアクションが名前（sender）で指定するツールボックスの機能を実行します。
        /// </summary>
        public void m_Actions_ActionToolBoxEvent(object sender, EventArgs e)
        {
            Action function;
            // Unknown names and senders that are not strings are ignored.
            if (sender is string && _functions.TryGetValue((string)sender, out function))
            {
                ui(function);
            }
        }

        /// <summary>
        /// 図面アイコンの画像（sender はそのフルパス）を表示中のページに貼り付けます。
        /// </summary>
        public void d_Actions_ActionDiagramEvent(object sender, EventArgs e)
        {
            ui(() =>
            {
                if (Canvas != null && sender is string)
                {
                    // The null check and the paste run together in one UI-thread action, so other
                    // UI code cannot swap the page between them.
                    Canvas.PasteShape((string)sender);
                }
            });
        }

        /// <summary>ペン一覧のチェックが変わったことを知らせます。</summary>
        internal void penListChanged() { raise(PenListClick); }

        /// <summary>
        /// 描いたことのあるペンのシリアル番号を、表示中のページが属するビューの全ページから集めます。
        /// </summary>
        internal List<string> DrawnPens()
        {
            List<string> pens = new List<string>();
            if (Canvas == null)
            {
                return pens;
            }
            Control parent = Canvas.Parent;
            // Walks up the parent chain to the CanvasView that holds the page. If there is none,
            // only the current page is scanned.
            while (parent != null && !(parent is CanvasView))
            {
                parent = parent.Parent;
            }
            IEnumerable<ZCanvas> pages = parent == null ? new[] { Canvas } : (IEnumerable<ZCanvas>)((CanvasView)parent).CanvasList;
            foreach (ZCanvas page in pages)
            {
                foreach (Shape shape in page.Shapes)
                {
                    // Shapes without a serial are not listed, and each serial appears only once.
                    if (!string.IsNullOrEmpty(shape.PenSerial) && !pens.Contains(shape.PenSerial))
                    {
                        pens.Add(shape.PenSerial);
                    }
                }
            }
            // Sorted so the pen list always shows in the same order.
            pens.Sort();
            return pens;
        }
    }

    /// <summary>
    /// ツールボックスのボタン。
    /// </summary>
    public class ToolBoxButton : Button
    {
        /// <summary>ボタンが押せるかどうかです。</summary>
        public bool BtnEnabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        /// <summary>選択中として表示するかどうかです。</summary>
        public bool Selected
        {
            // Selection is read back from the background colour, so any other code that sets
            // BackColor to Highlight also reads as selected.
            get { return BackColor == SystemColors.Highlight; }
            set
            {
                if (value)
                {
                    BackColor = SystemColors.Highlight;
                }
                else
                {
                    BackColor = SystemColors.Control;
                    // Turns the themed look back on, which setting BackColor had replaced with a
                    // flat colour.
                    UseVisualStyleBackColor = true;
                }
            }
        }
    }

    /// <summary>
    /// ツールボックスのサブメニュー（縦に並べた項目の小さなウィンドウ）。
    /// </summary>
    public abstract class ToolBoxSubMenu : Form
    {
        /// <summary>持ち主のツールボックスです。</summary>
        protected readonly ToolBox _owner;

        /// <summary>項目を並べるパネルです。</summary>
        protected readonly FlowLayoutPanel _panel = new FlowLayoutPanel();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        protected ToolBoxSubMenu(ToolBox owner)
        {
            _owner = owner;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            _panel.Dock = DockStyle.Fill;
            _panel.FlowDirection = FlowDirection.TopDown;
            Controls.Add(_panel);
        }

        /// <summary>開く前に項目を用意します。</summary>
        public virtual void Fill()
        {
            // The height is 34 per item with room for at least one item, so an empty pen list
            // still opens as a small window.
            ClientSize = new Size(100, Math.Max(1, _panel.Controls.Count) * 34);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // ×で閉じても破棄せず、次に開く時に使います
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                // Goes through the owner so SubMenuCtr is cleared as well as the window being
                // hidden.
                _owner.closeSubMenu();
            }
            base.OnFormClosing(e);
        }
    }

    /// <summary>
    /// ゴミ箱のサブメニュー（ページクリア、すべてクリア、ページ削除）。
    /// </summary>
    public class ToolBoxDust : ToolBoxSubMenu
    {
        private readonly Button _btnClearPage;
        private readonly Button _btnClearAll;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ToolBoxDust(ToolBox owner) : base(owner)
        {
            _btnClearPage = add("ページクリア", "ClearPage");
            _btnClearAll = add("すべてクリア", "ClearAll");
            add("ページ削除", "DeletePage");
        }

        /// <summary>選ぶとサブメニューを閉じ、その機能を実行するボタンを追加します。</summary>
        private Button add(string text, string name)
        {
            Button button = new Button();
            button.Text = text;
            button.Size = new Size(94, 32);
            button.Margin = new Padding(1);
            // Uses the same name lookup as paper actions, which closes the submenu before running
            // the function.
            button.Click += (s, e) => _owner.m_Actions_ActionToolBoxEvent(name, EventArgs.Empty);
            _panel.Controls.Add(button);
            return button;
        }

        /// <summary>ページクリアボタンが押せるかどうかです。</summary>
        public bool btnClearPageEnabled
        {
            get { return _btnClearPage.Enabled; }
            set { _btnClearPage.Enabled = value; }
        }

        /// <summary>すべてクリアボタンが押せるかどうかです。</summary>
        public bool btnClearAllEnabled
        {
            get { return _btnClearAll.Enabled; }
            set { _btnClearAll.Enabled = value; }
        }
    }

    /// <summary>
    /// ペン一覧のサブメニュー。描いたことのあるペンをチェックボックスで並べ、チェックしたペンの描画を表示します。
    /// </summary>
    public class ToolBoxPenList : ToolBoxSubMenu
    {
        /// <summary>表示しない（チェックを外した）ペンです。</summary>
        private readonly List<string> _hidden = new List<string>();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ToolBoxPenList(ToolBox owner) : base(owner)
        {
        }

        /// <summary>描いたことのあるペンを並べ直します。</summary>
        public override void Fill()
        {
            // Rebuilt every time the submenu opens, so pens that have drawn since last time
            // appear. `_hidden` is kept across rebuilds.
            _panel.Controls.Clear();
            foreach (string pen in _owner.DrawnPens())
            {
                CheckBox check = new CheckBox();
                check.Text = pen;
                // Each pen starts checked unless it was unchecked earlier.
                check.Checked = !_hidden.Contains(pen);
                check.CheckedChanged += (s, e) =>
                {
                    // Removing first and adding back only when unchecked keeps at most one entry
                    // per pen in `_hidden`.
                    _hidden.Remove(check.Text);
                    if (!check.Checked)
                    {
                        _hidden.Add(check.Text);
                    }
                    // Every change is reported at once by raising PenListClick.
                    _owner.penListChanged();
                };
                _panel.Controls.Add(check);
            }
            base.Fill();
        }

        /// <summary>チェックされているペンのシリアル番号を返します。</summary>
        public List<string> Selected()
        {
            List<string> pens = new List<string>();
            foreach (Control c in _panel.Controls)
            {
                // The cast holds because Fill only ever adds CheckBox controls to this panel.
                if (((CheckBox)c).Checked)
                {
                    pens.Add(c.Text);
                }
            }
            return pens;
        }
    }
}
