/*
 * Loads the PAD file, an XML description of a paper layout, into static state: shared-whiteboard
 * page addresses, the document camera area, and named rectangular user areas. Load parses
 * everything into local collections first and publishes them only after the whole parse succeeds.
 * UserAreaManager stores rectangles per page and resolves a pen position to an area name. It looks
 * up the page's own areas first and then the areas stored under ALL_PAGES. ReadRectangle and
 * ReadNumber are shared helpers; both throw on missing or non-numeric attributes, and Load turns
 * that into a false result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Xml;

namespace iwb.MouseControl
{
    /// <summary>
    /// PADファイル（用紙の定義）の情報。座標はペン座標（677.28/インチ）です。
    /// <code>
    /// &lt;PAD&gt;
    ///   &lt;ComPaper page="1.1.9.1"/&gt;
    ///   &lt;DocCameraArea left="50" top="50" width="4800" height="3600"/&gt;
    ///   &lt;UserArea page="2.1.1.4" name="NextPage" x="400" y="400" width="600" height="400"/&gt;
    ///   &lt;DefaultUserArea name="PrevPage" x="200" y="7000" width="500" height="350"/&gt;
    /// &lt;/PAD&gt;
    /// </code>
    /// </summary>
    public static class PADFileInfo
    {
        /// <summary>書画カメラ範囲の大きさ（ペン座標）。</summary>
        public class Area
        {
            /// <summary>幅です。</summary>
            public float width;
            /// <summary>高さです。</summary>
            public float height;
        }

        /// <summary>共有WB用紙のページです。</summary>
        private static List<string> _comPapers = new List<string>();

        /// <summary>書画カメラ範囲の大きさです。</summary>
        public static Area DocCameraArea;

        /// <summary>書画カメラ範囲の左端です（8倍するとペン座標）。</summary>
        public static float DocCameraAreaLeft;

        /// <summary>書画カメラ範囲の上端です（8倍するとペン座標）。</summary>
        public static float DocCameraAreaTop;

        /// <summary>ページごとの操作範囲です。</summary>
        public static UserAreaManager UserAreaInfo = new UserAreaManager();

        /// <summary>すべてのページで有効なデフォルトの操作範囲です。</summary>
        public static UserAreaManager DeafultUserAreaInfo = new UserAreaManager();

        /// <summary>
        /// 共有WB用紙のページかどうかを返します。
        /// </summary>
        /// <param name="page">ページアドレス</param>
        /// <returns>共有WB用紙のページなら true</returns>
        public static bool isComPaper(string page)
        {
            // The match is exact on the page string, against the list published by the last
            // successful Load; before any load, the list is empty and the result is false.
            return _comPapers.Contains(page);
        }

        /// <summary>
        /// PADファイルを読み込みます。
        /// </summary>
        /// <param name="path">PADファイルのパス</param>
        /// <returns>読み込めた場合 true</returns>
        internal static bool Load(string path)
        {
            // The lists and managers are built in locals and assigned to the static fields only at
            // the end, so a failed parse keeps the previously loaded data in place.
            List<string> comPapers = new List<string>();
            UserAreaManager userAreas = new UserAreaManager();
            UserAreaManager defaultAreas = new UserAreaManager();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                // A well-formed XML file with any other root element is rejected here, before any
                // state is touched.
                if (doc.DocumentElement.Name != "PAD")
                {
                    return false;
                }
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("ComPaper"))
                {
                    comPapers.Add(e.GetAttribute("page"));
                }
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("UserArea"))
                {
                    userAreas.Add(e.GetAttribute("page"), e.GetAttribute("name"), ReadRectangle(e));
                }
                foreach (XmlElement e in doc.DocumentElement.SelectNodes("DefaultUserArea"))
                {
                    // Default areas are keyed under ALL_PAGES, so GetAreaName on
                    // DeafultUserAreaInfo matches them for any page.
                    defaultAreas.Add(UserAreaManager.ALL_PAGES, e.GetAttribute("name"), ReadRectangle(e));
                }
                XmlElement docCamera = (XmlElement)doc.DocumentElement.SelectSingleNode("DocCameraArea");
                // When the element is absent, the document camera fields keep whatever values they
                // already had.
                if (docCamera != null)
                {
                    DocCameraAreaLeft = ReadNumber(docCamera, "left");
                    DocCameraAreaTop = ReadNumber(docCamera, "top");
                    DocCameraArea = new Area { width = ReadNumber(docCamera, "width"), height = ReadNumber(docCamera, "height") };
                }
            }
            catch (Exception)
            {
                return false;
            }
            _comPapers = comPapers;
            UserAreaInfo = userAreas;
            DeafultUserAreaInfo = defaultAreas;
            return true;
        }

        /// <summary>
        /// 要素の x, y, width, height 属性を矩形として読み込みます。
        /// </summary>
        internal static Rectangle ReadRectangle(XmlElement e)
        {
            // Each value is parsed as a float and then truncated toward zero, so x="12.7" gives
            // 12.
            return new Rectangle((int)ReadNumber(e, "x"), (int)ReadNumber(e, "y"), (int)ReadNumber(e, "width"), (int)ReadNumber(e, "height"));
        }

        /// <summary>
        /// 要素の数値属性を読み込みます。無い、または数値でない場合は例外になります。
        /// </summary>
        internal static float ReadNumber(XmlElement e, string name)
        {
            // A missing attribute yields an empty string, which float.Parse rejects with a
            // FormatException; the invariant culture makes "0.5" parse the same on every system
            // locale.
            return float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// ページごとのユーザ操作範囲（名前付きの矩形）を管理するクラス。
    /// </summary>
    public class UserAreaManager
    {
        /// <summary>すべてのページを表すページ指定です。</summary>
        public const string ALL_PAGES = "*";

        /// <summary>ページごとの操作範囲（名前と矩形）です。</summary>
        private readonly Dictionary<string, List<KeyValuePair<string, Rectangle>>> _areas = new Dictionary<string, List<KeyValuePair<string, Rectangle>>>();

        /// <summary>
        /// 操作範囲を追加します。
        /// </summary>
        /// <param name="page">ページアドレス（ALL_PAGES ならすべてのページ）</param>
        /// <param name="name">操作範囲の名前</param>
        /// <param name="rect">範囲（ペン座標）</param>
        public void Add(string page, string name, Rectangle rect)
        {
            // The list for a page is created on first use. Repeated names or rectangles are all
            // kept, in insertion order, and the first match wins in GetAreaName.
            if (!_areas.ContainsKey(page))
            {
                _areas[page] = new List<KeyValuePair<string, Rectangle>>();
            }
            _areas[page].Add(new KeyValuePair<string, Rectangle>(name, rect));
        }

        /// <summary>
        /// ページの座標を含む操作範囲の名前を返します（境界を含みます）。無ければ null です。
        /// </summary>
        /// <param name="page">ページアドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <returns>操作範囲の名前</returns>
        public string GetAreaName(string page, int x, int y)
        {
            // The page's own areas are searched before the ALL_PAGES areas, so a page-specific
            // area overlapping a default one takes precedence.
            foreach (string key in new string[] { page, ALL_PAGES })
            {
                List<KeyValuePair<string, Rectangle>> areas;
                // A null page is skipped instead of being passed to TryGetValue, which would throw
                // for a null key. Only the ALL_PAGES list is then searched.
                if (key == null || !_areas.TryGetValue(key, out areas))
                {
                    continue;
                }
                foreach (KeyValuePair<string, Rectangle> area in areas)
                {
                    // Both edges are inclusive, and Rectangle.Right is X + Width. With x=400 and
                    // width=600, any x from 400 to 1000 matches.
                    if (x >= area.Value.Left && x <= area.Value.Right && y >= area.Value.Top && y <= area.Value.Bottom)
                    {
                        return area.Key;
                    }
                }
            }
            return null;
        }
    }
}
