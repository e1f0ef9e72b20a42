/*
 * Tests the camera-folder watcher. Each test starts the program with a settings file whose
 * Watcherpath names a fresh folder, then drops JPEG files into that folder. The tests cover a scan
 * becoming the first free camera page and being moved to Backup, title files being deleted,
 * unreadable files showing an error, waiting files being taken in name order, nothing happening
 * when all camera addresses are used, and pen strokes on the camera sheet being scaled onto the
 * camera page and kept through save and reopen. The tests read ZCanvasProperties directly, which
 * shows they share the program's static state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using iwb.MouseControl;
using iwb.OpenSTAGEAppPreseControl;
using Xunit;

namespace OpenSTAGEAppPrese.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, so these tests never run at the
    /// same time as others that share the program and its statics.
    /// </summary>
    [Collection("app")]
    public class CameraTests
    {
        private string _watchDir;

        /// <summary>Starts the program with Watcherpath set; the core selects it with no file, the file question is cancelled and the watcher starts.</summary>
        private App StartWatching(params string[] waiting)
        {
            // A GUID name keeps runs apart. Only the bare name goes into the settings, and the
            // test expects the program to find the folder under the Personal special folder.
            string name = "Scan-" + Guid.NewGuid().ToString("N");
            _watchDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name);
            Directory.CreateDirectory(_watchDir);
            Color[] colors = { Color.Red, Color.Blue };
            // Waiting files are written before the program starts, so they are already present
            // when the watcher begins. There are only two colours, so at most two names can be
            // given.
            for (int i = 0; i < waiting.Length; i++)
            {
                Jpeg(Path.Combine(_watchDir, waiting[i]), colors[i]);
            }
            App app = App.Start(prepare: home =>
            {
                string dir = Path.Combine(home, "OpenSTAGE", "Adapter2");
                Directory.CreateDirectory(dir);
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppSettings_Prese.xml"));
                // The settings are copied from the test's base directory with Watcherpath and
                // OpenInterval replaced.
                doc.SelectSingleNode("/AppSettings/Watcherpath").InnerText = name;
                doc.SelectSingleNode("/AppSettings/OpenInterval").InnerText = "1";
                doc.Save(Path.Combine(dir, "AppSettings_Prese.xml"));
            });
            app.Core.AppSelected("", new IntPtr(1));
            app.AnswerFileDialog(null);
            // The Backup folder appearing is the only sign used that the watcher is running.
            App.Wait(() => Directory.Exists(Path.Combine(_watchDir, "Backup")), "watcher");
            app.Idle();
            return app;
        }

        /// <summary>Writes a JPEG as the scanner does.</summary>
        private static void Jpeg(string path, Color color)
        {
            // A solid 400x300 image, so its centre pixel (200,150), which PageColor reads, has the
            // fill colour. JPEG is lossy, so checks compare one channel against 200 instead of
            // testing exact equality.
            using (Bitmap b = new Bitmap(400, 300))
            {
                using (Graphics g = Graphics.FromImage(b))
                {
                    g.Clear(color);
                }
                b.Save(path, ImageFormat.Jpeg);
            }
        }

        private static CanvasView View(App app)
        {
            return app.Ui(() => app.Form.Controls.OfType<CanvasView>().First());
        }

        private static Color PageColor(App app, string page)
        {
            return app.Ui(() =>
            {
                // Reads the file the page was built from and disposes the Bitmap before returning,
                // so the image file is not held open.
                using (Bitmap b = new Bitmap(View(app).CanvasList.Find(page).OrgImagePath))
                {
                    return b.GetPixel(200, 150);
                }
            });
        }

        [Fact]
        public void ScannedJpegBecomesTheSelectedCameraPageAndIsBackedUp()
        {
            using (App app = StartWatching())
            {
                // A non-JPEG file is written first, to check that the watcher leaves other files
                // where they are.
                File.WriteAllText(Path.Combine(_watchDir, "notes.txt"), "");
                Jpeg(Path.Combine(_watchDir, "SCAN1.JPG"), Color.Red);
                App.Wait(() => app.Ui(() => View(app).CanvasList.Contains("9998.0.0.1")), "camera page");
                App.Wait(() => !File.Exists(Path.Combine(_watchDir, "SCAN1.JPG")), "jpeg moved");
                Assert.True(File.Exists(Path.Combine(_watchDir, "notes.txt")));

                Assert.Equal("9998.0.0.1", app.Ui(() => View(app).GetSelectedCanvas().PageName));
                Assert.EndsWith(" - ScanImage", app.Ui(() => app.Form.Text));
                Assert.True(app.Ui(() => app.Form.Visible));
                // The address is now marked used, so getDocCameraPageAddr would give "9998.0.0.2"
                // next.
                Assert.True(ZCanvasProperties.docCameraPages["9998.0.0.1"]);
                // The backup keeps the scan's base name followed by an underscore; only the prefix
                // is checked.
                Assert.Single(Directory.GetFiles(Path.Combine(_watchDir, "Backup"), "SCAN1_*.JPG"));
                Assert.Empty(Directory.GetFiles(Path.Combine(_watchDir, "Output")));
                Assert.True(PageColor(app, "9998.0.0.1").R > 200);
            }
        }

        [Fact]
        public void TitleJpegIsDeletedAndAnUnreadableOneShowsTheCameraPageError()
        {
            using (App app = StartWatching())
            {
                // A TITLE-named JPEG is removed without making a page. broken.jpg holds text,
                // which triggers the error box. The page count of 0 and the empty Backup show that
                // neither file made a page.
                Jpeg(Path.Combine(_watchDir, "TITLE0001.jpg"), Color.Black);
                App.Wait(() => !File.Exists(Path.Combine(_watchDir, "TITLE0001.jpg")), "title deleted");
                File.WriteAllText(Path.Combine(_watchDir, "broken.jpg"), "not a jpeg");
                Assert.StartsWith("書画カメラのページを作成できませんでした。", app.AnswerMessageBox(DialogResult.OK));
                Assert.Equal(0, app.Ui(() => View(app).CanvasList.Count));
                Assert.Empty(Directory.GetFiles(Path.Combine(_watchDir, "Backup")));
            }
        }

        [Fact]
        public void WaitingJpegsAreTakenInNameOrderAfterADialogAndNothingIsMadeWhenAllAddressesAreUsed()
        {
            using (App app = StartWatching("a.jpg", "b.jpg"))
            {
                // The waiting files are taken only after this file dialog is cancelled: a.jpg
                // (red) becomes ".1" and b.jpg (blue) becomes ".2".
                app.Click("画像貼付");
                app.AnswerFileDialog(null);
                App.Wait(() => app.Ui(() => View(app).CanvasList.Count == 2), "two camera pages");
                Assert.True(PageColor(app, "9998.0.0.1").R > 200);
                Assert.True(PageColor(app, "9998.0.0.2").B > 200);

                app.Ui(() =>
                {
                    // Marks all 20 camera addresses as used by hand, so getDocCameraPageAddr has
                    // none left to give.
                    foreach (string page in ZCanvasProperties.docCameraPages.Keys.ToList())
                    {
                        ZCanvasProperties.docCameraPages[page] = true;
                    }
                });
                Assert.Null(ZCanvasProperties.getDocCameraPageAddr());
                Jpeg(Path.Combine(_watchDir, "c.jpg"), Color.Green);
                app.Click("画像貼付");
                app.AnswerFileDialog(null);
                app.Idle();
                Assert.Equal(2, app.Ui(() => View(app).CanvasList.Count));
                // With no free address, c.jpg is neither turned into a page nor moved.
                Assert.True(File.Exists(Path.Combine(_watchDir, "c.jpg")));
            }
        }

        [Fact]
        public void PenOnTheCameraSheetDrawsOnTheCameraPageAndItIsSavedAndOpenedAgain()
        {
            string ppg = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N") + ".ppg");
            using (App app = StartWatching())
            {
                Jpeg(Path.Combine(_watchDir, "scan.jpg"), Color.White);
                App.Wait(() => app.Ui(() => View(app).CanvasList.Contains("9998.0.0.1")), "camera page");
                int left = (int)(PADFileInfo.DocCameraAreaLeft * 8), top = (int)(PADFileInfo.DocCameraAreaTop * 8);
                app.Core.PenDown("cam", "2.1.1.2", left + 1000, top + 1000);
                app.Core.PenMove("cam", "2.1.1.2", left + 2000, top + 1000);
                app.Core.PenUp("cam", "2.1.1.2", left + 2000, top + 1000);
                ZCanvas page = app.Ui(() => View(app).CanvasList.Find("9998.0.0.1"));
                StrokeShape stroke = (StrokeShape)app.Ui(() => page.Shapes.Single());
                // The expected X is the 1000-unit offset as a share of the area width, mapped onto
                // the 400-pixel image. For example, if the width were 4000, X would be 100. The
                // precision is 0 decimal places.
                Assert.Equal(400 * 1000f / PADFileInfo.DocCameraArea.width, stroke.Points[0].X, 0);
                Assert.Equal(300 * 1000f / PADFileInfo.DocCameraArea.height, stroke.Points[0].Y, 0);

                app.Click("保存");
                app.AnswerFileDialog(ppg);
                App.Wait(() => app.Ui(() => app.Form.Text.EndsWith(Path.GetFileName(ppg))), "saved");
            }
            // A new run without watcher settings. Reopening must restore the camera page with its
            // stroke and mark ".1" as used, so ".2" is the next free address.
            using (App app = App.Start())
            {
                app.Click("開く");
                app.AnswerFileDialog(ppg);
                App.Wait(() => app.Ui(() => app.Form.Text.EndsWith(Path.GetFileName(ppg))), "opened");
                Assert.Single(app.Ui(() => View(app).CanvasList.Find("9998.0.0.1").Shapes));
                Assert.True(ZCanvasProperties.docCameraPages["9998.0.0.1"]);
                Assert.Equal("9998.0.0.2", ZCanvasProperties.getDocCameraPageAddr());
            }
        }
    }
}
