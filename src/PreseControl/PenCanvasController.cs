using System;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ペン1本の操作をキャンバスへ伝えるクラスの基底クラス。
    /// </summary>
    public abstract class PenCanvasController
    {
        /// <summary>操作の種類。</summary>
        public enum MODE
        {
            /// <summary>アプリケーションのペン操作</summary>
            AppPenMode,
            /// <summary>マウス操作</summary>
            MouseMode
        }

        /// <summary>操作の種類です。</summary>
        public MODE Mode;

        protected readonly string _penSerial;
        protected readonly ZCanvas _canvas;
        protected readonly ZCanvasState _state;

        protected PenCanvasController(string penSerial, ZCanvas canvas, ZCanvasState state)
        {
            _penSerial = penSerial;
            _canvas = canvas;
            _state = state;
        }

        public virtual void PenDown(int x, int y)
        {
            throw new NotImplementedException("issue 5");
        }

        public virtual void PenMove(int x, int y)
        {
            throw new NotImplementedException("issue 5");
        }

        public virtual void PenUp(int x, int y)
        {
            throw new NotImplementedException("issue 5");
        }
    }

    /// <summary>
    /// 用紙上のペン操作をページへ伝えるクラス。
    /// </summary>
    public class PresePenCanvasController : PenCanvasController
    {
        public PresePenCanvasController(string penSerial, ZCanvas canvas, ZCanvasState state) : base(penSerial, canvas, state) { }
    }

    /// <summary>
    /// 投影シート上のペン操作（画面座標）を選択ページへ伝えるクラス。
    /// </summary>
    public class ProjectorPenCanvasController : PenCanvasController
    {
        public ProjectorPenCanvasController(string penSerial, ZCanvas canvas, ZCanvasState state) : base(penSerial, canvas, state) { }
    }
}
