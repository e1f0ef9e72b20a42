/*
 * Reads XML action definition files that map area names to lists of event values. It keeps two
 * shared results in static fields: the active definition merged from several files and the default
 * definition. Actions looks names up through TargetApplication.Find. OperateSettingFileLoad also
 * passes the PAD file path to PADFileInfo.Load and reports which step failed through its return
 * code.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace iwb.MouseControl
{
    /// <summary>
    /// 動作定義ファイルを読み込むクラス。
    /// 動作定義ファイルは操作範囲の名前ごとに実行するイベントを定義します
    /// （範囲の位置はPADファイルが定義します）。
    /// <code>
    /// &lt;OperateSetting&gt;
    ///   &lt;ActionArea name="NextPage"&gt;&lt;Event value="NextPage"/&gt;&lt;/ActionArea&gt;
    /// &lt;/OperateSetting&gt;
    /// </code>
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// 操作範囲の定義。
        /// </summary>
        public class ActionArea
        {
            /// <summary>操作範囲の名前です。</summary>
            public string actionName;

            /// <summary>操作範囲で実行するイベントです。</summary>
            public Event[] m_Events;
        }

        /// <summary>
        /// 操作範囲で実行するイベント。
        /// </summary>
        public class Event
        {
            /// <summary>
            /// イベントの値です。ツールボックスの機能名、"color_&lt;色名または#rrggbb&gt;"、"pen_width_&lt;太さ&gt;" のいずれかです。
            /// </summary>
            public string eventValue;
        }

        /// <summary>
        /// 読み込んだ動作定義ファイルの対象アプリケーション。
        /// </summary>
        public class TargetApplication
        {
            /// <summary>操作範囲の定義です。</summary>
            public ActionArea[] m_ActionAreas;

            /// <summary>
            /// 名前の操作範囲の定義を返します。無ければ null です。
            /// </summary>
            /// <param name="name">操作範囲の名前</param>
            /// <returns>操作範囲の定義</returns>
            public ActionArea Find(string name)
            {
                // A linear search that returns the first match, so when merged files define the
                // same name, the earlier file's area wins. m_ActionAreas must not be null.
                foreach (ActionArea area in m_ActionAreas)
                {
                    if (area.actionName == name)
                    {
                        return area;
                    }
                }
                return null;
            }
        }

        /// <summary>有効な動作定義です。</summary>
        public static TargetApplication ActiveOperateSettingFile;

        /// <summary>デフォルトの動作定義です。</summary>
        public static TargetApplication DefaultTargetApplication;

        /// <summary>
        /// 動作定義ファイルとPADファイルを読み込みます。
        /// </summary>
        /// <param name="files">動作定義ファイル（複数あれば定義を合わせます）</param>
        /// <param name="padPath">PADファイルのパス</param>
        /// <returns>0: 成功、-1: 動作定義ファイルが読めない、-2: PADファイルが読めない</returns>
        public static int OperateSettingFileLoad(string[] files, string padPath)
        {
            List<ActionArea> areas = new List<ActionArea>();
            try
            {
                foreach (string file in files)
                {
                    // Areas are appended in file order. Any failure, including a null files array,
                    // is caught below.
                    areas.AddRange(readSettingFile(file).m_ActionAreas);
                }
            }
            catch (Exception)
            {
                // Returning here leaves ActiveOperateSettingFile as it was, so a partly read set
                // of files is never installed.
                return -1;
            }
            // An empty files array still succeeds and installs a definition with no areas.
            ActiveOperateSettingFile = new TargetApplication { m_ActionAreas = areas.ToArray() };

            // The PAD result is checked after the new definition is installed, so a result of -2
            // still leaves the new definition active.
            return PADFileInfo.Load(padPath) ? 0 : -2;
        }

        /// <summary>
        /// デフォルトの動作定義ファイルを読み込みます。
        /// その操作範囲（PADファイルの DefaultUserArea）はすべてのページで有効なため、書画カメラシートのページでも有効です。
        /// </summary>
        /// <param name="path">デフォルトの動作定義ファイルのパス</param>
        /// <param name="docCameraSheet">書画カメラシートのページ</param>
        /// <returns>読み込めた場合 true</returns>
        public static bool DefaultOperateSettingFileLoad(string path, List<string> docCameraSheet)
        {
            try
            {
                DefaultTargetApplication = readSettingFile(path);
                return true;
            }
            catch (Exception)
            {
                // On failure DefaultTargetApplication keeps its previous value, which is still
                // null if no default file has loaded yet.
                return false;
            }
        }

        /// <summary>
        /// 動作定義ファイルを1つ読み込みます。読めない場合は例外になります。
        /// </summary>
        private static TargetApplication readSettingFile(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // The root must be named OperateSetting. Any other root throws FormatException with
            // the path as its message, which both callers turn into a load failure.
            if (doc.DocumentElement.Name != "OperateSetting")
            {
                throw new FormatException(path);
            }

            List<ActionArea> areas = new List<ActionArea>();
            // Only ActionArea elements directly under the root, and Event elements directly under
            // each area, are read; all other elements are ignored.
            foreach (XmlElement areaElement in doc.DocumentElement.SelectNodes("ActionArea"))
            {
                List<Event> events = new List<Event>();
                foreach (XmlElement eventElement in areaElement.SelectNodes("Event"))
                {
                    events.Add(new Event { eventValue = eventElement.GetAttribute("value") });
                }
                // A missing name or value attribute does not stop the load. An area with no Event
                // children gets an empty array, which Actions treats as having no events.
                areas.Add(new ActionArea { actionName = areaElement.GetAttribute("name"), m_Events = events.ToArray() });
            }
            return new TargetApplication { m_ActionAreas = areas.ToArray() };
        }
    }
}
