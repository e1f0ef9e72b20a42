/*
 * Holds the application-wide settings read from the control XML file, with field initializers as
 * defaults for anything missing. The constructor seeds both toolbox positions from the standard
 * position and then calls readXML when a path is given. readXML reads child elements of the root
 * by name; each getter returns the current value when an element is absent or blank. updateXML
 * reloads the file, stores the window bounds, last folder, toolbox layout and both toolbox
 * positions into the fields and the XML, and saves it back. Other elements in the file are left as
 * they were.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;
using iwb.OpenSTAGE.Common;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// アプリケーション全体制御ファイル（AppSettings_Prese.xml）を読み書きするクラス。
    /// </summary>
    public class AdapterInfo_prese
    {
        /// <summary>
        /// 制御ファイルのパスです。
        /// </summary>
        private readonly string _xmlPath;

        /// <summary>
        /// ツールボックスの標準の表示位置です。
        /// </summary>
        private readonly Point _toolBoxStart;

        /// <summary>基準の拡大率</summary>
        public float Basezoom = 1f;
        /// <summary>ペン座標のオフセットX</summary>
        public float OffsetX = 0f;
        /// <summary>ペン座標のオフセットY</summary>
        public float OffsetY = 0f;
        /// <summary>画質</summary>
        public int Quality = 90;
        /// <summary>図形の最小サイズ</summary>
        public int Minsize = 5;
        /// <summary>制御点矩形の大きさ</summary>
        public int Handlesize = 8;
        /// <summary>最後に使ったフォルダ</summary>
        public string OpenDirectory = "";
        /// <summary>ツールボックス（縦型）の位置</summary>
        public Point FormVLocation;
        /// <summary>ツールボックス（横型）の位置</summary>
        public Point FormHLocation;
        /// <summary>ツールボックスの表示形態</summary>
        public FormType.ControlType BtnFtypeChange = FormType.ControlType.Vertical;
        /// <summary>縦横切替えボタンを表示するか</summary>
        public bool BtnFtypeVisible = true;
        /// <summary>メイン画面の形態（1 はサイズ変更できるウィンドウ）</summary>
        public int Mainformtype = 0;
        /// <summary>メイン画面の位置とサイズ</summary>
        public Rectangle Mainformbounds = new Rectangle(0, 0, 1024, 768);
        /// <summary>書画カメラの画像フォルダ（個人用フォルダからの相対パス）</summary>
        public string Watcherpath = "";
        /// <summary>書画カメラ画像が開けるまで待つ秒数</summary>
        public int OpenInterval = 3;
        /// <summary>ホバーカーソルを隠すまでの秒数</summary>
        public float HoverInterval = 2f;
        /// <summary>投影中のページに描くシートのページアドレス</summary>
        public List<string> TracingSheet = new List<string>();
        /// <summary>書画カメラシートのページアドレス</summary>
        public List<string> DocCameraSheet = new List<string>();
        /// <summary>投影シート（画面座標で描く）のページアドレス</summary>
        public List<string> ProjectorSheet = new List<string>();

        /// <summary>
        /// コンストラクタ。制御ファイルを読み込みます。
        /// </summary>
        /// <param name="toolBoxStart">ツールボックスの標準の表示位置</param>
        /// <param name="xmlPath">制御ファイルのパス</param>
        public AdapterInfo_prese(Point toolBoxStart, string xmlPath)
        {
            // Both toolbox positions start at the standard position, so they are valid even when
            // no file is read.
            _toolBoxStart = toolBoxStart;
            _xmlPath = xmlPath;
            FormVLocation = toolBoxStart;
            FormHLocation = toolBoxStart;
            // パスが無い場合は既定値のまま（制御ファイルを読めなかった時）
            if (xmlPath != null)
            {
                // readXML lets any load or parse exception escape to the caller of the
                // constructor.
                readXML();
            }
        }

        /// <summary>
        /// 制御ファイルを読み込みます。
        /// </summary>
        public void readXML()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(_xmlPath);
            XmlElement root = doc.DocumentElement;
            // Each value falls back to the field's current value, so a missing or empty element
            // keeps the default.
            Basezoom = getFloat(root, "Basezoom", Basezoom);
            OffsetX = getFloat(root, "OffsetX", OffsetX);
            OffsetY = getFloat(root, "OffsetY", OffsetY);
            // Integer settings are parsed as floats and truncated, so "90.6" gives 90.
            Quality = (int)getFloat(root, "Quality", Quality);
            Minsize = (int)getFloat(root, "Minsize", Minsize);
            Handlesize = (int)getFloat(root, "Handlesize", Handlesize);
            OpenDirectory = getText(root, "OpenDirectory") ?? OpenDirectory;
            // A missing position falls back to the standard toolbox position, not to the value the
            // field held before.
            FormVLocation = getPoint(root, "FormVLocation", _toolBoxStart);
            FormHLocation = getPoint(root, "FormHLocation", _toolBoxStart);
            string ftype = getText(root, "BtnFtypeChange");
            if (!string.IsNullOrEmpty(ftype))
            {
                // Enum.Parse is case-sensitive by default and throws for a name that is not a
                // ControlType member.
                BtnFtypeChange = (FormType.ControlType)Enum.Parse(typeof(FormType.ControlType), ftype);
            }
            // Only the exact text "false" hides the button; a missing element or any other text
            // gives true.
            BtnFtypeVisible = getText(root, "BtnFtypeVisible") != "false";
            Mainformtype = (int)getFloat(root, "Mainformtype", Mainformtype);
            string bounds = getText(root, "Mainformbounds");
            if (!string.IsNullOrEmpty(bounds))
            {
                // The text must hold four comma-separated integers, for example "10, 20, 800, 600"
                // gives X=10, Y=20, Width=800, Height=600. Fewer than four values throw an
                // IndexOutOfRangeException.
                int[] v = Array.ConvertAll(bounds.Split(','), s => int.Parse(s.Trim(), CultureInfo.InvariantCulture));
                Mainformbounds = new Rectangle(v[0], v[1], v[2], v[3]);
            }
            Watcherpath = getText(root, "Watcherpath") ?? "";
            OpenInterval = (int)getFloat(root, "OpenInterval", OpenInterval);
            HoverInterval = getFloat(root, "HoverInterval", HoverInterval);
            // Each list is replaced with a new one, so a missing section leaves it empty rather
            // than keeping earlier entries.
            TracingSheet = getPages(root, "TracingSheet");
            DocCameraSheet = getPages(root, "DocCameraSheet");
            ProjectorSheet = getPages(root, "ProjectorSheet");
        }

        /// <summary>
        /// メイン画面の位置、最後に使ったフォルダ、ツールボックスの表示形態と位置を制御ファイルに書き込みます。
        /// </summary>
        /// <param name="bounds">メイン画面の位置とサイズ</param>
        /// <param name="openDirectory">最後に使ったフォルダ</param>
        /// <param name="controlType">ツールボックスの表示形態</param>
        public void updateXML(Rectangle bounds, string openDirectory, FormType.ControlType controlType)
        {
            // Reloading the file before writing keeps every element this method does not set
            // exactly as it was on disk.
            XmlDocument doc = new XmlDocument();
            doc.Load(_xmlPath);
            XmlElement root = doc.DocumentElement;
            Mainformbounds = bounds;
            OpenDirectory = openDirectory ?? "";
            BtnFtypeChange = controlType;
            // The bounds are written in the same comma-separated form that readXML parses.
            setText(root, "Mainformbounds", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", bounds.X, bounds.Y, bounds.Width, bounds.Height));
            setText(root, "OpenDirectory", OpenDirectory);
            setText(root, "BtnFtypeChange", controlType.ToString());
            setText(root, "FormVLocation", FormVLocation.X + "," + FormVLocation.Y);
            setText(root, "FormHLocation", FormHLocation.X + "," + FormHLocation.Y);
            // The whole document is written back, replacing the file at _xmlPath.
            doc.Save(_xmlPath);
        }

        private static string getText(XmlElement root, string name)
        {
            XmlNode node = root.SelectSingleNode(name);
            // A missing element gives null, and present text is trimmed, so whitespace-only
            // content counts as empty in the callers.
            return node == null ? null : node.InnerText.Trim();
        }

        private static void setText(XmlElement root, string name, string value)
        {
            // A missing element is created as a new last child of the root, so updateXML also
            // works on a file that lacks it.
            XmlNode node = root.SelectSingleNode(name) ?? root.AppendChild(root.OwnerDocument.CreateElement(name));
            node.InnerText = value;
        }

        private static float getFloat(XmlElement root, string name, float defaultValue)
        {
            string text = getText(root, name);
            return string.IsNullOrEmpty(text) ? defaultValue : float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static Point getPoint(XmlElement root, string name, Point defaultValue)
        {
            string text = getText(root, name);
            if (string.IsNullOrEmpty(text))
            {
                return defaultValue;
            }
            string[] v = text.Split(',');
            // "100, 200" gives Point(100, 200). The text must contain a comma, or v[1] throws.
            return new Point(int.Parse(v[0].Trim()), int.Parse(v[1].Trim()));
        }

        private static List<string> getPages(XmlElement root, string name)
        {
            List<string> pages = new List<string>();
            // The path is relative to the root, so pages are read from elements such as
            // <TracingSheet><Page>…</Page></TracingSheet>, in document order.
            foreach (XmlNode node in root.SelectNodes(name + "/Page"))
            {
                pages.Add(node.InnerText.Trim());
            }
            return pages;
        }
    }
}
