/*
 * Represents drawn page content as shapes in page-image pixels: freehand strokes, two-point
 * figures (line, arrow, rectangle, ellipse, triangle) and pasted images. Each shape draws itself,
 * reports its bounds, moves by an offset and hit-tests against its widened bounds. Write stores a
 * common header (type name, pen serial, ARGB colour, width) followed by the subclass body. Read
 * reads the same header and uses the type name to choose the body reader, so the class names are
 * part of the stored format and renaming a class breaks saved data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ページに描かれた図形の基底クラス。座標はページ画像の画素単位です。
    /// </summary>
    public abstract class Shape
    {
        /// <summary>描いたペンのシリアル番号</summary>
        public string PenSerial;
        /// <summary>色</summary>
        public Color Color;
        /// <summary>線の太さ</summary>
        public float Width;
        /// <summary>表示するかどうか（ペン一覧の選択）</summary>
        public bool Visible = true;

        protected Shape(string penSerial, Color color, float width)
        {
            PenSerial = penSerial;
            Color = color;
            Width = width;
        }

        /// <summary>図形を描画します。</summary>
        public abstract void Draw(Graphics g);

        /// <summary>図形を囲む矩形です。</summary>
        public abstract RectangleF Bounds { get; }

        /// <summary>図形を移動します。</summary>
        public abstract void Move(float dx, float dy);

        /// <summary>点が図形に当たるかどうかを返します。</summary>
        public virtual bool HitTest(PointF p)
        {
            RectangleF r = Bounds;
            // Widening by half the line width plus 4 pixels makes thin or zero-size shapes easy to
            // hit; for example a width of 4 widens each side by 6. The test is against the box,
            // not the drawn line.
            r.Inflate(Width / 2 + 4, Width / 2 + 4);
            return r.Contains(p);
        }

        /// <summary>図形の種類ごとの内容を書き出します。</summary>
        protected abstract void WriteBody(BinaryWriter w);

        /// <summary>図形を書き出します。</summary>
        public void Write(BinaryWriter w)
        {
            // The runtime class name is the type tag that Read's switch and TwoPointShape.Create
            // match on.
            w.Write(GetType().Name);
            // A null serial is written as an empty string, so it reads back as empty rather than
            // null.
            w.Write(PenSerial ?? "");
            // Alpha is stored together with the RGB channels as one Int32.
            w.Write(Color.ToArgb());
            w.Write(Width);
            WriteBody(w);
        }

        /// <summary>Write で書き出した図形を読み込みます。</summary>
        public static Shape Read(BinaryReader r)
        {
            string type = r.ReadString();
            string serial = r.ReadString();
            Color color = Color.FromArgb(r.ReadInt32());
            float width = r.ReadSingle();
            // StrokeShape and ImageShape read their own bodies. Every other tag goes to
            // TwoPointShape.Create, which throws InvalidDataException for a name it does not know.
            switch (type)
            {
                case "StrokeShape":
                    return StrokeShape.ReadBody(r, serial, color, width);
                case "ImageShape":
                    return ImageShape.ReadBody(r, serial);
                default:
                    // The start point is read first and passed to the constructor, which also uses
                    // it as the end until the next read sets End.
                    TwoPointShape shape = TwoPointShape.Create(type, serial, color, width, readPoint(r));
                    shape.End = readPoint(r);
                    return shape;
            }
        }

        protected static void writePoint(BinaryWriter w, PointF p)
        {
            w.Write(p.X);
            w.Write(p.Y);
        }

        protected static PointF readPoint(BinaryReader r)
        {
            // C# evaluates arguments left to right, so X is read before Y, matching the order
            // writePoint writes them.
            return new PointF(r.ReadSingle(), r.ReadSingle());
        }

        protected Pen createPen()
        {
            Pen pen = new Pen(Color, Width);
            // Round caps and joins make single points and sharp turns draw as smooth dots and
            // rounded corners.
            pen.StartCap = LineCap.Round;
            pen.EndCap = LineCap.Round;
            pen.LineJoin = LineJoin.Round;
            return pen;
        }
    }

    /// <summary>
    /// ペン・マーカーの線。
    /// </summary>
    public class StrokeShape : Shape
    {
        /// <summary>線を構成する点</summary>
        public List<PointF> Points = new List<PointF>();
        /// <summary>マーカー（半透明）かどうか</summary>
        public bool IsMarker;

        public StrokeShape(string penSerial, Color color, float width, bool isMarker)
            : base(penSerial, color, width)
        {
            IsMarker = isMarker;
        }

        /// <summary>点を追加します。</summary>
        public void AddPoint(PointF p)
        {
            Points.Add(p);
        }

        public override void Draw(Graphics g)
        {
            using (Pen pen = createPen())
            {
                if (IsMarker)
                {
                    // Marker strokes draw at alpha 128 whatever alpha the stored colour has, so
                    // the page shows through them.
                    pen.Color = Color.FromArgb(128, Color);
                }
                if (Points.Count == 1)
                {
                    // A one-point stroke is drawn as a 0.1-pixel segment so that the round caps
                    // show it as a dot of the pen's width. A stroke with no points draws nothing.
                    g.DrawLine(pen, Points[0], new PointF(Points[0].X + 0.1f, Points[0].Y));
                }
                else if (Points.Count > 1)
                {
                    g.DrawLines(pen, Points.ToArray());
                }
            }
        }

        public override RectangleF Bounds
        {
            get
            {
                // The extremes start at the opposite limits so the first point replaces all four
                // values.
                float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
                foreach (PointF p in Points)
                {
                    l = Math.Min(l, p.X); t = Math.Min(t, p.Y); r = Math.Max(r, p.X); b = Math.Max(b, p.Y);
                }
                // An empty stroke returns RectangleF.Empty instead of the inverted starting
                // values.
                return Points.Count == 0 ? RectangleF.Empty : RectangleF.FromLTRB(l, t, r, b);
            }
        }

        public override void Move(float dx, float dy)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                // PointF is a struct, so each list element has to be replaced; changing a copy
                // would not move the stroke.
                Points[i] = new PointF(Points[i].X + dx, Points[i].Y + dy);
            }
        }

        protected override void WriteBody(BinaryWriter w)
        {
            w.Write(IsMarker);
            // The count is written before the points so ReadBody knows how many pairs to read.
            w.Write(Points.Count);
            foreach (PointF p in Points)
            {
                writePoint(w, p);
            }
        }

        internal static Shape ReadBody(BinaryReader r, string serial, Color color, float width)
        {
            // The marker flag is read first because WriteBody writes it first.
            StrokeShape shape = new StrokeShape(serial, color, width, r.ReadBoolean());
            int count = r.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                shape.Points.Add(readPoint(r));
            }
            return shape;
        }
    }

    /// <summary>
    /// 始点と終点で決まる図形（直線、矢印、矩形、円、三角形）。
    /// </summary>
    public abstract class TwoPointShape : Shape
    {
        /// <summary>始点</summary>
        public PointF Start;
        /// <summary>終点</summary>
        public PointF End;

        protected TwoPointShape(string penSerial, Color color, float width, PointF start)
            : base(penSerial, color, width)
        {
            Start = start;
            // A new shape starts with zero size, End equal to Start, until the drawing state moves
            // End.
            End = start;
        }

        /// <summary>種類名から図形を作ります。</summary>
        public static TwoPointShape Create(string type, string penSerial, Color color, float width, PointF start)
        {
            switch (type)
            {
                case "LineShape": return new LineShape(penSerial, color, width, start);
                case "ArrowLineShape": return new ArrowLineShape(penSerial, color, width, start);
                case "RectangleShape": return new RectangleShape(penSerial, color, width, start);
                case "CircleShape": return new CircleShape(penSerial, color, width, start);
                case "TriangleShape": return new TriangleShape(penSerial, color, width, start);
            }
            throw new InvalidDataException(type);
        }

        public override RectangleF Bounds
        {
            // Normalised so the box is the same whichever way the pen was dragged; for example
            // Start (50, 10) and End (20, 40) give left 20, top 10, width 30, height 30.
            get { return RectangleF.FromLTRB(Math.Min(Start.X, End.X), Math.Min(Start.Y, End.Y), Math.Max(Start.X, End.X), Math.Max(Start.Y, End.Y)); }
        }

        public override void Move(float dx, float dy)
        {
            Start = new PointF(Start.X + dx, Start.Y + dy);
            End = new PointF(End.X + dx, End.Y + dy);
        }

        protected override void WriteBody(BinaryWriter w)
        {
            writePoint(w, Start);
            writePoint(w, End);
        }
    }

    /// <summary>直線</summary>
    public class LineShape : TwoPointShape
    {
        public LineShape(string penSerial, Color color, float width, PointF start) : base(penSerial, color, width, start) { }

        public override void Draw(Graphics g)
        {
            using (Pen pen = createPen())
            {
                g.DrawLine(pen, Start, End);
            }
        }
    }

    /// <summary>矢印線</summary>
    public class ArrowLineShape : TwoPointShape
    {
        public ArrowLineShape(string penSerial, Color color, float width, PointF start) : base(penSerial, color, width, start) { }

        public override void Draw(Graphics g)
        {
            using (Pen pen = createPen())
            {
                // AdjustableArrowCap sizes are multiples of the pen width, so thicker lines get
                // proportionally larger arrowheads.
                pen.CustomEndCap = new AdjustableArrowCap(4, 4);
                g.DrawLine(pen, Start, End);
            }
        }
    }

    /// <summary>矩形</summary>
    public class RectangleShape : TwoPointShape
    {
        public RectangleShape(string penSerial, Color color, float width, PointF start) : base(penSerial, color, width, start) { }

        public override void Draw(Graphics g)
        {
            using (Pen pen = createPen())
            {
                RectangleF r = Bounds;
                // Bounds is used instead of Start and End so that dragging up or left does not
                // produce a negative width or height.
                g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
        }
    }

    /// <summary>円（楕円）</summary>
    public class CircleShape : TwoPointShape
    {
        public CircleShape(string penSerial, Color color, float width, PointF start) : base(penSerial, color, width, start) { }

        public override void Draw(Graphics g)
        {
            using (Pen pen = createPen())
            {
                g.DrawEllipse(pen, Bounds);
            }
        }
    }

    /// <summary>三角形（底辺が下、頂点が上の中央）</summary>
    public class TriangleShape : TwoPointShape
    {
        public TriangleShape(string penSerial, Color color, float width, PointF start) : base(penSerial, color, width, start) { }

        public override void Draw(Graphics g)
        {
            using (Pen pen = createPen())
            {
                RectangleF r = Bounds;
                // The apex is the top centre of the box and the base is its bottom edge, so
                // dragging in any direction still gives an upright triangle.
                g.DrawPolygon(pen, new[] { new PointF(r.Left + r.Width / 2, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) });
            }
        }
    }

    /// <summary>
    /// 貼り付けた画像。
    /// </summary>
    public class ImageShape : Shape
    {
        /// <summary>画像</summary>
        public Bitmap Image;
        /// <summary>表示する位置と大きさ</summary>
        public RectangleF Rect;

        public ImageShape(string penSerial, Bitmap image, RectangleF rect)
            : base(penSerial, Color.Empty, 0)
        {
            Image = image;
            Rect = rect;
        }

        public override void Draw(Graphics g)
        {
            g.DrawImage(Image, Rect);
        }

        public override RectangleF Bounds
        {
            get { return Rect; }
        }

        public override void Move(float dx, float dy)
        {
            // Rect is a field, so Offset changes it in place; through a property it would only
            // change a copy.
            Rect.Offset(dx, dy);
        }

        protected override void WriteBody(BinaryWriter w)
        {
            writePoint(w, Rect.Location);
            // Width and height are written as a point pair so that writePoint and readPoint can be
            // reused.
            writePoint(w, new PointF(Rect.Width, Rect.Height));
            using (MemoryStream ms = new MemoryStream())
            {
                Image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                // The byte length comes first so ReadBody reads exactly the PNG's bytes and no
                // more.
                w.Write((int)ms.Length);
                w.Write(ms.ToArray());
            }
        }

        internal static Shape ReadBody(BinaryReader r, string serial)
        {
            PointF location = readPoint(r);
            PointF size = readPoint(r);
            byte[] png = r.ReadBytes(r.ReadInt32());
            using (MemoryStream ms = new MemoryStream(png))
            using (Bitmap loaded = new Bitmap(ms))
            {
                // A Bitmap created from a stream needs that stream open for as long as the bitmap
                // lives. The image is therefore copied into a new Bitmap before the stream and the
                // loaded bitmap are disposed.
                return new ImageShape(serial, new Bitmap(loaded), new RectangleF(location.X, location.Y, size.X, size.Y));
            }
        }
    }
}
