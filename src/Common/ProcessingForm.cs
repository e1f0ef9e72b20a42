using System.Drawing;
using System.Windows.Forms;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// 処理中であることを表示する画面。別スレッドでモーダル表示されます。
    /// </summary>
    public class ProcessingForm : Form
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public ProcessingForm()
        {
            Text = "処理中...";
            ClientSize = new Size(200, 60);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
        }

        /// <summary>
        /// 画面を表示し、閉じるまでこのスレッドでメッセージを処理します。
        /// Mono ではモーダル表示の開始・終了で他スレッドの画面を無効化・再有効化し、描画と競合して例外になるため、モーダルにはしません。
        /// </summary>
        public new DialogResult ShowDialog()
        {
            Application.Run(this);
            return DialogResult.None;
        }

        /// <summary>
        /// 「処理中...」を描きます。Mono では閉じる途中の別スレッドのウィンドウへの描画が失敗することがあり、その時は描きません。
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                e.Graphics.Clear(BackColor);
                TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// 画面を閉じます。表示しているスレッド以外から呼ばれた場合は、そのスレッドで閉じます。
        /// </summary>
        public new void Close()
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(base.Close));
            }
            else
            {
                base.Close();
            }
        }
    }
}
