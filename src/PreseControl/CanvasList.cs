/*
 * Keeps the ordered list of ZCanvas pages and lets them be looked up by page address or position.
 * The Add overloads all end in the one that sets the canvas's Owner, so every page in the list
 * refers back to it. OnPPGSave relays a page's change to PPGSaveEvent subscribers.
 */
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

        /// <summary>ページ数です。</summary>
        public int Count { get { return _canvases.Count; } }
        /// <summary>index 番目のページです。</summary>
        public ZCanvas this[int index] { get { return _canvases[index]; } }

        /// <summary>そのページアドレスのページがあるかを返します。</summary>
        public bool Contains(string pageName) { return Find(pageName) != null; }
        /// <summary>そのページアドレスのページを返します。無ければ null です。</summary>
        public ZCanvas Find(string pageName) { return _canvases.Find(c => c.PageName == pageName); }
        /// <summary>ページの位置を返します。無ければ -1 です。</summary>
        public int Find(ZCanvas canvas) { return _canvases.IndexOf(canvas); }

        /// <summary>ページを末尾に追加します。</summary>
        public void Add(ZCanvas canvas)
        {
            // Owner is set before the page joins the list, linking each page back to the list that
            // holds it.
            canvas.Owner = this;
            _canvases.Add(canvas);
        }

        /// <summary>ページ画像（"アドレス.png"）からページを作って追加します。</summary>
        public void Add(string pngPath)
        {
            Add(new ZCanvas(pngPath));
        }

        /// <summary>ページ画像と、そのページの .bin の内容（描画）からページを作って追加します。</summary>
        public void Add(string pngPath, byte[] binData)
        {
            ZCanvas canvas = new ZCanvas(pngPath);
            // The drawing data is loaded into the canvas before it is added, so the page joins the
            // list already populated.
            canvas.LoadPageData(binData);
            Add(canvas);
        }

        /// <summary>ページを一覧から外します。</summary>
        internal void Remove(ZCanvas canvas) { _canvases.Remove(canvas); }

        /// <summary>一覧を空にします。</summary>
        public void Clear() { _canvases.Clear(); }

        /// <summary>ページの内容が変わったことを PPGSaveEvent で知らせます。</summary>
        internal void OnPPGSave(ZCanvas canvas)
        {
            if (PPGSaveEvent != null)
            {
                // The sender passed to subscribers is the page address string, not the list or the
                // canvas.
                PPGSaveEvent(canvas.PageName, EventArgs.Empty);
            }
        }

        public IEnumerator<ZCanvas> GetEnumerator() { return _canvases.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
