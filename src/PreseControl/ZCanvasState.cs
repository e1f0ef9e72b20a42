using System;
using System.Drawing;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ペンで何を描くかを表すステートの基底クラス。
    /// </summary>
    public abstract class ZCanvasState
    {
    }

    /// <summary>
    /// プレゼン画面で使うステートの基底クラス。
    /// </summary>
    public abstract class ZCanvasStatePrese : ZCanvasState
    {
        /// <summary>キャンバスビューの参照です。</summary>
        public CanvasView CanvasView;
    }

    /// <summary>ペン</summary>
    public class ZCanvasStatePen : ZCanvasStatePrese { }
    /// <summary>マーカー</summary>
    public class ZCanvasStateMarker : ZCanvasStatePrese { }
    /// <summary>直線</summary>
    public class ZCanvasStateLine : ZCanvasStatePrese { }
    /// <summary>矢印線</summary>
    public class ZCanvasStateArrowLine : ZCanvasStatePrese { }
    /// <summary>矩形</summary>
    public class ZCanvasStateRectangle : ZCanvasStatePrese { }
    /// <summary>円</summary>
    public class ZCanvasStateCircle : ZCanvasStatePrese { }
    /// <summary>三角形</summary>
    public class ZCanvasStateTriangle : ZCanvasStatePrese { }
    /// <summary>選択</summary>
    public class ZCanvasStateSelect : ZCanvasStatePrese { }
}
