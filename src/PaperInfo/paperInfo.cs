/*
 * Reads paperinfo.xml into a paperInfo object holding one page rectangle with its zoom factor and
 * a list of named toolbar rectangles. readPaperInfo parses the file in one pass, with no error
 * handling of its own. A missing element, a missing attribute, or a non-numeric attribute surfaces
 * as an exception to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace iwb.PaperInfo
{
    /// <summary>
    /// PPGの用紙レイアウト情報（paperinfo.xml）。共有WB用紙の上のページ範囲（ペン座標）と拡大率、ツールバーの範囲です。
    /// <code>
    /// &lt;paperinfo&gt;
    ///   &lt;page x="400" y="400" width="4480" height="6336" zoom="0.8"/&gt;
    ///   &lt;toolbar&gt;&lt;tool name="NextPage" x="400" y="7000" width="500" height="350"/&gt;&lt;/toolbar&gt;
    /// &lt;/paperinfo&gt;
    /// </code>
    /// </summary>
    public class paperInfo
    {
        /// <summary>ページ範囲です。</summary>
        public Page m_page = new Page();

        /// <summary>ツールバーです。</summary>
        public Toolbar m_toolbar = new Toolbar();

        /// <summary>ページ範囲と拡大率。</summary>
        public class Page
        {
            /// <summary>範囲（ペン座標）です。</summary>
            public int m_x, m_y, m_width, m_height;

            /// <summary>元のページに対する拡大率です。</summary>
            public float m_zoom = 1f;
        }

        /// <summary>ツールバー。</summary>
        public class Toolbar
        {
            /// <summary>ツールの範囲です。</summary>
            public List<Tool> m_tools = new List<Tool>();
        }
    }

    /// <summary>
    /// ツールバーの名前付き範囲。
    /// </summary>
    public class Tool
    {
        /// <summary>範囲（ペン座標）です。</summary>
        public int m_x, m_y, m_width, m_height;

        /// <summary>範囲の名前（デフォルトの操作範囲の名前）です。</summary>
        public string m_name;
    }

    /// <summary>
    /// paperinfo.xml を読み込むクラス。
    /// </summary>
    public static class paperInfoControl
    {
        /// <summary>
        /// paperinfo.xml を読み込みます。読めない場合は例外になります。
        /// </summary>
        /// <param name="path">paperinfo.xml のパス</param>
        /// <returns>用紙レイアウト情報</returns>
        public static paperInfo readPaperInfo(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // If the file has no /paperinfo/page element, page is null and the first number call
            // throws a NullReferenceException.
            XmlElement page = (XmlElement)doc.SelectSingleNode("/paperinfo/page");

            paperInfo info = new paperInfo();
            // Coordinates are parsed as floats and truncated toward zero, so x="400.9" is stored
            // as 400.
            info.m_page.m_x = (int)number(page, "x");
            info.m_page.m_y = (int)number(page, "y");
            info.m_page.m_width = (int)number(page, "width");
            info.m_page.m_height = (int)number(page, "height");
            // Zoom keeps its fraction, for example 0.8, and a missing zoom attribute throws
            // instead of falling back to the initial 1f.
            info.m_page.m_zoom = number(page, "zoom");
            // Tools are added in document order; with no toolbar or no tool elements, m_tools
            // stays empty.
            foreach (XmlElement tool in doc.SelectNodes("/paperinfo/toolbar/tool"))
            {
                info.m_toolbar.m_tools.Add(new Tool
                {
                    m_name = tool.GetAttribute("name"),
                    m_x = (int)number(tool, "x"),
                    m_y = (int)number(tool, "y"),
                    m_width = (int)number(tool, "width"),
                    m_height = (int)number(tool, "height"),
                });
            }
            return info;
        }

        /// <summary>
        /// 要素の数値属性を読み込みます。
        /// </summary>
        private static float number(XmlElement e, string name)
        {
            // The invariant culture makes decimals such as "0.8" parse the same on every system
            // locale.
            return float.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
        }
    }
}
