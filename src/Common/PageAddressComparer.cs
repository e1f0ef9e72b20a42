using System;
using System.Collections.Generic;

namespace iwb.OpenSTAGE.Common
{
    /// <summary>
    /// ページアドレス "a.b.c.d" を項目ごとに数値として比較するクラス。
    /// </summary>
    public class PageAddressComparer : IComparer<string>
    {
        /// <summary>
        /// 2つのページアドレスを比較します。
        /// </summary>
        public int Compare(string x, string y)
        {
            string[] xs = x.Split('.');
            string[] ys = y.Split('.');
            for (int i = 0; i < Math.Min(xs.Length, ys.Length); i++)
            {
                long xn, yn;
                // Fields that both parse as long compare as numbers, so "10" sorts after "9";
                // otherwise ordinal text order applies. When every shared field ties, the address
                // with fewer fields sorts first, so "1.2" comes before "1.2.0".
                int ret = long.TryParse(xs[i], out xn) && long.TryParse(ys[i], out yn)
                    ? xn.CompareTo(yn) : string.CompareOrdinal(xs[i], ys[i]);
                if (ret != 0)
                {
                    return ret;
                }
            }
            return xs.Length.CompareTo(ys.Length);
        }
    }
}
