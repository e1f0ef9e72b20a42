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
            Label label = new Label();
            label.Text = "処理中...";
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(label);
            ClientSize = new Size(200, 60);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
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
