using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using iwb.OpenSTAGE.Common;
using iwb.OpenSTAGEAppPrese;
using iwb.OpenSTAGEAppPreseControl;
using Xunit;

namespace OpenSTAGEAppPrese.Tests
{
    [Collection("app")]
    public class ToolBoxTests
    {
        private static CanvasView View(App app)
        {
            return (CanvasView)typeof(MainPreseForm).GetField("canvasView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app.Form);
        }

        private static Button Btn(App app, string text)
        {
            return app.Ui(() => App.FindButton(app.ToolBox, text));
        }

        [Fact]
        public void DialogButtonsRunTheFormsHandlersWhileIsShowDialog()
        {
            using (App app = App.Start())
            {
                foreach (string text in new[] { "開く", "保存", "画像保存", "全画像保存", "画像貼付", "図面" })
                {
                    app.Click(text);
                    App.Wait(() => app.Ui(() => app.ToolBox.IsShowDialog), text + " handler");
                    app.AnswerFileDialog(null);
                    App.Wait(() => !app.Ui(() => app.ToolBox.IsShowDialog), text + " end");
                }
                Assert.True(app.Ui(() => app.ToolBox.Visible));
            }
        }

        [Fact]
        public void ZoomButtonsChangeTheViewAndBtnZoomInitializeDisablesThem()
        {
            using (App app = App.Start())
            {
                app.Click("拡大");
                App.Wait(() => app.Ui(() => View(app).Zoom) == 1.25f, "magnified");
                app.Click("縮小");
                App.Wait(() => app.Ui(() => View(app).Zoom) == 1f, "reduced");

                app.Ui(() => app.ToolBox.btnZoomInitialize());
                Assert.False(app.Ui(() => Btn(app, "拡大").Enabled || Btn(app, "縮小").Enabled));
                app.Ui(() => { app.ToolBox.Canvas = new ZCanvas(); });
                Assert.True(app.Ui(() => Btn(app, "拡大").Enabled && Btn(app, "縮小").Enabled));
            }
        }

        [Fact]
        public void ToolButtonsSetCanvasStateShowItAndEnterPreseMode()
        {
            using (App app = App.Start())
            {
                var tools = new[]
                {
                    Tuple.Create("ペン", typeof(ZCanvasStatePen)), Tuple.Create("マーカー", typeof(ZCanvasStateMarker)),
                    Tuple.Create("直線", typeof(ZCanvasStateLine)), Tuple.Create("矢印", typeof(ZCanvasStateArrowLine)),
                    Tuple.Create("矩形", typeof(ZCanvasStateRectangle)), Tuple.Create("円", typeof(ZCanvasStateCircle)),
                    Tuple.Create("三角", typeof(ZCanvasStateTriangle)), Tuple.Create("選択", typeof(ZCanvasStateSelect)),
                };
                foreach (var tool in tools)
                {
                    app.Ui(() => { app.ToolBox.IsPreseMode = false; });
                    app.Click(tool.Item1);
                    app.Idle();
                    Assert.IsType(tool.Item2, app.Ui(() => ZCanvasProperties.CanvasState));
                    Assert.True(app.Ui(() => app.ToolBox.IsPreseMode && ((ToolBoxButton)Btn(app, tool.Item1)).Selected && ((ToolBoxButton)Btn(app, "プレゼン")).Selected));
                    Assert.Equal(2, app.Ui(() => app.ToolBox.Controls[0].Controls.OfType<ToolBoxButton>().Count(b => b.Selected)));
                }

                // 図形の選択解除はペンに戻す。ペン・マーカーはそのまま
                app.Ui(() => app.ToolBox.setBtnShapesUnSelect());
                Assert.IsType<ZCanvasStatePen>(app.Ui(() => ZCanvasProperties.CanvasState));
                app.Click("マーカー");
                app.Idle();
                app.Ui(() => app.ToolBox.setBtnShapesUnSelect());
                Assert.IsType<ZCanvasStateMarker>(app.Ui(() => ZCanvasProperties.CanvasState));
                app.Ui(() => app.ToolBox.setDefaultButtonSelect());
                Assert.IsType<ZCanvasStatePen>(app.Ui(() => ZCanvasProperties.CanvasState));
            }
        }

        [Fact]
        public void PaperActionsPerformTheNamedFunctionFromAnotherThread()
        {
            using (App app = App.Start())
            {
                app.ToolBox.m_Actions_ActionToolBoxEvent("Circle", EventArgs.Empty);
                Assert.IsType<ZCanvasStateCircle>(app.Ui(() => ZCanvasProperties.CanvasState));
                new Thread(() => app.ToolBox.m_Actions_ActionToolBoxEvent("OpenFile", EventArgs.Empty)).Start();
                app.AnswerFileDialog(null);
                app.ToolBox.m_Actions_ActionToolBoxEvent("Close", EventArgs.Empty);
                App.Wait(() => app.Exited, "program end");
            }
        }

        [Fact]
        public void FormSetStateShows()
        {
            using (App app = App.Start())
            {
                // ページが無い間は新規とゴミ箱は押せない（新規はフォームのハンドラが決める）
                Assert.False(app.Ui(() => Btn(app, "新規").Enabled || Btn(app, "ゴミ箱").Enabled));
                app.Ui(() => app.ToolBox.setBtnNewPageEnabled(true));
                Assert.True(app.Ui(() => Btn(app, "新規").Enabled));
                app.Ui(() => { app.ToolBox.Canvas = null; });
                Assert.False(app.Ui(() => Btn(app, "新規").Enabled));

                app.Ui(() => { app.ToolBox.NextPageButton.BtnEnabled = false; app.ToolBox.PrevPageButton.BtnEnabled = true; });
                Assert.False(app.Ui(() => Btn(app, "次へ").Enabled));
                Assert.True(app.Ui(() => Btn(app, "前へ").Enabled));

                app.Ui(() => app.ToolBox.setDisabledtAppSetting());
                Assert.False(app.Ui(() => Btn(app, "縦横").Enabled));
                app.Ui(() => app.ToolBox.setBtnFTCNotVisible());
                Assert.Null(Btn(app, "縦横"));
                Assert.Equal(app.Ui(() => app.ToolBox._clientSize), app.Ui(() => app.ToolBox.ClientSize));
            }
        }

        [Fact]
        public void LayoutSwitchKeepsEachPositionAndIsSavedAndRestored()
        {
            string home;
            using (App app = App.Start())
            {
                home = app.ConfigHome;
                Size vertical = app.Ui(() => app.ToolBox.Size);
                app.Click("縦横");
                app.Idle();
                Assert.Equal(FormType.ControlType.Horizontal, app.Ui(() => app.ToolBox.getCurrentControlType(FormType.ControlType.Vertical)));
                Assert.True(app.Ui(() => app.ToolBox.Width) > vertical.Width);
                Assert.Equal(new Point(120, 20), app.Ui(() => app.ToolBox.Location));
                app.Ui(() => { app.ToolBox.Location = new Point(200, 500); });
                app.Click("縦横");
                app.Idle();
                Assert.Equal(new Point(20, 60), app.Ui(() => app.ToolBox.Location));
                app.Click("縦横");
                app.Idle();
                Assert.Equal(new Point(200, 500), app.Ui(() => app.ToolBox.Location));
                app.Click("閉じる");
                App.Wait(() => app.Exited, "program end");
            }
            string settings = Path.Combine(home, "OpenSTAGE", "Adapter2", "AppSettings_Prese.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(settings);
            Assert.Equal("Horizontal", doc.SelectSingleNode("/AppSettings/BtnFtypeChange").InnerText);
            Assert.Equal("200,500", doc.SelectSingleNode("/AppSettings/FormHLocation").InnerText);
            using (App app = App.Start(prepare: h =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settings.Replace(home, h)));
                File.Copy(settings, settings.Replace(home, h));
            }))
            {
                Assert.Equal(FormType.ControlType.Horizontal, app.Ui(() => app.ToolBox.getCurrentControlType(FormType.ControlType.Vertical)));
                Assert.Equal(new Point(200, 500), app.Ui(() => app.ToolBox.Location));
            }
        }

        [Fact]
        public void MinimizedToolBoxReturnsToItsPlaceWhenTheAppIsSelected()
        {
            using (App app = App.Start())
            {
                app.Ui(() => { app.ToolBox.Location = new Point(300, 300); app.ToolBox.TBWindowState = FormWindowState.Minimized; });
                Assert.Equal(FormWindowState.Minimized, app.Ui(() => app.ToolBox.TBWindowState));
                Assert.Equal(new Point(300, 300), app.Ui(() => app.ToolBox.BeforeLocation));
                app.Ui(() => app.ToolBox.AppSelectedEvent());
                Assert.Equal(FormWindowState.Normal, app.Ui(() => app.ToolBox.TBWindowState));
                Assert.Equal(new Point(300, 300), app.Ui(() => app.ToolBox.Location));
            }
        }
    }
}
