namespace iwb.MouseControl
{
    /// <summary>
    /// PADファイル（用紙の定義）の情報。
    /// </summary>
    public static class PADFileInfo
    {
        /// <summary>書画カメラ範囲の大きさ（ペン座標）。</summary>
        public class Area
        {
            public float width;
            public float height;
        }

        public static Area DocCameraArea;
        public static float DocCameraAreaLeft;
        public static float DocCameraAreaTop;
        public static UserAreaManager UserAreaInfo = new UserAreaManager();
        public static UserAreaManager DeafultUserAreaInfo = new UserAreaManager();

        /// <summary>
        /// 共有WB用紙のページかどうかを返します。
        /// </summary>
        public static bool isComPaper(string page)
        {
            return false;
        }
    }

    /// <summary>
    /// ページごとのユーザ操作範囲を管理するクラス。
    /// </summary>
    public class UserAreaManager
    {
    }
}
