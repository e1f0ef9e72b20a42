namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// プレゼン画面の文言キー。
    /// </summary>
    public static class FormToolTip_prese
    {
        /// <summary>
        /// メイン画面タイトルのキーです。
        /// </summary>
        public const string TT_PRESE_KEY_MAINWINTITLE = "TT_PRESE_MAINWINTITLE";
    }

    /// <summary>
    /// 表示ページの変更などを通知するデリゲート。
    /// </summary>
    public delegate void ChangedEventHandler();
}
