using System;
using System.Drawing;
using System.Windows.Forms;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// 選択したページを表示するビュー。
    /// </summary>
    public class CanvasView : UserControl
    {
        /// <summary>ペン操作の種類。</summary>
        public enum MODE
        {
            /// <summary>用紙上のペン操作</summary>
            PreseCanvasState,
            /// <summary>投影シート上のペン操作</summary>
            PresenterCanvasState
        }

        /// <summary>表示ページが変わった時に発生します。</summary>
        public event ChangedEventHandler PageChanged;

        /// <summary>表示ページに選択できる図形がない時に発生します。</summary>
        public event ChangedEventHandler shapeBtnUnSelect;

        private readonly CanvasList _canvasList = new CanvasList();

        public CanvasList CanvasList { get { return _canvasList; } }
        public MODE Mode { get; set; }
        public string JustBeforeCanvasName { get; set; }
        public int SelectedCanvasIndex { get; set; }
        public float Zoom { get; set; }
        public Panel CanvasPanel { get { return null; } }
        public float SelectedCanvasW_85 { get { throw new NotImplementedException("issue 3"); } }
        public float SelectedCanvasH_85 { get { throw new NotImplementedException("issue 3"); } }

        public ZCanvas GetSelectedCanvas()
        {
            return _canvasList.Count == 0 ? null : _canvasList[SelectedCanvasIndex];
        }

        public void SetSelectedCanvas(int index) { throw new NotImplementedException("issue 3"); }
        public void NextPage() { throw new NotImplementedException("issue 3"); }
        public void PrevPage() { throw new NotImplementedException("issue 3"); }
        public void JustBeforePage() { throw new NotImplementedException("issue 3"); }
        public void DeletePage() { throw new NotImplementedException("issue 3"); }
        public void Clear() { throw new NotImplementedException("issue 3"); }
        public ZCanvas CreateNewCanvas(string pageName, ZCanvas baseCanvas) { throw new NotImplementedException("issue 3"); }
        public ZCanvas CreateDocCameraCanvas(string pageName, string dir, string imagePath, int width, int height, float zoom, Size clientSize) { throw new NotImplementedException("issue 7"); }
        public float getImageZoom(Size imageSize, Size clientSize) { throw new NotImplementedException("issue 3"); }
        public void SetSelectedCanvasPositionCenter() { throw new NotImplementedException("issue 3"); }
        public bool isOnScrollBar(int x, int y) { throw new NotImplementedException("issue 3"); }
    }
}
