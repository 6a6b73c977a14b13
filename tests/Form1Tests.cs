/*
 * Drives Form1 through its two buttons as a user would, either with no server listening or with a
 * StandIn server, and checks three outcomes: how many modal boxes each click raises, the non-blank
 * lines left in the form's only text box, and whether the export file appears. Click keeps a timer
 * running for the length of each click, so the boxes are closed and counted while the click
 * handler is blocked on them. The download test then reads the saved workbook's XML straight out
 * of its zip archive.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace HttpRequestTest.Tests
{
    public class Form1Tests
    {
        /// <summary>
        /// The download test expects the workbook at this path and deletes it at the end; the
        /// failure tests check that it was never created.
        /// </summary>
        const string Export = @"E:\11.xlsx";

        /// <summary>
        /// Clicks the button with this caption as a user does, closing each message box it shows;
        /// gives the number of message boxes.
        /// </summary>
        static int Click(Form1 form, string caption)
        {
            int boxes = 0;
            // A Windows Forms timer ticks through the message loop that runs while a modal box is
            // open, so the handler still runs before PerformClick returns.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // ToList copies the open forms first, because closing a form removes it from
                // OpenForms while it is being enumerated.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
                {
                    box.Close();
                    boxes++;
                }
            };
            timer.Start();
            form.Controls.OfType<Button>().Single(button => button.Text == caption).PerformClick();
            // Stopping here keeps late ticks from closing forms that belong to the next step, so
            // the count covers this click alone.
            timer.Stop();
            return boxes;
        }

        static string[] Lines(Form1 form)
        {
            // Blank lines are dropped, so trailing line breaks do not count as rows.
            return form.Controls.OfType<TextBox>().Single().Lines.Where(line => line != "").ToArray();
        }

        [Fact]
        public void FailedLoginShowsOneMessageAndDoesNothingElse()
        {
            using (var form = new Form1())
            {
                form.Show();
                // No StandIn is running here, so nothing listens on port 8060.
                Assert.Equal(1, Click(form, "开始测试"));
                Assert.Equal(1, Click(form, "测试下载"));
                Assert.Empty(Lines(form));
                Assert.False(File.Exists(Export));
            }
        }

        [Fact]
        public void FailedOpenShowsAMessageAndDoesNothingElse()
        {
            string data = Path.GetFullPath("nothing.json");
            // The account matches but there are no views or reports, so signing in succeeds and
            // opening fails: two boxes for each click.
            File.WriteAllText(data, "{ \"account\": { \"user\": \"admin\", \"password\": \"YOUR_PASSWORD\" }, \"views\": {}, \"reports\": {} }");
            using (new StandIn(data: data))
            using (var form = new Form1())
            {
                form.Show();
                Assert.Equal(2, Click(form, "开始测试"));
                Assert.Equal(2, Click(form, "测试下载"));
                Assert.Empty(Lines(form));
                Assert.False(File.Exists(Export));
            }
        }

        [Fact]
        public void StartTestPagesTheFilteredRowsIntoTheTextBox()
        {
            using (new StandIn())
            using (var form = new Form1())
            {
                form.Show();
                Assert.Equal(1, Click(form, "开始测试"));
                // The first line holds the field names, and every line ends with a tab.
                Assert.Equal(new[]
                {
                    "产品名称\t类别\t单价\t",
                    "牛奶\t饮料\t3.50\t",
                    "花生\t零食\t6.00\t",
                    "饼干\t零食\t5.80\t",
                    "猪肉\t肉类\t26.00\t",
                    "汽水\t饮料\t2.50\t",
                }, Lines(form));
            }
        }

        [Fact]
        public void DownloadTestWritesTheReportAsExcel2007()
        {
            try
            {
                using (new StandIn())
                using (var form = new Form1())
                {
                    form.Show();
                    Assert.Equal(1, Click(form, "测试下载"));
                }
                using (var zip = ZipFile.OpenRead(Export))
                {
                    XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                    // Every cell's v element is an index into this shared string table, so an
                    // index of 0 gives the first si entry.
                    var strings = XDocument.Load(zip.GetEntry("xl/sharedStrings.xml").Open()).Descendants(ns + "si").Select(si => si.Value).ToList();
                    var rows = XDocument.Load(zip.GetEntry("xl/worksheets/sheet1.xml").Open()).Descendants(ns + "row")
                        .Select(row => string.Join(",", row.Elements(ns + "c").Select(c => strings[(int)c.Element(ns + "v")])));
                    Assert.Equal(new[] { "产品名称,地区,销售额", "牛奶,华北,1200", "饼干,华东,860", "汽水,华南,430" }, rows);
                }
            }
            finally
            {
                // The file is deleted even when an assertion fails, so the File.Exists checks in
                // the other tests stay meaningful.
                File.Delete(Export);
            }
        }
    }
}
