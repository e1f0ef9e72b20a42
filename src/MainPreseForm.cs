/*
 * Runs the full-screen presentation canvas and keeps it in step with a floating ToolBox, pen input
 * from PenListener, a watched doc-camera folder and .ppg files stored as zip archives. Pen and
 * window messages arrive as PenListener events. On pen down, each pen serial is routed to a
 * projector or a presentation listener, whose handlers build a PenCanvasController that takes the
 * rest of that stroke and is removed on pen up. Opening a .ppg unzips it into a work folder under
 * the temp path, recorded in ZCanvasProperties.WORK_DIR, and builds one ZCanvas per PNG; saving
 * writes each page's .bin back there and zips the folder. Most toolbox handlers pause
 * EmulationCtrl messaging and the folder watcher, then rescan the folder in finally so JPGs that
 * arrived meanwhile are imported and watching resumes, while _isShowDialog and
 * _penListener.isPenReceive keep pen and remote requests out during dialogs and long work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using iwb.MouseControl;
using iwb.OpenSTAGE.Common;
using iwb.OpenSTAGEAppPreseControl;
using iwb.PaperInfo;
using JPEGImageControl;

namespace iwb.OpenSTAGEAppPrese
{
    /// <summary>
    /// プレゼン用の画面を表示するアプリケーションクラス。
    /// </summary>
    public class MainPreseForm : Form
    {
        /// <summary>
        /// プレゼン用の処理を実装するPPGファイルを一時保存するディレクトリ名。
        /// </summary>
        private const string PRESENTATION_TOP_WORKDIR = "PPGWork";

        /// <summary>
        /// 「新規ページ追加」で追加できる新規ページ数の最大値。
        /// </summary>
        private const int MAX_NEW_PAGECOUNT = 20;

        /// <summary>
        /// キャンバスの状態を非同期で保存するファイル名。
        /// </summary>
        private const string PPGBackUpName = "InteractiveWhiteboardforDORDARIOBackUp.ppg";

        /// <summary>
        /// デフォルトのユーザエリア管理をするインスタンスです。
        /// </summary>
        private static UserAreaManager _defaultUserAreaManager = new UserAreaManager();

        /// <summary>
        /// 書画カメラのシートです。
        /// </summary>
        private static List<string> _docCameraSheet = new List<string>();

        /// <summary>
        /// デザイナで作成したUI領域のコンテナ。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// PPGファイルをオープンして保存する際の初期位置です。
        /// </summary>
        private string _ppgDir = null;
        /// <summary>
        /// Listener chosen for each pen serial at pen down, either the projector one or the
        /// presentation one. The move and up events of the same stroke go through this entry, so a
        /// stroke stays with one listener even if later events report a different page.
        /// </summary>
        private Dictionary<string, IPenListener> _penListeners = new Dictionary<string, IPenListener>();
        /// <summary>
        /// One HoverCursor window per pen serial. It is created on that pen's first hover and
        /// reused after that; all of them are closed when the user closes the form.
        /// </summary>
        private Dictionary<string, HoverCursor> _hoverCursors = new Dictionary<string, HoverCursor>();
        /// <summary>
        /// .ppgファイルのフィルタです。
        /// </summary>
        private string _fileFilter = "ppg file (*.ppg)|*.ppg";
        /// <summary>
        /// Scan画像の出力ディレクトリです。
        /// </summary>
        private string _watcherOutputDir = "";

        /// <summary>
        /// Scan画像のバックアップディレクトリです。
        /// </summary>
        private string _watcherBackUpDir = "";

        /// <summary>
        /// アプリケーション全体制御ファイルに定義する各パネルの初期値です。
        /// </summary>
        private AdapterInfo_prese _adapterInfo = null;

        /// <summary>
        /// ユーザー操作によるツールボックス、カンバスが使えなくなる現象を抑制するために、
        /// 通常のダイアログを表示していることを示すフラグです。
        /// </summary>
        private bool _isShowDialog = false;

        /// <summary>
        /// プレゼンテーション操作できるようになったかを判定するフラグです。
        /// trueの場合は、操作できます。
        /// </summary>
        private bool _isPreseMode = false;

        /// <summary>
        /// アプリケーション起動時に読み込む .ppgファイルのパスです。
        /// </summary>
        private string _openFilePath = string.Empty;

        /// <summary>
        /// PresenationControl側からアプリケーションを閉じた場合に利用します。
        /// </summary>
        private bool _isFormOwnerClosing = false;
        /// <summary>
        /// Stroke handler for each pen serial. The projector or presentation path creates it on pen
        /// down, and penListener_PenUpEvent removes it after the up has been delivered. Move and up
        /// events for a serial with no entry are ignored.
        /// </summary>
        private Dictionary<string, PenCanvasController> penCanvasControllers = new Dictionary<string, PenCanvasController>();

        /// <summary>
        /// キャンバスを処理します。
        /// </summary>
        private CanvasView canvasView;
        /// <summary>
        /// Evaluates the operation-definition user areas for pen positions and raises toolbox and
        /// diagram actions; CreateToolBox forwards those actions to the ToolBox.
        /// </summary>
        private MouseControl.Actions m_Actions = new MouseControl.Actions();
        /// <summary>
        /// Per-pen flag that each presentation pen down sets to true, adding the serial the first
        /// time it is seen.
        /// </summary>
        private Dictionary<string, bool> m_presePenStates = new Dictionary<string, bool>();
        /// <summary>
        /// Set to true by the iconified message and back to false by the shown message. While it is
        /// true, projector strokes do not bring the toolbox back, and a declined close restores the
        /// caller's window instead of activating the toolbox.
        /// </summary>
        private bool _isIconified = false;
        /// <summary>
        /// Flips on every projector-mode move in app pen mode, so only every second move reaches
        /// the controller. Pen up resets it to true, which gives each stroke the same starting
        /// phase.
        /// </summary>
        private bool reportflg = true;
        /// <summary>
        /// PPG保存する時のページ数です。
        /// </summary>
        private int currentPage = 1;

        /// <summary>
        /// Scanning中の画面。
        /// </summary>
        private ProcessingForm loadingForm = new ProcessingForm();

        /// <summary>
        /// 印刷を行うインスタンス。
        /// </summary>
        private System.Drawing.Printing.PrintDocument printDocument1;

        /// <summary>
        /// 画像を監視するインスタンス。
        /// </summary>
        private System.IO.FileSystemWatcher fileSystemWatcher1;

        /// <summary>
        /// One-shot timer. AppSelectedEvent arms it with a 10 ms interval when nothing is open and
        /// no file is given, and timer1_Tick disables it on its first tick.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// プレゼン用ペンリスナーを保持するインスタンス。
        /// </summary>
        private PenListener _penListener;
        /// <summary>
        /// Listener for pens touching a projector sheet; its down, move and up events go to the
        /// projePenListener_* handlers.
        /// </summary>
        private IPenListener _projePenListener;
        /// <summary>
        /// Listener for every other sheet; its events go to the presePenListener_* handlers.
        /// </summary>
        private IPenListener _presePenListener;

        /// <summary>
        /// プレゼン用のコントロールのツールボックスを保持するインスタンス。
        /// </summary>
        public ToolBox toolBox;

        /// <summary>
        /// PPG編集中 印刷時のレイアウト情報を保持する.
        /// </summary>
        private paperInfo m_pInfo;

        /// <summary>
        /// 生徒操作指定定義エリアのテキスト名リスト
        /// </summary>
        private List<string> _studentAreas = new List<string>();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public MainPreseForm()
        {
            // Only the designer setup runs here. The toolbox, settings and pen listeners are built
            // later in MainPreseForm_Load.
            InitializeComponent();
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the timer that was created with it. canvasView sits in Controls and
            // is disposed by base.Dispose as a child control.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainPreseForm));
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
            this.canvasView = new CanvasView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.SuspendLayout();
            // 
            // printDocument1
            // 
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.pd_PrintPage);
            // 
            // fileSystemWatcher1
            // 
            this.fileSystemWatcher1.EnableRaisingEvents = true;
            // Mono はフィルタの大文字小文字を区別するため、すべてのファイルを受けて fileSystemWatcher1_Created で絞る
            this.fileSystemWatcher1.Filter = "*";
            this.fileSystemWatcher1.SynchronizingObject = this;
            this.fileSystemWatcher1.Created += new System.IO.FileSystemEventHandler(this.fileSystemWatcher1_Created);
            // 
            // canvasView
            // 
            this.canvasView.AutoScroll = true;
            this.canvasView.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.canvasView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.canvasView.JustBeforeCanvasName = "";
            this.canvasView.Location = new System.Drawing.Point(0, 0);
            this.canvasView.Name = "canvasView";
            this.canvasView.SelectedCanvasIndex = 0;
            this.canvasView.Size = new System.Drawing.Size(992, 773);
            this.canvasView.TabIndex = 1;
            this.canvasView.Zoom = 1F;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MainPreseForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(992, 773);
            this.Controls.Add(this.canvasView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainPreseForm";
            this.Opacity = 0D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.MainPreseForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainPreseForm_SizeChanged);
            this.Shown += new System.EventHandler(this.MainPreseForm_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainPreseForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainPreseForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// アプリケーション起動時に自動ロードするPPGファイルのPathを設定します
        /// </summary>
        public string OpenFilePath
        {
            // Write-only. timer1_Tick reads the value on its first tick and opens that file; when
            // the value is empty, an open dialog is shown instead.
            set
            {
                _openFilePath = value;
            }
        }

        /// <summary>
        /// プレゼンモード用のペン接触時の処理。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void presePenListener_PenDownEvent(string penSerial, string page, int x, int y)
        {
            // While the toolbox reports isOpened, presentation pen downs are dropped entirely. No
            // controller is created, so the following move and up find nothing to draw with.
            if (toolBox.isOpened)
            {
                return;
            }

            // Marks the pen as down, adding an entry the first time a serial appears.
            if (!m_presePenStates.ContainsKey(penSerial))
            {
                m_presePenStates.Add(penSerial, true);
            }
            else
            {
                m_presePenStates[penSerial] = true;
            }

            // Hides this pen's hover cursor while it draws. Invoke runs setVisible on the cursor
            // window's thread, and Hover makes the cursor visible again on the next hover event.
            if (_hoverCursors.ContainsKey(penSerial))
            {
                _hoverCursors[penSerial].Invoke(new MethodInvoker(delegate { _hoverCursors[penSerial].setVisible(false); }));
            }

            bool isCom = false;
            string workPage = page;
            // On a com paper page, isComPage rewrites page, x and y to the target page when the
            // point lies inside m_pInfo's page rectangle. When the point lies outside that
            // rectangle, or no paper info is loaded, the touch counts as a com area touch and
            // isCom becomes true. workPage keeps the original address for getComAreaName, which
            // tests the untransformed toolbar rectangles.
            if (PADFileInfo.isComPaper(page))
            {

                isCom = !isComPage(ref page, ref x, ref y);
            }

            if (isCom)
            {
                // 共有WB側の範囲指定領域処理
                string areaName = getComAreaName(workPage, x, y, false);
                // A touch outside every toolbar rectangle gives a null name, and nothing is
                // reported for it.
                if (!string.IsNullOrEmpty(areaName))
                {
                    // The BEFORE phase is sent on down; presePenListener_PenUpEvent later sends
                    // the matching AFTER phase for the area found at the up point.
                    m_Actions.CheckComEventUserArea(null, areaName, "BEFORE");

                }
            }
            else
            {
                // 投影中画像に依る指定範囲定義指定処理
                if (_adapterInfo.TracingSheet.Contains(page))
                {
                    // A tracing sheet maps onto whichever canvas is currently selected. The
                    // address is therefore replaced before both the user-area check and the canvas
                    // lookup.
                    page = canvasView.GetSelectedCanvas().PageName;
                }

                // The user-area check receives the resolved page and the raw pen coordinates,
                // before any doc-camera scaling below changes them.
                m_Actions.CheckPreseEventUserAreaBefore(AppConfig.ActiveOperateSettingFile, page, x, y);

                // 書画カメラページ
                if (_adapterInfo.DocCameraSheet.Contains(page))
                {
                    // if is DC Default
                    if (m_Actions.isDefaultEventUserArea(AppConfig.DefaultTargetApplication, page, x, y))
                    {
                        // A touch inside a default user area on the doc-camera sheet belongs to
                        // that area and does not start a stroke.
                        return;
                    }
                    // Coordinates are scaled into the selected canvas's space first, and only then
                    // is the page switched to that canvas. The move and up handlers keep the same
                    // order.
                    setDocCameraPoint(ref x, ref y);
                    page = canvasView.GetSelectedCanvas().PageName;
                }

                // ペン描画ページはタッチされたページキャンバスを切替える
                if (!canvasView.CanvasList.Contains(page))
                {
                    // A page with no canvas in the view stops here, after its user-area check has
                    // already run.
                    return;
                }


                // Puts the view into presentation drawing mode before the stroke controller is
                // created.
                canvasView.Mode = CanvasView.MODE.PreseCanvasState;
                ZCanvas targetPreseCanvas = canvasView.CanvasList.Find(page);
                if (targetPreseCanvas == null)
                {
                    return;
                }

                // With page synchronisation on, touching a page that is not currently shown
                // switches the view to it. SetSelectedCanvas runs through the view's Invoke so
                // that it executes on the view's thread.
                if (ZCanvasProperties.isPageSynchro)
                {
                    int index = canvasView.CanvasList.Find(targetPreseCanvas);
                    if (canvasView.SelectedCanvasIndex != index)
                    {
                        canvasView.Invoke(new MethodInvoker(delegate { canvasView.SetSelectedCanvas(index); }));
                    }
                }

                // プレゼンモードの操作処理クラスのインスタンスを新規生成して、ペンごとに保持する。
                //   ペンダウンで処理クラスを生成し、ペンアップで処理クラスを消去する
                if (ZCanvasProperties.CanvasState == null)
                {
                    // Without an active canvas state there is nothing to draw with, so no
                    // controller is created and the later move and up are ignored.
                    return;
                }
                // A new controller replaces any previous one for this serial, so each stroke
                // starts with fresh state bound to the touched canvas.
                penCanvasControllers[penSerial] =
                    new PresePenCanvasController(penSerial, targetPreseCanvas, ZCanvasProperties.CanvasState);

                // 投影中のペン描画の場合はプロジェクタのuserAreaを処理しない
                penCanvasControllers[penSerial].Mode = PenCanvasController.MODE.AppPenMode;
                // Mode is set before PenDown so that the controller handles the stroke in app pen
                // mode from its very first point.
                penCanvasControllers[penSerial].PenDown(x, y);
            }
        }

        /// <summary>
        /// コンテンツキャンバス上で任意のペンが移動した時の処理。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void presePenListener_PenMoveEvent(string penSerial, string page, int x, int y)
        {
            // 投影中のページに対する描画処理の場合はTracingSheetにパスが登録されています
            if (_adapterInfo.TracingSheet.Contains(page))
            {
                page = canvasView.GetSelectedCanvas().PageName;
            }

            // ペン操作ページは座標変換して必要なペン処理を行う
            if (PADFileInfo.isComPaper(page))
            {
                // The return value is ignored here. A point outside the page rectangle keeps its
                // com address unchanged, so the move reaches the controller only if that address
                // names a canvas.
                isComPage(ref page, ref x, ref y);
            }
            else if (_adapterInfo.DocCameraSheet.Contains(page))
            {
                // if is DC Default
                if (m_Actions.isDefaultEventUserArea(AppConfig.ActiveOperateSettingFile, page, x, y))
                {
                    // Moves that fall inside a default user area of the doc-camera sheet are not
                    // drawn.
                    return;
                }
                setDocCameraPoint(ref x, ref y);
                page = canvasView.GetSelectedCanvas().PageName;
            }

            // Both tests matter. A stroke whose down was dropped has no controller, and a move
            // that lands on a page without a canvas is skipped rather than drawn onto the stroke's
            // canvas.
            if (penCanvasControllers.ContainsKey(penSerial) && canvasView.CanvasList.Contains(page))
            {
                penCanvasControllers[penSerial].PenMove(x, y);
            }
        }

        /// <summary>
        /// コンテンツキャンバス上で任意のペンがアップした時の処理。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void presePenListener_PenUpEvent(string penSerial, string page, int x, int y)
        {
            // 投影中のページに対する描画処理の場合はTracingSheetにパスが登録されています
            if (_adapterInfo.TracingSheet.Contains(page))
            {
                page = canvasView.GetSelectedCanvas().PageName;
            }

            bool isCom = false;
            string workPage = page;
            if (PADFileInfo.isComPaper(page))
            {
                // Same rule as on pen down: isCom is true when the point lies outside the paper
                // info page rectangle.
                isCom = !isComPage(ref page, ref x, ref y);
            } // PADFileInfo.isComPaper
            else
            {
                // 書画カメラ
                if (_adapterInfo.DocCameraSheet.Contains(page))
                {
                    // The doc-camera AFTER check needs the sheet's own address and the raw
                    // coordinates, so it must run before setDocCameraPoint and the page switch.
                    // The generic AFTER check at the end skips doc-camera pages, which keeps this
                    // from being reported twice.
                    m_Actions.CheckPreseEventUserAreaAfter(AppConfig.ActiveOperateSettingFile, page, x, y);
                    setDocCameraPoint(ref x, ref y);
                    page = canvasView.GetSelectedCanvas().PageName;
                }
            }

            // The controller stays in the dictionary at this point; penListener_PenUpEvent removes
            // it after this handler returns.
            if (penCanvasControllers.ContainsKey(penSerial) && canvasView.CanvasList.Contains(page))
            {
                penCanvasControllers[penSerial].PenUp(x, y);
            }

            string areaName = null;
            // Area names are looked up with the original address and the raw coordinates. These
            // are still untouched, because isComPage left them unchanged for a com touch.
            if (isCom)
            {
                areaName = getComAreaName(workPage, x, y, false);
            }
            // A com touch that hits a named area reports AFTER for that area. A com touch outside
            // every area falls through to the presentation check below, using the com address.
            if (!string.IsNullOrEmpty(areaName))
            {
                //Com
                m_Actions.CheckComEventUserArea(null, areaName, "AFTER");

            }
            else if (!_adapterInfo.DocCameraSheet.Contains(workPage))
            {
                //Prese
                m_Actions.CheckPreseEventUserAreaAfter(AppConfig.ActiveOperateSettingFile, page, x, y);
            }
        }


        /// <summary>
        /// com画面ですか？（座標によるPresen変換があるかどうか？）
        /// </summary>
        /// <param name="canvasAddr">キャンバスの名前</param>
        /// <param name="moveX">ペンポイント座標X</param>
        /// <param name="moveY">ペンポイント座標Y</param>
        /// <returns>共有WBが有効かどうか</returns>
        private bool isComPage(ref string canvasAddr, ref int moveX, ref int moveY)
        {
            // Without paper info from the opened .ppg no com conversion is possible, so every
            // point counts as outside the page.
            if (m_pInfo == null)
            {
                return false;
            }

            // Both edges are inclusive. With m_x 100 and m_width 500, the accepted x range runs
            // from 100 to 600.
            if (moveX < m_pInfo.m_page.m_x || moveX > m_pInfo.m_page.m_x + m_pInfo.m_page.m_width
                || moveY < m_pInfo.m_page.m_y || moveY > m_pInfo.m_page.m_y + m_pInfo.m_page.m_height)
            {
                return false;
            }

            // 共有WB変換
            string[] arrTargetPage = canvasAddr.Split('.');
            // The third dot-separated field decides the offset: a value of 19 or more has 19
            // subtracted, and anything smaller has 8 subtracted. The address needs at least four
            // fields and a numeric third field; otherwise indexing or int.Parse throws.
            int pageCount = int.Parse(arrTargetPage[2]) >= 19 ? 19 : 8;

            canvasAddr = arrTargetPage[0] + "." +
                        arrTargetPage[1] + "." +
                        (int.Parse(arrTargetPage[2]) - pageCount) + "." +
                        arrTargetPage[3];

            // Coordinates become relative to the page rectangle's origin and are divided by its
            // zoom. With m_x 100, zoom 0.5 and moveX 300, the result is (300-100)/0.5 = 400; the
            // int cast truncates toward zero.
            moveX = (int)((moveX - m_pInfo.m_page.m_x) / m_pInfo.m_page.m_zoom);
            moveY = (int)((moveY - m_pInfo.m_page.m_y) / m_pInfo.m_page.m_zoom);
            return true;



        }

        /// <summary>
        /// com画面の指定範囲定義エリア名称を取得する
        /// </summary>
        /// <param name="page">キャンバスの名前</param>
        /// <param name="x">ペンポイント座標X</param>
        /// <param name="y">ペンポイント座標Y</param>
        /// <param name="isMouseMode">動作モードはマウスモードですか？</param>
        /// <returns>領域名称</returns>
        private string getComAreaName(string page, int x, int y, bool isMouseMode)
        {
            // Null means the point is in no area, which callers treat as not hitting the com
            // toolbar.
            if (m_pInfo == null)
            {
                return null;
            }

            String areaName = null;
            String eventPenName = null;


            // Every tool is scanned with no break. When rectangles overlap, the last matching tool
            // in m_tools supplies the name.
            foreach (Tool tool in m_pInfo.m_toolbar.m_tools)
            {
                // Uses inclusive bounds, as isComPage does, but against each tool's own rectangle
                // in untransformed pen coordinates.
                if (x < tool.m_x || x > tool.m_x + tool.m_width
                    || y < tool.m_y || y > tool.m_y + tool.m_height)
                {
                    continue;
                }
                // 操作指定範囲はEventPenのみ有効
                if (!string.IsNullOrEmpty(tool.m_name) && tool.m_name.IndexOf("EventPen") >= 0)
                {
                    eventPenName = tool.m_name;
                }
                else
                {
                    // 生徒操作指定定義エリアのテキスト名
                    if (ZCanvasProperties.isStudentPage(page))
                    {
                        // On a student page, only names collected by setStudentAreas are accepted;
                        // other tools under the pen are ignored.
                        if (_studentAreas.Contains(tool.m_name))
                        {
                            areaName = tool.m_name;
                        }
                    }
                    else
                    {
                        areaName = tool.m_name;
                    }
                }
            }
            // EventPen tools are returned only in mouse mode. Every caller in this form passes
            // false, so an EventPen hit here yields the plain area name or null.
            if (isMouseMode && !string.IsNullOrEmpty(eventPenName))
            {
                return eventPenName;
            }
            return areaName;
        }

        /// <summary>
        /// Collects the action names of areas that have at least one event whose value starts with
        /// "color_" or "pen_width_". getComAreaName uses this list to limit what a student page may
        /// trigger. Null or empty input leaves the list unchanged.
        /// </summary>
        private void setStudentAreas(iwb.MouseControl.AppConfig.ActionArea[] areas)
        {
            if (areas == null || areas.Length == 0)
            {
                return;
            }

            foreach (iwb.MouseControl.AppConfig.ActionArea area in areas)
            {
                // Skips areas without events and areas whose name the list already holds from an
                // earlier call.
                if (area.m_Events == null || area.m_Events.Length == 0 || _studentAreas.Contains(area.actionName))
                {
                    continue;
                }

                foreach (iwb.MouseControl.AppConfig.Event evt in area.m_Events)
                {
                    // 生徒操作指定定義エリアのテキスト名
                    if (!string.IsNullOrEmpty(evt.eventValue) && (evt.eventValue.IndexOf("color_") == 0 || evt.eventValue.IndexOf("pen_width_") == 0))
                    {
                        _studentAreas.Add(area.actionName);
                    }
                }
            }
        }

        /// <summary>
        /// 書画カメラ描画時、「移動先の座標(MoveX,MoveY)」を「アドレスと拡大率を考慮した移動先の座標」に置き換えます。
        /// </summary>
        /// <param name="moveX">移動先の座標X</param>
        /// <param name="moveY">移動先の座標Y</param>
        /// <returns></returns>
        private bool setDocCameraPoint(ref int moveX, ref int moveY)
        {
            // Without a doc-camera area from the pad file, the coordinates are left unchanged.
            // Callers ignore the return value and use x and y as they stand.
            if (PADFileInfo.DocCameraArea == null)
            {
                return false;
            }
            // w and h divide the doc-camera area's width and height by the selected canvas's
            // SelectedCanvasW_85 and SelectedCanvasH_85; the offsets below are divided by these
            // ratios.
            float w = PADFileInfo.DocCameraArea.width / canvasView.SelectedCanvasW_85;
            float h = PADFileInfo.DocCameraArea.height / canvasView.SelectedCanvasH_85;

            // The area's left and top, each multiplied by 8, are subtracted first, then the result
            // is divided by the ratio. With DocCameraAreaLeft 10, w 2 and moveX 280, the result is
            // (280-80)/2 = 100.
            moveX = (int)((moveX - PADFileInfo.DocCameraAreaLeft * 8) / w);
            moveY = (int)((moveY - PADFileInfo.DocCameraAreaTop * 8) / h);

            return true;
        }

        #region プロジェクタモードのペン動作に関する処理。

        /// <summary>
        /// プロジェクタモードのコンテンツキャンバス上でペンがダウンした時の処理。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void projePenListener_PenDownEvent(string penSerial, string page, int x, int y)
        {
            // 編集モードに切替えて、
            canvasView.Mode = CanvasView.MODE.PresenterCanvasState;

            //ペンごとに操作クラスの生成
            // プロジェクタモードの操作処理クラスのインスタンスを新規生成して、ペンごとに保持する。
            //   ペンダウンで処理クラスを生成し、ペンアップで処理クラスを消去する
            penCanvasControllers[penSerial] =
                new ProjectorPenCanvasController(penSerial, canvasView.GetSelectedCanvas(), ZCanvasProperties.CanvasState);

            // The controller is created first and discarded when no canvas state is active. A
            // projector stroke without a state therefore leaves no entry, and its moves are
            // dropped by the ContainsKey check.
            if (ZCanvasProperties.CanvasState == null)
            {
                penCanvasControllers.Remove(penSerial);
                return;
            }
            // App pen mode is what makes projePenListener_PenMoveEvent manage toolbox visibility
            // and thin out the moves.
            penCanvasControllers[penSerial].Mode = PenCanvasController.MODE.AppPenMode;
            penCanvasControllers[penSerial].PenDown(x, y);
        }

        /// <summary>
        /// スクロールバーやスクロール矢印をタッチ中か
        /// </summary>
        private bool isOnScrollBar(int x, int y)
        {
            // ズームレベル1倍の場合、canvasViewは縦横最小サイズなので、スクロールバー及び矢印は非表示
            if (canvasView.Zoom <= 1)
            {
                return false;
            }

            return canvasView.isOnScrollBar(x, y);
        }

        /// <summary>
        /// プロジェクタモードのコンテンツキャンバス上でペンが移動した時の処理。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void projePenListener_PenMoveEvent(string penSerial, string page, int x, int y)
        {
            /*
             *  複数枚目の投影シートに一枚目キャンバスの描画が流れてくる問題が発生しました
             *  description:
             *   操作処理クラスの生成を「ペンムーブ」で行っていたため、
             *   「投影ページの描画」か「投影ページのUI処理」かの判断材料が間違った状態で行われていました。
             *   それを解消するために、ペンダウンで処理クラスの生成を行うようにしました。
             */

            // ステート未設定のペンダウンでは処理クラスが無い
            if (!penCanvasControllers.ContainsKey(penSerial))
            {
                return;
            }

            if (penCanvasControllers[penSerial].Mode == PenCanvasController.MODE.AppPenMode)
            {
                // Invoke runs the hit test on the form's UI thread. The pen point is passed as a
                // screen point and converted with toolBox.PointToClient, so a pen over the toolbox
                // hides it until the pen moves away.
                var visible = (bool)Invoke(new IsClientContainStateDelegate(IsClientContainState), new Point(x, y), toolBox);
                if (visible == true)
                {
                    if (toolBox.Visible == true)
                    {
                        // The main form is activated first and the toolbox hidden second. Each
                        // call is marshalled with Invoke to the thread that owns that window.
                        Invoke(new MethodInvoker(
                            delegate { Activate(); }));
                        toolBox.Invoke(new MethodInvoker(
                            delegate { toolBox.Visible = false; }));
                    }
                }
                else
                {
                    // An iconified session keeps the toolbox hidden even after the pen moves away
                    // from it.
                    if (_isIconified == false)
                    {
                        toolBox.Invoke(new MethodInvoker(
                            delegate { toolBox.Visible = true; }));
                    }
                }
                // Example: with reportflg true at stroke start, moves 1, 2, 3 and 4 set it to
                // false, true, false and true, so only moves 2 and 4 reach PenMove. Strokes in
                // other modes skip this thinning.
                reportflg = !reportflg;
                if (reportflg == false) { return; }
            }
            penCanvasControllers[penSerial].PenMove(x, y);
        }

        /// <summary>
        /// プロジェクタモードのコンテンツキャンバス上でペンがアップした時の処理。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void projePenListener_PenUpEvent(string penSerial, string page, int x, int y)
        {
            // プロジェクタモードのペン操作であれば、プレゼンモードへ戻す。
            if (this.Visible == true && this.WindowState != FormWindowState.Minimized)
            {
                // Shows the toolbox again only when this stroke was in app pen mode and the
                // session is not iconified. This undoes any hide done during the move.
                if (penCanvasControllers.ContainsKey(penSerial) && penCanvasControllers[penSerial].Mode == PenCanvasController.MODE.AppPenMode && _isIconified == false)
                {
                    toolBox.Invoke(new MethodInvoker(delegate { toolBox.Visible = true; }));
                }

                // Resetting here gives every stroke the same thinning phase, whatever number of
                // moves the previous stroke had.
                reportflg = true;
            }

            if (penCanvasControllers.ContainsKey(penSerial))
            {
                penCanvasControllers[penSerial].PenUp(x, y);
            }

            // The user-area AFTER check runs on every projector pen up, including strokes whose
            // down created no controller.
            m_Actions.CheckEventUserAreaAfter(AppConfig.ActiveOperateSettingFile, page, x, y);
        }

        /// <summary>
        /// Control内にPointが含まれるか判別する (クロスプロセス対応)
        /// </summary>
        /// <param name="point"></param>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        public static bool IsClientContainState(Point point, Control ctrl)
        {
            // ClientRectangle starts at (0,0), so testing the client-converted point against it
            // tells whether the screen point lies inside the control's client area.
            Rectangle rect = ctrl.ClientRectangle;

            return IsContainState(point, ctrl, rect);
        }

        /// <summary>
        /// Control内にPointが含まれるか判別する (クロスプロセス対応)
        /// </summary>
        /// <param name="point"></param>
        /// <param name="ctrl"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private static bool IsContainState(Point point, Control ctrl, Rectangle rect)
        {
            // PointToClient converts from screen coordinates to this control's client coordinates,
            // the space rect is expressed in.
            Point localPoint = ctrl.PointToClient(point);

            return rect.Contains(localPoint);
        }

        #endregion

        /// <summary>
        /// SendMessage受信時（アプリケーション終了確認、直線）の動作。
        /// </summary>
        private void penListener_AppClosedEvent()
        {
            // Stopping the listener and closing the form both run on the UI thread through Invoke;
            // any exception is only logged.
            try
            {
                // 受信終了
                Invoke(new MethodInvoker(delegate
                {
                    _penListener.PenListenerStop();

                    Close();
                }));
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_AppClosedEvent : " + ex.Message);
            }
        }

        /// <summary>
        /// SendMessage受信時（アプリケーション用ウィンドウ非表示）の動作。
        /// </summary>
        /// <returns>実行結果（妥当か否かで判定できます）。</returns>
        private int penListener_AppNotSelectedEvent()
        {
            try
            {
                // 他のメッセージボックスが表示されている場合はキャンセル
                if (_isShowDialog || toolBox.IsShowDialog)
                {
                    // While any dialog of this form or of the toolbox is open, the hide request is
                    // refused with CANCEL and both windows stay as they are.
                    return CommonProperties.REMOTING_RET_CANCEL;
                }

                Invoke(new MethodInvoker(delegate {
                    Visible = false;
                }));

                toolBox.Invoke(new MethodInvoker(delegate {
                    toolBox.Visible = false;
                }));

                // Clearing _isPreseMode means the next AppSelectedEvent without a file does not
                // replay btnPreseMode_Click; that branch sets the flag to true again at its end.
                _isPreseMode = false;

                return CommonProperties.REMOTING_RET_SUCCESS;
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_AppNotSelectedEvent : " + ex.Message);
                return CommonProperties.REMOTING_RET_ERROR;
            }
        }

        /// <summary>
        /// SendMessage受信時（アプリケーションに対する保存依頼）の動作。
        /// </summary>
        /// <returns>実行結果（妥当か否かで判定できます）。</returns>
        private int penListener_AppSavedEvent()
        {
            // ウィンドウアクティブ化(前面に表示) -> 保存依頼処理 -> ウィンドウを元に戻す
            int ret = 0;
            // Invoke blocks until AppSavedEvent finishes on the UI thread, so ret holds its result
            // when it is returned.
            Invoke(new MethodInvoker(delegate {
                ret = AppSavedEvent();
            }));

            return ret;
        }

        private int AppSavedEvent()
        {
            CanvasList canvasList;


            try
            {
                try
                {
                    // toolBox_Activated is detached while the toolbox is shown and activated, so
                    // it cannot send SendMessageRestore during this sequence. The finally
                    // reattaches it even when showing fails.
                    toolBox.ToolBoxActivated -= toolBox_Activated;

                    toolBox.AppSelectedEvent();

                    toolBox.Visible = true;

                    if (toolBox.Visible == true)
                    {
                        //FormがShowされてもTopMostにしない仕様なのでTopMostにする。
                        toolBox.TopMost = true;
                    }

                    this.Activate();

                    canvasList = canvasView.CanvasList;
                    // With no pages the form stays hidden. DataSaved then finds nothing to save
                    // and succeeds at once.
                    if (canvasList == null || canvasList.Count == 0)
                    {
                        Visible = false;
                    }
                    else
                    {
                        Visible = true;
                        // SetTopWindowTemp raises the form above normal windows without leaving it
                        // topmost, and keeps the toolbox topmost above it.
                        SetTopWindowTemp();

                        this.Focus();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    toolBox.ToolBoxActivated += toolBox_Activated;
                }

                // DataSaved asks about saving only when pages exist and ZCanvasProperties.IsUpdate
                // is set. Cancel or a failed save returns CANCEL and leaves both windows shown.
                bool ret = DataSaved();
                if (!ret)
                {
                    return CommonProperties.REMOTING_RET_CANCEL;
                }

                // Both windows are hidden again only after the save step succeeded.
                Visible = false;
                toolBox.Visible = false;

                // 正常終了
                return CommonProperties.REMOTING_RET_SUCCESS;
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_AppSavedEvent : " + ex.Message);
                return CommonProperties.REMOTING_RET_ERROR;
            }
        }

        /// <summary>
        /// SendMessage受信時（アプリケーションを開く）の動作。
        /// </summary>
        /// <param name="openFilePath">アプリケーションで開くファイルのパス</param>
        /// <param name="handle">相手側(MouseControl)のハンドル</param>
        private void penListener_AppSelectedEvent(string openFilePath, IntPtr handle)
        {
            // アプリケーションを表示するアクション
            //   引数が空ならば、最後に開いていたPpgか、最初のPpgファイルを開く
            Invoke(new MethodInvoker(delegate
            {
                // Runs the request on the UI thread. An empty openFilePath reshows the current
                // document, or arms the first-run timer when nothing is open.
                AppSelectedEvent(openFilePath, handle);
            }));

        }

        private void AppSelectedEvent(string openFilePath, IntPtr handle)
        {
            // A request that arrives while this form shows a dialog is ignored completely. The
            // return comes before the try, so the forced activation in finally is skipped as well.
            if (_isShowDialog)
            {
                return;
            }

            try
            {
                toolBox.ToolBoxActivated -= toolBox_Activated;

                // Stores the caller's window handle, which every EmulationCtrl SendMessage* call
                // in this form targets.
                ZCanvasProperties.coreHandle = handle;

                toolBox.AppSelectedEvent();

                toolBox.Visible = true;
                //FormがShowされてもTopMostにしない仕様なのでTopMostにする。
                toolBox.TopMost = true;
                this.Activate();

                restartSelectedStopwatch("細かい設定");


                if (!string.IsNullOrEmpty(openFilePath))
                {
                    // The flag stays raised around the save prompt and the file open, so pen and
                    // hide requests arriving meanwhile are refused.
                    _isShowDialog = true;

                    // isSavePPG deals with unsaved changes first. Cancel or a failed save keeps
                    // the current document open and skips OpenFile.
                    if (isSavePPG())
                    {
                        restartSelectedStopwatch("isSaveDST");
                        OpenFile(openFilePath);

                        // Reapplies the toolbox's stored _clientSize once the new file is loaded.
                        toolBox.ClientSize = toolBox._clientSize;
                        restartSelectedStopwatch("OpenFile");
                    }

                    _isShowDialog = false;
                }
                else if (canvasView.CanvasList != null && canvasView.CanvasList.Count > 0)
                {
                    // 最後に開いていたPpgファイルorファイル(1番目)の起動
                    if (Visible == true)
                    {
                        // setFormWindowState leaves a maximized window as it is and otherwise sets
                        // Normal or Maximized according to Mainformtype.
                        setFormWindowState();
                    }

                    // In windowed mode (Mainformtype 1), a minimized form is made visible and
                    // restored before the z-order is changed below.
                    if (_adapterInfo.Mainformtype == 1 && WindowState == FormWindowState.Minimized)
                    {
                        this.Visible = true;
                        WindowState = FormWindowState.Normal;
                    }

                    // プレゼンモード開始時に、前回終了時の状態を復帰させる。
                    if (_isPreseMode)
                    {
                        // プレゼンモードに切替える
                        toolBox.btnPreseMode_Click(null, null);
                        restartSelectedStopwatch("btnPreseMode_Click");
                    }
                    // From here on, the next selection without a file replays presentation mode,
                    // until AppNotSelectedEvent clears the flag again.
                    _isPreseMode = true;
                }
                else
                {
                    // タイマー開始（未起動状態から起動させるときのみ呼び出される）
                    timer1.Interval = 10;
                    // First start with nothing open. The WinForms timer fires from the message
                    // loop after this handler returns, and timer1_Tick then performs the first
                    // open or falls back to edit mode.
                    timer1.Enabled = true;
                }

                CanvasList canvasList = canvasView.CanvasList;
                // Visibility follows the page count: with no pages the form stays hidden;
                // otherwise it is shown and raised without staying topmost.
                if (canvasList == null || canvasList.Count == 0)
                {
                    Visible = false;

                    restartSelectedStopwatch("Visible");
                }
                else
                {
                    Visible = true;
                    SetTopWindowTemp();

                    restartSelectedStopwatch("SetTopWindowTemp");
                }
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_AppSelectedEvent : " + ex.Message);
            }
            finally
            {
                toolBox.ToolBoxActivated += toolBox_Activated;

                // Always forces this window to the foreground, then gives focus to the form and
                // afterwards to the toolbox, after toolBox_Activated has been reattached.
                SetWindowForceActive(this.Handle);
                this.Focus();
                toolBox.Focus();

                restartSelectedStopwatch("---------------- AppSelectedEvent end ----------------");
            }
        }

        private void penListener_IconifiedEvent()
        {
            // 最小化 - toolBoxの非表示化
            try
            {
                // The toolbox is hidden through its own Invoke and the flag is written on the
                // form's UI thread; the form itself stays as it is.
                toolBox.Invoke(new MethodInvoker(delegate { toolBox.Visible = false; }));
                Invoke(new MethodInvoker(delegate { _isIconified = true; }));
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_IconifiedEvent : " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the iconified message, this hides the form as well as the toolbox and leaves
        /// _isIconified unchanged.
        /// </summary>
        private void penListener_MinimizedEvent()
        {
            try
            {
                Invoke(new MethodInvoker(delegate { Visible = false; }));
                toolBox.Invoke(new MethodInvoker(delegate { toolBox.Visible = false; }));
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_MinimizedEvent : " + ex.Message);
            }
        }

        private void penListener_AppShownEvent()
        {
            Invoke(new MethodInvoker(delegate
            {
                AppShownEvent();
            }));
        }

        private void AppShownEvent()
        {
            CanvasList canvasList;


            try
            {
                // As in AppSavedEvent, toolBox_Activated is detached while the toolbox is shown so
                // that no restore message is sent; the finally reattaches it.
                toolBox.ToolBoxActivated -= toolBox_Activated;

                // プレゼン用のコントロールのタイトルバーを表示状態にする

                toolBox.Visible = true;

                // 最小化(IsIconified状態)フラグをfalseにセットする

                _isIconified = false;

                // _isIconified was cleared just above, so projector strokes may show the toolbox
                // again. The form's visibility then follows the page count.
                canvasList = canvasView.CanvasList;
                if (canvasList == null || canvasList.Count == 0)
                {
                    Visible = false;
                }
                else
                {
                    Visible = true;
                    SetTopWindowTemp();

                    // Only the windowed layout (Mainformtype 1) is un-minimized here; the
                    // maximized layout keeps its current window state.
                    if (_adapterInfo.Mainformtype == 1 && WindowState == FormWindowState.Minimized)
                    {
                        WindowState = FormWindowState.Normal;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "penListener_AppShownEvent : " + ex.Message);
            }
            finally
            {
                toolBox.ToolBoxActivated += toolBox_Activated;
            }
        }

        /// <summary>
        /// Returns SUCCESS when the form is hidden or minimized, when any dialog is open, or when
        /// the point lies over the visible toolbox, a canvas scroll bar or a visible submenu. It
        /// returns CANCEL for every other point, and ERROR when any check throws.
        /// </summary>
        private int penListener_IsMouseEmulationEvent(string penSerial, string page, int x, int y)
        {
            try
            {
                // The current pen is recorded before any early return, so it is set for this
                // serial whatever the outcome.
                ZCanvasProperties.setCurrentPen(penSerial);

                //ノートアプリが立ち上がっていない場合は成功終了とする
                if (Visible == false || WindowState == FormWindowState.Minimized)
                {
                    return CommonProperties.REMOTING_RET_SUCCESS;
                }

                // 他のメッセージボックスが表示されている場合
                if (_isShowDialog || toolBox.IsShowDialog)
                {
                    return CommonProperties.REMOTING_RET_SUCCESS;
                }
                var visible = (bool)toolBox.Invoke(new IsClientContainStateDelegate(IsClientContainState), new Point(x, y), toolBox);
                // Operator precedence reads this as (inside toolbox and toolbox visible) or on a
                // scroll bar, so the scroll bar test ignores whether the toolbox is visible.
                if (visible == true && toolBox.Visible == true || isOnScrollBar(x, y) == true)
                {
                    return CommonProperties.REMOTING_RET_SUCCESS;
                }
                else
                {
                    //サブメニューに入っていないか判定
                    if (toolBox.SubMenuCtr != null)
                    {
                        // The submenu test uses the submenu's own client area but still requires
                        // the main toolbox to be visible.
                        if ((bool)toolBox.Invoke(new IsClientContainStateDelegate(IsClientContainState), new Point(x, y), toolBox.SubMenuCtr) && toolBox.Visible == true)
                        {
                            return CommonProperties.REMOTING_RET_SUCCESS;
                        }
                    }
                    return CommonProperties.REMOTING_RET_CANCEL;
                }
            }
            catch (Exception)
            {
                return CommonProperties.REMOTING_RET_ERROR;
            }
        }

        private void penListener_HoverEvent(string penSerial, string page, int x, int y)
        {

            // Hover is ignored while the toolbox is open, and on projector sheets no hover cursor
            // is shown.
            if (toolBox.isOpened)
            {
                return;
            }

            if (_adapterInfo.ProjectorSheet.Contains(page))
            {
                return;
            }

            // On com paper, only points inside the page rectangle are shown, converted to the
            // target page; hovering over the com toolbar shows nothing.
            if (PADFileInfo.isComPaper(page))
            {
                if (!isComPage(ref page, ref x, ref y))
                {
                    return;
                }
            }

            // 投影中画像に依る指定範囲定義指定処理
            if (_adapterInfo.TracingSheet.Contains(page))
            {
                page = canvasView.GetSelectedCanvas().PageName;
            }

            // 書画カメラページ
            if (_adapterInfo.DocCameraSheet.Contains(page))
            {

                // Doc-camera coordinates are scaled into the selected canvas before the page
                // switch, as on pen down. Unlike pen down, default user areas are not excluded
                // here.
                setDocCameraPoint(ref x, ref y);
                page = canvasView.GetSelectedCanvas().PageName;
            }

            // ペン描画ページはタッチされたページキャンバスを切替える
            if (!canvasView.CanvasList.Contains(page))
            {
                return;
            }

            // Hovering switches the view into presentation drawing mode, the same as a pen down
            // does.
            canvasView.Mode = CanvasView.MODE.PreseCanvasState;
            // The cursor is always placed on the selected canvas, even when page named another
            // canvas in the list.
            ZCanvas targetPreseCanvas = canvasView.CanvasList.Find(canvasView.GetSelectedCanvas().PageName);

            if (targetPreseCanvas == null || ZCanvasProperties.CanvasState == null)
            {
                return;
            }


            // Hover creates, moves and shows HoverCursor windows, so it is marshalled to the
            // form's UI thread.
            this.Invoke(new MethodInvoker(delegate { Hover(penSerial, targetPreseCanvas, x, y); }));


        }

        /// <summary>
        /// Picks the cursor colour from this pen's settings for the active drawing state: marker
        /// colour, pen colour or shape colour, with red for any other state. It creates the pen's
        /// HoverCursor on first use and places it centred on the pen point in screen coordinates.
        /// </summary>
        private void Hover(string penSerial, ZCanvas targetPreseCanvas, int x, int y)
        {
            // ペン描画ステートに応じたカーソル画像に変更させます

            Color cursorColor = Color.Red;

            if (ZCanvasProperties.CanvasState is ZCanvasStateMarker)
            {
                // ペンごとのマーカーカラーで色が変わるように
                cursorColor = ZCanvasProperties.getPen(penSerial).MarkerColor;
            }
            else if (ZCanvasProperties.CanvasState is ZCanvasStatePen)
            {
                // ペンごとのペンカラーで色が変わるように
                cursorColor = ZCanvasProperties.getPen(penSerial).PenColor;
            }
            else if (ZCanvasProperties.CanvasState is ZCanvasStateArrowLine ||
                     ZCanvasProperties.CanvasState is ZCanvasStateCircle ||
                     ZCanvasProperties.CanvasState is ZCanvasStateLine ||
                     ZCanvasProperties.CanvasState is ZCanvasStateRectangle ||
                     ZCanvasProperties.CanvasState is ZCanvasStateTriangle)
            {
                // ペンごとの図形カラーで色が変わるように
                cursorColor = ZCanvasProperties.getPen(penSerial).ShapeColor;
            }

            bool isAdd = false;
            if (!_hoverCursors.ContainsKey(penSerial))
            {
                // HoverInterval is given in seconds and HoverCursor takes milliseconds, so 0.5
                // becomes 500; the cast drops any fraction of a millisecond.
                _hoverCursors.Add(penSerial, new HoverCursor((int)(_adapterInfo.HoverInterval * 1000), penSerial));
                isAdd = true;
            }

            _hoverCursors[penSerial].setCursorColor(cursorColor);

            Point canvasPosition = targetPreseCanvas.PointToScreen(new Point(0, 0));
            // Screen X = canvas origin X + (x × ResolutionW / PEN_UNITS_PER_INCH + offsetX) × Zoom
            // − half the cursor width. For example, origin 200, x 1000, ratio 0.1, offsetX 10 and
            // zoom 2 give 200 + 220 − width/2. Y is computed the same way from ResolutionH and
            // offsetY.
            _hoverCursors[penSerial].setLocation(canvasPosition.X + (int)((x * (targetPreseCanvas.ResolutionW / ZCanvas.PEN_UNITS_PER_INCH) + ZCanvasProperties.offsetX) * targetPreseCanvas.Zoom) - _hoverCursors[penSerial].getCursorWidth() / 2,
                canvasPosition.Y + (int)((y * (targetPreseCanvas.ResolutionH / ZCanvas.PEN_UNITS_PER_INCH) + ZCanvasProperties.offsetY) * targetPreseCanvas.Zoom) - _hoverCursors[penSerial].getCursorHeight() / 2);


            // A newly created cursor window is shown with Show. An existing one is only made
            // visible again, since pen down had hidden it.
            if (isAdd)
            {
                _hoverCursors[penSerial].Show();

            }
            else
            {
                _hoverCursors[penSerial].setVisible(true);

            }
        }

        #region ペンSendMessage受信時により発動する動作。

        /// <summary>
        /// コンテンツキャンバス上で任意のペンがアップした時(ペン描画がタッチによりSendMessage通知された時)の処理。
        /// ペンの状態に応じたレスポンスを返します。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void penListener_PenUpEvent(string penSerial, string page, int x, int y)
        {
            // Requires an earlier down for this serial, which stored the listener used here.
            _penListeners[penSerial].PenUp(penSerial, page, x, y);
            // The controller is removed only after the listener's up handler has used it for PenUp
            // and the area checks.
            if (penCanvasControllers.ContainsKey(penSerial))
            {
                penCanvasControllers.Remove(penSerial);
            }

            // In select state the form is activated after each pen up.
            if (ZCanvasProperties.CanvasState is ZCanvasStateSelect)
            {
                this.Activate();
            }
        }


        /// <summary>
        /// コンテンツキャンバス上で任意のペンが移動した(ペン描画がタッチによりSendMessage通知された時)の処理。
        /// ペンの状態に応じたレスポンスを返します。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void penListener_PenMoveEvent(string penSerial, string page, int x, int y)
        {
            // Routes through the listener chosen at pen down, so a stroke that began on a
            // projector sheet stays in projector handling until it ends.
            _penListeners[penSerial].PenMove(penSerial, page, x, y);
        }

        /// <summary>
        /// コンテンツキャンバス上で任意のペンがダウンした(ペン描画がタッチによりSendMessage通知された時)の処理。
        /// ペンの状態に応じたレスポンスを返します。
        /// </summary>
        /// <param name="penSerial">シリアル番号</param>
        /// <param name="page">アドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        private void penListener_PenDownEvent(string penSerial, string page, int x, int y)
        {
            ZCanvasProperties.setCurrentPen(penSerial);

            // The listener is chosen once per stroke, from the page of the down event, and stored
            // per serial. One pen can therefore switch between projector and presentation handling
            // from one stroke to the next.
            if (_adapterInfo.ProjectorSheet.Contains(page))
            {
                // 投影ページ専用のリスナーに切替えます
                _penListeners[penSerial] = _projePenListener;
            }
            else
            {
                _penListeners[penSerial] = _presePenListener;
            }

            _penListeners[penSerial].PenDown(penSerial, page, x, y);
        }

        #endregion

        /// <summary>
        /// 処理時間計測用（何も行わない）。
        /// </summary>
        private void restartStopwatch(string strName)
        {
        }

        /// <summary>
        /// 処理時間計測用（何も行わない）。
        /// </summary>
        private void restartSelectedStopwatch(string strName)
        {
        }

        /// <summary>
        /// Loadイベント時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPreseForm_Load(object sender, EventArgs e)
        {
            // Mono はハンドル再作成（ShowInTaskbar の変更）で Load を再度発生させるため、2回目以降は何もしない
            if (toolBox != null) return;
            // Any exception during startup shows the startup error and closes the form.
            // samplePPGCopy, appSettiongsLoad and operateSettingsLoad catch and log their own
            // errors, so startup continues past them.
            try
            {
                // loadイベント時のソフト起動ログ
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "==================== " + MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_LOGAPPSTART) + " ====================");

                restartStopwatch("起動ログ");

                // サンプルファイルのコピー（初回起動時）
                samplePPGCopy();

                restartStopwatch("「Sample.ppg」のコピー");

                MinimumSize = new Size(320, 240);

                // The print job takes its name from the message table. StandardPrintController
                // prints without the status dialog that the default controller shows.
                printDocument1.DocumentName = MessageProperties.GetMessage(MessageProperties.MSG_KEYSUB_PRINTNAME);
                printDocument1.PrintController = new StandardPrintController();

                this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

                // The form starts hidden and absent from the taskbar. AppSelectedEvent or
                // setBounds shows it later, once pages exist.
                setHide();

                restartStopwatch("細かい設定");

                // The toolbox must exist before appSettiongsLoad runs, because that method reads
                // its width and applies its saved locations and layout.
                toolBox = new ToolBox(Screen.GetWorkingArea(this).Location, Screen.GetWorkingArea(this).Size);

                restartStopwatch("ToolBox new");

                // appSettiongsLoad leaves _adapterInfo set even when the settings file cannot be
                // read. The sheet lists used below and in the pen handlers rely on it.
                appSettiongsLoad();
                operateSettingsLoad();

                restartStopwatch("動作定義ファイルロード");

                // デフォルトの動作定義ファイル（常にアプリケーション全体)を読み込む
                if (AppConfig.DefaultOperateSettingFileLoad(CommonProperties.Path_DefaultTBXml, _adapterInfo.DocCameraSheet))
                {
                    // Default areas and the default target are given to m_Actions, and student
                    // areas are collected from the default target's action areas, only when the
                    // default definition loaded.
                    m_Actions.DefaultUserAreaInfo = PADFileInfo.DeafultUserAreaInfo;
                    m_Actions.DefaultTarget = AppConfig.DefaultTargetApplication;
                    setStudentAreas(AppConfig.DefaultTargetApplication.m_ActionAreas);
                }
                else
                {
                    MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_SETFILE_READ) + "[" + CommonProperties.Dir_MouseCtrl + "]");
                }

                // UserAreaInfo is assigned whether or not the default definition loaded.
                m_Actions.UserAreaInfo = PADFileInfo.UserAreaInfo;

                restartStopwatch("デフォルト動作定義ファイル読み込み");

                m_Actions.DiagramSettings = DiagramConfig.GetDiagramSettings();

                restartStopwatch("図面アイコン用ファイル読み込み");
                // Pen listeners are created after the settings, since their handlers read
                // _adapterInfo, and before CreateToolBox, which sets _penListener.isPenReceive.
                initPenListener();

                restartStopwatch("initPenListener");

                // Mainformtype 1 selects a normal resizable window instead of the borderless
                // maximized one.
                if (_adapterInfo.Mainformtype == 1)
                {
                    FormBorderStyle = FormBorderStyle.Sizable;
                }

                // メイン画面のPageChangedEvent処理。
                //   表示ページの変更をtoolBoxに反映させます。
                canvasView.PageChanged += new ChangedEventHandler(canvasView_PageChanged);

                // 表示ページの図形が見つからなかった際の処理
                canvasView.shapeBtnUnSelect += new ChangedEventHandler(canvasView_shapeBtnUnSelect);
                // The canvas list's save requests are handled by PPGSaveEvent, which writes the
                // temp backup file.
                canvasView.CanvasList.PPGSaveEvent += new EventHandler(PPGSaveEvent);

                restartStopwatch("canvasView Event");

                // ツールボックスを新規作成
                CreateToolBox();
                PenCursorGuide.GetInstance();
                PenCursorGuide.GetInstance().Initialize(MessageProperties.GetMessage(MessageProperties.MSG_KEYRC_RIGHTCLICK));

                restartStopwatch("CreateToolBox");

                EmulationCtrl.SendMessageLoad();
            }
            catch (Exception ex)
            {
                MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_STARTUP) + Environment.NewLine + ex.Message);
                Close();
                return;
            }
        }

        /// <summary>
        /// Timerイベント時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Disabling first makes the timer fire once per arming. SendMessageDisabled is
                // paired with SendMessageEnabled in finally, even when opening fails.
                timer1.Enabled = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                // A path set through OpenFilePath is used as is. Otherwise the open dialog is
                // shown, and cancelling it leaves the path empty.
                if (string.IsNullOrEmpty(_openFilePath))
                {
                    _openFilePath = GetOpenFilePath();
                }

                if (!string.IsNullOrEmpty(_openFilePath))
                {
                    // 最初にファイルを開く
                    OpenFile(_openFilePath);
                    // Reapplies the toolbox's stored client size once the first file is loaded.
                    toolBox.ClientSize = toolBox._clientSize;

                }
                else if (canvasView.CanvasList == null || canvasView.CanvasList.Count == 0)
                {
                    // 「最後に開いていたPPGファイル」が無い場合は、editにする。
                    toolBox.IsPreseMode = false;

                    // With nothing opened, the toolbox is put in edit mode and both page buttons
                    // are disabled for the empty list.
                    UpdateToolBoxPageButton();
                }
                // After activation, the doc-camera folder is set up and watched. This happens only
                // on the first-run path through this timer.
                Activate();


                // 書画カメラ
                abioWatchingFunction();
            }
            finally
            {
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            } // try - finally
        }

        /// <summary>
        /// Shownイベント時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPreseForm_Shown(object sender, EventArgs e)
        {
            // The designer sets Opacity to 0, so the maximized window is not seen before Shown
            // fires.
            Opacity = 100;
        }

        /// <summary>
        /// サンプルファイルのコピー（初回起動時）
        /// </summary>
        private void samplePPGCopy()
        {
            try
            {
                // Runs only when the copy is missing and the source exists, so an existing copy is
                // never overwritten here.
                if (!File.Exists(ZCanvasProperties.SAMPLEPPG_COPY_PATH)
                    && File.Exists(ZCanvasProperties.SAMPLEPPG_PATH))
                {
                    string copyDir = Path.GetDirectoryName(ZCanvasProperties.SAMPLEPPG_COPY_PATH);
                    if (!Directory.Exists(copyDir))
                    {
                        Directory.CreateDirectory(copyDir);
                    }
                    File.Copy(ZCanvasProperties.SAMPLEPPG_PATH, ZCanvasProperties.SAMPLEPPG_COPY_PATH, true);

                    FileAttributes at = File.GetAttributes(ZCanvasProperties.SAMPLEPPG_COPY_PATH);
                    // Adds the read-only flag on top of whatever attributes the copied file
                    // already has.
                    at |= FileAttributes.ReadOnly;
                    File.SetAttributes(ZCanvasProperties.SAMPLEPPG_COPY_PATH, at);
                }
            }
            catch (Exception ex)
            {
                // .ppgが見つからなくても、エラーとはしない。
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "I failed to copy the sample ppg file. [" + ZCanvasProperties.SAMPLEPPG_PATH + "] " + ex.Message);
            }
        }

        /// <summary>
        /// アプリケーション全体制御ファイル（AppSettings_Prese.xml）読み込み
        /// </summary>
        private void appSettiongsLoad()
        {
            try
            {
                // アプリケーション全体制御ファイル(AppSettings_Prese.xml)により
                // 各パネルの初期値を決定する

                // toolbar最初の位置を求める
                Point startPos = Screen.GetWorkingArea(this).Location;
                Size startSize = Screen.GetWorkingArea(this).Size;

                // The default toolbox position is the right edge of the working area,
                // ADAPTER_APP_STANDARD_POS above its vertical centre. A 1920×1040 area at (0,0)
                // with a 60-pixel-wide toolbox and an offset of 200 gives (1860, 320).
                int x = startPos.X + (startSize.Width - toolBox.Width);
                int y = startPos.Y + (startSize.Height / 2 - CommonProperties.ADAPTER_APP_STANDARD_POS);
                // Settings live in a fixed subfolder of Dir_AppInfo named ADAPTER_FLDKEY followed
                // by "2".
                string dirPath = Path.Combine(CommonProperties.Dir_AppInfo, CommonProperties.ADAPTER_FLDKEY + "2");
                string appFilePath = Path.Combine(dirPath, "AppSettings_Prese.xml");
                if (!File.Exists(appFilePath))
                {
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    // 無い場合は初期ファイルをコピー
                    string assemblyPath = System.Reflection.Assembly.GetCallingAssembly().Location;
                    // The template beside the calling assembly is copied once when no user copy
                    // exists. If the template is missing too, AdapterInfo_prese receives a path to
                    // a file that does not exist.
                    string templateFile = Path.Combine(Path.GetDirectoryName(assemblyPath), "AppSettings_Prese.xml");
                    if (File.Exists(templateFile))
                    {
                        File.Copy(templateFile, appFilePath);
                    }
                }

                restartStopwatch("アプリケーション全体設定ファイルコピー");

                // Prese制御ファイル読み込み
                _adapterInfo = new AdapterInfo_prese(new Point(x, y), appFilePath);

                // Zoomレベルの取得
                ZCanvasProperties.BaseZoom = _adapterInfo.Basezoom;

                // オフセットの取得
                ZCanvasProperties.offsetX = _adapterInfo.OffsetX;
                ZCanvasProperties.offsetY = _adapterInfo.OffsetY;


                // 画質の取得
                CommonProperties.quality = _adapterInfo.Quality;
                // 制御点矩形の大きさの取得
                CommonProperties.minsize = _adapterInfo.Minsize;

                CommonProperties.handlesize = _adapterInfo.Handlesize;

                // The saved open folder becomes the starting folder for every open and save
                // dialog; each dialog updates _ppgDir when the user confirms.
                _ppgDir = _adapterInfo.OpenDirectory;

                restartStopwatch("アプリケーション全体設定ファイル読み込み");

                // 最後にオープンしていたフォームのロケーションへ
                toolBox.FormVLocation = _adapterInfo.FormVLocation;
                toolBox.FormHLocation = _adapterInfo.FormHLocation;

                // ツールボックスの表示形態の切替え（縦型⇔横型など）
                toolBox.btnFormTypeChange_Click(_adapterInfo.BtnFtypeChange);

                restartStopwatch("toolbox 表示位置設定");
            }
            catch (Exception ex)
            {
                // On failure the toolbox's settings controls are disabled. A default
                // AdapterInfo_prese is created only if none had been built before the error.
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_ASFILE_READ) + "[AppSettings_Prese.xml]" + ex.Message);
                // App用制御ファイルの操作は無効

                toolBox.setDisabledtAppSetting();
                // 読めなかった場合は既定値で続ける（この後の処理が _adapterInfo を参照するため）
                _adapterInfo = _adapterInfo ?? new AdapterInfo_prese(Point.Empty, null);
            }
        }

        /// <summary>
        /// 動作定義ファイル読み込み
        /// </summary>
        private void operateSettingsLoad()
        {
            try
            {
                // 動作定義ファイル(*.xml)のファイル名の取得
                string[] operateSettings = Directory.GetFiles(CommonProperties.Dir_MouseCtrl, "*.xml");
                // A folder without definition files is reported as an error but only logged, so
                // startup continues without operation definitions.
                if (operateSettings == null || 0 == operateSettings.Length)
                {
                    throw new Exception(MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_SETFILE_EXIST) + "[" + CommonProperties.Dir_MouseCtrl + "]");
                }

                // 動作定義ファイルの読み込み
                String basePadFilePath = CommonProperties.Path_BasePADFile;
                // Only the first file returned by Directory.GetFiles is loaded, together with the
                // base pad file. -1 is reported as a definition read error and -2 as a pad file
                // read error.
                int iRet = AppConfig.OperateSettingFileLoad(new string[] { operateSettings[0] }, basePadFilePath);
                if (iRet == -1)
                {
                    throw new Exception(MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_SETFILE_READ) + "[" + CommonProperties.Dir_MouseCtrl + "]");
                }
                else if (iRet == -2)
                {
                    throw new Exception(MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_PADFILE_READ) + "[" + basePadFilePath + "]");
                }
            }
            catch (Exception ex)
            {
                MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, ex.Message);
            }
        }

        /// <summary>
        /// ペンリスナー初期化
        /// </summary>
        private void initPenListener()
        {
            // プレゼン用ペンリスナー
            _penListener = new PenListener();
            // All window and pen messages arrive through _penListener. Pen down, move and up are
            // then passed on by calling PenDown, PenMove or PenUp on one of the two
            // PresePenListener instances below.
            _penListener.PenDownEvent += new PenDownEventHandler(penListener_PenDownEvent);
            _penListener.PenMoveEvent += new PenMoveEventHandler(penListener_PenMoveEvent);
            _penListener.PenUpEvent += new PenUpEventHandler(penListener_PenUpEvent);
            _penListener.HoverEvent += new HoverEventHandler(penListener_HoverEvent);
            _penListener.AppClosedEvent += new AppClosedEventHandler(penListener_AppClosedEvent);
            _penListener.AppNotSelectedEvent += new AppNotSelectedEventHandler(penListener_AppNotSelectedEvent);
            _penListener.AppSavedEvent += new AppSavedEventHandler(penListener_AppSavedEvent);
            _penListener.AppSelectedEvent += new AppSelectedEventHandler(penListener_AppSelectedEvent);
            _penListener.IconifiedEvent += new IconifiedEventHandler(penListener_IconifiedEvent);
            _penListener.IsMouseEmulationEvent += new IsMouseEmulationEventHandler(penListener_IsMouseEmulationEvent);
            _penListener.MinimizedEvent += new MinimizedEventHandler(penListener_MinimizedEvent);
            _penListener.AppShownEvent += new AppShownEventHandler(penListener_AppShownEvent);

            // プロジェクタ用ペンリスナー
            _projePenListener = new PresePenListener();
            _projePenListener.PenDownEvent += new PenDownEventHandler(projePenListener_PenDownEvent);
            _projePenListener.PenMoveEvent += new PenMoveEventHandler(projePenListener_PenMoveEvent);
            _projePenListener.PenUpEvent += new PenUpEventHandler(projePenListener_PenUpEvent);

            // プレゼン用ペンリスナー
            _presePenListener = new PresePenListener();
            _presePenListener.PenDownEvent += new PenDownEventHandler(presePenListener_PenDownEvent);
            _presePenListener.PenMoveEvent += new PenMoveEventHandler(presePenListener_PenMoveEvent);
            _presePenListener.PenUpEvent += new PenUpEventHandler(presePenListener_PenUpEvent);
        }

        /// <summary>
        /// ウィンドウのステートの初期設定
        /// </summary>

        public void setFormWindowState()
        {
            // 最大化状態を引継ぐため。
            if (WindowState != FormWindowState.Maximized)
            {
                // Example: a Normal window stays Normal with Mainformtype 1 and is maximized with
                // any other type. A minimized window is set the same way.
                WindowState = _adapterInfo.Mainformtype == 1 ?
                                    FormWindowState.Normal : FormWindowState.Maximized;
            }
        }

        /// <summary>
        /// 書画カメラ機能
        /// </summary>
        private void abioWatchingFunction()
        {

            // An empty Watcherpath leaves doc-camera import off, and the watcher never receives a
            // path.
            if (!String.IsNullOrEmpty(_adapterInfo.Watcherpath))
            {
                try
                {

                    // Watcherpath is taken relative to the user's Personal folder; Path.Combine
                    // returns it unchanged when it is absolute.
                    string watcherDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal),
                                _adapterInfo.Watcherpath);

                    // Output receives the converted PNGs and Backup the processed JPGs. Only the
                    // top folder is watched and scanned, so files in these subfolders are not
                    // picked up again.
                    _watcherOutputDir = System.IO.Path.Combine(watcherDir, "Output");
                    if (!System.IO.Directory.Exists(_watcherOutputDir))
                    {
                        System.IO.Directory.CreateDirectory(_watcherOutputDir);
                    }
                    _watcherBackUpDir = System.IO.Path.Combine(watcherDir, "Backup");
                    if (!System.IO.Directory.Exists(_watcherBackUpDir))
                    {
                        System.IO.Directory.CreateDirectory(_watcherBackUpDir);
                    }


                    // Page synchronisation is off only while the watcher is configured. The
                    // finally always turns it back on, even when setup fails.
                    ZCanvasProperties.isPageSynchro = false;
                    fileSystemWatcher1.Path = watcherDir;
                    fileSystemWatcher1.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "abioWatchingFunction : " + ex.Message);
                }
                finally
                {
                    ZCanvasProperties.isPageSynchro = true;
                }
            }
        }
        /// <summary>
        /// プレゼンボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_PreseModeClick(object sender, EventArgs e)
        {
            _penListener.isPenReceive = true;
            // With a canvas selected, the active canvas state is cast to ZCanvasStatePrese and
            // given the view; pen input has already been re-enabled above.
            if (canvasView.GetSelectedCanvas() != null)
            {
                // キャンバスのステートクラスにキャンバスビューの参照を渡す

                (ZCanvasProperties.CanvasState as ZCanvasStatePrese).CanvasView = canvasView;
            }
        }

        /// <summary>
        /// Shows the form in the taskbar and applies the saved window state. A minimized toolbox is
        /// first restored to Normal and then put back at its BeforeLocation.
        /// </summary>
        private void showWindow()
        {
            bool isMinimizeToolBox = false;
            if (toolBox.TBWindowState == FormWindowState.Minimized)
            {
                //ツールボックスが最小化されているとき、元のサイズに戻す。
                toolBox.TBWindowState = FormWindowState.Normal;
                isMinimizeToolBox = true;
            }

            ShowInTaskbar = true;
            base.Show();
            setFormWindowState();
            if (isMinimizeToolBox)
            {
                toolBox.Location = toolBox.BeforeLocation;
            }
        }

        /// <summary>
        /// Called before pages are added or loaded. When the form is hidden, it is shown and given
        /// the saved Mainformbounds position (through FormType) and size; windowed mode is forced
        /// to Normal.
        /// </summary>
        private void setBounds()
        {
            // 表示されていないとき
            // Mono では非表示のウィンドウの Left が負にならないため、非表示も条件にする
            if (Left < 0 || !Visible)
            {
                showWindow();

                FormType _formtype = new FormType(25, 1, 4);
                Location = _formtype.getFormLocation(_adapterInfo.Mainformbounds);
                Size = _adapterInfo.Mainformbounds.Size;
                if (_adapterInfo.Mainformtype == 1)
                {
                    WindowState = FormWindowState.Normal;
                }
            }
        }

        /// <summary>
        /// tooBoxでサムネイル更新
        /// </summary>
        private void canvasView_PageChanged()
        {
            // Keeps the toolbox's canvas reference and its next and previous buttons in step with
            // the view's selection.
            toolBox.Canvas = canvasView.GetSelectedCanvas();
            UpdateToolBoxPageButton();
        }

        /// <summary>
        /// 表示ページの図形が見つからなかった際に図形ボタン選択解除
        /// </summary>
        private void canvasView_shapeBtnUnSelect()
        {
            toolBox.setBtnShapesUnSelect();
        }



        /// <summary>
        /// ウィンドウとタスクバーのボタンを非表示化する。
        /// </summary>
        private void setHide()
        {
            // Used at startup and after closing; the taskbar button is removed before the window
            // is hidden.
            ShowInTaskbar = false;
            Visible = false;
        }

        /// <summary>
        /// ToolBoxがActivatedして戻ってきた場合に、UIの処理を行います
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_Activated(object sender, EventArgs e)
        {
            // The restore request is sent only after AppSelectedEvent has stored the caller's
            // handle; DoEvents then processes pending messages before returning.
            if (ZCanvasProperties.coreHandle != IntPtr.Zero)
            {
                EmulationCtrl.SendMessageRestore(ZCanvasProperties.coreHandle);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// ツールボックスのイベントを登録し、表示します。
        /// </summary>
        private void CreateToolBox()
        {
            #region イベントの添付。

            // Each toolbox button is wired to a handler in this form, which does the actual work.
            toolBox.PreseModeClick += new EventHandler(toolBox_PreseModeClick);
            toolBox.OpenFileClick += new EventHandler(toolBox_OpenFileClick);
            toolBox.SaveImageClick += new EventHandler(toolBox_SaveImageClick);
            toolBox.SaveAllImageClick += new EventHandler(toolBox_SaveAllImageClick);
            toolBox.SaveAllClick += new EventHandler(toolBox_SaveAllClick);
            toolBox.PrintClick += new EventHandler(toolBox_PrintClick);
            toolBox.MagnifyClick += new EventHandler(toolBox_MagnifyClick);
            toolBox.ReduceClick += new EventHandler(toolBox_ReduceClick);
            toolBox.PastedImageClick += new EventHandler(toolBox_PastedImageClick);
            toolBox.JustBeforePageClick += new EventHandler(toolBox_JustBeforePageClick);

            toolBox.PrevPageClick += new EventHandler(toolBox_PrevPageClick);
            toolBox.NextPageClick += new EventHandler(toolBox_NextPageClick);
            toolBox.NewPageClick += new EventHandler(toolBox_NewPageClick);
            toolBox.DustBoxClick += new EventHandler(toolBox_DustBoxClick);
            toolBox.ClearPageClick += new EventHandler(toolBox_ClearPageClick);
            toolBox.ClearAllClick += new EventHandler(toolBox_ClearAllClick);
            toolBox.DeletePageClick += new EventHandler(toolBox_DeletePageClick);
            toolBox.DiagramClick += new EventHandler(toolBox_DiagramClick);
            toolBox.CloseClick += new EventHandler(toolBox_CloseClick);
            toolBox.PenListClick += new EventHandler(toolBox_PenListClick);
            toolBox.ToolBoxActivated += toolBox_Activated;
            toolBox.btnNewPageEnabled += new EventHandler(toolBox_SetBtnNewPageEnabled);

            // Owner makes the toolbox an owned window of this form, so it stays above the form and
            // is minimized and closed with it.
            toolBox.Owner = this;


            // 操作定義アクションの通知が必要
            m_Actions.ActionToolBoxEvent += new System.EventHandler(toolBox.m_Actions_ActionToolBoxEvent);
            // 図面アイコンドキュメント追加要求時が通知される
            m_Actions.ActionDiagramEvent += new System.EventHandler(toolBox.d_Actions_ActionDiagramEvent);
            #endregion
            // 画面に設定されている状態でツールボックスの初期値を作る
            toolBox.setBtnPreseMode(Visible);

            // The form-type change button is hidden when the settings turn it off.
            if (!_adapterInfo.BtnFtypeVisible)
            {
                toolBox.setBtnFTCNotVisible();
            }

            // The toolbox is shown while the form is still hidden. Pen reception is enabled only
            // once all handlers are wired.
            toolBox.Show();
            toolBox.BringToFront();
            _penListener.isPenReceive = true;
        }

        private void toolBox_CloseClick(object sender, EventArgs e)
        {
            try
            {
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);
                // Calls the closing handler directly to run the save prompt and the settings
                // write-back; its Cancel decides whether closing goes ahead.
                MainPreseForm_FormClosing(sender, (e as FormClosingEventArgs));
                if (!(e as FormClosingEventArgs).Cancel)
                {

                    toolBox.Dispose();

                    _penListener.PenListenerStop();

                    EmulationCtrl.SendMessageClose(ZCanvasProperties.coreHandle);


                    // View消すと送信できないので、閉じる前に
                    FormClosing -= MainPreseForm_FormClosing;
                    // The handler is unhooked first, so Close does not ask to save or write the
                    // settings a second time; FormClosed still deletes the work folder and exits.
                    Close();
                }
            }
            finally
            {
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            } // try - finally
        }


        /// <summary>
        /// 図面アイコンボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_DiagramClick(object sender, EventArgs e)
        {
            string diagramSetOutputPath = null;
            try
            {
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);
                // The watcher is paused for the whole import. The finally rescans the folder,
                // which also turns watching back on.
                fileSystemWatcher1.EnableRaisingEvents = false;

                //図面アイコンにおいて図面要素用ページ数を越えた場合はエラー
                if (m_Actions.getDiagramSettingsCount() >= 15)
                {
                    // This first check refuses any import before the file dialog opens, once 15 or
                    // more diagram sets are registered.
                    MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMPAGEMAX));
                    return;
                }

                // 図面アイコンで登録できる設定ファイルはひとつ
                String zipPath = null;
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.RestoreDirectory = true;
                    ofd.Filter = ("ZIP(*.zip)|*.zip;");
                    if (ofd.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }
                    zipPath = ofd.FileName;
                }
                string diagramSetDirName = Path.GetFileNameWithoutExtension(zipPath);

                // ZIPファイル名は "^[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+$" 形式でなくてはならない
                if (!Regex.IsMatch(diagramSetDirName, @"^[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+$"))
                {
                    MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMSETZIP));
                    return;
                }

                string diagramSetPath = Path.Combine(ZCanvasProperties.DIAGRAM_XML_DIR, diagramSetDirName);
                // 同名のものが登録されていた場合は上書き確認する。
                if (Directory.Exists(diagramSetPath))
                {
                    // An existing set of the same name is replaced only after the user confirms
                    // with OK.
                    if (MessageProperties.ShowQuestMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_DIAGRAMADDRSET), MessageBoxButtons.OKCancel, this) == DialogResult.Cancel)
                        return;
                }//同名ファイルが無い場合は図面アイコンページ数を確認する
                else if (m_Actions.getDiagramSettingsCount() >= 15)
                {
                    MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMPAGEMAX));
                    return;
                }

                Cursor.Current = Cursors.WaitCursor;

                // 解凍処理時間短縮のため、一時フォルダに解凍してからコピーする
                diagramSetOutputPath = Path.Combine(System.IO.Path.GetTempPath(), diagramSetDirName);

                // 解凍結果を保存するフォルダを作成しておく
                DiagramConfig.CreateWorkDir(diagramSetOutputPath);
                // 図面アイコンファイルインポート

                DiagramConfig.UncompressZip(zipPath, diagramSetOutputPath);

                // A set must have Diagram.xml at its root; without it, the generic ZIP error
                // message is shown.
                string tmpDiagramSetterFileName = Path.Combine(diagramSetOutputPath, "Diagram.xml");

                // 読み込みエラーの理由を画面に表示する用
                string strErrorMessage = string.Empty;

                DiagramSettings diagramSettings = null;

                if (File.Exists(tmpDiagramSetterFileName))
                {
                    // DiagramSettingFileLoad returns null on failure and puts the reason into
                    // strErrorMessage, which is shown below.
                    diagramSettings = DiagramConfig.DiagramSettingFileLoad(tmpDiagramSetterFileName, ref strErrorMessage);
                }
                else
                {
                    strErrorMessage = MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMSETZIP);
                }

                if (diagramSettings == null)
                {
                    MessageProperties.ShowErrorMessage(IntPtr.Zero, strErrorMessage);
                    return;
                }

                _penListener.isPenReceive = false; // 描画バグ対策
                // Copies the extracted files into the registered folder before the settings are
                // registered in memory.
                DiagramConfig.CopyDirectory(diagramSetOutputPath, diagramSetPath);

                m_Actions.SetDiagramSettings(diagramSetDirName, diagramSettings);

                _penListener.isPenReceive = true; // 描画バグ対策
            }
            catch (Exception ex)
            {
                // Pen reception is restored on error as well, since the copy may throw after it
                // was turned off.
                _penListener.isPenReceive = true;
                MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMSET) + Environment.NewLine + ex.Message);
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                // 解凍用フォルダを削除
                try
                {
                    if (!string.IsNullOrEmpty(diagramSetOutputPath) &&
                        Directory.Exists(diagramSetOutputPath))
                    {
                        // The temp extraction folder is removed on every path; a failure to delete
                        // it is ignored.
                        Directory.Delete(diagramSetOutputPath, true);
                    }
                }
                catch
                {
                }
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            } // try - finally

        }

        /// <summary>
        /// ページを削除ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_DeletePageClick(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                // 消去確認
                if (MessageProperties.ShowQuestMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_PAGEDEL), MessageBoxButtons.OKCancel, this) == DialogResult.Cancel)
                    return;

                // The selected page's name is read before deletion. Its .png and .bin files are
                // removed from WORK_DIR so that a later save, which zips every file in that
                // folder, does not pack them again.
                string strPageName = canvasView.GetSelectedCanvas().PageName;

                //Imageデータがあれば削除
                if (System.IO.File.Exists(System.IO.Path.Combine(ZCanvasProperties.WORK_DIR, strPageName + ".png")))
                {
                    System.IO.File.Delete(System.IO.Path.Combine(ZCanvasProperties.WORK_DIR, strPageName + ".png"));
                }
                //Binデータがあれば削除
                if (System.IO.File.Exists(System.IO.Path.Combine(ZCanvasProperties.WORK_DIR, strPageName + ".bin")))
                {
                    System.IO.File.Delete(System.IO.Path.Combine(ZCanvasProperties.WORK_DIR, strPageName + ".bin"));
                }

                // canvasView.DeletePage runs on the UI thread through Invoke and removes the
                // selected canvas.
                Invoke(new DeletePageDelegate(canvasView.DeletePage));

                //新規作成時
                if (ZCanvasProperties.newPages.ContainsKey(strPageName))
                {
                    // Freeing the name lets toolBox_NewPageClick reuse it, and the new-page button
                    // is enabled again.
                    ZCanvasProperties.newPages[strPageName] = false;
                    toolBox.setBtnNewPageEnabled(true);

                }//書画カメラの場合
                else if (ZCanvasProperties.docCameraPages.ContainsKey(strPageName))
                {
                    // Frees a doc-camera page name for the next scan.
                    ZCanvasProperties.docCameraPages[strPageName] = false;

                }

                // canvasListがCountゼロは白紙
                if (canvasView.CanvasList == null || canvasView.CanvasList.Count == 0)
                {
                    // 作業フォルダパス初期化
                    ZCanvasProperties.WORK_DIR = null;

                    // zoom初期化
                    canvasView.Zoom = 1f;

                    // Deleting the last page returns the form to the blank state: no work folder,
                    // zoom 1, a hidden form and edit mode. A later scan then creates a fresh
                    // ScanImage work folder.
                    toolBox.Canvas = null;

                    Visible = false;

                    // 拡大率依存ボタン無効
                    toolBox.btnZoomInitialize();

                    // プレゼン用ボタン無効
                    toolBox.IsPreseMode = false;

                    toolBox.Canvas = null;
                }

                // Deletion marks the document as changed, so closing or opening a file asks to
                // save.
                ZCanvasProperties.IsUpdate = true;
            }
            catch (Exception ex)
            {
                MessageProperties.ShowErrorMessage(IntPtr.Zero, "DeletePageError:" + Environment.NewLine + ex.Message);
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            }
        }


        /// <summary>
        /// すべてクリアボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_ClearAllClick(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                // 消去確認
                if (MessageProperties.ShowQuestMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_ALLCLEAR), MessageBoxButtons.OKCancel, this) == DialogResult.Cancel)
                    return;

                // Clears the drawn content of every page. Exceptions are swallowed, and the
                // finally still rescans the folder and re-enables messaging.
                foreach (ZCanvas zCanvas in canvasView.CanvasList)
                {
                    zCanvas.Clear();
                }

                ZCanvasProperties.IsUpdate = true;
            }
            catch
            {
            }
            finally // try - finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            }
        }

        /// <summary>
        /// ゴミ箱ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_DustBoxClick(object sender, EventArgs e)
        {
            //ページクリアボタン、ALLクリアボタンの有効、無効判定
            bool isClearPageEnabled = false;
            bool isClearAllEnabled = false;

            //セレクトしているページにオブジェクトが存在しているか
            if (canvasView.GetSelectedCanvas().isExistShapes())
            {
                isClearPageEnabled = true;
                isClearAllEnabled = true;
            }
            else
            {
                //他ページにオブジェクトが存在しているか
                foreach (ZCanvas zCanvas in canvasView.CanvasList)
                {
                    if (zCanvas.isExistShapes())
                    {
                        isClearAllEnabled = true;
                        break;
                    }
                }
            }

            // Shapes on the selected page enable both buttons; otherwise only Clear All is
            // enabled, and only if another page has shapes. Example: shapes only on the third page
            // while the first is shown gives Clear Page off and Clear All on.
            toolBox.toolBoxDust.btnClearPageEnabled = isClearPageEnabled;
            toolBox.toolBoxDust.btnClearAllEnabled = isClearAllEnabled;
        }


        /// <summary>
        /// ページクリアボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_ClearPageClick(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                // 消去確認
                if (MessageProperties.ShowQuestMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_PAGECLEAR), MessageBoxButtons.OKCancel, this) == DialogResult.Cancel)
                    return;

                ZCanvas zCanvas = canvasView.GetSelectedCanvas();
                // Only the selected canvas is cleared. With no canvas selected, nothing changes
                // and IsUpdate stays as it was.
                if (zCanvas != null)
                {
                    zCanvas.Clear();
                    ZCanvasProperties.IsUpdate = true;
                }
            }
            catch
            {
            }
            finally // try - finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            }
        }

        /// <summary>
        /// 新規ページ追加ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_NewPageClick(object sender, EventArgs e)
        {
            //mouseの処理が先に動作するとスレッドが乱れる可能性があるので
            // 一旦処理を止める
            _penListener.isPenReceive = false;

            // Remembers the current page so that JustBeforeCanvasName can return to it after the
            // switch.
            string basePageName = canvasView.GetSelectedCanvas().PageName;

            string newPageName = null;
            // 使用できるページ名を探す
            foreach (KeyValuePair<string, bool> KeyValue in ZCanvasProperties.newPages)
            {
                // Takes the first name marked false in ZCanvasProperties.newPages, in the
                // dictionary's enumeration order; a value of true marks a name already in use.
                if (KeyValue.Value == false)
                {
                    newPageName = KeyValue.Key;
                    break;
                }
            }


            // Every name is in use: the button is disabled and pens are re-enabled without adding
            // anything.
            if (String.IsNullOrEmpty(newPageName))
            {
                // キャンバスが追加できない場合はボタン無効化
                toolBox.setBtnNewPageEnabled(false);
                // ペンを受付可能にする
                _penListener.isPenReceive = true;
            }
            else
            {
                // 書画カメラページ以外の最後のページを基準にする

                int desIndex = 0;
                // Scans from the end for the last page that is not a doc-camera page, and the new
                // canvas is created from that page. If every page is a doc-camera page, index 0 is
                // used.
                for (int i = canvasView.CanvasList.Count - 1; i >= 0; i--)
                {
                    if (ZCanvasProperties.docCameraPages.ContainsKey(canvasView.CanvasList[i].PageName) == false)
                    {
                        desIndex = i;
                        break;
                    }
                }


                // 新規ページを追加
                ZCanvas zCanvas = canvasView.CreateNewCanvas(newPageName, canvasView.CanvasList[desIndex]);

                // キャンバスビューに登録
                if (zCanvas == null)
                {
                    // A failed creation leaves both the list and the name pool unchanged.
                    _penListener.isPenReceive = true;
                    return;
                }

                ZCanvasProperties.IsUpdate = true;
                canvasView.CanvasList.Add(zCanvas);
                // The list is rebuilt in PageAddressComparer order, so the new page lands at its
                // address position rather than at the end. Page names must be unique, or
                // SortedList.Add throws.
                SortedList<string, ZCanvas> targetCanvasList = new SortedList<string, ZCanvas>(new PageAddressComparer());
                for (int i = 0; i < canvasView.CanvasList.Count; i++)
                {
                    targetCanvasList.Add(canvasView.CanvasList[i].PageName, canvasView.CanvasList[i]);
                }
                canvasView.CanvasList.Clear();
                // Starts at the last index and is replaced by the new canvas's sorted position.
                // For example, if the comparer places it between the first two of three pages,
                // index 1 is selected.
                int selectedCanvasIndex = targetCanvasList.Values.Count - 1;
                for (int i = 0; i < targetCanvasList.Values.Count; i++)
                {
                    if (zCanvas == targetCanvasList.Values[i])
                    {
                        selectedCanvasIndex = i;
                    }
                    canvasView.CanvasList.Add(targetCanvasList.Values[i]);
                }

                // ページ切り替え 引数は表示するページ番号
                canvasView.SetSelectedCanvas(selectedCanvasIndex);

                // 設定後に更新させる
                canvasView.JustBeforeCanvasName = basePageName;

                // 使用したページ名は使ってるよ(True)に変更する。
                ZCanvasProperties.newPages[newPageName] = true;

                // 追加可能な数を越えた場合にボタンを無効化
                toolBox.setBtnNewPageEnabled(GetNewPageCount(canvasView.CanvasList) >= MAX_NEW_PAGECOUNT ? false : true);

                // ペンを受付可能にする
                _penListener.isPenReceive = true;
            }
        }

        /// <summary>
        /// Adds a scanned image as a canvas named pageName, built in tempDir at the doc-camera area
        /// size, and inserts it in address order. Pen input is paused throughout and resumed on
        /// every path.
        /// </summary>
        private void createDocCameraPage(string tempDir, string imagePath, float canvasZoom, string pageName)
        {
            //mouseの処理と非同期になるのを防ぐため、ペンを保留中にする
            _penListener.isPenReceive = false;

            // Empty when no canvas is selected yet, as on the first scan.
            string basePageName = canvasView.GetSelectedCanvas() != null ? canvasView.GetSelectedCanvas().PageName : "";

            // setBounds first shows and sizes a hidden form, so getCanvasViewClientSize measures
            // the view as it is shown.
            setBounds();

            // 新規ページを追加
            ZCanvas zCanvas = canvasView.CreateDocCameraCanvas(pageName, tempDir, imagePath, (int)PADFileInfo.DocCameraArea.width, (int)PADFileInfo.DocCameraArea.height, canvasZoom, getCanvasViewClientSize());

            // キャンバスビューに登録
            if (zCanvas == null)
            {
                _penListener.isPenReceive = true;
                return;
            }

            ZCanvasProperties.IsUpdate = true;

            canvasView.CanvasList.Add(zCanvas);

            // Same address-ordered rebuild as for new pages, and the same rule that page names
            // must be unique.
            SortedList<string, ZCanvas> targetCanvasList = new SortedList<string, ZCanvas>(new PageAddressComparer());

            for (int i = 0; i < canvasView.CanvasList.Count; i++)
            {
                targetCanvasList.Add(canvasView.CanvasList[i].PageName, canvasView.CanvasList[i]);
            }

            canvasView.CanvasList.Clear();

            int selectedCanvasIndex = targetCanvasList.Values.Count - 1;

            for (int i = 0; i < targetCanvasList.Values.Count; i++)
            {
                if (zCanvas == targetCanvasList.Values[i])
                {
                    selectedCanvasIndex = i;
                }

                canvasView.CanvasList.Add(targetCanvasList.Values[i]);
            }

            // ページ切り替え 引数は表示するページ番号
            if (ZCanvasProperties.isPageSynchro)
            {
                // With synchronisation on, the new scan is shown and the previous page is
                // remembered; otherwise the current index is selected again.
                canvasView.SetSelectedCanvas(selectedCanvasIndex);

                // 設定後に更新させる
                if (!string.IsNullOrEmpty(basePageName))
                {
                    canvasView.JustBeforeCanvasName = basePageName;
                }
            }
            else
            {
                canvasView.SetSelectedCanvas(canvasView.SelectedCanvasIndex);
            }

            // 使用したページは使ってるよ(True)に変更する。
            ZCanvasProperties.docCameraPages[pageName] = true;

            //mouseの処理が再開する
            _penListener.isPenReceive = true;
        }

        /// <summary>
        /// 次へボタンが押された時の処理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_NextPageClick(object sender, EventArgs e)
        {
            canvasView.NextPage();
        }
        /// <summary>
        /// 前へボタンが押された時の処理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_PrevPageClick(object sender, EventArgs e)
        {
            canvasView.PrevPage();
        }
        /// <summary>
        /// 前を表示ボタンが押された時の処理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_JustBeforePageClick(object sender, EventArgs e)
        {
            canvasView.JustBeforePage();
        }
        /// <summary>
        /// 縮小ボタンが押された時の処理。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_ReduceClick(object sender, EventArgs e)
        {
            // A capture of the working area becomes the form background while the canvas view is
            // hidden, so during the zoom change the captured image shows instead of an empty form.
            // The capture is disposed at the end.
            Rectangle rect = Screen.GetWorkingArea(this);
            Bitmap thumbnail = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(thumbnail))
            {
                g.CopyFromScreen(new Point(0, 0), new Point(0, 0), thumbnail.Size);
            }
            if (null != BackgroundImage)
            {
                BackgroundImage.Dispose();
            }
            BackgroundImage = null;
            BackgroundImage = thumbnail;


            // Null sender and args mark an internal call. In that case the selected canvas's
            // scroll position is stored before zooming.
            if (sender == null && e == null)
            {
                canvasView.CanvasList[canvasView.SelectedCanvasIndex].CurrentScrollPoint = canvasView.CanvasPanel.AutoScrollPosition;

            }
            int targetZoomListIndex = 0;
            // Example with zoomList {1, 1.5, 2}: zoom 2 steps down to 1.5, zoom 1 gives index -1
            // and stays, and a zoom not in the list gives index 0 and jumps to zoomList[0]. Float
            // values are compared with exact equality.
            for (int i = 0; i < ZCanvasProperties.zoomList.Length; i++)
            {
                if (canvasView.Zoom == ZCanvasProperties.zoomList[i])
                {
                    targetZoomListIndex = i - 1;
                    break;
                }
            }

            BackColor = canvasView.BackColor;
            // The toolbox is disabled while the view is hidden and rezoomed.
            toolBox.Enabled = false;
            canvasView.Visible = false;

            if (targetZoomListIndex >= 0)
            {
                canvasView.Zoom = ZCanvasProperties.zoomList[targetZoomListIndex];
            }
            canvasView.Visible = true;

            toolBox.Enabled = true;
            toolBox.Refresh();


            if (null != BackgroundImage)
            {
                BackgroundImage.Dispose();
            }
            BackgroundImage = null;
        }

        /// <summary>
        /// 拡大ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_MagnifyClick(object sender, EventArgs e)
        {
            #region  画面のキャプチャを背景に設定
            Rectangle rect = Screen.GetWorkingArea(this);
            Bitmap thumbnail = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(thumbnail))
            {
                g.CopyFromScreen(new Point(0, 0), new Point(0, 0), thumbnail.Size);
            }
            if (null != BackgroundImage)
            {
                BackgroundImage.Dispose();
            }
            BackgroundImage = null;
            BackgroundImage = thumbnail;
            if (sender == null && e == null)
            {
                canvasView.CanvasList[canvasView.SelectedCanvasIndex].CurrentScrollPoint = canvasView.CanvasPanel.AutoScrollPosition;

            }

            #endregion
            // Example with zoomList {1, 1.5, 2}: zoom 1 goes to 1.5, zoom 2 gives index 3 and
            // stays, and an unlisted zoom goes to zoomList[0]. Unlike reduce, the toolbox stays
            // enabled.
            int targetZoomListIndex = 0;
            for (int i = 0; i < ZCanvasProperties.zoomList.Length; i++)
            {
                if (canvasView.Zoom == ZCanvasProperties.zoomList[i])
                {
                    targetZoomListIndex = i + 1;
                    break;
                }
            }

            BackColor = canvasView.BackColor;
            canvasView.Visible = false;

            if (targetZoomListIndex < ZCanvasProperties.zoomList.Length)
            {
                canvasView.Zoom = ZCanvasProperties.zoomList[targetZoomListIndex];
            }
            canvasView.Visible = true;


            if (null != BackgroundImage)
            {
                BackgroundImage.Dispose();
            }
            BackgroundImage = null;
        }

        /// <summary>
        /// 画像貼り付けボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_PastedImageClick(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    // The dialog starts in the last used folder, and _ppgDir then follows the
                    // chosen image's folder.
                    ofd.InitialDirectory = _ppgDir;
                    ofd.Filter = "image file(*.png;*.jpg;*.bmp)|*.png;*.jpg;*.bmp";
                    // Raised while the dialog is open so that hide and emulation requests are
                    // refused; the finally clears it.
                    _isShowDialog = true;
                    if (ofd.ShowDialog(this) == DialogResult.OK)
                    {
                        _ppgDir = System.IO.Path.GetDirectoryName(ofd.FileName);
                        canvasView.GetSelectedCanvas().PasteShape(ofd.FileName);
                    }
                }
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                _isShowDialog = false;
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            }
        }

        /// <summary>
        /// 全ページ保存ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_SaveAllClick(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                bool save = false;
                string filePath = "";
                try
                {
                    // Cancelling the save dialog gives an empty path, which SavePPG treats as not
                    // saved.
                    filePath = GetSaveFilePath(canvasView.Name);
                    // 保存
                    save = SavePPG(canvasView, filePath);
                }
                catch (Exception ex)
                {
                    showErrMsgSaved(ex.Message);
                }
                // IsUpdate is cleared only after a real save.
                if (save && ZCanvasProperties.IsUpdate)
                {
                    ZCanvasProperties.IsUpdate = false;
                }

                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                // toolBox_Activated is called directly so the caller's window is asked to restore.
                toolBox_Activated(sender, e);
            }
            finally
            {
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
                this.Focus();
                toolBox.Focus();
            }
        }

        /// <summary>
        /// 保存イベントのtoolBoxで上げて処理を実行する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PPGSaveEvent(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);

                // Automatic backup to the temp folder under PPGBackUpName. When it fails IsUpdate
                // stays true, and for this name SavePPG shows no error and leaves the title
                // unchanged.
                ZCanvasProperties.IsUpdate = !SavePPG(canvasView, Path.Combine(Path.GetTempPath(), PPGBackUpName));

                //保存依頼元の情報を記録する
                if (sender != null)
                {
                    // Writes the sender's ToString text in Shift_JIS to a fixed log file in the
                    // temp folder, replacing its previous content.
                    File.WriteAllText(
                        Path.Combine(Path.GetTempPath(), "InteractiveWhiteboardforDORDARIO.log"),
                        sender.ToString(),
                        Encoding.GetEncoding("shift_jis"));
                }
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!String.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            }
        }

        /// <summary>
        /// 画像ファイル保存ボタンが押された時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_SaveAllImageClick(object sender, EventArgs e)
        {
            // A fresh thread is made on each call to run the ProcessingForm, since a Thread can be
            // started only once.
            Thread thrLoading = new Thread(ShowProgress);

            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);
                SaveFileDialog sfd = new SaveFileDialog();

                // ページ区別用の共通文字を生成
                string sfn = "_" + DateTime.Now.ToString("HHmmssfff");
                sfd.InitialDirectory = _ppgDir;
                sfd.DefaultExt = "png";
                sfd.FileName = canvasView.Name;
                sfd.Filter = "png file(*.png)|*.png|jpg file(*.jpg)|*.jpg|bmp file(*.bmp)|*.bmp";
                _isShowDialog = true;
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    _ppgDir = System.IO.Path.GetDirectoryName(sfd.FileName);
                    // 全ページ実施
                    _penListener.isPenReceive = false;
                    //processingForm開く
                    thrLoading.Start();
                    // Polls once a second until the progress window reports itself visible, then
                    // starts the export.
                    while (loadingForm.Visible == false)
                    {
                        Thread.Sleep(1000);
                    }
                    CanvasList clist = canvasView.CanvasList;
                    for (int i = 0; i < clist.Count; i++)
                    {
                        // sfn is one timestamp shared by all pages of this export. Example:
                        // choosing C:\out\deck.png with sfn "_134501123" writes
                        // C:\out\deck_134501123_001.png, then _002 and so on, one file per page in
                        // list order.
                        string saveFilePath = String.Format("{0}\\{1}{2}", Path.GetDirectoryName(sfd.FileName),
                                                Path.GetFileNameWithoutExtension(sfd.FileName) + sfn + "_" + String.Format("{0:000}", i + 1), Path.GetExtension(sfd.FileName));

                        clist[i].SavePageImage(saveFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                showErrMsgSaved(ex.Message);
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                //processingFormのcloseはメインスレッドで行う
                Invoke(new MethodInvoker(delegate { loadingForm.Close(); }));
                // Pens and the dialog flag are restored whether or not the dialog was confirmed.
                _penListener.isPenReceive = true;
                _isShowDialog = false;
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
                this.Focus();
                toolBox.Focus();
            }
        }


        /// <summary>
        /// 画像保存ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_SaveImageClick(object sender, EventArgs e)
        {

            Thread thrLoading = new Thread(ShowProgress);
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = _ppgDir;
                sfd.DefaultExt = "png";
                // Default name is the view name, an HHmmssfff time and the 1-based page number,
                // for example "deck_134501123_002" for the second page.
                sfd.FileName = canvasView.Name + "_" + DateTime.Now.ToString("HHmmssfff") + "_" + String.Format("{0:000}", canvasView.SelectedCanvasIndex + 1);
                sfd.Filter = "png file(*.png)|*.png|jpg file(*.jpg)|*.jpg|bmp file(*.bmp)|*.bmp";
                _isShowDialog = true;
                if (sfd.ShowDialog(this) == DialogResult.OK)
                {
                    _ppgDir = System.IO.Path.GetDirectoryName(sfd.FileName);
                    _penListener.isPenReceive = false;

                    thrLoading.Start();
                    while (loadingForm.Visible == false)
                    {
                        Thread.Sleep(1000);
                    }
                    canvasView.GetSelectedCanvas().SavePageImage(sfd.FileName);


                }

            }
            catch (Exception ex)
            {
                showErrMsgSaved(ex.Message);
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                //processingFormのcloseはメインスレッドで行う
                Invoke(new MethodInvoker(delegate { loadingForm.Close(); }));

                _penListener.isPenReceive = true;
                _isShowDialog = false;
                // Here the restore request is sent from finally, so it also runs after an error,
                // unlike the all-pages export.
                toolBox_Activated(null, null);
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
                this.Focus();
                toolBox.Focus();
            }
        }

        /// <summary>
        /// プリントボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_PrintClick(object sender, EventArgs e)
        {
            try
            {
                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);
                fileSystemWatcher1.EnableRaisingEvents = false;
                PrintDialog printDialog1 = new PrintDialog();

                printDialog1.Document = printDocument1; // printDocument
                // The page range is limited to 1 through the page count and defaults to all pages;
                // pd_PrintPage uses FromPage and ToPage when a range is chosen.
                printDialog1.AllowSomePages = true;
                printDialog1.PrinterSettings.MinimumPage = 1;
                printDialog1.PrinterSettings.MaximumPage = canvasView.CanvasList.Count;
                printDialog1.PrinterSettings.FromPage = printDialog1.PrinterSettings.MinimumPage;
                printDialog1.PrinterSettings.ToPage = printDialog1.PrinterSettings.MaximumPage;
                _isShowDialog = true;

                if (printDialog1.ShowDialog(this) == DialogResult.OK)
                {
                    _penListener.isPenReceive = false;
                    // Print runs synchronously and raises pd_PrintPage once per page; pen input is
                    // off for its duration.
                    printDocument1.Print();
                    _penListener.isPenReceive = true;
                }
            }
            catch (Exception ex)
            {
                _penListener.isPenReceive = true;
                MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_PRINT) + Environment.NewLine + ex.Message);
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }

                _isShowDialog = false;
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
            }
        }

        #region 印刷ページ生成
        /// <summary>
        /// PrintPageEventHandlerデリゲート
        /// 印刷ページが生成される際のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pd_PrintPage(Object sender, PrintPageEventArgs e)
        {
            // currentPage is 1 between jobs, so the first callback of a range job jumps straight
            // to FromPage.
            if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && currentPage == 1)
            {
                currentPage = e.PageSettings.PrinterSettings.FromPage;
            }
            //ページ印刷開始
            canvasView.CanvasList[currentPage - 1].DrawPageImage(e.Graphics, e.PageBounds, currentPage - 1 == canvasView.SelectedCanvasIndex);

            //印刷ジョブを終了
            if (currentPage >= canvasView.CanvasList.Count
                || (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages
                    && e.PageSettings.PrinterSettings.ToPage <= currentPage))
            {
                // Example, 5 pages with range 2 to 3: the first call moves to page 2, prints index
                // 1 and continues with currentPage 3. The second call prints index 2; since 3 ≤ 3
                // it ends the job and resets currentPage to 1 for the next one.
                e.HasMorePages = false;
                currentPage = 1;
            }
            //まだ印刷が続く時
            //印刷ページを1つ増やして次の印刷に進む
            else
            {
                e.HasMorePages = true;
                currentPage++;
            }
        }
        #endregion

        /// <summary>
        /// ペン一覧ボタンが押された時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_PenListClick(object sender, EventArgs e)
        {
            // Applies the toolbox's pen selection to every page, then repaints only the selected
            // canvas.
            foreach (ZCanvas zCanvas in canvasView.CanvasList)
            {
                zCanvas.PenVisibleChenged(toolBox.getToolBoxPenListSelected());
            }

            if (canvasView.GetSelectedCanvas() != null)
            {
                canvasView.GetSelectedCanvas().Refresh();
            }
        }

        /// <summary>
        /// ファイルを開くボタンが押された時の動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toolBox_OpenFileClick(object sender, EventArgs e)
        {
            try
            {
                fileSystemWatcher1.EnableRaisingEvents = false;

                // Detached while the dialogs run, so activating the toolbox does not send restore
                // requests; the finally reattaches it.
                toolBox.ToolBoxActivated -= toolBox_Activated;
                _isShowDialog = true;

                EmulationCtrl.SendMessageDisabled(ZCanvasProperties.coreHandle);
                ZCanvasProperties.restartStopwatch("SendMessageDisabled");
                // Offers to save unsaved changes first; Cancel or a failed save aborts the open.
                if (isSavePPG())
                {
                    ZCanvasProperties.restartStopwatch("isSavePPG");
                    OpenFile();
                    ZCanvasProperties.restartStopwatch("OpenFile");

                    // After a successful open, the restore request is sent once explicitly.
                    toolBox_Activated(sender, e);

                }
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                ZCanvasProperties.restartStopwatch("DocCameraImage_Load");
                toolBox.ToolBoxActivated += toolBox_Activated;
                _isShowDialog = false;
                EmulationCtrl.SendMessageEnabled(ZCanvasProperties.coreHandle);
                ZCanvasProperties.restartStopwatch("SendMessageEnabled");
            }
        }


        /// <summary>
        /// Canvas上のオブジェクトを保存する
        /// </summary>
        /// <returns>保存完了か</returns>
        public bool isSavePPG()
        {
            // 編集の有無によってダイアログを表示する
            if (canvasView.CanvasList != null && canvasView.CanvasList.Count > 0 && ZCanvasProperties.IsUpdate)
            {
                _isShowDialog = true;
                DialogResult result = MessageProperties.ShowQuestMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_OPEN), MessageBoxButtons.YesNoCancel, this);
                _isShowDialog = false;
                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                // Yes saves through a save dialog, and a cancelled dialog or failed save keeps
                // IsUpdate true and returns false. No discards the changes and returns true
                // without clearing IsUpdate.
                if (result == DialogResult.Yes)
                {
                    // ファイルを保存
                    ZCanvasProperties.IsUpdate = !SavePPG(canvasView, GetSaveFilePath(canvasView.Name));
                    if (ZCanvasProperties.IsUpdate)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 処理中Logoを表示する
        /// </summary>
        private void ShowProgress()
        {
            // Runs on its own thread. A new ProcessingForm replaces the field, and its modal loop
            // keeps it responsive while the UI thread works; callers close it through Invoke.
            loadingForm = new ProcessingForm();

            loadingForm.ShowDialog();
        }
        /// <summary>
        /// Ppg Fileを開く
        /// </summary>
        /// <param name="filePath">開くファイルのパス</param>
        public void OpenFile(string filePath)
        {
            string tmpWorkDir = "";
            Thread thrLoading = new Thread(ShowProgress);
            try
            {
                // ppgファイルの有無
                string targetOpenFilePath = null;
                if (System.IO.File.Exists(filePath))
                {
                    targetOpenFilePath = filePath;
                }
                else
                {
                    // A missing file throws with the path as the message, which the catch shows
                    // under the read error.
                    throw new Exception(filePath);
                }

                Cursor.Current = Cursors.WaitCursor;
                // ユーザの操作を止める
                _penListener.isPenReceive = false;
                // Pen input stops and the progress window starts before any extraction. The catch
                // undoes both; on success the progress window closes once the canvases are built.
                thrLoading.Start();
                while (loadingForm.Visible == false)
                {
                    Thread.Sleep(1000);
                }

                // 解凍用フォルダ
                // \Temp\{guid} folder
                tmpWorkDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

                // ファイルを解凍
                try
                {
                    // Extraction goes to a new GUID folder, with an image subfolder, under the
                    // temp path. A failed unzip deletes that folder and throws an exception with
                    // no message.
                    Directory.CreateDirectory(Path.Combine(tmpWorkDir, "image"));
                    Unzip(targetOpenFilePath, tmpWorkDir);
                }
                catch (Exception)
                {
                    try
                    {
                        Directory.Delete(tmpWorkDir, true);
                    }
                    catch
                    {
                    }
                    throw new Exception();
                }

                // 旧WorkDirを保持し、新WorkDirを初期化する

                string workDir = ZCanvasProperties.WORK_DIR;
                // GetWorkDirPath also sets ZCanvasProperties.WORK_DIR and WORKFORIMG_DIR, which is
                // why the previous value was read first. Example: D:\talks\deck.ppg maps to the
                // deck folder under the PPGWork root in the temp path.
                string unzipDir = GetWorkDirPath(System.IO.Path.GetFileNameWithoutExtension(targetOpenFilePath));
                // A leftover folder of the same name has its attributes reset and is deleted. If
                // the reset fails, the error text from SetDirAttributesNORMAL is thrown.
                if (Directory.Exists(unzipDir))
                {
                    string ret = "";
                    if (Functions.SetDirAttributesNORMAL(unzipDir, ref ret))
                    {
                        Directory.Delete(unzipDir, true);
                    }
                    else
                    {
                        throw new Exception(ret);
                    }
                }

                //  解凍してからキャンバスを作る
                Directory.Move(tmpWorkDir, unzipDir);

                // m_pInfo is replaced only when the archive has paperinfo.xml; otherwise the
                // previous document's paper info stays in use for com conversion.
                if (File.Exists(Path.Combine(unzipDir, "paperinfo.xml")))
                {
                    m_pInfo = paperInfoControl.readPaperInfo(Path.Combine(unzipDir, "paperinfo.xml"));
                }

                // ppg読み込み開始
                // ppgファイル名をキャンバスビューに
                UpdateCanvasControl(System.IO.Path.GetFileNameWithoutExtension(targetOpenFilePath), unzipDir);

                // Deletes the previous document's work folder once the new canvases exist, unless
                // it is the same folder, as when a file with the same name is reopened.
                if (workDir != null && !unzipDir.Equals(workDir))
                {
                    if (Directory.Exists(workDir))
                    {
                        string ret = "";
                        if (Functions.SetDirAttributesNORMAL(workDir, ref ret))
                        {
                            Directory.Delete(workDir, true);
                        }
                    }
                }

                // タイトル名変更
                Text = MessageProperties.GetMessage(MessageProperties.MSG_KEYSUB_OPENSTAGE) + " - " + FormToolTip.GetTopMessage(FormToolTip_prese.TT_PRESE_KEY_MAINWINTITLE) + " - " + System.IO.Path.GetFileName(targetOpenFilePath);

                // どのファイルあけても、ペンが妙なことにならないように
                canvasView.GetSelectedCanvas().clearMouseEvent();
                // A freshly opened document counts as unchanged. The toolbox then goes to edit
                // mode and the next selection replays presentation mode.
                ZCanvasProperties.IsUpdate = false;

                //メインスレッドからProcessingFormのcloseを呼ぶ
                Invoke(new MethodInvoker(delegate { loadingForm.Close(); }));

                // 編集モードにする
                toolBox.IsPreseMode = false;
                // toolBox変更からキャンバス状態作成して、最後にモードを復帰させる。
                toolBox.setDefaultButtonSelect();

                // PPGOpen後はプレゼンモードで起動処理を行う
                _isPreseMode = true;


            }
            catch (Exception ex)
            {
                try
                {
                    if (!string.IsNullOrEmpty(tmpWorkDir) && Directory.Exists(tmpWorkDir))
                    {
                        Directory.Delete(tmpWorkDir, true);
                    }
                }
                catch
                {
                }
                //processingFormのcloseはメインスレッドで行う
                Invoke(new MethodInvoker(delegate { loadingForm.Close(); }));

                // ユーザの操作を可能に
                _penListener.isPenReceive = true;
                // The flag is held while the error box is open so remote requests are refused.
                // _openFilePath is cleared so that a failed startup path is not retried.
                _isShowDialog = true;
                MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_PPGFILE_READ) + Environment.NewLine + ex.Message);


                _openFilePath = null;

                _isShowDialog = false;
            }
        }
        /// <summary>
        /// PPGファイルを読み込む
        /// </summary>
        private void OpenFile()
        {
            try
            {
                // おかしなReceiveが混ざらないように
                fileSystemWatcher1.EnableRaisingEvents = false;


                // 新しいPpgファイルのパスを取得
                string targetOpenFilePath = GetOpenFilePath();
                ZCanvasProperties.restartStopwatch("GetOpenFilePath");
                // An empty path means the dialog was cancelled; the finally still rescans the
                // watch folder.
                if (targetOpenFilePath == "")
                    return;

                OpenFile(targetOpenFilePath);
            }
            catch (Exception)
            {
                MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_PPGFILE_READ));
            }
            finally
            {
                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
            }
        }
        /// <summary>
        /// ツールボックスに表示しているキャンバスのページ送りボタンを更新する
        /// </summary>
        private void UpdateToolBoxPageButton()
        {
            // Next is disabled on the last page and Prev on the first; with no pages, both are
            // disabled.
            toolBox.NextPageButton.BtnEnabled = !IsSelectedCanvasLastPage(canvasView);
            toolBox.PrevPageButton.BtnEnabled = !IsSelectedCanvasFastPage(canvasView);
        }

        /// <summary>
        /// 開いたPPGファイルの中にあるPNGを表示させる
        /// </summary>
        /// <param name="canvasName">キャンバスの名前</param>
        /// <param name="workdir">作業ディレクトリの名前</param>
        private void UpdateCanvasControl(string canvasName, string workdir)
        {
            // pngファイルを取得
            string[] files = Directory.GetFiles(workdir, "*.png");

            // Pages are ordered by PageAddressComparer on the file name without extension, so each
            // PNG's name is its page address.
            SortedList<string, string> targetFilePaths = new SortedList<string, string>(new PageAddressComparer());

            foreach (string filePath in files)
            {
                targetFilePaths.Add(System.IO.Path.GetFileNameWithoutExtension(filePath), filePath);
            }

            // An archive without PNGs leaves the current view untouched.
            if (files.Length == 0) return;

            canvasView.Clear();
            // Resets the new-page name pool; the names that are loaded get marked as used below.
            ZCanvasProperties.newPagesInit();

            canvasView.Name = canvasName;

            // Shows the form first so that the client size used for zoom is measured on the view
            // as it is shown.
            setBounds();

            Size clientSize = this.getCanvasViewClientSize();

            foreach (KeyValuePair<string, string> KeyValue in targetFilePaths)
            {
                // canvasのpage名を取得
                string pageName = System.IO.Path.GetFileNameWithoutExtension(KeyValue.Value);

                // 読み込み
                string[] binFiles = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(KeyValue.Value), pageName + ".bin");
                // A page's drawn data comes from <page>.bin next to its PNG; a page without one
                // starts empty.
                if (binFiles.Length != 0)
                {
                    byte[] buffer = System.IO.File.ReadAllBytes(binFiles[0]);

                    // キャンバスリスト(Viewの中身)に追加する
                    canvasView.CanvasList.Add(KeyValue.Value, buffer);
                }
                else
                {
                    canvasView.CanvasList.Add(KeyValue.Value);
                }

                // The canvas just added is the last one in the list.
                ZCanvas targetCanvas = canvasView.CanvasList[canvasView.CanvasList.Count - 1];
                Bitmap img = new Bitmap(targetCanvas.OrgImagePath);
                try
                {
                    // The base image size and fit zoom come from the PNG and are stored through
                    // saveZoomFile. If that fails, the exception aborts the whole open in
                    // OpenFile's catch.
                    float zoom = canvasView.getImageZoom(img.Size, clientSize);
                    targetCanvas.setBaseImgSize(img.Size, zoom);

                    if (!targetCanvas.saveZoomFile())
                    {
                        throw new Exception();
                    }
                }
                finally
                {
                    if (img != null) img.Dispose();
                }

                // 使用したページは使ってるよ(True)に変更する。
                if (ZCanvasProperties.newPages.ContainsKey(pageName))
                {
                    // Loaded names are marked as used in the new-page or doc-camera pool, so
                    // adding pages later does not reuse them.
                    ZCanvasProperties.newPages[pageName] = true;
                }
                else if (ZCanvasProperties.docCameraPages.ContainsKey(pageName))
                {
                    ZCanvasProperties.docCameraPages[pageName] = true;
                }
            }

            // ズーム率切り替え
            canvasView.Zoom = 1f;

            // ページ目の切り替え 引数は表示するページ番号
            canvasView.SetSelectedCanvas(0);
        }

        /// <summary>
        /// Only windowed mode (Mainformtype 1) reports a size: the view size minus one scroll bar
        /// in each direction. Every other layout returns (0, 0).
        /// </summary>
        private Size getCanvasViewClientSize()
        {

            Size rect = new Size(0, 0);
            if (_adapterInfo != null && _adapterInfo.Mainformtype == 1)
            {
                // Example: a 992×773 view with 17-pixel scroll bars gives 975×756.
                rect.Width = canvasView.Size.Width - SystemInformation.VerticalScrollBarWidth;
                rect.Height = canvasView.Size.Height - SystemInformation.HorizontalScrollBarHeight;
            }

            return rect;
        }

        private void toolBox_SetBtnNewPageEnabled(object sender, EventArgs e)
        {
            // Enabled while fewer than MAX_NEW_PAGECOUNT added pages exist and at least one page
            // is open.
            bool newPageEnabled = GetNewPageCount(canvasView.CanvasList) >= MAX_NEW_PAGECOUNT ? false : true;

            if (canvasView.CanvasList == null || canvasView.CanvasList.Count == 0)
            {
                newPageEnabled = false;
            }
            toolBox.setBtnNewPageEnabled(newPageEnabled);

        }

        #region SnippetsStatic
        /// <summary>
        /// 追加済みの新規ページ数を求める。
        /// </summary>
        /// <param name="canvasList">キャンバスリスト</param>
        /// <returns>追加済みの新規ページ数</returns>
        private static int GetNewPageCount(CanvasList canvasList)
        {
            int res = 0;

            foreach (ZCanvas zCanvas in canvasList)
            {
                // Counts only pages whose name ZCanvasProperties.isNewPage accepts; pages with
                // other names do not count toward the limit.
                if (ZCanvasProperties.isNewPage(zCanvas.PageName))
                {
                    res++;
                }
            }
            return res;
        }

        /// <summary>
        /// キャンバスビュー上の選択キャンバスは最上ページか。
        /// </summary>
        /// <param name="canvasView"></param>
        /// <returns></returns>
        private static bool IsSelectedCanvasFastPage(CanvasView canvasView)
        {
            // 選択キャンバスビューのindexがゼロＯＲそもそも存在しない
            if (canvasView.CanvasList == null || canvasView.CanvasList.Count == 0
                || canvasView.SelectedCanvasIndex == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mirror of IsSelectedCanvasFastPage for the last index; an empty list counts as both
        /// first and last.
        /// </summary>
        private static bool IsSelectedCanvasLastPage(CanvasView canvasView)
        {
            // 選択キャンバスビューのindexが最終番目
            if (canvasView.CanvasList == null || canvasView.CanvasList.Count == 0
                || (canvasView.SelectedCanvasIndex == canvasView.CanvasList.Count - 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// ppgファイルの保存場所を取得
        /// </summary>
        /// <returns>ファイルのパス</returns>
        private string GetSaveFilePath(string dirName)
        {
            // Returns an empty string when the dialog is cancelled; callers pass it on to SavePPG,
            // which returns false for it.
            string filePath = string.Empty;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = _ppgDir;
            sfd.DefaultExt = "ppg";
            // Default name is dirName plus an HHmmssfff time, for example "deck_134501123".
            sfd.FileName = dirName + "_" + DateTime.Now.ToString("HHmmssfff");
            sfd.Filter = "ppg file (*.ppg)|*.ppg";
            _isShowDialog = true;
            if (sfd.ShowDialog(this) == DialogResult.OK)
            {
                filePath = sfd.FileName;
                if (!String.IsNullOrEmpty(filePath))
                {
                    _ppgDir = System.IO.Path.GetDirectoryName(filePath);
                }
            }
            _isShowDialog = false;
            return filePath;
        }

        /// <summary>
        /// Error内容の表示
        /// </summary>
        /// <param name="errMsg">Errorの文字列</param>
        private void showErrMsgSaved(string errMsg)
        {
            // ペン操作を可能に戻す
            _penListener.isPenReceive = true;

            MessageProperties.ShowErrorMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_SAVE) + Environment.NewLine + errMsg);
        }

        /// <summary>
        /// PPGファイルの保存
        /// </summary>
        /// <param name="canvasView">キャンバスビュー</param>
        /// <param name="savaFilePath">保存ファイルのパス</param>
        /// <returns>成功失敗</returns>
        private bool SavePPG(CanvasView canvasView, string savaFilePath)
        {
            // processing処理中画像 表示用スレッドを設定
            Thread thrLoading = new Thread(ShowProgress);
            try
            {
                // An empty path stands for the cancelled dialog: nothing is written and false is
                // returned, though the finally still runs.
                if (savaFilePath == "")
                {
                    return false;
                }

                // ユーザの操作を止める
                _penListener.isPenReceive = false;

                // ProcessingForm OpenLoading Processing
                thrLoading.Start();
                while (loadingForm.Visible == false)
                {
                    Thread.Sleep(1000);
                }

                Cursor.Current = Cursors.WaitCursor;

                // Everything is saved from the current work folder, so WORK_DIR must be the folder
                // of the open document.
                string WorkDir = ZCanvasProperties.WORK_DIR;

                try
                {
                    // .ppgファイルを作成
                    FileInfo fileInfo = new FileInfo(savaFilePath);
                    FileInfo tFileInfo;

                    // データの保存
                    foreach (ZCanvas zCanvas in canvasView.CanvasList)
                    {
                        // Each page that has a source image writes its drawn data to <page>.bin in
                        // the work folder before the folder is zipped.
                        if (zCanvas.OrgImagePath != null)
                        {
                            tFileInfo = new FileInfo(WorkDir + @"\" + zCanvas.PageName + ".bin");
                            zCanvas.SavePageData(tFileInfo.FullName);
                        }
                    }

                    // 指定ディレクトリにppgを生成
                    Zip(fileInfo.FullName, WorkDir);
                }
                catch (Exception e)
                {
                    // Rethrows with the message only; the outer catch shows it unless this is the
                    // backup save.
                    throw new Exception(e.Message);
                }


                // タイトル名変更（自動バックアップの保存では変えない）
                if (!Path.GetFileName(savaFilePath).Equals(PPGBackUpName))
                {
                    Text = MessageProperties.GetMessage(MessageProperties.MSG_KEYSUB_OPENSTAGE) + " - " + FormToolTip.GetTopMessage(FormToolTip_prese.TT_PRESE_KEY_MAINWINTITLE) + " - " + System.IO.Path.GetFileName(savaFilePath);
                }
                // どのファイルあけても、ペンが妙なことにならないように
                this.canvasView.GetSelectedCanvas().clearMouseEvent();
                return true;
            }
            catch (Exception ex)
            {
                // Failures of the automatic backup stay silent and show only in the false return.
                if (!Path.GetFileName(savaFilePath).Equals(PPGBackUpName))
                {
                    showErrMsgSaved(ex.Message);
                }
                return false;
            }
            finally
            {
                //processingFormのcloseはメインスレッドで行う
                Invoke(new MethodInvoker(delegate { loadingForm.Close(); }));
                // ユーザの操作を可能に
                _penListener.isPenReceive = true;

            } // try - finally
        }

        /// <summary>
        /// 開く.ppgファイルを取得する
        /// </summary>
        /// <returns>ファイルのパス</returns>
        public string GetOpenFilePath()
        {
            try
            {
                string filePath = string.Empty;
                // An empty string means cancel. _isShowDialog is raised for the dialog's lifetime,
                // and _ppgDir follows the chosen file's folder.
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.InitialDirectory = _ppgDir;
                ofd.Filter = _fileFilter;
                ofd.RestoreDirectory = true;

                _isShowDialog = true;
                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    filePath = ofd.FileName;
                    _ppgDir = System.IO.Path.GetDirectoryName(filePath);
                }

                return filePath;
            }
            finally
            {
                _isShowDialog = false;
            }
        }

        /// <summary>
        /// .ppgファイルを解凍する
        /// </summary>
        /// <param name="filePath">解凍するファイルのパス</param>
        /// <param name="workDir">保存先</param>
        private static void Unzip(string filePath, string workDir)
        {
            using (ZipFile unzip = new ZipFile(filePath))
            {
                unzip.ExtractAll(workDir + @"\");
            }
        }

        /// <summary>
        /// .ppgファイルを圧縮する
        /// </summary>
        /// <param name="filePath">保存ファイル名</param>
        /// <param name="workDir">圧縮するディレクトリのパス</param>
        private static void Zip(string filePath, string workDir)
        {
            using (ZipFile zip = new ZipFile(filePath, 4, FileMode.Create))
            {
                // Packs only the files directly inside the work folder, each under its bare file
                // name; subfolders such as image are not included.
                string[] files = System.IO.Directory.GetFiles(workDir);
                foreach (string file in files)
                {
                    zip.Add(file, (new FileInfo(file)).Name);
                }
            }
        }

        /// <summary>
        /// 一時保存用フォルダのパスを設定し、返す
        /// </summary>
        /// <param name="folderName">ファイル名</param>
        /// <returns>ファイルパス</returns>
        private static string GetWorkDirPath(string folderName)
        {
            // 一時フォルダ配下の作業用フォルダ直下に作る
            string rootWorkDir = Path.Combine(Path.GetTempPath(), PRESENTATION_TOP_WORKDIR);
            // Creates the shared PPGWork root under the temp folder when it is missing.
            if (!Directory.Exists(rootWorkDir))
            {
                Directory.CreateDirectory(rootWorkDir);
            }

            // Side effect: the document's folder and its image subfolder become the global
            // WORK_DIR and WORKFORIMG_DIR.
            ZCanvasProperties.WORK_DIR = Path.Combine(rootWorkDir, folderName);
            ZCanvasProperties.WORKFORIMG_DIR = Path.Combine(ZCanvasProperties.WORK_DIR, "image");

            return ZCanvasProperties.WORK_DIR;
        }

        /// <summary>
        /// 作業領域の作成
        /// </summary>
        /// <param name="workDir">作業ファイルのパス</param>
        private static void CreateWorkDir(string workDir)
        {
            // Recreates the folder empty. WORKFORIMG_DIR must already point inside it, as
            // GetWorkDirPath arranges, or the image folder is created somewhere else.
            if (Directory.Exists(workDir))
            {
                Directory.Delete(workDir, true);
            }
            Directory.CreateDirectory(workDir);
            Directory.CreateDirectory(ZCanvasProperties.WORKFORIMG_DIR);
        }
        /// <summary>
        /// SizeChangedイベントの動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPreseForm_SizeChanged(object sender, EventArgs e)
        {
            Size canvasClientSize = getCanvasViewClientSize();
            float baseZoom;

            // Negative sizes occur when the view is smaller than its scroll bars; nothing is laid
            // out again in that case.
            if (canvasClientSize.Width < 0 || canvasClientSize.Height < 0)
            {
                return;
            }

            foreach (ZCanvas zCanvas in canvasView.CanvasList)
            {
                // 全キャンバスの再配置
                baseZoom = canvasView.getImageZoom(zCanvas.BaseImgSize, canvasClientSize);
                zCanvas.setBaseImgSize(zCanvas.BaseImgSize, baseZoom);


                // Cached bitmaps and background files are dropped, and Zoom is assigned to itself
                // so each canvas rebuilds at the new base zoom.
                zCanvas.ReleaseBitmap();
                zCanvas.DeleteBackgroundImageFile();
                zCanvas.Zoom = zCanvas.Zoom;
            }

            // 選択キャンバスの背景取得と中央配置
            if (canvasView.GetSelectedCanvas() != null)
            {
                // ズーム設定で、内容が再取得される
                canvasView.GetSelectedCanvas().BackgroundBitmap = canvasView.GetSelectedCanvas().BackgroundBitmap;
                // The selected canvas is centred, and SelectedCanvasIndex is assigned to itself so
                // the view applies its selection again before repainting.
                canvasView.SetSelectedCanvasPositionCenter();
                canvasView.SelectedCanvasIndex = canvasView.SelectedCanvasIndex;
                canvasView.GetSelectedCanvas().Refresh();
            }

        }

        /// <summary>
        /// 終了前チェック
        /// </summary>
        /// <returns>チェック結果</returns>
        private bool DataSaved()
        {
            try
            {
                // When closing is allowed, watching stays off; only a cancelled prompt resumes it
                // through the rescan.
                _isShowDialog = true;
                fileSystemWatcher1.EnableRaisingEvents = false;

                // 保存するか
                if (AllowCloseForm(canvasView))
                {
                    return true;
                }

                // 書画スキャン時のレイアウト影響で追加
                if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                {
                    DocCameraImage_Load(fileSystemWatcher1.Path);
                }
                return false;
            }
            finally
            {
                _isShowDialog = false;
            } // try - finally
        }

        /// <summary>
        /// キャンバス更新状態でダイアログ表示
        /// </summary>
        /// <param name="canvasView">キャンバスを管理しているView</param>
        /// <returns>閉じてよければtrue</returns>
        private bool AllowCloseForm(CanvasView canvasView)
        {
            // With no pages or no changes there is nothing to save. Yes saves through a dialog and
            // No discards, and both clear IsUpdate; Cancel or a failed save returns false and
            // keeps it.
            if (canvasView.CanvasList != null && canvasView.CanvasList.Count > 0 && ZCanvasProperties.IsUpdate)
            {
                _isShowDialog = true;
                DialogResult result = MessageProperties.ShowQuestMessage(IntPtr.Zero, MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_SAVEPPGBEFORECLOSE), MessageBoxButtons.YesNoCancel, this);
                _isShowDialog = false;
                if (result == DialogResult.Cancel)
                {
                    return false;
                }

                if (result == DialogResult.Yes)
                {
                    // ファイルを保存
                    if (!SavePPG(canvasView, GetSaveFilePath(canvasView.Name)))
                    {
                        return false;
                    }
                }

                ZCanvasProperties.IsUpdate = false;
            }
            return true;
        }

        /// <summary>
        /// 終了処理を行います
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPreseForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Deletes the current work folder after resetting its attributes. Errors are
                // ignored, since the application exits in finally regardless.
                if (Directory.Exists(ZCanvasProperties.WORK_DIR))
                {
                    string ret = "";
                    if (Functions.SetDirAttributesNORMAL(ZCanvasProperties.WORK_DIR, ref ret))
                    {
                        Directory.Delete(ZCanvasProperties.WORK_DIR, true);
                    }
                }

                Opacity = 0;
                setHide();
            }
            catch
            {
            }
            finally // try - finally
            {
                ZCanvasProperties.Dispose();

                Application.Exit();
            } // try - finally

        }

        /// <summary>
        /// FormClosingイベント時の動作。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainPreseForm_FormClosing(object sender, FormClosingEventArgs e)
        {

            // A close from the owner is always refused and only remembered in _isFormOwnerClosing.
            // Closes for reasons other than this and UserClosing go ahead without the save prompt.
            if (e.CloseReason == CloseReason.FormOwnerClosing)
            {
                _isFormOwnerClosing = true;
                e.Cancel = true;
            }
            else if (e.CloseReason == CloseReason.UserClosing)
            {
                try
                {
                    _isShowDialog = true;
                    fileSystemWatcher1.EnableRaisingEvents = false;

                    // 保存するか
                    if (!AllowCloseForm(canvasView))
                    {
                        // When the user declines, the caller's window is restored if iconified,
                        // otherwise the toolbox is activated; the watch folder is rescanned before
                        // the close is cancelled.
                        if (_isIconified)
                        {
                            EmulationCtrl.SendMessageRestore(ZCanvasProperties.coreHandle);
                        }
                        else
                        {
                            toolBox.Activate();
                        }

                        // 書画スキャン時のレイアウトの影響で追加
                        if (!string.IsNullOrEmpty(fileSystemWatcher1.Path))
                        {
                            DocCameraImage_Load(fileSystemWatcher1.Path);
                        }

                        e.Cancel = true;

                        return;
                    }

                    # region Save Form using appSettings.xml
                    // Writes back the form bounds, the open folder, the toolbox locations and the
                    // layout type. In windowed mode with no pages, the configured bounds are kept
                    // instead of the current ones.
                    if (_adapterInfo != null)
                    {
                        // 最後のフォーム位置、ファイルの場所を保存する
                        _adapterInfo.readXML();
                        Rectangle _formLocation = this.Bounds;
                        if (_adapterInfo.Mainformtype == 1)
                        {
                            // ウィンドウサイズを取る場合
                            if (canvasView.CanvasList == null || canvasView.CanvasList.Count == 0)
                            {
                                // キャンバスが無い場合は、設定値のまま
                                _formLocation = _adapterInfo.Mainformbounds;
                            }
                        }


                        // Falls back to the configured layout type when there is no toolbox.
                        FormType.ControlType targetCtr = toolBox == null ?
                            _adapterInfo.BtnFtypeChange : toolBox.getCurrentControlType(_adapterInfo.BtnFtypeChange);

                        // ツールボックスの位置を保存
                        _adapterInfo.FormHLocation = toolBox.FormHLocation;
                        _adapterInfo.FormVLocation = toolBox.FormVLocation;

                        _adapterInfo.updateXML(_formLocation, _ppgDir, targetCtr);
                    }

                    // 作業フォルダの削除
                    try
                    {
                        if (!string.IsNullOrEmpty(ZCanvasProperties.WORK_DIR) && Directory.Exists(ZCanvasProperties.WORK_DIR))
                        {
                            string ret = "";
                            if (Functions.SetDirAttributesNORMAL(ZCanvasProperties.WORK_DIR, ref ret))
                            {
                                Directory.Delete(ZCanvasProperties.WORK_DIR, true);
                            }
                        }
                    }
                    catch
                    {
                    }
                    # endregion

                    // Closes every per-pen hover cursor window.
                    foreach (HoverCursor hoverCursor in _hoverCursors.Values)
                    {
                        hoverCursor.Close();
                    }

                    // フォームを閉じる
                    if (_isFormOwnerClosing)
                    {
                        // Sends the close message only when an earlier owner close was refused;
                        // the finally resets the flag for the next close.
                        EmulationCtrl.SendMessageClose(ZCanvasProperties.coreHandle);
                    }
                    e.Cancel = false;
                }
                catch (Exception ex)
                {
                    MessageProperties.writeLog(MessageProperties.LOG_NAME_PRESE, "FormClosing : " + ex.Message);
                }
                finally
                {
                    _isFormOwnerClosing = false;
                    _isShowDialog = false;
                }
            }
        }

        /// <summary>
        /// ファイルが追加された際に発生する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fileSystemWatcher1_Created(object sender, System.IO.FileSystemEventArgs e)
        {
            // 拡張子が .jpg（大文字小文字を問わない）のファイルだけを取り込む
            if (Regex.IsMatch(e.FullPath, @"(\.JPG)$", RegexOptions.IgnoreCase))
            {
                // SynchronizingObject is this form, so the import runs on the UI thread. The
                // pattern accepts names ending in .jpg in any letter case, but not .jpeg.
                createDocCameraImage(e.FullPath);
            }
        }

        /// <summary>
        /// 書画カメラ機能によるローカルファイルアクセス
        /// </summary>
        /// <param name="jpegPath"></param>
        private void createDocCameraImage(String jpegPath)
        {
            try
            {
                // When getDocCameraPageAddr gives no address, the JPG stays in the folder and
                // nothing is imported.
                string strTargetPageAddr = ZCanvasProperties.getDocCameraPageAddr();
                if (string.IsNullOrEmpty(strTargetPageAddr))
                {

                    return;
                }

                // ファイルがオープン出来るまで待つ
                for (int i = 0; i < _adapterInfo.OpenInterval; i++)
                {
                    // Tries once a second, up to OpenInterval times, to open the file exclusively.
                    // The loop stops at the first success, and the import goes on even if every
                    // attempt failed; with OpenInterval 0 it does not wait at all.
                    try
                    {
                        Thread.Sleep(1000);
                        using (System.IO.FileStream fsJpegPath = System.IO.File.Open(jpegPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None))
                        {
                            break;
                        }
                    }
                    catch
                    {
                    }
                }


                // Names that begin with TITLE, in any letter case, are deleted and never imported.
                if (Path.GetFileName(jpegPath).IndexOf("TITLE", 0, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // 原稿台を閉じると、黒画像とTITLEメッセージが作成されるので削除
                    try
                    {
                        File.Delete(jpegPath);
                    }
                    catch (Exception)
                    {
                    }
                    return;
                }

                // ファイル名に付加する時刻
                string strNowTime = "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");

                // Jpegから別のフォーマットに生成する
                String pngPath = Path.Combine(_watcherOutputDir, Path.GetFileNameWithoutExtension(jpegPath) + strNowTime + ".png");

                // jpegの画像を取り込めるか？
                ImageControl imagecontrol = new ImageControl();

                // The PNG goes to the Output folder under the JPG's name plus an underscore and a
                // yyyyMMddHHmmss time. CheckImage must succeed, or the import stops with the image
                // error.
                if (!imagecontrol.CheckImage(jpegPath, pngPath))
                {
                    throw new Exception(MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_IMAGECONTROL) + Environment.NewLine + jpegPath);
                }

                string workDir;

                // With no document open, a ScanImage work folder is created (replacing any
                // previous one) and the view takes that name. Otherwise the scan joins the open
                // document at the selected canvas's zoom.
                if (string.IsNullOrEmpty(ZCanvasProperties.WORK_DIR))
                {
                    // ファイルを開いていない場合
                    // ScanImageWork作成
                    workDir = GetWorkDirPath("ScanImage");

                    CreateWorkDir(workDir);

                    // Scan画像名を格納
                    canvasView.Name = "ScanImage";

                    createDocCameraPage(workDir, pngPath, canvasView.Zoom, strTargetPageAddr);

                    Text = MessageProperties.GetMessage(MessageProperties.MSG_KEYSUB_OPENSTAGE) + " - " + FormToolTip.GetTopMessage(FormToolTip_prese.TT_PRESE_KEY_MAINWINTITLE) + " - " + canvasView.Name;

                }
                else
                {
                    // ファイルを開いている場合
                    createDocCameraPage(ZCanvasProperties.WORK_DIR, pngPath, canvasView.GetSelectedCanvas().Zoom, strTargetPageAddr);
                }

                // The JPG moves to Backup under the same timestamped name, replacing any earlier
                // file of that name, so later rescans of the watch folder skip it; the
                // intermediate PNG is then deleted. Failures here are ignored, since the page has
                // already been added.
                try
                {
                    // バックアップ処理
                    string strBackupPath = Path.Combine(_watcherBackUpDir, Path.GetFileNameWithoutExtension(jpegPath) + strNowTime + Path.GetExtension(jpegPath));
                    if (File.Exists(strBackupPath))
                    {
                        File.Delete(strBackupPath);
                    }
                    File.Move(jpegPath, strBackupPath);
                    // pngファイルの削除処理
                    File.Delete(pngPath);
                }
                catch (Exception)
                {
                }

                // ツールボックスが非表示ならば、編集開始する
                if (!this.Visible || this.WindowState == FormWindowState.Minimized || toolBox.IsPreseMode == false)
                {
                    // Edit mode buttons are selected when the form is hidden, minimized or not in
                    // presentation mode.
                    toolBox.setDefaultButtonSelect();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown with the caller's window handle as owner.
                MessageProperties.ShowErrorMessage(ZCanvasProperties.coreHandle, MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DOCCAMERAPAGE) + Environment.NewLine + ex.Message);
            }
        }

        private void DocCameraImage_Load(string directoryPath)
        {
            try
            {

                //格納されているファイルを抽出
                // Mono は検索パターンの大文字小文字を区別するため、すべて取得して下の正規表現で絞る
                List<string> filePaths = new List<string>(Directory.GetFiles(directoryPath, "*"));

                // An empty folder just resumes watching.
                if (filePaths == null || filePaths.Count == 0)
                {
                    fileSystemWatcher1.EnableRaisingEvents = true;
                    return;
                }


                //ファイル名順にソート
                filePaths.Sort();

                // Files are imported in sorted path order, so scans that arrived while watching
                // was off keep their name order.
                foreach (String jpegPath in filePaths)
                {
                    if (!Regex.IsMatch(jpegPath, @"(\.JPG)$", RegexOptions.IgnoreCase))
                    {
                        continue;
                    }

                    // 書画カメラ生成処理    
                    createDocCameraImage(jpegPath);
                }
                // Watching resumes only after a successful scan; an exception leaves
                // EnableRaisingEvents as the caller set it.
                fileSystemWatcher1.EnableRaisingEvents = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 一時的に最前面にした後、最前面から外す処理
        /// </summary>
        private void SetTopWindowTemp()
        {
            // Raising to the top and then marking the window not-topmost puts the form above other
            // normal windows without making it stay on top.
            SetWindowPositionTop(Handle);
            // HWND_NOTOPMOST -2
            SetWindowPositionNoTopMost(Handle);
            //FormがShowされてもTopMostにしない仕様なのでTopMostにする。
            toolBox.TopMost = true;
        }

        private void SetWindowPositionTop(IntPtr handle)
        {
            // HWND_TOP 0
            SetWindowPosition(handle, 0);
        }

        private void SetWindowPositionNoTopMost(IntPtr handle)
        {
            // HWND_NOTOPMOST -2
            SetWindowPosition(handle, -2);
        }

        /// <summary>
        /// With these flags only the z-order changes: size and position are kept and the window is
        /// shown without being activated.
        /// </summary>
        private void SetWindowPosition(IntPtr handle, int mode)
        {
            // SWP_NOSIZE   Retains the current size.
            // SWP_NOMOVE   Retains the current position.
            // SWP_NOACTIVATE Does not activate the window.
            // SWP_SHOWWINDOW	Displays the window
            // SWP_NOSENDCHANGING Does not send WM_WINDOWPOSCHANGING.
            SetWindowPos(handle, mode, 0, 0, 0, 0, (0x0002 | 0x0001 | 0x0010 | 0x0040 | 0x0400));
        }

        /// <summary>
        /// 指定したウィンドウを前面に移動させて、強制的にアクティブにします
        /// </summary>
        /// <param name="targetHandle">対象のハンドル</param>
        /// <returns></returns>
        private void SetWindowForceActive(IntPtr targetHandle)
        {
            // GetWindowThreadProcessId returns the id of the thread that created the window; the
            // process id output is not used.
            int dwProcessId;
            // 対象ウィンドウのスレッドID取得
            int id = GetWindowThreadProcessId(targetHandle, out dwProcessId);

            // 最前面ウィンドウのスレッドIDを取得する
            int foreThread = GetWindowThreadProcessId(GetForegroundWindow(), out dwProcessId);

            // SetForegroundWindow is tried first. BringWindowToTop then raises the window,
            // directly when both windows share a thread and otherwise while the two threads' input
            // is attached.
            SetForegroundWindow(targetHandle);

            // 指定したウィンドウを前面に持ってくる。
            if (id == foreThread)
            {
                // 同一スレッドの場合はアタッチせずに前面に持ってくる
                BringWindowToTop(targetHandle);
            }
            else
            {
                // スレッドにアタッチする
                AttachThreadInput(id, foreThread, true);

                try
                {
                    //   指定したウィンドウをアクティブにする
                    BringWindowToTop(targetHandle);
                }
                finally
                {
                    // スレッドのアタッチを解除する
                    AttachThreadInput(id, foreThread, false);
                }
            }
        }

        /// <summary>
        /// user32 functions behind the z-order and activation helpers above.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, out int ProcessId);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
        private static extern Boolean AttachThreadInput(int idAttach, Int32 idAttachTo, Boolean fAttach);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern Boolean SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "BringWindowToTop", SetLastError = true)]
        private static extern Boolean BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern Boolean SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 X, Int32 Y, Int32 cx, Int32 cy, uint uFlags);


        /// <summary>
        /// Delegate types that Invoke uses for DeletePage and the client-area hit test.
        /// </summary>
        private delegate void DeletePageDelegate();
        private delegate bool IsClientContainStateDelegate(Point point, Control ctrl);
        private delegate void penListenerDelegate(string penSerial, string page, int x, int y);
    }
}
