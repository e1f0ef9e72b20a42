/*
 * Tests drive the presentation program through the App harness: each test starts the program,
 * feeds it pen events, button clicks, file-dialog answers or message-box answers, and then checks
 * the log, the pen state or the events raised by the form's Actions object. The private helpers
 * build test data, such as icon-set archives in unique temporary folders, and reach the form's
 * private Actions instance by reflection so tests can subscribe to its events. Tests that change
 * shipped or static files restore them, because later starts in the same collection read the same
 * files.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using iwb.MouseControl;
using iwb.OpenSTAGE.Common;
using iwb.OpenSTAGEAppPrese;
using iwb.OpenSTAGEAppPreseControl;
using Xunit;

namespace OpenSTAGEAppPrese.Tests
{
    [Collection("app")]
    public class PaperTests
    {
        private const string ICONS = "<Diagram><Icon x='400' y='400' width='800' height='800' image='door.png'/></Diagram>";

        /// <summary>
        /// Each call makes its own GUID-named temp folder, so several archives can share a file
        /// name such as "3.1.1.1.zip" without overwriting each other. The file name is kept because
        /// the tests expect it to decide whether the icon set is accepted and which folder it lands
        /// in.
        /// </summary>
        private static string Zip(string name, Dictionary<string, byte[]> entries)
        {
            string path = Path.Combine(Path.GetTempPath(), "paper-" + Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (KeyValuePair<string, byte[]> e in entries)
                {
                    using (Stream s = zip.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
                }
            }
            return path;
        }

        /// <summary>
        /// The image is a blank 8×8 bitmap saved as PNG; ToArray copies whatever the stream holds
        /// after Save, so the stream's position doesn't matter.
        /// </summary>
        private static Dictionary<string, byte[]> IconSet(string xml)
        {
            MemoryStream png = new MemoryStream();
            using (Bitmap b = new Bitmap(8, 8)) b.Save(png, ImageFormat.Png);
            return new Dictionary<string, byte[]> { { "Diagram.xml", Encoding.UTF8.GetBytes(xml) }, { "door.png", png.ToArray() } };
        }

        private static Actions FormActions(App app)
        {
            // The read runs on the UI thread through app.Ui and returns the form's own instance,
            // so handlers added to its events see taps made through the running program.
            return app.Ui(() => (Actions)typeof(MainPreseForm).GetField("m_Actions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app.Form));
        }

        /// <summary>
        /// A tap is the down check followed by the up check on the active setting file; the area is
        /// decided from both points.
        /// </summary>
        private static void Tap(Actions a, string page, int x, int y, int upX, int upY)
        {
            a.CheckPreseEventUserAreaBefore(AppConfig.ActiveOperateSettingFile, page, x, y);
            a.CheckPreseEventUserAreaAfter(AppConfig.ActiveOperateSettingFile, page, upX, upY);
        }

        [Fact]
        public void ShippedFilesLoadSilentlyAndUnreadableOnesAreLogged()
        {
            // A first start with the untouched files must log no load failure.
            using (App app = App.Start())
            {
                Assert.DoesNotContain("読み込めませんでした", app.LogText);
            }
            foreach (string file in new[] { Path.Combine(CommonProperties.Dir_MouseCtrl, "Prese.xml"), CommonProperties.Path_BasePADFile })
            {
                string saved = File.ReadAllText(file);
                try
                {
                    // Truncated XML makes the file unreadable; the finally block writes the saved
                    // text back so later starts load the real file.
                    File.WriteAllText(file, "<OperateSetting><ActionArea");
                    using (App app = App.Start())
                    {
                        // For the .pad file the expected message includes the file's path in
                        // brackets; for Prese.xml only the start of the message is matched.
                        Assert.Contains(file.EndsWith(".pad") ? "PADファイルを読み込めませんでした。[" + file + "]" : "動作定義ファイルを読み込めませんでした。[", app.LogText);
                        // A load failure is logged but doesn't stop the program: the toolbox still
                        // shows.
                        Assert.True(app.Ui(() => app.ToolBox.Visible));
                    }
                }
                finally
                {
                    File.WriteAllText(file, saved);
                }
            }
        }

        /// <summary>A pen event as the pen core sends it.</summary>
        private static void Pen(App app, string what, string page, int x, int y)
        {
            // Any value other than "Down" is sent as a pen-up.
            if (what == "Down") app.Core.PenDown("pen-paper", page, x, y);
            else app.Core.PenUp("pen-paper", page, x, y);
        }

        [Fact]
        public void PaperButtonsPerformTheirToolBoxFunctionOrSetThePen()
        {
            using (App app = App.Start())
            {
                List<string> raised = new List<string>();
                FormActions(app).ActionToolBoxEvent += (s, e) => raised.Add((string)s);
                Pen(app, "Down", "2.1.1.4", 1500, 2500);   // NextPage on the toolbox sheet
                Pen(app, "Up", "2.1.1.4", 1600, 2600);
                Pen(app, "Down", "2.1.1.4", 4900, 7400);   // pen_width_8 of the default strip
                Pen(app, "Up", "2.1.1.4", 4950, 7450);
                // Only the first tap raises a toolbox event; the pen-width tap changes the pen
                // instead of raising one.
                Assert.Equal(new[] { "NextPage" }, raised);
                Assert.Equal(8f, ZCanvasProperties.getPen("pen-paper").PenWidth);
            }
        }

        [Fact]
        public void PenOnSharedWhiteboardPaperDrawsOnTheConvertedPageAndPosition()
        {
            // A GUID-named copy keeps the shipped sample unchanged.
            string ppg = Path.Combine(Path.GetTempPath(), "com-" + Guid.NewGuid().ToString("N") + ".ppg");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample", "Sample.ppg"), ppg);
            // The inner writer is disposed before the archive, so the new entry is complete when
            // the archive is written back on its own disposal.
            using (ZipArchive zip = System.IO.Compression.ZipFile.Open(ppg, ZipArchiveMode.Update))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("paperinfo.xml").Open()))
            {
                w.Write("<paperinfo><page x='400' y='400' width='4480' height='6336' zoom='0.8'/><toolbar/></paperinfo>");
            }
            using (App app = App.Start())
            {
                app.Core.AppSelected(ppg, new IntPtr(7));
                Pen(app, "Down", "1.1.9.1", 1200, 1200);
                app.Core.PenMove("pen-paper", "1.1.9.1", 1600, 1200);
                Pen(app, "Up", "1.1.9.1", 1600, 1200);
                ZCanvas page = app.Ui(() => app.Form.Controls.OfType<CanvasView>().First().CanvasList.Find("1.1.1.1"));
                StrokeShape stroke = (StrokeShape)app.Ui(() => page.Shapes.Single());
                Assert.Equal(app.Ui(() => page.PenToImagePoint(1000, 1000)), stroke.Points[0]);
            }
        }

        [Fact]
        public void SharedWhiteboardToolbarTapsPerformTheirAreaAndStudentsOnlyTheirs()
        {
            string xml = Path.Combine(Path.GetTempPath(), "paperinfo-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(xml, "<paperinfo><page x='400' y='400' width='4480' height='6336' zoom='0.8'/><toolbar>"
                + "<tool name='NextPage' x='400' y='6900' width='500' height='300'/><tool name='color_blue' x='1000' y='6900' width='500' height='300'/></toolbar></paperinfo>");
            using (App app = App.Start())
            {
                // as opening a .ppg holding paperinfo.xml does
                app.Ui(() => typeof(MainPreseForm).GetField("m_pInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app.Form, iwb.PaperInfo.paperInfoControl.readPaperInfo(xml)));
                List<string> raised = new List<string>();
                FormActions(app).ActionToolBoxEvent += (s, e) => raised.Add((string)s);
                ZCanvasProperties.getPen("pen-paper").PenColor = Color.Pink;
                foreach (string page in new[] { "1.1.9.1", "1.1.20.1" })
                {
                    // Both points fall inside the NextPage tool (x 400–900, y 6900–7200), and the
                    // same tap is made on two pages.
                    Pen(app, "Down", page, 500, 7000);
                    Pen(app, "Up", page, 600, 7100);
                }
                // A single point at 1100,7000 lies inside color_blue (x 1000–1500).
                Pen(app, "Down", "1.1.20.1", 1100, 7000);
                Pen(app, "Up", "1.1.20.1", 1100, 7000);
                Assert.Equal(new[] { "NextPage" }, raised);
                Assert.Equal(Color.Blue.ToArgb(), ZCanvasProperties.getPen("pen-paper").PenColor.ToArgb());
            }
        }

        [Fact]
        public void DiagramButtonRegistersAnIconSetAndATapOnAnIconPastesIt()
        {
            using (App app = App.Start())
            {
                // In order: two archive names the tests expect to be refused, an archive with no
                // Diagram.xml, an icon with only x given, and an icon whose image isn't in the
                // archive.
                string[] bad = {
                    Zip("icons.zip", IconSet(ICONS)),
                    Zip("1.2.3.zip", IconSet(ICONS)),
                    Zip("3.1.1.1.zip", new Dictionary<string, byte[]> { { "readme.txt", new byte[1] } }),
                    Zip("3.1.1.1.zip", IconSet("<Diagram><Icon x='1' image='door.png'/></Diagram>")),
                    Zip("3.1.1.1.zip", IconSet("<Diagram><Icon x='1' y='1' width='9' height='9' image='none.png'/></Diagram>")),
                };
                foreach (string zip in bad)
                {
                    app.Click("図面");
                    app.AnswerFileDialog(zip);
                    Assert.StartsWith(MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMSETZIP), app.AnswerMessageBox(DialogResult.OK));
                }
                // No refused archive may leave a registered set behind.
                Assert.Equal(0, FormActions(app).getDiagramSettingsCount());

                app.Click("図面");
                app.AnswerFileDialog(Zip("3.1.1.1.zip", IconSet(ICONS)));
                string door = Path.Combine(ZCanvasProperties.DIAGRAM_XML_DIR, "3.1.1.1", "door.png");
                // The copy is polled for rather than checked at once, because it finishes some
                // time after the dialog is answered.
                App.Wait(() => File.Exists(door) && FormActions(app).getDiagramSettingsCount() == 1, "icon set copied");

                // the same name asks before overwriting
                app.Click("図面");
                app.AnswerFileDialog(Zip("3.1.1.1.zip", IconSet(ICONS)));
                Assert.Equal(MessageProperties.GetMessage(MessageProperties.MSG_KEYINF_DIAGRAMADDRSET), app.AnswerMessageBox(DialogResult.Cancel));
                // Cancel keeps the first copy; Idle lets the program finish handling the answer
                // before the pen events arrive.
                app.Idle();

                // a pen tap on the icon area raises the paste with the icon's full path
                List<string> raised = new List<string>();
                FormActions(app).ActionDiagramEvent += (s, e) => raised.Add((string)s);
                Pen(app, "Down", "3.1.1.1", 500, 500);
                // Both points fall inside the icon's area, 400 to 1200 on each axis.
                Pen(app, "Up", "3.1.1.1", 1100, 1150);
                Assert.Equal(new[] { Path.GetFullPath(door) }, raised);
            }
        }

        [Fact]
        public void FifteenRegisteredSetsLoadAtStartAndASixteenthIsRefused()
        {
            using (App app = App.Start(prepare: home =>
            {
                for (int i = 1; i <= 15; i++)
                {
                    string dir = Path.Combine(home, "OpenSTAGE", "Diagram", "3.1.1." + i);
                    Directory.CreateDirectory(dir);
                    foreach (KeyValuePair<string, byte[]> e in IconSet(ICONS)) File.WriteAllBytes(Path.Combine(dir, e.Key), e.Value);
                }
            }))
            {
                Assert.Equal(15, FormActions(app).getDiagramSettingsCount());
                app.Click("図面");
                Assert.Equal(MessageProperties.GetMessage(MessageProperties.MSG_KEYERR_DIAGRAMPAGEMAX), app.AnswerMessageBox(DialogResult.OK));
            }
        }

        [Fact]
        public void AreaHitTestIncludesTheEdgesAndPageAreasComeBeforeDefaultOnes()
        {
            UserAreaManager areas = new UserAreaManager();
            areas.Add("1.1.1.1", "A", new Rectangle(100, 100, 50, 50));
            areas.Add(UserAreaManager.ALL_PAGES, "B", new Rectangle(0, 0, 500, 500));
            // The page rectangle runs from 100 to 150, so x = 150 still hits A: the right edge
            // counts.
            Assert.Equal("A", areas.GetAreaName("1.1.1.1", 150, 100));
            // At 151, A is missed and the all-pages area B is found instead.
            Assert.Equal("B", areas.GetAreaName("1.1.1.1", 151, 100));
            // A page with no areas of its own still falls back to B.
            Assert.Equal("B", areas.GetAreaName("7.7.7.7", 120, 120));
            // 501 lies past B's edge at 500, and no area gives null.
            Assert.Null(areas.GetAreaName("7.7.7.7", 501, 0));
        }

        [Fact]
        public void ATapIsDownAndUpInOneAreaAndPerformsItsEvents()
        {
            // Actions set up from the shipped files as MainPreseForm_Load does
            Assert.Equal(0, AppConfig.OperateSettingFileLoad(new[] { Path.Combine(CommonProperties.Dir_MouseCtrl, "Prese.xml") }, CommonProperties.Path_BasePADFile));
            // The return value 0 is what the assertion expects from a successful load.
            Assert.True(AppConfig.DefaultOperateSettingFileLoad(CommonProperties.Path_DefaultTBXml, new List<string> { "2.1.1.2" }));
            // The areas come from static PADFileInfo state filled by the two loads above, so the
            // loads must run first.
            Actions a = new Actions { UserAreaInfo = PADFileInfo.UserAreaInfo, DefaultUserAreaInfo = PADFileInfo.DeafultUserAreaInfo, DefaultTarget = AppConfig.DefaultTargetApplication };
            List<string> raised = new List<string>();
            a.ActionToolBoxEvent += (s, e) => raised.Add((string)s);
            // the toolbox sheet 2.1.1.4: NextPage is the 12th cell (column 1, row 2)
            Tap(a, "2.1.1.4", 1500, 2500, 2200, 3100);
            // The last three taps raise nothing: up in another cell, down outside every area, and
            // an up with no down before it.
            Tap(a, "2.1.1.4", 1500, 2500, 2500, 2500);   // up in the next cell
            Tap(a, "2.1.1.4", 100, 100, 1500, 2500);     // down outside
            a.CheckPreseEventUserAreaAfter(AppConfig.ActiveOperateSettingFile, "2.1.1.4", 1500, 2500);  // up only

            // the default areas work on the document-camera sheet too
            ZCanvasProperties.setCurrentPen("pen-paper");
            ZCanvasProperties.getPen("pen-paper").PenColor = Color.Pink;
            // 3350,7400 lies in a default area and 2000,2000 doesn't.
            Assert.True(a.isDefaultEventUserArea(AppConfig.DefaultTargetApplication, "2.1.1.2", 3350, 7400));
            Assert.False(a.isDefaultEventUserArea(AppConfig.DefaultTargetApplication, "2.1.1.2", 2000, 2000));
            Tap(a, "2.1.1.2", 3350, 7400, 3400, 7500);   // color_red
            Assert.Equal(Color.Red.ToArgb(), ZCanvasProperties.getPen("pen-paper").PenColor.ToArgb());
            Assert.Equal(new[] { "NextPage" }, raised);
        }
    }
}
