using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using iwb.MouseControl;
using iwb.OpenSTAGEAppPrese;
using iwb.OpenSTAGEAppPreseControl;
using Xunit;

namespace OpenSTAGEAppPrese.Tests
{
    /// <summary>
    /// Runs the program in-process as Program.Main starts it, on its own STA thread, with a fresh
    /// user settings folder (XDG_CONFIG_HOME), and lets a test act on its UI thread.
    /// </summary>
    internal sealed class App : IDisposable
    {
        public readonly string ConfigHome;
        public MainPreseForm Form;
        private readonly Thread _thread;

        private App(string[] args, Action<string> prepare)
        {
            ConfigHome = Path.Combine(Path.GetTempPath(), "prese-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            if (prepare != null) prepare(ConfigHome);
            // a new process starts with fresh shared state
            ZCanvasProperties.WORK_DIR = null;
            ZCanvasProperties.WORKFORIMG_DIR = null;
            ZCanvasProperties.IsUpdate = false;
            ZCanvasProperties.newPagesInit();
            _thread = new Thread(() => Program.Main(args));
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            Wait(() => (Form = FindForm<MainPreseForm>()) != null && Form.IsHandleCreated, "main form");
            Wait(() => Ui(() => Form.toolBox != null && Form.toolBox.Visible), "toolbox shown");
        }

        /// <summary>Starts the program, optionally with a .ppg path as args[0].</summary>
        public static App Start(string ppgPath = null, Action<string> prepare = null)
        {
            return new App(ppgPath == null ? new string[0] : new[] { ppgPath }, prepare);
        }

        public ToolBox ToolBox { get { return Form.toolBox; } }

        /// <summary>The user's settings folder the program writes to.</summary>
        public string AppInfoDir { get { return Path.Combine(ConfigHome, "OpenSTAGE"); } }

        public string LogText
        {
            get
            {
                string log = Path.Combine(AppInfoDir, "Log", "OpenSTAGEAppPrese.log");
                return File.Exists(log) ? File.ReadAllText(log) : "";
            }
        }

        public bool Exited { get { return !_thread.IsAlive; } }

        public T Ui<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Ui(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>Runs an action on the UI thread without waiting (it may open a modal dialog).</summary>
        public void Post(Action a)
        {
            Form.BeginInvoke(a);
        }

        /// <summary>Clicks the toolbox button with this text, as the user would, without waiting.</summary>
        public void Click(string text)
        {
            // Mono's file dialog makes thumbnails of the images in its folder on a thread that deadlocks or
            // crashes the program when the dialog is answered meanwhile: so each dialog starts in an empty folder
            string empty = Directory.CreateDirectory(Path.Combine(ConfigHome, "empty")).FullName;
            Post(() =>
            {
                typeof(MainPreseForm).GetField("_ppgDir", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Form, empty);
                FindButton(ToolBox, text).PerformClick();
            });
        }

        public static Button FindButton(Control root, string text)
        {
            foreach (Control c in root.Controls)
            {
                Button b = c as Button;
                if (b != null && b.Text == text) return b;
                Button inner = FindButton(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>Waits until the UI thread is idle (runs a no-op through it).</summary>
        public void Idle()
        {
            Ui(() => { Application.DoEvents(); });
        }

        public T FindForm<T>() where T : Form
        {
            try
            {
                return Application.OpenForms.OfType<T>().FirstOrDefault();
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Waits for a modal message box, returns its text and answers it with the given button
        /// (found by its text first: Mono's buttons don't all carry their DialogResult).
        /// </summary>
        public string AnswerMessageBox(DialogResult answer)
        {
            Form box = null;
            Wait(() => (box = Ui(() => OpenForms().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"))) != null, "message box");
            return Ui(() =>
            {
                string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                Button[] buttons = (Button[])box.GetType().GetField("buttons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                (buttons.FirstOrDefault(b => b != null && b.Text == answer.ToString()) ?? buttons.First(b => b != null && b.DialogResult == answer)).PerformClick();
                return text;
            });
            WaitHandled(box);
        }

        /// <summary>
        /// Waits until the toolbox handler that showed the answered dialog has finished, or shows another dialog.
        /// </summary>
        private void WaitHandled(Form answered)
        {
            Wait(() => Exited || Ui(() => !ToolBox.IsShowDialog || OpenForms().Any(f => f != answered && f.Modal)), "dialog handled");
        }

        /// <summary>
        /// Waits for a modal file dialog and answers it with this path (null cancels).
        /// </summary>
        public void AnswerFileDialog(string path)
        {
            Form dialog = null;
            Wait(() => (dialog = Ui(() => OpenForms().FirstOrDefault(f => f.GetType().Name == "DialogForm"))) != null, "file dialog");
            Ui(() =>
            {
                List<Control> all = Descendants(dialog).ToList();
                if (path == null)
                {
                    all.OfType<Button>().First(b => b.DialogResult == DialogResult.Cancel || b.Text == "Cancel").PerformClick();
                    return;
                }
                ComboBox name = all.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                // a path among the recent names would be selected, and that can hang Mono's text box
                name.Items.Clear();
                name.Text = path;
                all.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save" || b.Text == "&Open" || b.Text == "&Save").PerformClick();
            });
            WaitHandled(dialog);
        }

        private static List<Form> OpenForms()
        {
            return Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
        }

        private static IEnumerable<Control> Descendants(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in Descendants(c)) yield return d;
            }
        }

        public static void Wait(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                try
                {
                    if (condition()) return;
                }
                catch (InvalidOperationException)
                {
                }
                if (DateTime.Now > end) throw new TimeoutException("waiting for " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>The program's pen listener as the pen core reaches it over IPC.</summary>
        public PenListenerRemote Core
        {
            get
            {
                if (!ChannelServices.RegisteredChannels.OfType<IpcClientChannel>().Any())
                {
                    ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                }
                return (PenListenerRemote)Activator.GetObject(typeof(PenListenerRemote), "ipc://" + PenListener.PortName + "/" + PenListener.OBJECT_URI);
            }
        }

        public void Dispose()
        {
            if (_thread.IsAlive)
            {
                try
                {
                    // ends the program as its window's close does, without the save question; its pen listener is
                    // released when the message loop ends (Mono's Application.Exit ends only the first program's loop)
                    PenListener listener = (PenListener)typeof(MainPreseForm).GetField("_penListener", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
                    Form.BeginInvoke(new Action(() =>
                    {
                        if (listener != null) listener.PenListenerStop();
                        ZCanvasProperties.IsUpdate = false;
                        // Mono drops the closed window's WM_QUIT if the window is gone before it is read: post one
                        // through a window that stays
                        IntPtr stays = new Control().Handle;
                        Form.Close();
                        Type ui = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
                        ui.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(Form).Assembly.GetType("System.Windows.Forms.Msg"), typeof(IntPtr), typeof(IntPtr) }, null)
                            .Invoke(null, new object[] { stays, 0x12, IntPtr.Zero, IntPtr.Zero });
                    }));
                }
                catch (Exception)
                {
                }
                _thread.Join(10000);
            }
        }
    }
}
