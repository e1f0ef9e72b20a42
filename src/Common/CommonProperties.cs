using System;
using System.IO;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// アプリケーション共通の定数とパスを保持するクラス。
    /// </summary>
    public static class CommonProperties
    {
        /// <summary>
        /// ペンコアへ返す実行結果（成功）。
        /// </summary>
        public const int REMOTING_RET_SUCCESS = 0;

        /// <summary>
        /// ペンコアへ返す実行結果（キャンセル）。
        /// </summary>
        public const int REMOTING_RET_CANCEL = 1;

        /// <summary>
        /// ペンコアへ返す実行結果（エラー）。
        /// </summary>
        public const int REMOTING_RET_ERROR = -1;

        /// <summary>
        /// アダプタ設定フォルダ名の接頭辞です。
        /// </summary>
        public const string ADAPTER_FLDKEY = "Adapter";

        /// <summary>
        /// ツールボックスの標準表示位置（画面中央からの上方向オフセット）です。
        /// </summary>
        public const int ADAPTER_APP_STANDARD_POS = 200;

        /// <summary>
        /// 画質。
        /// </summary>
        public static int quality = 90;

        /// <summary>
        /// 図形の最小サイズ。
        /// </summary>
        public static int minsize = 5;

        /// <summary>
        /// 制御点矩形の大きさ。
        /// </summary>
        public static int handlesize = 8;

        /// <summary>
        /// プログラムのあるフォルダです。
        /// </summary>
        public static string Dir_App
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// ユーザごとのアプリケーション情報フォルダです。
        /// </summary>
        public static string Dir_AppInfo
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OpenSTAGE"); }
        }

        /// <summary>
        /// 動作定義ファイル(*.xml)のフォルダです。
        /// </summary>
        public static string Dir_MouseCtrl
        {
            get { return Path.Combine(Dir_App, "MouseCtrl"); }
        }

        /// <summary>
        /// 基本PADファイルのパスです。
        /// </summary>
        public static string Path_BasePADFile
        {
            get { return Path.Combine(Path.Combine(Dir_App, "PAD"), "Base.pad"); }
        }

        /// <summary>
        /// デフォルトのツールボックス動作定義ファイルのパスです。
        /// </summary>
        public static string Path_DefaultTBXml
        {
            get { return Path.Combine(Path.Combine(Dir_App, "DefaultTB"), "DefaultToolBox.xml"); }
        }
    }
}
