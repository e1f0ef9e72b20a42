/*
 * Turns one pen stroke, from down to up, into a shape on a page. PenDown converts the point and
 * asks the ZCanvasState to begin a shape, PenMove passes each new segment to the state, and PenUp
 * finishes the shape, drops tiny two-point shapes and reports a change. Subclasses only decide how
 * raw coordinates become page-image pixels. Each instance holds one stroke's shape and points, so
 * pens drawing at the same time each need their own controller.
 */
using System;
using System.Drawing;
using iwb.OpenSTAGE.Common;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ペン1本の操作（ダウンからアップまで）をキャンバスへ伝えるクラスの基底クラス。
    /// 描いている途中の図形をペンごとに持つため、複数のペンが同時に描けます。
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

        /// <summary>操作の種類です。AppPenMode の時だけ描画します。</summary>
        public MODE Mode;

        /// <summary>ペンのシリアル番号です。</summary>
        protected readonly string _penSerial;
        /// <summary>描くページです。</summary>
        protected readonly ZCanvas _canvas;
        /// <summary>何を描くかのステートです。</summary>
        protected readonly ZCanvasState _state;

        /// <summary>操作中の図形です。</summary>
        private Shape _shape;
        /// <summary>ペンダウンの点です。</summary>
        private PointF _downPoint;
        /// <summary>直前の点です。</summary>
        private PointF _lastPoint;

        /// <summary>コンストラクタ。ペンダウンごとに作ります。</summary>
        protected PenCanvasController(string penSerial, ZCanvas canvas, ZCanvasState state)
        {
            _penSerial = penSerial;
            _canvas = canvas;
            _state = state;
        }

        /// <summary>
        /// 受け取った座標をページ画像の画素座標に変換します。
        /// </summary>
        protected abstract PointF toImagePoint(int x, int y);

        /// <summary>ペンダウン：現在のステートで描き始めます。</summary>
        public virtual void PenDown(int x, int y)
        {
            // With no page or state, or outside AppPenMode, no shape is begun. `_shape` then stays
            // null, so the later move and up calls return at once.
            if (_canvas == null || _state == null || Mode != MODE.AppPenMode)
            {
                return;
            }
            // Both points start at the down point, so the first move draws from there and PenUp
            // can tell whether a select operation moved at all.
            _downPoint = _lastPoint = toImagePoint(x, y);
            _shape = _state.Begin(_canvas, _penSerial, _downPoint);
        }

        /// <summary>ペン移動：描いている図形を更新します。</summary>
        public virtual void PenMove(int x, int y)
        {
            if (_shape == null)
            {
                return;
            }
            PointF p = toImagePoint(x, y);
            // The state receives both the previous point and the new point, so it can add a
            // segment or stretch the shape from one to the next.
            _state.Continue(_shape, _lastPoint, p);
            _lastPoint = p;
            _canvas.RefreshShapes();
        }

        /// <summary>ペンアップ：図形を確定し、ページの変更を知らせます。</summary>
        public virtual void PenUp(int x, int y)
        {
            if (_shape == null)
            {
                return;
            }
            // The up point is handled as a final move first, so the shape ends exactly where the
            // pen was lifted.
            PenMove(x, y);
            if (_state is ZCanvasStateSelect)
            {
                // 制御点を消します
                _canvas.SelectedShape = null;
            }
            // A shape is dropped only when both its width and height are under
            // CommonProperties.minsize. A long thin line is kept because one side is large enough.
            if (_state is ZCanvasStateTwoPoint && _shape.Bounds.Width < CommonProperties.minsize && _shape.Bounds.Height < CommonProperties.minsize)
            {
                // 幅も高さも最小サイズに満たない図形（直線・矢印・矩形・円・三角形）は残しません
                _canvas.Shapes.Remove(_shape);
            }
            // 選択で動かさなかった場合は変更なし
            else if (!(_state is ZCanvasStateSelect) || _lastPoint != _downPoint)
            {
                // For selection, a change is reported only when the pen ends somewhere other than
                // where it went down. Every other kept shape always reports a change.
                _canvas.ShapeChanged();
            }
            // Clearing the shape makes any further move or up call for this stroke do nothing.
            _shape = null;
        }
    }

    /// <summary>
    /// 用紙上のペン操作（ペン座標、677.28/インチ）をページへ伝えるクラス。
    /// </summary>
    public class PresePenCanvasController : PenCanvasController
    {
        /// <summary>コンストラクタ。</summary>
        public PresePenCanvasController(string penSerial, ZCanvas canvas, ZCanvasState state) : base(penSerial, canvas, state) { }

        /// <summary>ペン座標をページ画像の画素座標にします。</summary>
        protected override PointF toImagePoint(int x, int y)
        {
            return _canvas.PenToImagePoint(x, y);
        }
    }

    /// <summary>
    /// 投影シート上のペン操作（画面座標）を選択ページへ伝えるクラス。
    /// </summary>
    public class ProjectorPenCanvasController : PenCanvasController
    {
        /// <summary>コンストラクタ。</summary>
        public ProjectorPenCanvasController(string penSerial, ZCanvas canvas, ZCanvasState state) : base(penSerial, canvas, state) { }

        /// <summary>画面座標をキャンバス上の位置にし、表示の拡大率で割ります。</summary>
        protected override PointF toImagePoint(int x, int y)
        {
            Point client = _canvas.PointToClient(new Point(x, y));
            // PointToClient gives a position on the displayed page, and dividing by the zoom
            // undoes the display scaling; for example client point (300, 150) at zoom 1.5 becomes
            // image pixel (200, 100).
            return new PointF(client.X / _canvas.Zoom, client.Y / _canvas.Zoom);
        }
    }
}
