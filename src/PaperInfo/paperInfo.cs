using System;
using System.Collections.Generic;

namespace iwb.PaperInfo
{
    /// <summary>
    /// PPGの用紙レイアウト情報（paperinfo.xml）。
    /// </summary>
    public class paperInfo
    {
        public Page m_page = new Page();
        public Toolbar m_toolbar = new Toolbar();

        /// <summary>ページ範囲と拡大率。</summary>
        public class Page
        {
            public int m_x, m_y, m_width, m_height;
            public float m_zoom = 1f;
        }

        /// <summary>ツールバー。</summary>
        public class Toolbar
        {
            public List<Tool> m_tools = new List<Tool>();
        }
    }

    /// <summary>
    /// ツールバーの名前付き範囲。
    /// </summary>
    public class Tool
    {
        public int m_x, m_y, m_width, m_height;
        public string m_name;
    }

    /// <summary>
    /// paperinfo.xml を読み込むクラス。
    /// </summary>
    public static class paperInfoControl
    {
        public static paperInfo readPaperInfo(string path)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
