using System;

namespace iwb.MouseControl
{
    /// <summary>
    /// ペンコアへ通知を送るクラス。
    /// </summary>
    public static class EmulationCtrl
    {
        /// <summary>アプリケーションの起動を通知します。</summary>
        public static void SendMessageLoad()
        {
        }

        /// <summary>マウスエミュレーションの無効化を通知します。</summary>
        public static void SendMessageDisabled(IntPtr coreHandle)
        {
        }

        /// <summary>マウスエミュレーションの有効化を通知します。</summary>
        public static void SendMessageEnabled(IntPtr coreHandle)
        {
        }

        /// <summary>ペンコアの復帰を通知します。</summary>
        public static void SendMessageRestore(IntPtr coreHandle)
        {
        }

        /// <summary>アプリケーションの終了を通知します。</summary>
        public static void SendMessageClose(IntPtr coreHandle)
        {
        }
    }

    /// <summary>
    /// ペンカーソルの案内を表示するクラス。
    /// </summary>
    public class PenCursorGuide
    {
        private static PenCursorGuide _instance;

        /// <summary>唯一のインスタンスを取得します。</summary>
        public static PenCursorGuide GetInstance()
        {
            return _instance ?? (_instance = new PenCursorGuide());
        }

        /// <summary>案内の文言を設定します。</summary>
        public void Initialize(string text)
        {
        }
    }
}
