using System;

namespace iwb.MouseControl
{
    public delegate void PenDownEventHandler(string penSerial, string page, int x, int y);
    public delegate void PenMoveEventHandler(string penSerial, string page, int x, int y);
    public delegate void PenUpEventHandler(string penSerial, string page, int x, int y);
    public delegate void HoverEventHandler(string penSerial, string page, int x, int y);
    public delegate void AppClosedEventHandler();
    public delegate int AppNotSelectedEventHandler();
    public delegate int AppSavedEventHandler();
    public delegate void AppSelectedEventHandler(string openFilePath, IntPtr coreHandle);
    public delegate void IconifiedEventHandler();
    public delegate int IsMouseEmulationEventHandler(string penSerial, string page, int x, int y);
    public delegate void MinimizedEventHandler();
    public delegate void AppShownEventHandler();

    /// <summary>
    /// ペンコアからの呼び出しを受信し、イベントとして通知するクラス。
    /// </summary>
    public class PenListener
    {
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
        /// ペンイベントを受け付けるかどうかです。
        /// </summary>
        public bool isPenReceive = false;

        /// <summary>
        /// 受信を終了します。
        /// </summary>
        public void PenListenerStop()
        {
        }
    }

    /// <summary>
    /// ペンイベントを処理するリスナーのインターフェイス。
    /// </summary>
    public interface IPenListener
    {
        event PenDownEventHandler PenDownEvent;
        event PenMoveEventHandler PenMoveEvent;
        event PenUpEventHandler PenUpEvent;

        void PenDown(string penSerial, string page, int x, int y);
        void PenMove(string penSerial, string page, int x, int y);
        void PenUp(string penSerial, string page, int x, int y);
    }
}
