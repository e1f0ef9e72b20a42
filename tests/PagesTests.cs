/*
 * End-to-end tests of page handling, driven through the App helper. They cover opening a .ppg,
 * paging and zoom, pasting, the backup file, the save questions, image export and printing, the
 * dust box and pen list, adding and deleting pages, opening a path given at start, and a page-data
 * round trip. TestPpg builds the shared input: three solid pages plus one page-data file, zipped
 * into a .ppg in a temporary folder. State is read on the UI thread through app.Ui, and each
 * dialog is answered in the order the program raises it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using iwb.OpenSTAGE.Common;
using iwb.OpenSTAGEAppPreseControl;
using Xunit;

namespace OpenSTAGEAppPrese.Tests
{
    /// <summary>The test .ppg: three 800x600 pages (red, green, blue), a black line (pen P1) and a yellow rectangle (pen P2) on the second.</summary>
    internal static class TestPpg
    {
        public static readonly string[] Pages = { "1.1.1.2", "1.1.1.10", "1.1.2.1" };

        public static string Make(string name = "three")
        {
            // Each call gets its own GUID folder. The .ppg is written beside src, so
            // Path.GetDirectoryName(ppg) gives a per-test folder that the tests also write into.
            string src = Path.Combine(Path.GetTempPath(), "pages-test-" + Guid.NewGuid().ToString("N"), "src");
            Directory.CreateDirectory(src);
            // Lime is (0,255,0), which gives the "0,255,0" that Rgb checks for. Color.Green is
            // (0,128,0) and would round to black.
            Color[] colors = { Color.Red, Color.Lime, Color.Blue };
            for (int i = 0; i < 3; i++)
            {
                using (Bitmap b = new Bitmap(800, 600))
                using (Graphics g = Graphics.FromImage(b)) { g.Clear(colors[i]); b.Save(Path.Combine(src, Pages[i] + ".png")); }
            }
            ZCanvas page = new ZCanvas(Path.Combine(src, Pages[1] + ".png"));
            StrokeShape line = new StrokeShape("P1", Color.Black, 10, false);
            // The line runs at y = 100, which is 1/6 of the 600-pixel height, where IsPage2
            // expects black. The rectangle lies below y = 300, so 0.3 of the height (y = 180)
            // stays green.
            line.AddPoint(new PointF(100, 100));
            line.AddPoint(new PointF(700, 100));
            page.Shapes.Add(line);
            page.Shapes.Add(new RectangleShape("P2", Color.Yellow, 10, new PointF(300, 300)) { End = new PointF(500, 500) });
            // Only the second page gets a .bin file, so the other two open with no shapes.
            page.SavePageData(Path.Combine(src, Pages[1] + ".bin"));
            string ppg = Path.Combine(src, "..", name + ".ppg");
            using (ZipFile zip = new ZipFile(ppg, 4, FileMode.Create))
            {
                // Entries are stored by bare file name, so the archive is flat.
                foreach (string file in Directory.GetFiles(src)) zip.Add(file, Path.GetFileName(file));
            }
            return Path.GetFullPath(ppg);
        }
    }

    [Collection("app")]
    public class PagesTests
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static CanvasView View(App app) => app.Ui(() => app.Form.Controls.OfType<CanvasView>().First());
        private static string Shown(App app) => app.Ui(() => View(app).GetSelectedCanvas().PageName);
        /// <summary>
        /// Flattens the control tree depth-first, placing each control before its descendants.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        private static void Open(App app, string ppg)
        {
            app.Click("開く");
            app.AnswerFileDialog(ppg);
            // Waits for both the file name in the title and a visible form.
            App.Wait(() => app.Ui(() => app.Form.Text.EndsWith(Path.GetFileName(ppg)) && app.Form.Visible), "opened " + ppg);
            app.Idle();
        }

        // chooses in the dust sub-menu, (re)opening it first so that it shows the current drawing
        private static void Dust(App app, string text)
        {
            app.Ui(() =>
            {
                // If the dust sub-menu is already open, the first click closes it and the second
                // click opens it again; otherwise the single click opens it.
                if (app.ToolBox.SubMenuCtr == app.ToolBox.toolBoxDust) App.FindButton(app.ToolBox, "ゴミ箱").PerformClick();
                App.FindButton(app.ToolBox, "ゴミ箱").PerformClick();
            });
            Button item = app.Ui(() => App.FindButton(app.ToolBox.toolBoxDust, text));
            Assert.True(app.Ui(() => item.Visible && item.Enabled && item.Parent.ClientRectangle.Contains(item.Bounds)), text + " clickable");
            // The click is posted instead of run through app.Ui, so the confirmation box it opens
            // can be answered next.
            app.Post(() => item.PerformClick());
        }

        // colour at a point given as fractions of the size, channels rounded to 0/255
        private static string Rgb(string image, float fx, float fy)
        {
            using (Bitmap b = new Bitmap(image))
            {
                Color c = b.GetPixel((int)(b.Width * fx), (int)(b.Height * fy));
                // Example: a pixel (250,8,130) gives "255,0,255".
                return string.Join(",", new[] { c.R, c.G, c.B }.Select(v => v > 127 ? 255 : 0));
            }
        }

        /// <summary>
        /// The samples are fractions of the size, so this still recognises page 2 after any
        /// scaling, as in exported or printed images.
        /// </summary>
        private static bool IsPage2(string image) => Rgb(image, 0.5f, 1 / 6f) == "0,0,0" && Rgb(image, 0.5f, 0.3f) == "0,255,0";

        [Fact]
        public void OpenPageThroughZoomAndResize()
        {
            string ppg = TestPpg.Make();
            using (App app = App.Start(prepare: home =>
            {
                string dir = Directory.CreateDirectory(Path.Combine(home, "OpenSTAGE", "Adapter2")).FullName;
                // Edited by plain string replacement, so the copied file must contain exactly
                // these element values.
                File.WriteAllText(Path.Combine(dir, "AppSettings_Prese.xml"), File.ReadAllText("AppSettings_Prese.xml").Replace("<Mainformtype>0<", "<Mainformtype>1<").Replace("<Basezoom>1<", "<Basezoom>0.5<"));
            }))
            {
                Open(app, ppg);
                CanvasView view = View(app);
                Assert.Equal(TestPpg.Pages, app.Ui(() => view.CanvasList.Select(c => c.PageName).ToArray()));   // address order
                Assert.Equal("1.1.1.2", Shown(app));
                Rectangle shown = app.Ui(() => view.GetSelectedCanvas().Bounds);
                Size panel = app.Ui(() => view.CanvasPanel.ClientSize);   // Basezoom 0.5: half the fitted size, centred
                // Example: a 1000x600 panel gives a fit factor of min(1.25, 1) = 1. The fitted
                // width is then 800 and the shown width about 400, so the ratio is 0.5; the range
                // allows for rounding.
                Assert.InRange(shown.Width / 800f / Math.Min(panel.Width / 800f, panel.Height / 600f), 0.45f, 0.55f);
                // Left and right margins must match within one pixel.
                Assert.InRange(panel.Width - shown.Width - shown.X * 2, 0, 1);
                Assert.False(app.Ui(() => app.ToolBox.PrevPageButton.BtnEnabled));
                app.Click("次へ"); app.Click("次へ"); app.Idle();
                Assert.Equal("1.1.2.1", Shown(app));
                Assert.False(app.Ui(() => app.ToolBox.NextPageButton.BtnEnabled));
                app.Click("前へ"); app.Idle();
                Assert.Equal("1.1.1.10", Shown(app));
                Assert.True(app.Ui(() => app.ToolBox.NextPageButton.BtnEnabled && app.ToolBox.PrevPageButton.BtnEnabled));
                // Goes back to the page shown just before, not the previous page in address order.
                app.Click("直前"); app.Idle();
                Assert.Equal("1.1.2.1", Shown(app));

                float[] steps = ZCanvasProperties.zoomList;
                // From zoom 1, the expected zooms are 1.25, 1.5, 2, 3, 4 and then 4 again: the
                // extra click at the top must not go past the last step.
                foreach (float step in steps.Skip(1).Concat(new[] { steps.Last() }))
                {
                    app.Click("拡大"); app.Idle();
                    Assert.Equal(step, app.Ui(() => view.Zoom));
                }
                Assert.True(app.Ui(() => view.GetSelectedCanvas().Width > view.CanvasPanel.ClientSize.Width));
                // Six zoom-out clicks for five steps down, so zoom must stop at 1.
                foreach (float step in steps) app.Click("縮小");
                app.Idle();
                Assert.Equal(1f, app.Ui(() => view.Zoom));

                app.Ui(() => app.Form.Size = new Size(500, 700));   // Mainformtype 1: every page re-fits
                app.Idle();
                // Every page gets a fitted width, not only the one shown.
                Assert.All(app.Ui(() => view.CanvasList.Select(c => c.Width).ToList()), w => Assert.InRange(w, 200, 250));

                string text = Path.ChangeExtension(ppg, ".txt.ppg");
                File.WriteAllText(text, "not a zip");
                app.Click("開く");
                app.AnswerFileDialog(text);
                Assert.Contains("読み込めませんでした", app.AnswerMessageBox(DialogResult.OK));
                // A file that fails to load leaves the open document and the shown page unchanged.
                Assert.Equal("1.1.2.1", Shown(app));
            }
        }

        [Fact]
        public void PasteBackupSaveQuestionsSaveAndReopen()
        {
            string ppg = TestPpg.Make(), dir = Path.GetDirectoryName(ppg), png = Path.Combine(dir, "img.bmp");
            using (Bitmap b = new Bitmap(100, 50)) { b.Save(png, System.Drawing.Imaging.ImageFormat.Bmp); }
            byte[] bmp = File.ReadAllBytes(png);
            // In a standard BMP file, offset 38 starts the two 4-byte resolution fields.
            Array.Clear(bmp, 38, 8);   // no stored resolution
            File.WriteAllBytes(png, bmp);
            using (App app = App.Start())
            {
                CanvasView view = View(app);
                Func<int> shapes = () => app.Ui(() => view.CanvasList[0].Shapes.Count);
                // Waits for one more shape on page 0, the page shown after opening.
                Action paste = () => { int n = shapes(); app.Click("画像貼付"); app.AnswerFileDialog(png); App.Wait(() => shapes() == n + 1, "pasted"); };
                Open(app, ppg);
                paste();
                Assert.True(ZCanvasProperties.IsUpdate);
                // After a paste, a backup archive in the temp folder holds page 0's page data.
                using (ZipFile zip = new ZipFile(Path.Combine(Path.GetTempPath(), "InteractiveWhiteboardforDORDARIOBackUp.ppg")))
                {
                    zip.ExtractAll(Path.Combine(dir, "backup"));
                }
                Assert.True(File.Exists(Path.Combine(dir, "backup", "1.1.1.2.bin")));

                app.Click("開く");
                // Opening with unsaved changes asks first: Cancel stops the open, and No drops the
                // changes and goes on to the file dialog.
                app.AnswerMessageBox(DialogResult.Cancel);
                app.Click("開く");
                app.AnswerMessageBox(DialogResult.No);
                app.AnswerFileDialog(ppg);
                App.Wait(() => shapes() == 0, "reopened without the paste");

                string saved = Path.Combine(dir, "saved.ppg"), saved2 = Path.Combine(dir, "saved2.ppg");
                paste();
                app.Click("保存");
                app.AnswerFileDialog(saved);
                App.Wait(() => !ZCanvasProperties.IsUpdate, "saved");
                paste();
                app.Click("開く");
                // Yes saves first through a save dialog (saved2), then the open dialog follows.
                // saved.ppg keeps only the first paste, while saved2 holds the second.
                app.AnswerMessageBox(DialogResult.Yes);
                app.AnswerFileDialog(saved2);
                app.AnswerFileDialog(saved);
                App.Wait(() => app.Ui(() => app.Form.Text.EndsWith("saved.ppg")), "opened saved.ppg");
                Assert.IsType<ImageShape>(app.Ui(() => view.CanvasList[0].Shapes.Single()));
                Assert.Equal(2, app.Ui(() => view.CanvasList[1].Shapes.Count));
                Assert.True(File.Exists(saved2));

                paste();
                app.Post(() => app.ToolBox.Close());   // the title bar's x
                // Cancelling the close question keeps the program working; No then ends it without
                // saving.
                app.AnswerMessageBox(DialogResult.Cancel);
                app.Click("次へ");
                App.Wait(() => Shown(app) == TestPpg.Pages[1], "next page after a cancelled close");
                app.Post(() => app.ToolBox.Close());
                app.AnswerMessageBox(DialogResult.No);
                App.Wait(() => app.Exited, "program end");
            }
        }

        [Fact]
        public void SavePageImagesAndPrintARange()
        {
            string ppg = TestPpg.Make(), dir = Path.GetDirectoryName(ppg), pdfDir = "/tmp/cups-pdf";
            using (App app = App.Start())
            {
                Open(app, ppg);
                app.Click("次へ");
                foreach (string file in new[] { "one.png", "one.bmp", "all.jpg", "low.jpg" })
                {
                    // Set directly before each save. low.jpg at 30 must come out smaller than the
                    // page-2 file saved at 90.
                    CommonProperties.quality = file == "low.jpg" ? 30 : 90;
                    app.Click(file == "all.jpg" ? "全画像保存" : "画像保存");
                    app.AnswerFileDialog(Path.Combine(dir, file));
                    // Example: "all.jpg" becomes the pattern "all*.jpg". Saving all pages gives
                    // three files, one per page, each with a three-digit page suffix.
                    App.Wait(() => Directory.GetFiles(dir, file.Replace(".", "*.")).Length == (file == "all.jpg" ? 3 : 1), file);
                    app.Idle();
                }
                Assert.True(IsPage2(Path.Combine(dir, "one.png")) && IsPage2(Path.Combine(dir, "one.bmp")));
                Assert.True(IsPage2(Directory.GetFiles(dir, "all_*_002.jpg").Single()));
                Assert.True(new FileInfo(dir + "/low.jpg").Length < new FileInfo(Directory.GetFiles(dir, "all_*_002.jpg").Single()).Length);

                // Files already in the output folder are remembered, so that only a new PDF
                // counts.
                string[] before = Directory.Exists(pdfDir) ? Directory.GetFiles(pdfDir) : new string[0];
                app.Click("印刷");
                Form dialog = null;
                App.Wait(() => (dialog = app.Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == "Print"))) != null, "print dialog");
                app.Ui(() =>
                {
                    All(dialog).OfType<RadioButton>().Single(r => r.Text == "Pa&ges").Checked = true;
                    All(dialog).OfType<TextBox>().First().Text = "2";
                    // The text box gets 2 and the result has two pages, green then blue, so the
                    // range runs from page 2 to the last page.
                    All(dialog).OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                string pdf = null;
                App.Wait(() => Directory.Exists(pdfDir) && (pdf = Directory.GetFiles(pdfDir, "*.pdf").Except(before).FirstOrDefault()) != null, "printed pdf", 90);
                System.Threading.Thread.Sleep(2000);
                // gs renders each PDF page to p1.png, p2.png and so on, at 20 dpi.
                System.Diagnostics.Process.Start("gs", "-q -dNOPAUSE -dBATCH -sDEVICE=png16m -r20 -o " + dir + "/p%d.png " + pdf).WaitForExit();
                Assert.Equal(2, Directory.GetFiles(dir, "p?.png").Length);
                Assert.Equal("0,255,0", Rgb(dir + "/p1.png", 0.3f, 0.5f));
                // Some pixel on page 1's vertical centre line must be black, which shows the line
                // was printed without fixing its exact position on paper.
                Assert.Contains(Enumerable.Range(1, 99), i => Rgb(dir + "/p1.png", 0.5f, i / 100f) == "0,0,0");
                Assert.Equal("0,0,255", Rgb(dir + "/p2.png", 0.3f, 0.5f));
            }
        }

        [Fact]
        public void DustBoxClearPenListNewAndDeletePages()
        {
            string ppg = TestPpg.Make();
            using (App app = App.Start())
            {
                Open(app, ppg);
                CanvasView view = View(app);
                Func<bool[]> dust = () => { app.Click("ゴミ箱"); return app.Ui(() => new[] { app.ToolBox.toolBoxDust.btnClearPageEnabled, app.ToolBox.toolBoxDust.btnClearAllEnabled }); };
                // The result is [clear page, clear all]. The shown first page has no shapes, but
                // page 2 does, so only clear all is enabled.
                Assert.Equal(new[] { false, true }, dust());

                app.Click("ペン一覧");
                app.Idle();
                app.Ui(() => app.ToolBox.SubMenuCtr.Controls[0].Controls.OfType<CheckBox>().First(c => c.Text == "P1").Checked = false);
                // Unchecking P1 hides only P1's line, while P2's rectangle stays visible.
                Assert.Equal(new[] { false, true }, app.Ui(() => view.CanvasList[1].Shapes.Select(sh => sh.Visible).ToArray()));

                app.Click("次へ");
                Assert.Equal(new[] { true, true }, dust());
                Dust(app, "ページクリア");
                app.AnswerMessageBox(DialogResult.OK);
                App.Wait(() => !app.Ui(() => view.CanvasList[1].isExistShapes()), "page cleared");
                Assert.Equal(new[] { false, false }, dust());
                // A shape is added on page 3 so that clear all has something to remove; cancelling
                // must keep it.
                app.Ui(() => view.CanvasList[2].AddShape(new LineShape("P1", Color.Red, 3, PointF.Empty)));
                Dust(app, "すべてクリア");
                app.AnswerMessageBox(DialogResult.Cancel);
                Assert.True(app.Ui(() => view.CanvasList[2].isExistShapes()));
                Dust(app, "すべてクリア");
                app.AnswerMessageBox(DialogResult.OK);
                App.Wait(() => !app.Ui(() => view.CanvasList.Any(c => c.isExistShapes())), "all cleared");

                for (int i = 1; i <= 21; i++) app.Click("新規");
                app.Idle();
                // 3 pages plus the 20 new-page addresses gives 23; the 21st click finds no free
                // address and adds nothing.
                Assert.Equal(23, app.Ui(() => view.CanvasList.Count));   // 20 new pages at most
                Assert.Equal("9999.0.0.20", Shown(app));
                Assert.Equal("9999.0.0.19", app.Ui(() => view.JustBeforeCanvasName));
                // A new page takes the 800x600 size, and its image file is written into WORK_DIR.
                Assert.Equal(new Size(800, 600), app.Ui(() => view.GetSelectedCanvas().BaseImgSize));
                string png = Path.Combine(ZCanvasProperties.WORK_DIR, "9999.0.0.20.png");
                Assert.True(File.Exists(png));

                for (int i = 0; i < 23; i++)
                {
                    Dust(app, "ページ削除");
                    app.AnswerMessageBox(DialogResult.OK);
                    // Waits only after the first deletion, which must show the previous new page.
                    // After the last deletion, the new page's image is gone and the window hides.
                    if (i == 0) App.Wait(() => Shown(app) == "9999.0.0.19", "page deleted");
                }
                Assert.False(File.Exists(png));
                App.Wait(() => app.Ui(() => view.CanvasList.Count == 0 && !app.Form.Visible), "all pages deleted, window hidden");
                Open(app, ppg);
            }
        }

        [Fact]
        public void PathGivenAtStartOpensWhenTheCoreSelectsTheProgram()
        {
            string ppg = TestPpg.Make();
            using (App app = App.Start(ppg))
            {
                // The core passes an empty path, so the path given at start is opened, starting at
                // the first page in address order.
                app.Core.AppSelected("", new IntPtr(7));
                App.Wait(() => app.Ui(() => app.Form.Text.EndsWith("three.ppg") && app.Form.Visible), "opened at start");
                Assert.Equal(TestPpg.Pages[0], Shown(app));
            }
        }

        [Fact]
        public void BinRoundTripKeepsEveryShape()
        {
            string png = Path.Combine(Path.GetDirectoryName(TestPpg.Make()), "src", TestPpg.Pages[0] + ".png"), bin = png + ".bin";
            ZCanvas page = new ZCanvas(png);
            StrokeShape marker = new StrokeShape("P1", Color.Yellow, 20, true);
            marker.AddPoint(new PointF(1, 2));
            page.Shapes.Add(marker);
            foreach (string type in new[] { "LineShape", "ArrowLineShape", "RectangleShape", "CircleShape", "TriangleShape" })
            {
                TwoPointShape sh = TwoPointShape.Create(type, "P2", Color.Blue, 4, new PointF(5, 6));
                sh.End = new PointF(70, 80);
                page.Shapes.Add(sh);
            }
            // Pastes the page's own 800x600 image. It comes back as the seventh shape (index 6),
            // covering the whole page.
            page.PasteShape(png);
            ZCanvasProperties.IsUpdate = false;
            page.SavePageData(bin);
            CanvasList list = new CanvasList();
            // Loads the page from the image path and the saved bytes directly, without the UI.
            list.Add(png, File.ReadAllBytes(bin));
            // Compares colours by ToArgb, because Color equality also compares names and a named
            // colour read back as ARGB would not match. The marker flag is not part of the key, so
            // it is checked separately.
            Func<Shape, string> key = sh => sh.GetType().Name + sh.Bounds + sh.PenSerial + sh.Color.ToArgb() + sh.Width;
            Assert.Equal(page.Shapes.Select(key), list[0].Shapes.Select(key));
            Assert.True(((StrokeShape)list[0].Shapes[0]).IsMarker);
            Assert.Equal(new RectangleF(0, 0, 800, 600), list[0].Shapes[6].Bounds);
        }
    }
}
