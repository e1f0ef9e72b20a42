/*
 * Passes each pen down, move and up call, unchanged, to its matching event, so other classes can
 * subscribe to events instead of implementing IPenListener. A call that arrives while no handler
 * is subscribed is dropped.
 */
using iwb.MouseControl;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ペンイベントをそのまま通知するリスナー。
    /// </summary>
    public class PresePenListener : IPenListener
    {
        public event PenDownEventHandler PenDownEvent;
        public event PenMoveEventHandler PenMoveEvent;
        public event PenUpEventHandler PenUpEvent;

        public void PenDown(string penSerial, string page, int x, int y)
        {
            if (PenDownEvent != null) PenDownEvent(penSerial, page, x, y);
        }

        public void PenMove(string penSerial, string page, int x, int y)
        {
            if (PenMoveEvent != null) PenMoveEvent(penSerial, page, x, y);
        }

        public void PenUp(string penSerial, string page, int x, int y)
        {
            if (PenUpEvent != null) PenUpEvent(penSerial, page, x, y);
        }
    }
}
