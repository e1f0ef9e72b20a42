using System;
using System.Drawing;
using System.Windows.Forms;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ホバー中のペン位置を示す小さなカーソル画面。
    /// </summary>
    public class HoverCursor : Form
    {
        public HoverCursor(int hideAfterMs, string penSerial)
        {
            throw new NotImplementedException("issue 5");
        }

        public void setVisible(bool visible) { throw new NotImplementedException("issue 5"); }
        public void setCursorColor(Color color) { throw new NotImplementedException("issue 5"); }
        public void setLocation(int x, int y) { throw new NotImplementedException("issue 5"); }
        public int getCursorWidth() { throw new NotImplementedException("issue 5"); }
        public int getCursorHeight() { throw new NotImplementedException("issue 5"); }
    }
}
