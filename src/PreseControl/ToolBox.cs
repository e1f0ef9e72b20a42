using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using iwb.OpenSTAGE.Common;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// プレゼン画面を操作するフローティングのツールボックス。
    /// </summary>
    public class ToolBox : Form
    {
        public event EventHandler PreseModeClick;
        public event EventHandler OpenFileClick;
        public event EventHandler SaveImageClick;
        public event EventHandler SaveAllImageClick;
        public event EventHandler SaveAllClick;
        public event EventHandler PrintClick;
        public event EventHandler MagnifyClick;
        public event EventHandler ReduceClick;
        public event EventHandler PastedImageClick;
        public event EventHandler JustBeforePageClick;
        public event EventHandler PrevPageClick;
        public event EventHandler NextPageClick;
        public event EventHandler NewPageClick;
        public event EventHandler DustBoxClick;
        public event EventHandler ClearPageClick;
        public event EventHandler ClearAllClick;
        public event EventHandler DeletePageClick;
        public event EventHandler DiagramClick;
        public event EventHandler CloseClick;
        public event EventHandler PenListClick;
        public event EventHandler btnNewPageEnabled;
        public event EventHandler ToolBoxActivated;

        /// <summary>ボタンを並べるパネルです。</summary>
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel();

        /// <summary>現在の表示形態です。</summary>
        private FormType.ControlType _controlType = FormType.ControlType.Vertical;

        private readonly ToolBoxButton _btnFormTypeChange;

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

        /// <summary>プレゼンモード（ペンで描画する状態）かどうかです。</summary>
        public bool IsPreseMode;

        /// <summary>次のページボタンです。</summary>
        public ToolBoxButton NextPageButton;

        /// <summary>前のページボタンです。</summary>
        public ToolBoxButton PrevPageButton;

        /// <summary>ゴミ箱のサブメニューです。</summary>
        public ToolBoxDust toolBoxDust;

        /// <summary>開いているサブメニューです。</summary>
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
            ShowInTaskbar = false;
            MaximizeBox = false;
            TopMost = true;
            _panel.Dock = DockStyle.Fill;
            _panel.Padding = new Padding(0);
            Controls.Add(_panel);

            addButton("開く", () => raise(OpenFileClick));
            addButton("保存", () => raise(SaveAllClick));
            addButton("画像保存", () => raise(SaveImageClick));
            addButton("全画像保存", () => raise(SaveAllImageClick));
            addButton("印刷", () => raise(PrintClick));
            addButton("拡大", () => raise(MagnifyClick));
            addButton("縮小", () => raise(ReduceClick));
            addButton("画像貼付", () => raise(PastedImageClick));
            addButton("直前", () => raise(JustBeforePageClick));
            PrevPageButton = addButton("前へ", () => raise(PrevPageClick));
            NextPageButton = addButton("次へ", () => raise(NextPageClick));
            addButton("新規", () => raise(NewPageClick));
            addButton("ゴミ箱", () => raise(DustBoxClick));
            addButton("図面", () => raise(DiagramClick));
            addButton("ペン一覧", () => raise(PenListClick));
            addButton("プレゼン", () => btnPreseMode_Click(this, EventArgs.Empty));
            _btnFormTypeChange = addButton("縦横", () => btnFormTypeChange_Click(_controlType == FormType.ControlType.Vertical ? FormType.ControlType.Horizontal : FormType.ControlType.Vertical));
            addButton("閉じる", () => raise(CloseClick, new FormClosingEventArgs(CloseReason.UserClosing, false)));
            toolBoxDust = new ToolBoxDust(this);
            btnFormTypeChange_Click(_controlType);
            Location = workingAreaLocation;
            Activated += (s, e) => { if (ToolBoxActivated != null) ToolBoxActivated(this, EventArgs.Empty); };
        }

        /// <summary>
        /// ボタンを追加します。
        /// </summary>
        private ToolBoxButton addButton(string text, Action click)
        {
            ToolBoxButton button = new ToolBoxButton();
            button.Text = text;
            button.Size = new Size(72, 32);
            button.Margin = new Padding(1);
            button.Click += (s, e) => click();
            _panel.Controls.Add(button);
            return button;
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
            IsShowDialog = true;
            try
            {
                handler(this, e ?? EventArgs.Empty);
            }
            finally
            {
                IsShowDialog = false;
            }
        }

        /// <summary>サブメニューを開いているかどうかです。</summary>
        public bool isOpened
        {
            get { return SubMenuCtr != null && SubMenuCtr.Visible; }
        }

        /// <summary>表示中のページです。</summary>
        public ZCanvas Canvas { get; set; }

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
            if (Visible)
            {
                saveLocation();
            }
            _controlType = controlType;
            _panel.FlowDirection = controlType == FormType.ControlType.Vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight;
            int count = _panel.Controls.Count;
            ClientSize = controlType == FormType.ControlType.Vertical ? new Size(74, 34 * count) : new Size(74 * count, 34);
            _clientSize = ClientSize;
            Location = controlType == FormType.ControlType.Vertical ? FormVLocation : FormHLocation;
        }

        /// <summary>現在の位置を表示形態ごとの位置として保持します。</summary>
        private void saveLocation()
        {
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

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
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

        public void AppSelectedEvent() { }
        public void btnPreseMode_Click(object sender, EventArgs e)
        {
            if (ZCanvasProperties.CanvasState == null)
            {
                setDefaultButtonSelect();
            }
            IsPreseMode = true;
            raise(PreseModeClick);
        }
        public void setBtnPreseMode(bool enabled) { }
        public void setBtnFTCNotVisible() { _btnFormTypeChange.Visible = false; }
        public void setDisabledtAppSetting() { _btnFormTypeChange.BtnEnabled = false; }
        public void setBtnShapesUnSelect() { }
        public void setBtnNewPageEnabled(bool enabled) { }
        public void btnZoomInitialize() { }
        public void setDefaultButtonSelect() { ZCanvasProperties.CanvasState = new ZCanvasStatePen(); }
        public List<string> getToolBoxPenListSelected() { return new List<string>(); }
        public void m_Actions_ActionToolBoxEvent(object sender, EventArgs e) { }
        public void d_Actions_ActionDiagramEvent(object sender, EventArgs e) { }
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
    }

    /// <summary>
    /// ゴミ箱のサブメニュー（ページクリア、すべてクリア、ページ削除）。
    /// </summary>
    public class ToolBoxDust : Form
    {
        private readonly ToolBox _owner;

        public ToolBoxDust(ToolBox owner)
        {
            _owner = owner;
        }

        /// <summary>ページクリアボタンが押せるかどうかです。</summary>
        public bool btnClearPageEnabled { get; set; }

        /// <summary>すべてクリアボタンが押せるかどうかです。</summary>
        public bool btnClearAllEnabled { get; set; }
    }
}
