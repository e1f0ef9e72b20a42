/*
 * A small borderless, always-on-top circular window marks a hovering pen's position on screen. The
 * owner moves it with setLocation, colours it with setCursorColor and calls setVisible(true) for
 * each hover report. Each of those calls restarts `_hideTimer`, so the circle stays up while
 * reports keep arriving and hides itself once none has come for hideAfterMs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ホバー中のペン位置を示す小さなカーソル画面（色付きの円）。
    /// ホバーが途切れて指定時間たつと自分で非表示になります。
    /// </summary>
    public class HoverCursor : Form
    {
        /// <summary>カーソルの直径（画素）です。</summary>
        private const int CURSOR_SIZE = 16;

        /// <summary>非表示にするまでのタイマーです。</summary>
        private readonly Timer _hideTimer = new Timer();

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="hideAfterMs">ホバーが途切れてから非表示にするまでの時間（ミリ秒）</param>
        /// <param name="penSerial">ペンのシリアル番号</param>
        public HoverCursor(int hideAfterMs, string penSerial)
        {
            Text = penSerial;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(CURSOR_SIZE, CURSOR_SIZE);
            GraphicsPath circle = new GraphicsPath();
            circle.AddEllipse(0, 0, CURSOR_SIZE, CURSOR_SIZE);
            // The region clips the square window to the circle, so only the disc is drawn and only
            // the disc takes mouse input.
            Region = new Region(circle);
            // A Timer interval must be at least 1, so zero or negative times become 1 ms.
            _hideTimer.Interval = Math.Max(1, hideAfterMs);
            _hideTimer.Tick += delegate { setVisible(false); };
            // The countdown also starts when the form is first shown, because Show does not go
            // through setVisible.
            Shown += delegate { _hideTimer.Start(); };
        }

        /// <summary>表示してもアクティブにしません。</summary>
        protected override bool ShowWithoutActivation
        {
            // Returning true means the cursor appearing does not take focus away from the window
            // the user is working in.
            get { return true; }
        }

        /// <summary>表示・非表示を切替えます。表示すると非表示までの時間を数え直します。</summary>
        public void setVisible(bool visible)
        {
            // Stopping before restarting makes each call begin the full hide time again, rather
            // than continuing the time already counted.
            _hideTimer.Stop();
            Visible = visible;
            if (visible)
            {
                _hideTimer.Start();
            }
        }

        /// <summary>カーソルの色を設定します。</summary>
        public void setCursorColor(Color color)
        {
            BackColor = color;
        }

        /// <summary>カーソルの左上の位置（画面座標）を設定します。</summary>
        public void setLocation(int x, int y)
        {
            Location = new Point(x, y);
        }

        /// <summary>カーソルの幅です。</summary>
        public int getCursorWidth()
        {
            return Width;
        }

        /// <summary>カーソルの高さです。</summary>
        public int getCursorHeight()
        {
            return Height;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is disposed together with the form, so it stops ticking once the form
                // is gone.
                _hideTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
