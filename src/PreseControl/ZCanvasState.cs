/*
 * Defines the drawing modes a pen can be in. On pen-down, Begin creates or picks a shape on the
 * given page and returns it. Continue is then called for each pen move with that returned shape,
 * so both calls must come from the same state. Stroke states add points to a line, two-point
 * states build a shape with TwoPointShape.Create and move its end point, and the select state
 * drags an existing shape. Colours and widths are read from ZCanvasProperties.getPen at pen-down
 * and passed into the shape then.
 */
using System;
using System.Drawing;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ペンで何を描くかを表すステートの基底クラス。
    /// 描いている途中の図形はペンごとに PenCanvasController が持ちます。
    /// </summary>
    public abstract class ZCanvasState
    {
        /// <summary>
        /// ペンダウンで図形を描き始めます。
        /// </summary>
        /// <param name="canvas">描くページ</param>
        /// <param name="penSerial">ペンのシリアル番号</param>
        /// <param name="p">ページ画像上の点</param>
        /// <returns>操作する図形（無ければ null）</returns>
        public abstract Shape Begin(ZCanvas canvas, string penSerial, PointF p);

        /// <summary>
        /// ペンの移動で図形を更新します。
        /// </summary>
        /// <param name="shape">操作中の図形</param>
        /// <param name="from">直前の点</param>
        /// <param name="to">新しい点</param>
        public abstract void Continue(Shape shape, PointF from, PointF to);
    }

    /// <summary>
    /// プレゼン画面で使うステートの基底クラス。
    /// </summary>
    public abstract class ZCanvasStatePrese : ZCanvasState
    {
        /// <summary>キャンバスビューの参照です。</summary>
        public CanvasView CanvasView;
    }

    /// <summary>
    /// ペンの動きをたどる線（ペン、マーカー）のステートの基底クラス。
    /// </summary>
    public abstract class ZCanvasStateStroke : ZCanvasStatePrese
    {
        /// <summary>ペンの設定から、このステートで描く線を作ります。</summary>
        protected abstract StrokeShape createStroke(string penSerial, PenProperties pen);

        /// <summary>最初の点を加えた線をページに追加します。</summary>
        public override Shape Begin(ZCanvas canvas, string penSerial, PointF p)
        {
            // getPen makes default settings for an unseen pen, so a first stroke still gets a
            // colour. The first point is added before AddShape, so the stroke already has a point
            // when it reaches the page.
            StrokeShape stroke = createStroke(penSerial, ZCanvasProperties.getPen(penSerial));
            stroke.AddPoint(p);
            canvas.AddShape(stroke);
            return stroke;
        }

        /// <summary>線に点を加えます。</summary>
        public override void Continue(Shape shape, PointF from, PointF to)
        {
            ((StrokeShape)shape).AddPoint(to);
        }
    }

    /// <summary>ペン</summary>
    public class ZCanvasStatePen : ZCanvasStateStroke
    {
        /// <summary>ペンの色と太さの線です。</summary>
        protected override StrokeShape createStroke(string penSerial, PenProperties pen)
        {
            // The last argument false marks a plain pen line; the marker state passes true, and it
            // reads back as IsMarker.
            return new StrokeShape(penSerial, pen.PenColor, pen.PenWidth, false);
        }
    }

    /// <summary>マーカー</summary>
    public class ZCanvasStateMarker : ZCanvasStateStroke
    {
        /// <summary>マーカーの色と太さの線です。</summary>
        protected override StrokeShape createStroke(string penSerial, PenProperties pen)
        {
            return new StrokeShape(penSerial, pen.MarkerColor, pen.MarkerWidth, true);
        }
    }

    /// <summary>
    /// ペンダウンからペンアップまでの2点で決まる図形のステートの基底クラス。
    /// </summary>
    public abstract class ZCanvasStateTwoPoint : ZCanvasStatePrese
    {
        /// <summary>図形の種類名（Shape の型名）です。</summary>
        protected abstract string ShapeType { get; }

        /// <summary>図形の色と太さで図形を描き始めます。</summary>
        public override Shape Begin(ZCanvas canvas, string penSerial, PointF p)
        {
            PenProperties pen = ZCanvasProperties.getPen(penSerial);
            // Uses the pen's shape colour and width, not its pen colour. The start point p stays
            // fixed; Continue changes only End.
            TwoPointShape shape = TwoPointShape.Create(ShapeType, penSerial, pen.ShapeColor, pen.ShapeWidth, p);
            canvas.AddShape(shape);
            return shape;
        }

        /// <summary>終点を動かします。</summary>
        public override void Continue(Shape shape, PointF from, PointF to)
        {
            ((TwoPointShape)shape).End = to;
        }
    }

    /// <summary>直線</summary>
    public class ZCanvasStateLine : ZCanvasStateTwoPoint
    {
        /// <summary>
        /// Each of these names must be a type name that TwoPointShape.Create accepts; the same five
        /// names are round-tripped in the page-data test.
        /// </summary>
        protected override string ShapeType { get { return "LineShape"; } }
    }

    /// <summary>矢印線</summary>
    public class ZCanvasStateArrowLine : ZCanvasStateTwoPoint
    {
        protected override string ShapeType { get { return "ArrowLineShape"; } }
    }

    /// <summary>矩形</summary>
    public class ZCanvasStateRectangle : ZCanvasStateTwoPoint
    {
        protected override string ShapeType { get { return "RectangleShape"; } }
    }

    /// <summary>円</summary>
    public class ZCanvasStateCircle : ZCanvasStateTwoPoint
    {
        protected override string ShapeType { get { return "CircleShape"; } }
    }

    /// <summary>三角形</summary>
    public class ZCanvasStateTriangle : ZCanvasStateTwoPoint
    {
        protected override string ShapeType { get { return "TriangleShape"; } }
    }

    /// <summary>選択</summary>
    public class ZCanvasStateSelect : ZCanvasStatePrese
    {
        /// <summary>ペンの下の図形を選び、制御点を表示します。図形が無ければキャンバスビューに知らせます。</summary>
        public override Shape Begin(ZCanvas canvas, string penSerial, PointF p)
        {
            // The FindShape result replaces any earlier selection, so touching empty paper clears
            // it. If CanvasView is unset, the unselect notice is skipped.
            canvas.SelectedShape = canvas.FindShape(p);
            if (canvas.SelectedShape == null && CanvasView != null)
            {
                CanvasView.OnShapeBtnUnSelect();
            }
            // A null return leaves nothing to drag, and Continue would fail on a null shape.
            return canvas.SelectedShape;
        }

        /// <summary>選んだ図形をペンの移動分だけ動かします。</summary>
        public override void Continue(Shape shape, PointF from, PointF to)
        {
            // Moves by the step between consecutive points, so the offsets add up over the drag.
            // Example: from (10,10) to (13,8) moves the shape by (3,-2).
            shape.Move(to.X - from.X, to.Y - from.Y);
        }
    }
}
