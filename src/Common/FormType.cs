/*
 * Moves a window's top-left corner back onto the working area of the screen that holds most of it,
 * so enough of its title bar stays reachable. The three pixel sizes are fixed per instance and are
 * applied only by getFormLocation.
 */
using System.Drawing;
using System.Windows.Forms;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// ウィンドウの表示位置を画面内に収めるクラス。
    /// </summary>
    public class FormType
    {
        /// <summary>
        /// ツールボックスの表示形態です。
        /// </summary>
        public enum ControlType
        {
            /// <summary>縦型</summary>
            Vertical,
            /// <summary>横型</summary>
            Horizontal
        }

        private readonly int _titleHeight;
        private readonly int _borderWidth;
        private readonly int _margin;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="titleHeight">画面内に残すタイトルバーの高さ</param>
        /// <param name="borderWidth">枠の幅</param>
        /// <param name="margin">画面端との余白</param>
        public FormType(int titleHeight, int borderWidth, int margin)
        {
            _titleHeight = titleHeight;
            _borderWidth = borderWidth;
            _margin = margin;
        }

        /// <summary>
        /// ウィンドウのタイトルバーが作業領域に見える位置を求めます。
        /// </summary>
        /// <param name="bounds">ウィンドウの位置とサイズ</param>
        /// <returns>表示位置</returns>
        public Point getFormLocation(Rectangle bounds)
        {
            Rectangle area = Screen.GetWorkingArea(bounds);
            int x = bounds.X;
            int y = bounds.Y;
            // The horizontal checks run in order, and this first one catches a window almost
            // wholly off the left edge. For example, with area Left 0 and titleHeight 30, x -700
            // and width 600 give -100 < 30, so x becomes 0 - borderWidth.
            if (x + bounds.Width < area.Left + _titleHeight)
            {
                x = area.Left - _borderWidth;
            }
            // This check catches a left edge past the right limit. For example, with Right 1920
            // and titleHeight 30, x 1900 > 1890, so with width 600 and margin 10, x becomes 1310
            // and the whole window fits.
            if (x > area.Right - _titleHeight)
            {
                x = area.Right - bounds.Width - _margin;
            }
            // A top edge above the area, or within titleHeight of its bottom, resets to area.Top +
            // margin. The window's size is never changed.
            if (y < area.Top || y > area.Bottom - _titleHeight)
            {
                y = area.Top + _margin;
            }
            return new Point(x, y);
        }
    }
}
