/*
 * Turns pen positions on a printed sheet into actions. findArea resolves a point to a tagged area
 * string, trying diagram icons for the page first, then the page's own areas, then the default
 * areas, and it keeps only areas that have events. The presentation and toolbar paths store the
 * pen-down area in _downArea and act on pen-up only when the same area is hit again; the projector
 * path acts on pen-up alone. perform then raises ActionDiagramEvent for icons, or runs each event,
 * which either changes the current pen or raises ActionToolBoxEvent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using iwb.OpenSTAGEAppPreseControl;

namespace iwb.MouseControl
{
    /// <summary>
    /// 用紙の操作範囲に対する動作を実行するクラス。
    /// ペンダウンとペンアップが同じ操作範囲の中であれば（タップ）、その範囲のイベントを実行します。
    /// </summary>
    public class Actions
    {
        /// <summary>操作範囲の種類：ページごとの範囲（PADファイルの UserArea）です。</summary>
        private const string KIND_USER = "U|";

        /// <summary>操作範囲の種類：デフォルトの範囲です。</summary>
        private const string KIND_DEFAULT = "D|";

        /// <summary>操作範囲の種類：図面アイコン（値は画像ファイルのフルパス）です。</summary>
        private const string KIND_DIAGRAM = "G|";

        /// <summary>ペンダウンした操作範囲です（種類 + 名前。範囲外なら null）。</summary>
        private string _downArea;

        /// <summary>ページごとの操作範囲です。</summary>
        public UserAreaManager UserAreaInfo;

        /// <summary>すべてのページで有効なデフォルトの操作範囲です。</summary>
        public UserAreaManager DefaultUserAreaInfo;

        /// <summary>デフォルトの動作定義です。</summary>
        public AppConfig.TargetApplication DefaultTarget;

        /// <summary>図面アイコンセット（名前はアイコンを印刷した用紙のページアドレス）です。</summary>
        public Dictionary<string, DiagramSettings> DiagramSettings = new Dictionary<string, DiagramSettings>();

        /// <summary>ツールボックスの機能を実行する操作が行われた時に発生します（sender は機能名）。</summary>
        public event EventHandler ActionToolBoxEvent;

        /// <summary>図面アイコンの貼り付けが要求された時に発生します（sender はアイコン画像のフルパス）。</summary>
        public event EventHandler ActionDiagramEvent;

        /// <summary>
        /// プレゼンモードのペンダウン：座標の操作範囲を覚えます。
        /// </summary>
        /// <param name="setting">ページごとの範囲の動作定義</param>
        /// <param name="page">ページアドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public void CheckPreseEventUserAreaBefore(AppConfig.TargetApplication setting, string page, int x, int y)
        {
            // Always overwrites the earlier value, so only the latest pen-down counts. Null means
            // the pen went down outside every area with events.
            _downArea = findArea(setting, page, x, y);
        }

        /// <summary>
        /// プレゼンモードのペンアップ：ペンダウンと同じ操作範囲であればそのイベントを実行します。
        /// </summary>
        /// <param name="setting">ページごとの範囲の動作定義</param>
        /// <param name="page">ページアドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public void CheckPreseEventUserAreaAfter(AppConfig.TargetApplication setting, string page, int x, int y)
        {
            string down = _downArea;
            // Cleared before matching, so each pen-down can trigger at most one action and a
            // pen-up with no matching pen-down does nothing.
            _downArea = null;
            string area = findArea(setting, page, x, y);
            // Tagged strings are compared, so the same name in a page area and a default area is
            // not one tap. For example, down on "U|NextPage" and up on "D|NextPage" runs nothing.
            if (area != null && area == down)
            {
                perform(setting, area);
            }
        }

        /// <summary>
        /// プロジェクタモードのペンアップ：座標の操作範囲のイベントを実行します
        /// （プロジェクタモードではペンダウンを記録しないため、ペンアップの位置だけで判定します）。
        /// </summary>
        /// <param name="setting">ページごとの範囲の動作定義</param>
        /// <param name="page">ページアドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public void CheckEventUserAreaAfter(AppConfig.TargetApplication setting, string page, int x, int y)
        {
            string area = findArea(setting, page, x, y);
            if (area != null)
            {
                perform(setting, area);
            }
        }

        /// <summary>
        /// 座標がイベントを持つデフォルトの操作範囲の中かどうかを返します（判定はデフォルトの動作定義 DefaultTarget で行います）。
        /// </summary>
        /// <param name="setting">呼び出し元の動作定義（使用しません）</param>
        /// <param name="page">ページアドレス</param>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <returns>デフォルトの操作範囲の中なら true</returns>
        public bool isDefaultEventUserArea(AppConfig.TargetApplication setting, string page, int x, int y)
        {
            // Checks only the default areas, so a point inside a page area or a diagram icon
            // returns false unless a default area with events also covers it.
            return getEvents(DefaultTarget, DefaultUserAreaInfo == null ? null : DefaultUserAreaInfo.GetAreaName(page, x, y)) != null;
        }

        /// <summary>
        /// 共有WB用紙のツールバーの操作範囲（名前はデフォルトの範囲と同じ）：
        /// "BEFORE" で範囲を覚え、"AFTER" で同じ範囲であればそのイベントを実行します。
        /// </summary>
        /// <param name="setting">動作定義（使用しません。デフォルトの動作定義で判定します）</param>
        /// <param name="areaName">操作範囲の名前</param>
        /// <param name="timing">"BEFORE"（ペンダウン）または "AFTER"（ペンアップ）</param>
        public void CheckComEventUserArea(AppConfig.TargetApplication setting, string areaName, string timing)
        {
            // The area counts only when DefaultTarget gives it events. It is tagged as a default
            // area so it can be matched against the stored pen-down.
            string area = getEvents(DefaultTarget, areaName) == null ? null : KIND_DEFAULT + areaName;
            // Any timing other than "BEFORE" is handled as a pen-up.
            if (timing == "BEFORE")
            {
                _downArea = area;
                return;
            }
            string down = _downArea;
            _downArea = null;
            if (area != null && area == down)
            {
                perform(null, area);
            }
        }

        /// <summary>
        /// 登録済みの図面アイコンセットの数を返します。
        /// </summary>
        public int getDiagramSettingsCount()
        {
            return DiagramSettings.Count;
        }

        /// <summary>
        /// 図面アイコンセットを登録します（同名は置き換えます）。
        /// </summary>
        /// <param name="name">セットの名前（ページアドレス）</param>
        /// <param name="settings">設定</param>
        public void SetDiagramSettings(string name, DiagramSettings settings)
        {
            DiagramSettings[name] = settings;
        }

        /// <summary>
        /// 座標の操作範囲を返します：図面アイコン、ページごとの範囲、デフォルトの範囲の順に探し、イベントを持つものだけを返します。
        /// </summary>
        private string findArea(AppConfig.TargetApplication setting, string page, int x, int y)
        {
            DiagramSettings diagram;
            if (page != null && DiagramSettings.TryGetValue(page, out diagram))
            {
                foreach (KeyValuePair<Rectangle, string> icon in diagram.Icons)
                {
                    // Edges are inclusive and Rectangle.Right is X + Width, so an icon at x 400
                    // with width 800 accepts x from 400 to 1200. The first matching icon wins and
                    // takes the tap before any page area.
                    if (x >= icon.Key.Left && x <= icon.Key.Right && y >= icon.Key.Top && y <= icon.Key.Bottom)
                    {
                        // The value after the tag is the absolute image path: DIAGRAM_XML_DIR,
                        // then the page address folder, then the icon's relative file name.
                        return KIND_DIAGRAM + Path.GetFullPath(Path.Combine(Path.Combine(ZCanvasProperties.DIAGRAM_XML_DIR, page), icon.Value));
                    }
                }
            }
            string name = UserAreaInfo == null ? null : UserAreaInfo.GetAreaName(page, x, y);
            // A page area name without events falls through to the default areas, so it does not
            // block a default area underneath it.
            if (getEvents(setting, name) != null)
            {
                return KIND_USER + name;
            }
            name = DefaultUserAreaInfo == null ? null : DefaultUserAreaInfo.GetAreaName(page, x, y);
            if (getEvents(DefaultTarget, name) != null)
            {
                return KIND_DEFAULT + name;
            }
            return null;
        }

        /// <summary>
        /// 動作定義の名前の操作範囲のイベントを返します。無い場合は null です。
        /// </summary>
        private static AppConfig.Event[] getEvents(AppConfig.TargetApplication setting, string name)
        {
            if (setting == null || name == null)
            {
                return null;
            }
            AppConfig.ActionArea area = setting.Find(name);
            // A missing area, a null event list and an empty one all give null, which every caller
            // treats as no area.
            return area == null || area.m_Events == null || area.m_Events.Length == 0 ? null : area.m_Events;
        }

        /// <summary>
        /// 操作範囲のイベントを実行します。
        /// </summary>
        private void perform(AppConfig.TargetApplication setting, string area)
        {
            // Every tag is two characters long, so Substring(2) strips it; any new tag must keep
            // that length.
            string name = area.Substring(2);
            if (area.StartsWith(KIND_DIAGRAM))
            {
                ActionDiagramEvent?.Invoke(name, EventArgs.Empty);
                return;
            }
            // Diagram areas have already returned, so anything not tagged as a page area is a
            // default area and uses DefaultTarget, the same lookup findArea used.
            foreach (AppConfig.Event evt in getEvents(area.StartsWith(KIND_USER) ? setting : DefaultTarget, name))
            {
                doEvent(evt.eventValue);
            }
        }

        /// <summary>
        /// イベントを1つ実行します：色、太さはタップしたペンに設定し、それ以外はツールボックスの機能として通知します。
        /// 色はペンと図形の色、太さはペンと図形の太さです（マーカーは変えません）。
        /// </summary>
        private void doEvent(string value)
        {
            PenProperties pen = ZCanvasProperties.getPen(ZCanvasProperties.CurrentPen);
            if (value.StartsWith("color_"))
            {
                // The text after the prefix goes to ColorTranslator.FromHtml, so both
                // "color_#FF0000" and "color_Red" give red, and the pen and shape colours change
                // together.
                pen.PenColor = pen.ShapeColor = ColorTranslator.FromHtml(value.Substring("color_".Length));
            }
            else if (value.StartsWith("pen_width_"))
            {
                // Parsed with the invariant culture, so "pen_width_2.5" means 2.5 under any system
                // locale. A value that is not a number throws out of perform.
                pen.PenWidth = pen.ShapeWidth = float.Parse(value.Substring("pen_width_".Length), CultureInfo.InvariantCulture);
            }
            else
            {
                // Any other value, such as "NextPage", is passed to subscribers as the sender;
                // with no subscribers nothing happens.
                ActionToolBoxEvent?.Invoke(value, EventArgs.Empty);
            }
        }
    }
}
