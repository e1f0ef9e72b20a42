using System;
using System.Collections.Generic;

namespace iwb.MouseControl
{
    /// <summary>
    /// 動作定義ファイルを読み込むクラス。
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 操作範囲の定義。
        /// </summary>
        public class ActionArea
        {
            public string actionName;
            public Event[] m_Events;
        }

        /// <summary>
        /// 操作範囲で実行するイベント。
        /// </summary>
        public class Event
        {
            public string eventValue;
        }

        /// <summary>
        /// 読み込んだ動作定義ファイルの対象アプリケーション。
        /// </summary>
        public class TargetApplication
        {
            public ActionArea[] m_ActionAreas;
        }

        /// <summary>有効な動作定義です。</summary>
        public static TargetApplication ActiveOperateSettingFile;

        /// <summary>デフォルトの動作定義です。</summary>
        public static TargetApplication DefaultTargetApplication;

        /// <summary>
        /// 動作定義ファイルとPADファイルを読み込みます。
        /// </summary>
        /// <returns>0: 成功、-1: 動作定義ファイルが読めない、-2: PADファイルが読めない</returns>
        public static int OperateSettingFileLoad(string[] files, string padPath)
        {
            return -1;
        }

        /// <summary>
        /// デフォルトの動作定義ファイルを読み込みます。
        /// </summary>
        public static bool DefaultOperateSettingFileLoad(string path, List<string> docCameraSheet)
        {
            return false;
        }
    }
}
