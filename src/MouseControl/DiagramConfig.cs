/*
 * Loads diagram icon sets into DiagramSettings objects keyed by page address. Each set is a folder
 * named after that address, holding Diagram.xml and its images. GetDiagramSettings scans the
 * registered folder and uses DiagramSettingFileLoad to check each Diagram.xml. CreateWorkDir,
 * UncompressZip and CopyDirectory are general folder and zip helpers. Loading reports problems
 * through a ref error string and a null result instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using iwb.OpenSTAGE.Common;
using iwb.OpenSTAGEAppPreseControl;

namespace iwb.MouseControl
{
    /// <summary>
    /// 図面アイコンセットの設定（Diagram.xml）。セットの名前はアイコンを印刷した用紙のページアドレスです。
    /// <code>
    /// &lt;Diagram&gt;
    ///   &lt;Icon x="400" y="400" width="800" height="800" image="door.png"/&gt;
    /// &lt;/Diagram&gt;
    /// </code>
    /// </summary>
    public class DiagramSettings
    {
        /// <summary>アイコンの範囲（ペン座標）とその画像ファイル名（セットのフォルダからの相対パス）です。</summary>
        public List<KeyValuePair<Rectangle, string>> Icons = new List<KeyValuePair<Rectangle, string>>();
    }

    /// <summary>
    /// 図面アイコンセットを読み込むクラス。
    /// </summary>
    public static class DiagramConfig
    {
        /// <summary>図面アイコンセットの設定ファイル名です。</summary>
        private const string DIAGRAM_XML = "Diagram.xml";

        /// <summary>
        /// DIAGRAM_XML_DIR に登録済みの図面アイコンセットをすべて読み込みます（読めないセットは除きます）。
        /// </summary>
        /// <returns>セットの名前（ページアドレス）ごとの設定</returns>
        public static Dictionary<string, DiagramSettings> GetDiagramSettings()
        {
            Dictionary<string, DiagramSettings> settings = new Dictionary<string, DiagramSettings>();
            // A missing registered folder means there are no sets; it is not an error.
            if (!Directory.Exists(ZCanvasProperties.DIAGRAM_XML_DIR))
            {
                return settings;
            }
            foreach (string dir in Directory.GetDirectories(ZCanvasProperties.DIAGRAM_XML_DIR))
            {
                string name = Path.GetFileName(dir);
                string xml = Path.Combine(dir, DIAGRAM_XML);
                if (!Regex.IsMatch(name, @"^[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+$") || !File.Exists(xml))
                {
                    continue;
                }
                string error = null;
                // A set that fails to load is skipped and its error text is discarded, so one
                // broken set does not hide the others.
                DiagramSettings setting = DiagramSettingFileLoad(xml, ref error);
                if (setting != null)
                {
                    settings[name] = setting;
                }
            }
            return settings;
        }

        /// <summary>
        /// 空の作業フォルダを作ります（あれば中身を消します）。
        /// </summary>
        /// <param name="dir">フォルダ</param>
        public static void CreateWorkDir(string dir)
        {
            if (Directory.Exists(dir))
            {
                // The recursive delete removes earlier contents so the folder always starts empty.
                // It throws if something inside cannot be deleted.
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// ZIPファイルをフォルダに展開します。
        /// </summary>
        /// <param name="zipPath">ZIPファイル</param>
        /// <param name="dir">展開先フォルダ</param>
        public static void UncompressZip(string zipPath, string dir)
        {
            // The using block disposes the archive, closing the zip file even when extraction
            // throws.
            using (ZipFile zip = new ZipFile(zipPath))
            {
                zip.ExtractAll(dir);
            }
        }

        /// <summary>
        /// Diagram.xml を読み込みます。
        /// </summary>
        /// <param name="xmlPath">Diagram.xml のパス</param>
        /// <param name="error">読めない場合、その理由</param>
        /// <returns>設定。読めない場合は null</returns>
        public static DiagramSettings DiagramSettingFileLoad(string xmlPath, ref string error)
        {
            // Every error message starts with the invalid-zip text, then a new line and the file
            // name in brackets, and ends with the specific reason.
            string header = MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMSETZIP) + Environment.NewLine + "[" + DIAGRAM_XML + "] ";
            DiagramSettings settings = new DiagramSettings();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlPath);
                // The absolute XPath reads Icon elements only under a root named Diagram. Any
                // other root yields no icons and ends in the no-icon error below.
                foreach (XmlElement icon in doc.DocumentElement.SelectNodes("/Diagram/Icon"))
                {
                    string image = icon.GetAttribute("image");
                    // Image paths are resolved against the folder that holds Diagram.xml. The
                    // first icon with an empty or missing image rejects the whole set.
                    if (image.Length == 0 || !File.Exists(Path.Combine(Path.GetDirectoryName(xmlPath), image)))
                    {
                        error = header + "画像ファイルがありません: " + image;
                        return null;
                    }
                    settings.Icons.Add(new KeyValuePair<Rectangle, string>(PADFileInfo.ReadRectangle(icon), image));
                }
            }
            catch (Exception ex)
            {
                // Malformed XML and any exception from ReadRectangle end here, with the
                // exception's message as the reason.
                error = header + ex.Message;
                return null;
            }
            // A file that parses but defines no icons is also rejected, so a returned set always
            // has at least one icon.
            if (settings.Icons.Count == 0)
            {
                error = header + "アイコンが定義されていません。";
                return null;
            }
            return settings;
        }

        /// <summary>
        /// フォルダの中身をコピーします（同名のファイルは上書きします）。
        /// </summary>
        /// <param name="src">コピー元フォルダ</param>
        /// <param name="dst">コピー先フォルダ</param>
        public static void CopyDirectory(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            // Files are copied with overwrite, then each subfolder is copied by recursion. Files
            // already in dst that src lacks are kept.
            foreach (string file in Directory.GetFiles(src))
            {
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(src))
            {
                CopyDirectory(dir, Path.Combine(dst, Path.GetFileName(dir)));
            }
        }
    }
}
