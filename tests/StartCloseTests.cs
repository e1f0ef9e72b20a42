/*
 * Tests cover the program's start and close: what a start copies, creates and places, that
 * unreadable settings are only logged, and that the close button writes the user settings back,
 * deletes the work folder and ends the program. Each test runs the program through the App
 * harness, sometimes preparing its home folder before start.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using iwb.OpenSTAGEAppPreseControl;
using Xunit;

namespace OpenSTAGEAppPrese.Tests
{
    [Collection("app")]
    public class StartCloseTests
    {
        private static string UserSettings(App app)
        {
            // The settings file is read from this path under the harness's app-info folder.
            return Path.Combine(app.AppInfoDir, "Adapter2", "AppSettings_Prese.xml");
        }

        [Fact]
        public void StartCopiesSampleAndSettingsAndPlacesToolBox()
        {
            string sample = ZCanvasProperties.SAMPLEPPG_COPY_PATH;
            if (File.Exists(sample))
            {
                // The read-only attribute is cleared first because File.Delete refuses read-only
                // files.
                File.SetAttributes(sample, FileAttributes.Normal);
                File.Delete(sample);
            }
            using (App app = App.Start())
            {
                Assert.Contains("==================== アプリケーション起動 ====================", app.LogText);
                Assert.True(File.Exists(sample));
                Assert.True((File.GetAttributes(sample) & FileAttributes.ReadOnly) != 0);
                Assert.True(File.Exists(UserSettings(app)));
                Assert.Equal(new Point(20, 60), app.Ui(() => app.ToolBox.Location));
                // Besides the one form excluded by the subtraction, exactly one other form is
                // open.
                Assert.Equal(1, app.Ui(() => System.Windows.Forms.Application.OpenForms.Count - 1));
            }
            // only on the first run: a later start leaves the copy as it is
            DateTime copied = File.GetLastWriteTimeUtc(sample);
            using (App app = App.Start())
            {
                // The copy's write time is unchanged, so the second start didn't copy it again.
                Assert.Equal(copied, File.GetLastWriteTimeUtc(sample));
            }
        }

        [Fact]
        public void UnreadableSettingsAreLoggedAndTheProgramStillStarts()
        {
            using (App app = App.Start(prepare: home =>
            {
                string dir = Path.Combine(home, "OpenSTAGE", "Adapter2");
                Directory.CreateDirectory(dir);
                // A truncated element makes the settings unreadable before the program first reads
                // them.
                File.WriteAllText(Path.Combine(dir, "AppSettings_Prese.xml"), "<AppSettings><Basezoom>");
            }))
            {
                Assert.Contains("アプリケーション設定ファイルを読み込めませんでした。[AppSettings_Prese.xml]", app.LogText);
                // The failure is logged and the toolbox still shows.
                Assert.True(app.Ui(() => app.ToolBox.Visible));
            }
        }

        [Fact]
        public void CloseButtonWritesSettingsBackDeletesWorkFolderAndEnds()
        {
            using (App app = App.Start())
            {
                string work = Path.Combine(Path.GetTempPath(), "PPGWork", "closetest");
                Directory.CreateDirectory(work);
                app.Ui(() =>
                {
                    // Both changes run on the UI thread, so the close below sees the new work
                    // folder and position.
                    ZCanvasProperties.WORK_DIR = work;
                    app.ToolBox.Location = new Point(300, 200);
                });
                app.Click("閉じる");
                App.Wait(() => app.Exited, "program end");

                XmlDocument doc = new XmlDocument();
                doc.Load(UserSettings(app));
                // The saved position is the one set above, written as "x,y".
                Assert.Equal("300,200", doc.SelectSingleNode("/AppSettings/FormVLocation").InnerText);
                Assert.Equal("Vertical", doc.SelectSingleNode("/AppSettings/BtnFtypeChange").InnerText);
                Assert.False(string.IsNullOrEmpty(doc.SelectSingleNode("/AppSettings/Mainformbounds").InnerText));
                Assert.False(Directory.Exists(work));
            }
        }
    }
}
