// Stand-in for the pen core (the host program that reads the digital pens). It plays a script
// file of pen-core calls against the running OpenSTAGEAppPrese over IpcChannel, prints each
// result, and prints the notices (EmulationCtrl) the program sends it. See README.md.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using iwb.MouseControl;

namespace PenCoreStub
{
    public static class Program
    {
        /// <summary>Usage: PenCore.exe script.txt (one call a line; '#' starts a comment).</summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono PenCore.exe <script>");
                return 2;
            }
            PenCoreNotice notices = new PenCoreNotice();
            notices.Received += (message, core) => Console.WriteLine("notice: " + message + " (handle " + core + ")");
            ChannelServices.RegisterChannel(new IpcServerChannel("PenCore", PenCoreNotice.PortName), false);
            RemotingServices.Marshal(notices, PenCoreNotice.OBJECT_URI);
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            PenListenerRemote app = (PenListenerRemote)Activator.GetObject(typeof(PenListenerRemote), "ipc://" + PenListener.PortName + "/" + PenListener.OBJECT_URI);
            IntPtr handle = new IntPtr(Process.GetCurrentProcess().Id);
            bool connected = false;

            foreach (string raw in File.ReadAllLines(args[0]))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                DateTime end = DateTime.Now.AddSeconds(30);
                while (true)
                {
                    try
                    {
                        Console.WriteLine(line + " -> " + Play(app, handle, t, line));
                        connected = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // wait for the program to start listening
                        if (connected || DateTime.Now > end || ex is FormatException || ex is IndexOutOfRangeException)
                        {
                            Console.WriteLine(line + " -> error: " + ex.Message);
                            break;
                        }
                        Thread.Sleep(500);
                    }
                }
            }
            Thread.Sleep(500);
            return 0;
        }

        private static string Play(PenListenerRemote app, IntPtr handle, string[] t, string line)
        {
            switch (t[0])
            {
                case "select":
                    app.AppSelected(line.Substring(6).Trim().Trim('"'), handle);
                    return "done";
                case "show": app.AppShown(); return "done";
                case "hide": return Result(app.AppNotSelected());
                case "iconify": app.Iconified(); return "done";
                case "minimize": app.Minimized(); return "done";
                case "save": return Result(app.AppSaved());
                case "close":
                    try
                    {
                        app.AppClosed();
                    }
                    catch (RemotingException)
                    {
                        return "done (the program ended before answering)";
                    }
                    return "done";
                case "sleep": Thread.Sleep(int.Parse(t[1])); return "done";
            }
            string serial = t[1], page = t[2];
            int x = int.Parse(t[3]), y = int.Parse(t[4]);
            switch (t[0])
            {
                case "emulation": return Result(app.IsMouseEmulation(serial, page, x, y));
                case "down": app.PenDown(serial, page, x, y); return "done";
                case "move": app.PenMove(serial, page, x, y); return "done";
                case "up": app.PenUp(serial, page, x, y); return "done";
                case "hover": app.Hover(serial, page, x, y); return "done";
            }
            throw new FormatException("unknown call " + t[0]);
        }

        private static string Result(int ret)
        {
            return ret + (ret == 0 ? " (SUCCESS)" : ret == 1 ? " (CANCEL)" : " (ERROR)");
        }
    }
}
