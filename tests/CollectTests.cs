/*
 * Runs GetResultHelper end to end through the local proxy stub. Each test gets a fresh temporary
 * copy of the sites folder and a stub on a free port, then reads what lands under out. Collect
 * runs searches and waits for pool work to drain, Saved lists the output files, and Article
 * fetches a single URL through GetArticles. Tests run one at a time because they share the current
 * directory, the static parm flags and static GetResultHelper fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Global;
using Stubs;
using Xunit;
[assembly: CollectionBehavior(DisableTestParallelization = true)]
namespace GetResult.Tests
{
    //经 stubs/ 的替身站点：每个测试一个新的当前目录，output 为 out/科技
    public class CollectTests
    {
        private const string Robot = "http://news2.example.org/tech/robot.html";

        public CollectTests()
        {
            // Tests write new pages into the copy, so the build's sites folder is left untouched.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string sites = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sites");
            foreach (string file in Directory.GetFiles(sites, "*", SearchOption.AllDirectories))
            {
                // The substring keeps the path below sites, including its leading separator, so
                // the tree is rebuilt under dir/sites.
                string to = dir + "/sites" + file.Substring(sites.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            Directory.SetCurrentDirectory(dir);
            // Port 0 makes the stub take a free port and return it, so tests never collide on a
            // fixed port.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + StubHelper.Start(0, dir + "/sites"));
            // Static flags survive from one test to the next in the same process, so they are
            // reset here.
            parm.txt = parm.xzs = false;
        }

        /// <summary>
        /// Returns the number of pool worker threads currently in use, for comparison against a
        /// baseline.
        /// </summary>
        private static int Busy()
        {
            int max, available, io;
            ThreadPool.GetMaxThreads(out max, out io);
            ThreadPool.GetAvailableThreads(out available, out io);
            return max - available;
        }

        private static string[] Collect(params string[] keywords)
        {
            // These static fields outlive a single call and are reset; only out is deleted, so
            // lasttime.txt carries over between Collect calls within one test.
            GetResultHelper.keywordtime = "No";
            GetResultHelper.lasttime.Clear();
            if (Directory.Exists("out"))
            {
                Directory.Delete("out", true);
            }
            int before = Busy();
            GetResultHelper helper = new GetResultHelper();
            foreach (string keyword in keywords)
            {
                helper.GetbaiduxinwenURL(keyword, "10", new Param1 { path = "out", tag = "科技" });
            }
            // Waits until a marker item queued now has run, so items queued before it have been
            // taken by pool threads and show up in Busy before polling starts.
            ManualResetEvent queued = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(o => queued.Set());
            queued.WaitOne();
            // Gives up after 300 × 100 ms, about 30 seconds, and then returns whatever was saved.
            for (int i = 0; i < 300 && Busy() > before; i++)
            {
                Thread.Sleep(100);
            }
            return Saved();
        }

        private static string[] Saved()
        {
            // Names are sorted so assertions don't depend on write order; a missing folder gives
            // an empty array.
            return Directory.Exists("out/科技") ? Directory.GetFiles("out/科技").Select(Path.GetFileName).OrderBy(n => n).ToArray() : new string[0];
        }

        private static void Article(GetResultHelper helper, string url)
        {
            helper.GetArticles(new GetbaiduxinwenURLParm { p = new Param1 { path = "out", tag = "科技", url = "人工智能" }, now = url });
        }

        [Fact]
        public void CollectSavesEachArticleAndRecordsTheNewest()
        {
            // Both matching pages are saved, and lasttime.txt holds one CRLF-terminated line: the
            // keyword, the newest date-time and that page's URL.
            Assert.Equal(new[] { "人工智能助力冬季农业生产.html", "教学机器人走进中学课堂.html" }, Collect("人工智能"));
            Assert.Equal("人工智能 2026-12-11 08:00 " + Robot + "\r\n", File.ReadAllText("lasttime.txt"));
        }

        [Fact]
        public void LaterRunSavesOnlyWhatIsNew()
        {
            Collect("人工智能");
            // A repeat of the first keyword plus a new one saves only the robot article again, and
            // 机器人 gets its own lasttime.txt entry.
            Assert.Equal(new[] { "教学机器人走进中学课堂.html" }, Collect("人工智能", "机器人"));
            Assert.Contains("机器人 2026-12-11 08:00 " + Robot, File.ReadAllText("lasttime.txt"));
            string page = "sites/news2.example.org/tech/robot.html";
            // new.html is a copy with a later time and 小学 in place of 中学, so the single saved file
            // is told apart by its title.
            File.WriteAllText(page.Replace("robot", "new"), File.ReadAllText(page).Replace("2026-12-11 08:00", "2026-12-12 10:00").Replace("中学", "小学"));
            Assert.Equal(new[] { "教学机器人走进小学课堂.html" }, Collect("人工智能"));
            Assert.Contains("人工智能 2026-12-12 10:00 http://news2.example.org/tech/new.html", File.ReadAllText("lasttime.txt"));
            // This page's file name carries a query string, and the stub maps only the URI path.
            // The search lists it with the later time, but fetching it serves robot.html, so the
            // saved title keeps 中学.
            File.WriteAllText(page + "?id=1", File.ReadAllText(page).Replace("2026-12-11 08:00", "2026-12-13 10:00").Replace("中学", "C++"));
            Assert.Equal(new[] { "教学机器人走进中学课堂.html" }, Collect("人工智能", "C++"));
            // Repeating the same keywords with nothing newer saves no files.
            Assert.Empty(Collect("人工智能", "C++"));
        }

        [Fact]
        public void ArticleIsSavedAsTxt()
        {
            parm.txt = true;
            Article(new GetResultHelper(), Robot);
            Assert.Equal(new[] { "教学机器人走进中学课堂.txt" }, Saved());
        }

        [Fact]
        public void ThirtyOneArticlesAreSavedAsCsv()
        {
            parm.xzs = true;
            GetResultHelper helper = new GetResultHelper();
            for (int i = 0; i < 31; i++)
            {
                Article(helper, Robot);
            }
            string[] rows = File.ReadAllLines("out/科技/0.csv");
            Assert.Equal(31, rows.Length);
            // With xzs set, the 31 calls write 31 rows to 0.csv; each row is the title, a comma,
            // then content with the image src already made absolute.
            Assert.StartsWith("教学机器人走进中学课堂,<br><img src=\"http://news2.example.org/img/robot.jpg\"><br>本报讯", rows[30]);
        }

        [Fact]
        public void ShortOrMissingPageSavesNothing()
        {
            GetResultHelper helper = new GetResultHelper();
            Article(helper, "http://news1.example.com/2026/brief.html");
            Article(helper, "http://news1.example.com/2026/none.html");
            // Neither page may produce output, not even the out folder.
            Assert.False(Directory.Exists("out"));
        }
    }
}
