using System;
using System.Collections;
using System.Collections.Generic;

namespace iwb.OpenSTAGEAppPreseControl
{
    /// <summary>
    /// ページ（ZCanvas）の一覧。
    /// </summary>
    public class CanvasList : IEnumerable<ZCanvas>
    {
        private readonly List<ZCanvas> _canvases = new List<ZCanvas>();

        /// <summary>ページの内容が変わり、バックアップの保存が必要な時に発生します。</summary>
        public event EventHandler PPGSaveEvent;

        public int Count { get { return _canvases.Count; } }
        public ZCanvas this[int index] { get { return _canvases[index]; } }

        public bool Contains(string pageName) { return Find(pageName) != null; }
        public ZCanvas Find(string pageName) { return _canvases.Find(c => c.PageName == pageName); }
        public int Find(ZCanvas canvas) { return _canvases.IndexOf(canvas); }
        public void Add(ZCanvas canvas) { _canvases.Add(canvas); }
        public void Add(string pngPath) { throw new NotImplementedException("issue 3"); }
        public void Add(string pngPath, byte[] binData) { throw new NotImplementedException("issue 3"); }
        public void Clear() { _canvases.Clear(); }

        public IEnumerator<ZCanvas> GetEnumerator() { return _canvases.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
