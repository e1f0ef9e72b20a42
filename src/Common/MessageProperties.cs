/*
 * Central store for user-facing message text and for the application log. Callers pass one of the
 * MSG_KEY constants to GetMessage to get display text, which ShowErrorMessage and ShowQuestMessage
 * show under the caption stored for MSG_KEYSUB_OPENSTAGE. writeLog appends time-stamped lines to a
 * file in a Log folder under CommonProperties.Dir_AppInfo and never lets a failure reach the
 * caller. All state is a static table filled once and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// メッセージとログを扱うクラス。
    /// </summary>
    public static class MessageProperties
    {
        /// <summary>
        /// プレゼンアプリケーションのログファイル名です。
        /// </summary>
        public const string LOG_NAME_PRESE = "OpenSTAGEAppPrese.log";

        /// <summary>
        /// Keys follow a prefix scheme: ERR_ for errors, INF_ for confirmations and log entries,
        /// and RC_ and SUB_ for short labels and captions. A key added here needs a matching entry
        /// in _messages, or GetMessage shows the key itself.
        /// </summary>
        public const string MSG_KEYERR_ASFILE_READ = "ERR_ASFILE_READ";
        public const string MSG_KEYERR_DIAGRAMPAGEMAX = "ERR_DIAGRAMPAGEMAX";
        public const string MSG_KEYERR_DIAGRAMSET = "ERR_DIAGRAMSET";
        public const string MSG_KEYERR_DIAGRAMSETZIP = "ERR_DIAGRAMSETZIP";
        public const string MSG_KEYERR_DOCCAMERAPAGE = "ERR_DOCCAMERAPAGE";
        public const string MSG_KEYERR_IMAGECONTROL = "ERR_IMAGECONTROL";
        public const string MSG_KEYERR_PADFILE_READ = "ERR_PADFILE_READ";
        public const string MSG_KEYERR_PPGFILE_READ = "ERR_PPGFILE_READ";
        public const string MSG_KEYERR_PRINT = "ERR_PRINT";
        public const string MSG_KEYERR_SAVE = "ERR_SAVE";
        public const string MSG_KEYERR_SETFILE_EXIST = "ERR_SETFILE_EXIST";
        public const string MSG_KEYERR_SETFILE_READ = "ERR_SETFILE_READ";
        public const string MSG_KEYERR_STARTUP = "ERR_STARTUP";
        public const string MSG_KEYINF_ALLCLEAR = "INF_ALLCLEAR";
        public const string MSG_KEYINF_DIAGRAMADDRSET = "INF_DIAGRAMADDRSET";
        public const string MSG_KEYINF_LOGAPPSTART = "INF_LOGAPPSTART";
        public const string MSG_KEYINF_OPEN = "INF_OPEN";
        public const string MSG_KEYINF_PAGECLEAR = "INF_PAGECLEAR";
        public const string MSG_KEYINF_PAGEDEL = "INF_PAGEDEL";
        public const string MSG_KEYINF_SAVEPPGBEFORECLOSE = "INF_SAVEPPGBEFORECLOSE";
        public const string MSG_KEYRC_RIGHTCLICK = "RC_RIGHTCLICK";
        public const string MSG_KEYSUB_OPENSTAGE = "SUB_OPENSTAGE";
        public const string MSG_KEYSUB_PRINTNAME = "SUB_PRINTNAME";

        /// <summary>
        /// キーごとのメッセージです。
        /// </summary>
        private static readonly Dictionary<string, string> _messages = new Dictionary<string, string>
        {
            { MSG_KEYERR_ASFILE_READ, "アプリケーション設定ファイルを読み込めませんでした。" },
            { MSG_KEYERR_DIAGRAMPAGEMAX, "図面アイコンセットはこれ以上登録できません。" },
            { MSG_KEYERR_DIAGRAMSET, "図面アイコンセットを登録できませんでした。" },
            { MSG_KEYERR_DIAGRAMSETZIP, "図面アイコンセットのZIPファイルが正しくありません。" },
            { MSG_KEYERR_DOCCAMERAPAGE, "書画カメラのページを作成できませんでした。" },
            { MSG_KEYERR_IMAGECONTROL, "画像を読み込めませんでした。" },
            { MSG_KEYERR_PADFILE_READ, "PADファイルを読み込めませんでした。" },
            { MSG_KEYERR_PPGFILE_READ, "PPGファイルを読み込めませんでした。" },
            { MSG_KEYERR_PRINT, "印刷できませんでした。" },
            { MSG_KEYERR_SAVE, "保存できませんでした。" },
            { MSG_KEYERR_SETFILE_EXIST, "動作定義ファイルがありません。" },
            { MSG_KEYERR_SETFILE_READ, "動作定義ファイルを読み込めませんでした。" },
            { MSG_KEYERR_STARTUP, "アプリケーションを起動できませんでした。" },
            { MSG_KEYINF_ALLCLEAR, "すべてのページの描画を消去しますか？" },
            { MSG_KEYINF_DIAGRAMADDRSET, "同じ名前の図面アイコンセットがあります。上書きしますか？" },
            { MSG_KEYINF_LOGAPPSTART, "アプリケーション起動" },
            { MSG_KEYINF_OPEN, "編集中の内容を保存しますか？" },
            { MSG_KEYINF_PAGECLEAR, "このページの描画を消去しますか？" },
            { MSG_KEYINF_PAGEDEL, "このページを削除しますか？" },
            { MSG_KEYINF_SAVEPPGBEFORECLOSE, "終了する前に編集中の内容を保存しますか？" },
            { MSG_KEYRC_RIGHTCLICK, "右クリック" },
            { MSG_KEYSUB_OPENSTAGE, "OpenSTAGE" },
            { MSG_KEYSUB_PRINTNAME, "OpenSTAGE Presentation" },
        };

        /// <summary>
        /// キーに対応するメッセージを取得します。
        /// </summary>
        /// <param name="key">メッセージキー</param>
        /// <returns>メッセージ（未定義のキーはキーそのもの）</returns>
        public static string GetMessage(string key)
        {
            string message;
            // A key missing from the table is returned as the message, so
            // GetMessage("ERR_UNKNOWN") shows "ERR_UNKNOWN" and a typo appears on screen instead
            // of throwing.
            return _messages.TryGetValue(key, out message) ? message : key;
        }

        /// <summary>
        /// ログファイルに1行追記します。
        /// </summary>
        /// <param name="logName">ログファイル名</param>
        /// <param name="text">内容</param>
        public static void writeLog(string logName, string text)
        {
            // Any failure, such as a locked file or an unusable Dir_AppInfo path, is swallowed by
            // the empty catch, so logging can be called from error handlers without raising a
            // second exception.
            try
            {
                string logDir = Path.Combine(CommonProperties.Dir_AppInfo, "Log");
                // CreateDirectory does nothing when the Log folder already exists. Calling it on
                // every write means a write still succeeds after the folder has been removed.
                Directory.CreateDirectory(logDir);
                // Each call opens the file, appends and closes it. The stamp is local time with a
                // three-digit millisecond part, followed by a space and the text, and the line
                // ends with Environment.NewLine, so one call adds one line unless text itself
                // holds line breaks.
                File.AppendAllText(Path.Combine(logDir, logName),
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + text + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }

        /// <summary>
        /// エラーメッセージを表示します。
        /// </summary>
        /// <param name="handle">親ウィンドウのハンドル</param>
        /// <param name="message">メッセージ</param>
        public static void ShowErrorMessage(IntPtr handle, string message)
        {
            // The box has only an OK button and an error icon. Its caption comes from the same
            // table, so changing the text for MSG_KEYSUB_OPENSTAGE changes every dialog title.
            MessageBox.Show(message, GetMessage(MSG_KEYSUB_OPENSTAGE), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// 確認メッセージを表示します。
        /// </summary>
        /// <param name="handle">親ウィンドウのハンドル</param>
        /// <param name="message">メッセージ</param>
        /// <param name="buttons">ボタン</param>
        /// <param name="owner">親ウィンドウ</param>
        /// <returns>押されたボタン</returns>
        public static DialogResult ShowQuestMessage(IntPtr handle, string message, MessageBoxButtons buttons, IWin32Window owner)
        {
            // Passing owner makes the box modal to that window. The returned DialogResult tells
            // the caller which of the given buttons was pressed, for example Yes, No or Cancel for
            // MessageBoxButtons.YesNoCancel.
            return MessageBox.Show(owner, message, GetMessage(MSG_KEYSUB_OPENSTAGE), buttons, MessageBoxIcon.Question);
        }
    }
}
