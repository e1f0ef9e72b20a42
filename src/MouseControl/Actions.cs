using System;
using System.Collections.Generic;

namespace iwb.MouseControl
{
    /// <summary>
    /// 用紙の操作範囲に対する動作を実行するクラス。
    /// </summary>
    public class Actions
    {
        public UserAreaManager UserAreaInfo;
        public UserAreaManager DefaultUserAreaInfo;
        public AppConfig.TargetApplication DefaultTarget;
        public Dictionary<string, DiagramSettings> DiagramSettings = new Dictionary<string, DiagramSettings>();

        /// <summary>ツールボックスの機能を実行する操作が行われた時に発生します。</summary>
        public event EventHandler ActionToolBoxEvent;

        /// <summary>図面アイコンの貼り付けが要求された時に発生します。</summary>
        public event EventHandler ActionDiagramEvent;

        public void CheckPreseEventUserAreaBefore(AppConfig.TargetApplication setting, string page, int x, int y)
        {
        }

        public void CheckPreseEventUserAreaAfter(AppConfig.TargetApplication setting, string page, int x, int y)
        {
        }

        public void CheckEventUserAreaAfter(AppConfig.TargetApplication setting, string page, int x, int y)
        {
        }

        public bool isDefaultEventUserArea(AppConfig.TargetApplication setting, string page, int x, int y)
        {
            return false;
        }

        public void CheckComEventUserArea(AppConfig.TargetApplication setting, string areaName, string timing)
        {
        }

        public int getDiagramSettingsCount()
        {
            return DiagramSettings.Count;
        }

        public void SetDiagramSettings(string name, DiagramSettings settings)
        {
            DiagramSettings[name] = settings;
        }
    }
}
