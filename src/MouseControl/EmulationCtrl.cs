/*
 * Sends named notices from this application to the pen core process over .NET Remoting IPC. Every
 * public method funnels into send, which registers one shared client channel on first use and then
 * calls Notice on a proxy to the core's published PenCoreNotice object. PenCoreNotice is the class
 * both processes share: the core serves it, and this side only uses its port name and URI to build
 * the proxy address. Any failure along the way is swallowed, so a notice to a core that is not
 * running is simply lost.
 */
using System;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace iwb.MouseControl
{
    /// <summary>
    /// ペンコアへ通知を送るクラス。
    /// ペンコアが公開する PenCoreNotice を IpcChannel（ポート名は環境変数 PRESE_CORE_PORT、
    /// 既定 "OpenSTAGEPenCore"）で呼び出します。ペンコアが受信していなければ通知は届きません。
    /// </summary>
    public static class EmulationCtrl
    {
        /// <summary>アプリケーションの起動を通知します。</summary>
        public static void SendMessageLoad()
        {
            // Load passes IntPtr.Zero because no core handle exists yet at startup; the other
            // notices pass back the handle the core supplied.
            send("Load", IntPtr.Zero);
        }

        /// <summary>マウスエミュレーションの無効化を通知します。</summary>
        public static void SendMessageDisabled(IntPtr coreHandle)
        {
            send("Disabled", coreHandle);
        }

        /// <summary>マウスエミュレーションの有効化を通知します。</summary>
        public static void SendMessageEnabled(IntPtr coreHandle)
        {
            send("Enabled", coreHandle);
        }

        /// <summary>ペンコアの復帰を通知します。</summary>
        public static void SendMessageRestore(IntPtr coreHandle)
        {
            send("Restore", coreHandle);
        }

        /// <summary>アプリケーションの終了を通知します。</summary>
        public static void SendMessageClose(IntPtr coreHandle)
        {
            send("Close", coreHandle);
        }

        /// <summary>
        /// 通知を送ります。届かなければ何もしません。
        /// </summary>
        private static void send(string message, IntPtr coreHandle)
        {
            try
            {
                // The check and the registration run under one lock, so two concurrent callers
                // cannot both find no client channel and both try to register one.
                lock (typeof(EmulationCtrl))
                {
                    if (!ChannelServices.RegisteredChannels.OfType<IpcClientChannel>().Any())
                    {
                        ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                    }
                }
                // GetObject only builds a proxy and does not contact the core. An unreachable core
                // shows up as an exception from the Notice call below, which the catch discards.
                PenCoreNotice core = (PenCoreNotice)Activator.GetObject(typeof(PenCoreNotice), "ipc://" + PenCoreNotice.PortName + "/" + PenCoreNotice.OBJECT_URI);
                core.Notice(message, coreHandle);
            }
            catch (Exception)
            {
                // ペンコアが起動していない
            }
        }
    }

    /// <summary>
    /// ペンコアが公開する、アプリケーションからの通知の受け口。
    /// </summary>
    public class PenCoreNotice : MarshalByRefObject
    {
        /// <summary>ペンコアが公開するオブジェクトのURIです。</summary>
        public const string OBJECT_URI = "PenCore";

        /// <summary>通知を受け取った時に発生します（通知名、ペンコアのハンドル）。</summary>
        public event Action<string, IntPtr> Received;

        /// <summary>ペンコアの受信に使うIPCのポート名です。</summary>
        public static string PortName
        {
            // The environment variable is read on every access, so a change to it affects the next
            // send; when it is unset, the built-in default name is used.
            get { return Environment.GetEnvironmentVariable("PRESE_CORE_PORT") ?? "OpenSTAGEPenCore"; }
        }

        /// <summary>通知を受け取ります。</summary>
        public void Notice(string message, IntPtr coreHandle)
        {
            // When nothing is subscribed, the notice is dropped without error.
            if (Received != null) Received(message, coreHandle);
        }

        /// <summary>ペンコアが受信し続ける間、破棄されないようにします。</summary>
        public override object InitializeLifetimeService()
        {
            // Returning null gives the object an unlimited lease, so remoting never collects it
            // while the core keeps it published.
            return null;
        }
    }

    /// <summary>
    /// ペンカーソルの案内を表示するクラス（案内の文言だけを持ちます）。
    /// </summary>
    public class PenCursorGuide
    {
        private static PenCursorGuide _instance;

        /// <summary>案内の文言です。</summary>
        public string Text;

        /// <summary>唯一のインスタンスを取得します。</summary>
        public static PenCursorGuide GetInstance()
        {
            // The instance is created on the first call, and every later call returns that same
            // object.
            return _instance ?? (_instance = new PenCursorGuide());
        }

        /// <summary>案内の文言を設定します。</summary>
        public void Initialize(string text)
        {
            Text = text;
        }
    }
}
