using System;
using System.Collections.Generic;

namespace iwb.MouseControl
{
    /// <summary>
    /// 図面アイコンセットの設定。
    /// </summary>
    public class DiagramSettings
    {
    }

    /// <summary>
    /// 図面アイコンセットを読み込むクラス。
    /// </summary>
    public static class DiagramConfig
    {
        public static Dictionary<string, DiagramSettings> GetDiagramSettings()
        {
            return new Dictionary<string, DiagramSettings>();
        }

        public static void CreateWorkDir(string dir)
        {
            throw new NotImplementedException("issue 6");
        }

        public static void UncompressZip(string zipPath, string dir)
        {
            throw new NotImplementedException("issue 6");
        }

        public static DiagramSettings DiagramSettingFileLoad(string xmlPath, ref string error)
        {
            throw new NotImplementedException("issue 6");
        }

        public static void CopyDirectory(string src, string dst)
        {
            throw new NotImplementedException("issue 6");
        }
    }
}
