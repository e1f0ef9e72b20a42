/*
 * Looks up fixed screen text by key in a static table that is built once and only read.
 */
using System.Collections.Generic;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// 画面に表示する文言を扱うクラス。
    /// </summary>
    public static class FormToolTip
    {
        /// <summary>
        /// キーごとの文言です。
        /// </summary>
        private static readonly Dictionary<string, string> _messages = new Dictionary<string, string>
        {
            { "TT_PRESE_MAINWINTITLE", "プレゼンテーション" },
        };

        /// <summary>
        /// キーに対応する文言を取得します。
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>文言（未定義のキーはキーそのもの）</returns>
        public static string GetTopMessage(string key)
        {
            string message;
            // An unknown key comes back unchanged, so GetTopMessage("ABC") returns "ABC" instead
            // of failing. A null key makes TryGetValue throw ArgumentNullException.
            return _messages.TryGetValue(key, out message) ? message : key;
        }
    }
}
