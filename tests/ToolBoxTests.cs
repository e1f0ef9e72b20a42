/*
 * Drives the running presentation app through its toolbox window and checks the results on the UI
 * thread. Each test starts an App that is disposed at the end of its using block. It clicks
 * toolbox buttons by their text, waits for effects that arrive later with App.Wait, and answers
 * the file dialogs or message boxes those clicks open. Private state is read through reflection on
 * the form and through ZCanvasProperties.CanvasState. StartWithSettings seeds the per-user
 * settings XML before startup, so a test can vary BtnFtypeVisible, Basezoom or a saved layout.
 */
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
        /// <summary>
        /// Reads the form's non-public canvasView field by reflection; if that field is renamed,
        /// GetField returns null and GetValue throws.
        /// </summary>
        private static CanvasView View(App app)
        {
            return (CanvasView)typeof(MainPreseForm).GetField("canvasView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app.Form);
        }

        /// <summary>
        /// Looks up a toolbox button by its text on the UI thread; FormSetStateShows expects null
        /// here for a button hidden by the settings.
        /// </summary>
        private static ToolBoxButton Btn(App app, string text)
        {
            return app.Ui(() => (ToolBoxButton)App.FindButton(app.ToolBox, text));
        }

        /// <summary>
        /// Passes the shipped AppSettings_Prese.xml from CommonProperties.Dir_App through edit and
        /// writes the result into the fresh home directory before the app reads it. edit gets the
        /// whole XML text, so returning a constant replaces the file outright, as the layout test
        /// does.
        /// </summary>
        private static App StartWithSettings(Func<string, string> edit)
        {
            return App.Start(prepare: home =>
            {
                string dir = Path.Combine(home, "OpenSTAGE", "Adapter2");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "AppSettings_Prese.xml"), edit(File.ReadAllText(Path.Combine(CommonProperties.Dir_App, "AppSettings_Prese.xml"))));
            });
        }

        [Fact]
        public void DialogButtonsRunTheFormsHandlersWhileIsShowDialog()
        {
            using (App app = App.Start())
            {
                // Each of these buttons runs a modal step: IsShowDialog must become true while its
                // handler runs and false again once the dialog is answered.
                foreach (string text in new[] { "開く", "保存", "画像保存", "全画像保存", "画像貼付", "図面", "印刷" })
                {
                    app.Click(text);
                    App.Wait(() => app.Ui(() => app.ToolBox.IsShowDialog), text + " handler");
                    // The print button ends in an error message box rather than a file dialog, so
                    // it is answered with OK and its text is checked.
                    if (text == "印刷")
                    {
                        Assert.Contains("印刷できませんでした。", app.AnswerMessageBox(DialogResult.OK));
                    }
                    else
                    {
                        app.AnswerFileDialog(null);
                    }
                    App.Wait(() => !app.Ui(() => app.ToolBox.IsShowDialog), text + " end");
                }
            }
        }

        [Fact]
        public void ZoomButtonsChangeTheViewUntilBtnZoomInitializeDisablesThem()
        {
            using (App app = App.Start())
            {
                // One click sets Zoom to 1.25 and the other click brings it back to 1.
                app.Click("拡大");
                App.Wait(() => app.Ui(() => View(app).Zoom) == 1.25f, "magnified");
                app.Click("縮小");
                App.Wait(() => app.Ui(() => View(app).Zoom) == 1f, "reduced");
                // btnZoomInitialize disables both zoom buttons, and assigning a new canvas enables
                // them again.
                app.Ui(() => app.ToolBox.btnZoomInitialize());
                Assert.False(app.Ui(() => Btn(app, "拡大").Enabled || Btn(app, "縮小").Enabled));
                app.Ui(() => { app.ToolBox.Canvas = new ZCanvas(); });
                Assert.True(app.Ui(() => Btn(app, "拡大").Enabled && Btn(app, "縮小").Enabled));
            }
        }

        [Fact]
        public void ToolButtonsSetCanvasStateShowItAndEnterPreseMode()
        {
            // texts and states are parallel arrays: the button at index i must set the canvas
            // state type at index i.
            string[] texts = { "ペン", "マーカー", "直線", "矢印", "矩形", "円", "三角", "選択" };
            Type[] states = { typeof(ZCanvasStatePen), typeof(ZCanvasStateMarker), typeof(ZCanvasStateLine), typeof(ZCanvasStateArrowLine),
                typeof(ZCanvasStateRectangle), typeof(ZCanvasStateCircle), typeof(ZCanvasStateTriangle), typeof(ZCanvasStateSelect) };
            using (App app = App.Start())
            {
                for (int i = 0; i < texts.Length; i++)
                {
                    // IsPreseMode is cleared first so the assertion proves that each click turns
                    // it back on.
                    app.Ui(() => { app.ToolBox.IsPreseMode = false; });
                    app.Click(texts[i]);
                    app.Idle();
                    Assert.IsType(states[i], app.Ui(() => ZCanvasProperties.CanvasState));
                    Assert.True(app.Ui(() => app.ToolBox.IsPreseMode && Btn(app, texts[i]).Selected && Btn(app, "プレゼン").Selected));
                    // Exactly two buttons in the first child control are selected: the chosen tool
                    // and the presentation button. Choosing a tool therefore deselects the
                    // previous one.
                    Assert.Equal(2, app.Ui(() => app.ToolBox.Controls[0].Controls.OfType<ToolBoxButton>().Count(b => b.Selected)));
                }
                // 図形の選択解除はペンに戻し、マーカーはそのまま
                app.Ui(() => app.ToolBox.setBtnShapesUnSelect());
                Assert.IsType<ZCanvasStatePen>(app.Ui(() => ZCanvasProperties.CanvasState));
                app.Click("マーカー");
                app.Idle();
                app.Ui(() => app.ToolBox.setBtnShapesUnSelect());
                Assert.IsType<ZCanvasStateMarker>(app.Ui(() => ZCanvasProperties.CanvasState));
                // setDefaultButtonSelect goes back to the pen state and selects the pen button.
                app.Ui(() => app.ToolBox.setDefaultButtonSelect());
                Assert.True(app.Ui(() => ZCanvasProperties.CanvasState is ZCanvasStatePen && Btn(app, "ペン").Selected));
            }
        }

        [Fact]
        public void PaperActionsPerformTheNamedFunctionFromAnotherThread()
        {
            using (App app = App.Start())
            {
                // Called from the test thread rather than through app.Ui, the Circle action still
                // sets the circle state.
                app.ToolBox.m_Actions_ActionToolBoxEvent("Circle", EventArgs.Empty);
                Assert.IsType<ZCanvasStateCircle>(app.Ui(() => ZCanvasProperties.CanvasState));
                // OpenFile runs on its own thread because it waits on a file dialog until the next
                // line answers it.
                new Thread(() => app.ToolBox.m_Actions_ActionToolBoxEvent("OpenFile", EventArgs.Empty)).Start();
                app.AnswerFileDialog(null);
                // Close ends the program, so the test waits for Exited instead of checking UI
                // state.
                app.ToolBox.m_Actions_ActionToolBoxEvent("Close", EventArgs.Empty);
                App.Wait(() => app.Exited, "program end");
            }
        }

        [Fact]
        public void FormSetStateShows()
        {
            using (App app = App.Start())
            {
                // ページが無い間、新規（フォームのハンドラが決める）とゴミ箱は押せない
                Assert.False(app.Ui(() => Btn(app, "新規").Enabled || Btn(app, "ゴミ箱").Enabled));
                // setBtnNewPageEnabled turns the new-page button on, but clearing Canvas turns it
                // off again.
                app.Ui(() => app.ToolBox.setBtnNewPageEnabled(true));
                Assert.True(app.Ui(() => Btn(app, "新規").Enabled));
                app.Ui(() => { app.ToolBox.Canvas = null; });
                Assert.False(app.Ui(() => Btn(app, "新規").Enabled));

                // Location is set before minimizing so the later restore can be checked against
                // it.
                app.Ui(() => { app.ToolBox.Location = new Point(300, 300); app.ToolBox.TBWindowState = FormWindowState.Minimized; });
                Assert.Equal(FormWindowState.Minimized, app.Ui(() => app.ToolBox.TBWindowState));
                // AppSelectedEvent brings a minimized toolbox back to Normal and keeps its
                // position.
                app.Ui(() => app.ToolBox.AppSelectedEvent());
                Assert.Equal(FormWindowState.Normal, app.Ui(() => app.ToolBox.TBWindowState));
                Assert.Equal(new Point(300, 300), app.Ui(() => app.ToolBox.Location));
            }
            // With BtnFtypeVisible off, the layout button is not created at all and ClientSize
            // equals _clientSize.
            using (App app = StartWithSettings(xml => xml.Replace("<BtnFtypeVisible>true", "<BtnFtypeVisible>false")))
            {
                Assert.Null(Btn(app, "縦横"));
                Assert.Equal(app.Ui(() => app.ToolBox._clientSize), app.Ui(() => app.ToolBox.ClientSize));
            }
            // A Basezoom value that is not a number leaves the layout button in place but
            // disabled.
            using (App app = StartWithSettings(xml => xml.Replace("<Basezoom>1", "<Basezoom>x")))
            {
                Assert.False(app.Ui(() => Btn(app, "縦横").Enabled));
            }
        }

        [Fact]
        public void LayoutSwitchKeepsEachPositionAndIsSavedAndRestored()
        {
            string saved = null;
            using (App app = App.Start())
            {
                Size vertical = app.Ui(() => app.ToolBox.Size);
                app.Click("縦横");
                app.Idle();
                // After one click the current type reads Horizontal and the form is wider than in
                // the vertical layout.
                Assert.Equal(FormType.ControlType.Horizontal, app.Ui(() => app.ToolBox.getCurrentControlType(FormType.ControlType.Vertical)));
                Assert.True(app.Ui(() => app.ToolBox.Width) > vertical.Width);
                Assert.Equal(new Point(120, 20), app.Ui(() => app.ToolBox.Location));
                app.Ui(() => { app.ToolBox.Location = new Point(200, 500); });
                app.Click("縦横");
                app.Idle();
                // Each layout keeps its own location: moving the horizontal toolbox to (200, 500)
                // leaves the vertical one, which comes back at (20, 60).
                Assert.Equal(new Point(20, 60), app.Ui(() => app.ToolBox.Location));
                // The third click ends in the horizontal layout, which closing must save along
                // with the moved position.
                app.Click("縦横");
                app.Click("閉じる");
                App.Wait(() => app.Exited, "program end");
                // The file is read only after Exited, because the settings are written when the
                // program closes.
                saved = File.ReadAllText(Path.Combine(app.AppInfoDir, "Adapter2", "AppSettings_Prese.xml"));
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(saved);
            Assert.Equal("Horizontal", doc.SelectSingleNode("/AppSettings/BtnFtypeChange").InnerText);
            Assert.Equal("200,500", doc.SelectSingleNode("/AppSettings/FormHLocation").InnerText);
            // Starting with the saved text unchanged restores both the layout and the position.
            using (App app = StartWithSettings(xml => saved))
            {
                Assert.Equal(FormType.ControlType.Horizontal, app.Ui(() => app.ToolBox.getCurrentControlType(FormType.ControlType.Vertical)));
                Assert.Equal(new Point(200, 500), app.Ui(() => app.ToolBox.Location));
            }
        }

        [Fact]
        public void PageButtonsAndDiagramPaste()
        {
            using (App app = App.Start())
            {
                app.Click("開く");
                app.AnswerFileDialog(ZCanvasProperties.SAMPLEPPG_COPY_PATH);
                // The page counts as loaded once a canvas exists and no dialog is showing.
                App.Wait(() => app.Ui(() => app.ToolBox.Canvas != null && !app.ToolBox.IsShowDialog), "page shown");
                // On the first page the previous button is off, while next and trash are on.
                Assert.True(app.Ui(() => !Btn(app, "前へ").Enabled && Btn(app, "次へ").Enabled && Btn(app, "ゴミ箱").Enabled));
                ZCanvas page = app.Ui(() => app.ToolBox.Canvas);
                string icon = Path.Combine(Path.GetTempPath(), "tb-icon.png");
                // An 8x8 blank bitmap is written to a temporary file to serve as the diagram
                // image.
                using (Bitmap b = new Bitmap(8, 8)) b.Save(icon);
                // The diagram action gets the image path as its sender and must add an ImageShape
                // to the page that was current before the call.
                app.ToolBox.d_Actions_ActionDiagramEvent(icon, EventArgs.Empty);
                Assert.True(app.Ui(() => page.Shapes.OfType<ImageShape>().Any()));
            }
        }
    }
}
