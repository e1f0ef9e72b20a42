/*
 * Starts the Windows Forms program: turns on visual styles, builds the main form, hands it the
 * optional .ppg path and runs the message loop until the form closes.
 */
using System;
using System.Windows.Forms;

namespace iwb.OpenSTAGEAppPrese
{
    /// <summary>
    /// アプリケーションの開始点。
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// メイン画面を作成し、引数のPPGファイルを渡して実行します。
        /// </summary>
        /// <param name="args">args[0]: 起動時に開く .ppg ファイルのパス（省略可）</param>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            MainPreseForm form = new MainPreseForm();
            if (args.Length > 0)
            {
                form.OpenFilePath = args[0];
            }
            Application.Run(form);
        }
    }
}
