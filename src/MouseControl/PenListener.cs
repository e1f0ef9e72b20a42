/*
 * Receives calls from the pen core over an IPC server channel and raises them as events on the
 * thread that created the PenListener. The constructor publishes a PenListenerRemote, which
 * forwards every remote call into PenListener's internal methods. Those methods marshal onto the
 * UI thread with Control.Invoke, so the core's call blocks until the handlers finish, and return
 * values reach the core. Pen events pass through raisePen, which drops them while isPenReceive is
 * false. Teardown waits for the UI thread's message loop to exit.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;

namespace iwb.MouseControl
{
    /// <summary>ペンが紙に触れた時</summary>
    public delegate void PenDownEventHandler(string penSerial, string page, int x, int y);
    /// <summary>ペンが紙の上を動いた時</summary>
    public delegate void PenMoveEventHandler(string penSerial, string page, int x, int y);
    /// <summary>ペンが紙から離れた時</summary>
    public delegate void PenUpEventHandler(string penSerial, string page, int x, int y);
    /// <summary>ペンが紙の上に浮いている時</summary>
    public delegate void HoverEventHandler(string penSerial, string page, int x, int y);
    /// <summary>アプリケーションの終了依頼</summary>
    public delegate void AppClosedEventHandler();
    /// <summary>アプリケーションの非表示依頼（結果を返します）</summary>
    public delegate int AppNotSelectedEventHandler();
    /// <summary>保存依頼（結果を返します）</summary>
    public delegate int AppSavedEventHandler();
    /// <summary>アプリケーションの選択（開くファイルとペンコアのハンドル）</summary>
    public delegate void AppSelectedEventHandler(string openFilePath, IntPtr coreHandle);
    /// <summary>アイコン化依頼</summary>
    public delegate void IconifiedEventHandler();
    /// <summary>マウスエミュレーションするかの問い合わせ（結果を返します）</summary>
    public delegate int IsMouseEmulationEventHandler(string penSerial, string page, int x, int y);
    /// <summary>最小化依頼</summary>
    public delegate void MinimizedEventHandler();
    /// <summary>表示依頼</summary>
    public delegate void AppShownEventHandler();

    /// <summary>
    /// ペンコアからの呼び出しを受信し、イベントとしてUIスレッドで通知するクラス。
    /// ペンコアとは IpcChannel（ポート名は環境変数 PRESE_IPC_PORT、既定 "OpenSTAGEAppPrese"）で通信します。
    /// </summary>
    public class PenListener
    {
        /// <summary>ペンコアが呼び出すオブジェクトのURIです。</summary>
        public const string OBJECT_URI = "PenListener";

        /// <summary>
        /// These events are invoked on the UI thread through OnUi; the methods that return int hand
        /// their handler's result back to the pen core.
        /// </summary>
        public event PenDownEventHandler PenDownEvent;
        public event PenMoveEventHandler PenMoveEvent;
        public event PenUpEventHandler PenUpEvent;
        public event HoverEventHandler HoverEvent;
        public event AppClosedEventHandler AppClosedEvent;
        public event AppNotSelectedEventHandler AppNotSelectedEvent;
        public event AppSavedEventHandler AppSavedEvent;
        public event AppSelectedEventHandler AppSelectedEvent;
        public event IconifiedEventHandler IconifiedEvent;
        public event IsMouseEmulationEventHandler IsMouseEmulationEvent;
        public event MinimizedEventHandler MinimizedEvent;
        public event AppShownEventHandler AppShownEvent;

        /// <summary>
        /// ペンイベントを受け付けるかどうかです。false の間、ペンイベントは捨てられます。
        /// </summary>
        public bool isPenReceive = false;

        /// <summary>イベントを通知するUIスレッドのコントロールです。</summary>
        private readonly Control _uiControl = new Control();

        /// <summary>UIスレッド（作成したスレッド）です。</summary>
        private readonly Thread _uiThread = Thread.CurrentThread;

        private readonly IpcServerChannel _channel;
        private readonly PenListenerRemote _remote;

        /// <summary>
        /// コンストラクタ。UIスレッドで作成し、ペンコアからの受信を開始します。
        /// </summary>
        public PenListener()
        {
            // Invoke needs a window handle. Forcing its creation here lets remote calls that
            // arrive before any form is shown still reach the UI thread.
            _uiControl.CreateControl();
            // The channel listens on the port name from PortName; registering fails if that name
            // is already taken on the machine.
            _channel = new IpcServerChannel("PenListener", PortName);
            ChannelServices.RegisterChannel(_channel, false);
            _remote = new PenListenerRemote(this);
            RemotingServices.Marshal(_remote, OBJECT_URI);
        }

        /// <summary>
        /// 受信に使うIPCのポート名です。
        /// </summary>
        public static string PortName
        {
            get { return Environment.GetEnvironmentVariable("PRESE_IPC_PORT") ?? "OpenSTAGEAppPrese"; }
        }

        /// <summary>
        /// 受信を終了します。受信中の呼び出し（ペンコアの終了依頼）に応答を返し、終了が取り消された後も受信を続けるため、
        /// 実際の終了はUIスレッドのメッセージループが終わる時（アプリケーションの終了時）に行います。
        /// </summary>
        public void PenListenerStop()
        {
            // Removing before adding keeps repeated PenListenerStop calls from subscribing
            // uiThreadExit more than once.
            Application.ThreadExit -= uiThreadExit;
            Application.ThreadExit += uiThreadExit;
        }

        /// <summary>
        /// UIスレッドの終了時に、ペンコアが呼び出すオブジェクトとチャンネルを解放します。
        /// </summary>
        private void uiThreadExit(object sender, EventArgs e)
        {
            // ThreadExit is raised for every thread whose message loop ends, so only the UI
            // thread's exit triggers teardown.
            if (Thread.CurrentThread != _uiThread)
            {
                return;
            }
            Application.ThreadExit -= uiThreadExit;
            // Teardown runs only if this exact channel is still registered under its name; the
            // remote object is disconnected before the channel is removed.
            if (ChannelServices.GetChannel(_channel.ChannelName) == _channel)
            {
                RemotingServices.Disconnect(_remote);
                ChannelServices.UnregisterChannel(_channel);
            }
        }

        /// <summary>
        /// UIスレッドで処理を実行し、その結果を返します。
        /// </summary>
        internal T OnUi<T>(Func<T> func)
        {
            // Invoke runs func synchronously on the UI thread and returns its result as object,
            // which is cast back to T. Any exception from the handler is rethrown to the caller.
            return (T)_uiControl.Invoke(func);
        }

        /// <summary>
        /// 受け付け中ならペンイベントをUIスレッドで通知します。
        /// </summary>
        private void raisePen(Action raise)
        {
            // 開く・保存でUIスレッドが止まっている間に届いたイベントもその場で捨てる
            if (!isPenReceive)
            {
                return;
            }
            // The flag is checked again on the UI thread because it can turn false while the call
            // waits in the queue. The dummy 0 only satisfies OnUi's return type.
            OnUi(() =>
            {
                if (isPenReceive)
                {
                    raise();
                }
                return 0;
            });
        }

        internal void PenDown(string penSerial, string page, int x, int y) { raisePen(() => PenDownEvent(penSerial, page, x, y)); }
        internal void PenMove(string penSerial, string page, int x, int y) { raisePen(() => PenMoveEvent(penSerial, page, x, y)); }
        internal void PenUp(string penSerial, string page, int x, int y) { raisePen(() => PenUpEvent(penSerial, page, x, y)); }
        internal void Hover(string penSerial, string page, int x, int y) { raisePen(() => HoverEvent(penSerial, page, x, y)); }
        /// <summary>
        /// Application-level calls do not consult isPenReceive; they always reach their handlers.
        /// </summary>
        internal void AppClosed() { OnUi(() => { AppClosedEvent(); return 0; }); }
        /// <summary>
        /// The handler's int return value goes back through PenListenerRemote to the pen core as
        /// the result of the remote call.
        /// </summary>
        internal int AppNotSelected() { return OnUi(() => AppNotSelectedEvent()); }
        internal int AppSaved() { return OnUi(() => AppSavedEvent()); }
        internal void AppSelected(string path, IntPtr coreHandle) { OnUi(() => { AppSelectedEvent(path, coreHandle); return 0; }); }
        internal void Iconified() { OnUi(() => { IconifiedEvent(); return 0; }); }
        internal int IsMouseEmulation(string penSerial, string page, int x, int y) { return OnUi(() => IsMouseEmulationEvent(penSerial, page, x, y)); }
        internal void Minimized() { OnUi(() => { MinimizedEvent(); return 0; }); }
        internal void AppShown() { OnUi(() => { AppShownEvent(); return 0; }); }
    }

    /// <summary>
    /// ペンコアが IpcChannel 経由で呼び出すオブジェクト。呼び出しを PenListener へ渡します。
    /// </summary>
    public class PenListenerRemote : MarshalByRefObject
    {
        /// <summary>
        /// Only the listener is held; every public method is a pass-through running on a remoting
        /// thread, and PenListener moves the call to the UI thread.
        /// </summary>
        private readonly PenListener _listener;

        public PenListenerRemote(PenListener listener)
        {
            _listener = listener;
        }

        /// <summary>ペンコアが使い続ける間、破棄されないようにします。</summary>
        public override object InitializeLifetimeService()
        {
            // An unlimited lease keeps the published object reachable for as long as the core uses
            // it; uiThreadExit disconnects it explicitly.
            return null;
        }

        public void PenDown(string penSerial, string page, int x, int y) { _listener.PenDown(penSerial, page, x, y); }
        public void PenMove(string penSerial, string page, int x, int y) { _listener.PenMove(penSerial, page, x, y); }
        public void PenUp(string penSerial, string page, int x, int y) { _listener.PenUp(penSerial, page, x, y); }
        public void Hover(string penSerial, string page, int x, int y) { _listener.Hover(penSerial, page, x, y); }
        /// <summary>アプリケーションの終了</summary>
        public void AppClosed() { _listener.AppClosed(); }
        /// <summary>アプリケーションの非表示</summary>
        public int AppNotSelected() { return _listener.AppNotSelected(); }
        /// <summary>保存依頼</summary>
        public int AppSaved() { return _listener.AppSaved(); }
        /// <summary>アプリケーションの選択（開く .ppg のパスとペンコアのハンドル）</summary>
        public void AppSelected(string openFilePath, IntPtr coreHandle) { _listener.AppSelected(openFilePath, coreHandle); }
        /// <summary>アイコン化</summary>
        public void Iconified() { _listener.Iconified(); }
        /// <summary>マウスエミュレーションするかの問い合わせ</summary>
        public int IsMouseEmulation(string penSerial, string page, int x, int y) { return _listener.IsMouseEmulation(penSerial, page, x, y); }
        /// <summary>最小化</summary>
        public void Minimized() { _listener.Minimized(); }
        /// <summary>表示</summary>
        public void AppShown() { _listener.AppShown(); }
    }

    /// <summary>
    /// ペンイベントを処理するリスナーのインターフェイス。
    /// </summary>
    public interface IPenListener
    {
        event PenDownEventHandler PenDownEvent;
        event PenMoveEventHandler PenMoveEvent;
        event PenUpEventHandler PenUpEvent;

        /// <summary>
        /// Implementers receive the same serial, page address and pen coordinates that the matching
        /// event handlers take.
        /// </summary>
        void PenDown(string penSerial, string page, int x, int y);
        void PenMove(string penSerial, string page, int x, int y);
        void PenUp(string penSerial, string page, int x, int y);
    }
}
