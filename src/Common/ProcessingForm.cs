/*
 * A small, always-on-top busy window that is shown on its own worker thread and closed from the
 * main thread. The worker blocks in ShowDialog on a ManualResetEvent instead of running a message
 * loop, and Close signals that event. This keeps the window created and destroyed on the same
 * thread.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// 処理中であることを表示する画面。別スレッドで表示され、メイン画面のスレッドから閉じられます。
    /// </summary>
    public class ProcessingForm : Form
    {
        /// <summary>Close が呼ばれたことを表示しているスレッドへ知らせます。</summary>
        private readonly ManualResetEvent _closeRequested = new ManualResetEvent(false);

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ProcessingForm()
        {
            Text = "処理中...";
            ClientSize = new Size(200, 60);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
        }

        /// <summary>
        /// 画面（タイトルに「処理中...」）を表示し、Close されるまで待ちます。
        /// Mono では複数のスレッドがメッセージ処理や描画を行うと X11 と GDI+ の処理が競合して異常終了するため、
        /// このスレッドではメッセージを処理せず、描画もしません。
        /// </summary>
        public new DialogResult ShowDialog()
        {
            Show();
            // Blocks this thread, without pumping messages, until Close sets the event. Once set,
            // the event stays set, so a second ShowDialog on the same instance returns at once.
            _closeRequested.WaitOne();
            base.Close();
            return DialogResult.None;
        }

        /// <summary>
        /// Both paint handlers are left empty so this thread never draws any content.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// 画面を閉じます。表示しているスレッド以外から呼ばれた場合は、表示しているスレッドが閉じます。
        /// </summary>
        public new void Close()
        {
            // These members hide the Form versions with new, so only calls made through a
            // ProcessingForm reference reach them. A call from the showing thread closes the
            // window directly.
            if (IsHandleCreated && InvokeRequired)
            {
                _closeRequested.Set();
            }
            else
            {
                base.Close();
            }
        }
    }
}
