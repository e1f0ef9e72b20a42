/*
 * Holds static state that the whole canvas code shares: work folders, the unsaved-changes flag,
 * zoom steps and pen offsets, the current drawing state and pen, per-pen drawing settings, and two
 * pools of 20 page addresses. Each pool maps an address to an in-use flag. newPagesInit rebuilds
 * both pools, getDocCameraPageAddr finds a free camera address, and isNewPage tests membership in
 * the new-page pool. getPen creates pen settings lazily and gives each pen a default colour by the
 * order in which pens first appear. Dispose clears the settings and the current state, so that
 * order starts again from zero.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using iwb.OpenSTAGE.Common;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// キャンバス全体で共有する状態を保持するクラス。
    /// </summary>
    public static class ZCanvasProperties
    {
        /// <summary>
        /// 「新規ページ追加」で使うページアドレスの先頭3項目です。
        /// </summary>
        private const string NEWPAGE_ADDR_PREFIX = "9999.0.0.";

        /// <summary>
        /// 書画カメラページで使うページアドレスの先頭3項目です。
        /// </summary>
        private const string DOCCAMERA_ADDR_PREFIX = "9998.0.0.";

        /// <summary>
        /// 新規ページ、書画カメラページそれぞれのアドレス数です。
        /// </summary>
        private const int PAGE_ADDR_COUNT = 20;

        /// <summary>
        /// ペンごとの設定です。
        /// </summary>
        private static readonly Dictionary<string, PenProperties> _pens = new Dictionary<string, PenProperties>();

        /// <summary>
        /// 開いているPPGファイルの作業フォルダです。
        /// </summary>
        public static string WORK_DIR = null;

        /// <summary>
        /// 作業フォルダ内の画像フォルダです。
        /// </summary>
        public static string WORKFORIMG_DIR = null;

        /// <summary>
        /// 開いているPPGファイルに未保存の変更があるかを示します。
        /// </summary>
        public static bool IsUpdate = false;

        /// <summary>
        /// ペンコアのハンドルです。
        /// </summary>
        public static IntPtr coreHandle = IntPtr.Zero;

        /// <summary>
        /// 基準の拡大率です。
        /// </summary>
        public static float BaseZoom = 1f;

        /// <summary>
        /// ペン座標のオフセットXです。
        /// </summary>
        public static float offsetX = 0f;

        /// <summary>
        /// ペン座標のオフセットYです。
        /// </summary>
        public static float offsetY = 0f;

        /// <summary>
        /// 拡大・縮小の段階（昇順）です。
        /// </summary>
        public static readonly float[] zoomList = { 1f, 1.25f, 1.5f, 2f, 3f, 4f };

        /// <summary>
        /// ペンで触れたページへ表示を切替えるかを示します。
        /// </summary>
        public static bool isPageSynchro = true;

        /// <summary>
        /// 現在のペン描画ステートです。
        /// </summary>
        public static ZCanvasState CanvasState = null;

        /// <summary>
        /// 現在操作しているペンのシリアル番号です。
        /// </summary>
        public static string CurrentPen = null;

        /// <summary>
        /// 新規ページのアドレスと使用中かどうかです。
        /// </summary>
        public static Dictionary<string, bool> newPages = createPageAddrs(NEWPAGE_ADDR_PREFIX);

        /// <summary>
        /// 書画カメラページのアドレスと使用中かどうかです。
        /// </summary>
        public static Dictionary<string, bool> docCameraPages = createPageAddrs(DOCCAMERA_ADDR_PREFIX);

        /// <summary>
        /// プログラムに同梱するサンプルPPGファイルのパスです。
        /// </summary>
        public static string SAMPLEPPG_PATH
        {
            // Computed on every read, so it follows any later change to CommonProperties.Dir_App.
            get { return Path.Combine(Path.Combine(CommonProperties.Dir_App, "Sample"), "Sample.ppg"); }
        }

        /// <summary>
        /// 初回起動時にサンプルPPGファイルをコピーする先のパスです。
        /// </summary>
        public static string SAMPLEPPG_COPY_PATH
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "OpenSTAGE"), "Sample.ppg"); }
        }

        /// <summary>
        /// 図面アイコンセットを登録するフォルダです。
        /// </summary>
        public static string DIAGRAM_XML_DIR
        {
            // Also computed on every read, from CommonProperties.Dir_AppInfo.
            get { return Path.Combine(CommonProperties.Dir_AppInfo, "Diagram"); }
        }

        /// <summary>
        /// Builds a fresh map of PAGE_ADDR_COUNT addresses, numbered from 1 and all marked unused,
        /// added in ascending order. With NEWPAGE_ADDR_PREFIX the keys run "9999.0.0.1" to
        /// "9999.0.0.20".
        /// </summary>
        private static Dictionary<string, bool> createPageAddrs(string prefix)
        {
            Dictionary<string, bool> pages = new Dictionary<string, bool>();
            for (int i = 1; i <= PAGE_ADDR_COUNT; i++)
            {
                pages.Add(prefix + i, false);
            }
            return pages;
        }

        /// <summary>
        /// 新規ページと書画カメラページのアドレスをすべて未使用に戻します。
        /// </summary>
        public static void newPagesInit()
        {
            // Replaces the dictionaries instead of clearing them, so code that kept a reference to
            // an old dictionary still sees the old flags.
            newPages = createPageAddrs(NEWPAGE_ADDR_PREFIX);
            docCameraPages = createPageAddrs(DOCCAMERA_ADDR_PREFIX);
        }

        /// <summary>
        /// 新規ページのアドレスかどうかを返します。
        /// </summary>
        public static bool isNewPage(string pageName)
        {
            // Only membership is tested, so a new-page address counts whether or not it is marked
            // in use, and camera addresses give false.
            return newPages.ContainsKey(pageName);
        }

        /// <summary>
        /// 未使用の書画カメラページのアドレスを返します。すべて使用中なら null です。
        /// </summary>
        public static string getDocCameraPageAddr()
        {
            // Returns the first unused key in enumeration order but does not mark it. The caller
            // must set its flag to true, or the same address is handed out again.
            foreach (KeyValuePair<string, bool> page in docCameraPages)
            {
                if (!page.Value)
                {
                    return page.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// 共有WB用紙の生徒用ページかどうかを返します（3項目目が19以上）。
        /// </summary>
        public static bool isStudentPage(string page)
        {
            string[] addr = page.Split('.');
            int c;
            return addr.Length == 4 && int.TryParse(addr[2], out c) && c >= 19;
        }

        /// <summary>
        /// 現在操作しているペンを設定します。
        /// </summary>
        public static void setCurrentPen(string penSerial)
        {
            CurrentPen = penSerial;
            // Called only to register the pen now, so it takes its default colour index at this
            // point; the result is discarded.
            getPen(penSerial);
        }

        /// <summary>
        /// ペンの設定を取得します。初めてのペンには既定の設定を作ります。
        /// </summary>
        public static PenProperties getPen(string penSerial)
        {
            PenProperties pen;
            // A null serial is stored under the empty-string key, because Dictionary rejects null
            // keys, so all pens without a serial share one settings object.
            if (!_pens.TryGetValue(penSerial ?? "", out pen))
            {
                // The index is the count before adding: the first pen gets 0 (black) and the
                // seventh gets 6, which wraps back to black. Entries are removed only by Dispose.
                pen = new PenProperties(_pens.Count);
                _pens[penSerial ?? ""] = pen;
            }
            return pen;
        }

        /// <summary>
        /// 処理時間計測用（何も行わない）。
        /// </summary>
        public static void restartStopwatch(string strName)
        {
        }

        /// <summary>
        /// 共有している状態を破棄します。
        /// </summary>
        public static void Dispose()
        {
            CanvasState = null;
            // Clearing the pens resets the order count, so the next pen seen gets index 0 again.
            _pens.Clear();
        }
    }

    /// <summary>
    /// ペンごとの描画設定。
    /// </summary>
    public class PenProperties
    {
        /// <summary>
        /// ペンごとの既定の色です（ペンの登場順）。
        /// </summary>
        private static readonly Color[] DEFAULT_COLORS = { Color.Black, Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple };

        /// <summary>ペンの色</summary>
        public Color PenColor;
        /// <summary>マーカーの色</summary>
        public Color MarkerColor = Color.Yellow;
        /// <summary>図形の色</summary>
        public Color ShapeColor;
        /// <summary>ペンの太さ</summary>
        public float PenWidth = 3f;
        /// <summary>マーカーの太さ</summary>
        public float MarkerWidth = 20f;
        /// <summary>図形の線の太さ</summary>
        public float ShapeWidth = 3f;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="index">ペンの登場順</param>
        public PenProperties(int index)
        {
            // Example: index 7 gives 7 % 6 = 1, which is Red. Color is a value type, so ShapeColor
            // starts as a copy and later changes to PenColor leave it alone.
            PenColor = DEFAULT_COLORS[index % DEFAULT_COLORS.Length];
            ShapeColor = PenColor;
        }
    }
}
