/*
 * Crawls Baidu News search results for a keyword and saves the linked articles to disk.
 * GetbaiduxinwenURL pages through the results, uses lasttime.txt to stop at the first result
 * already seen on an earlier run, and queues each new link to the thread pool. Each queued
 * GetArticles call downloads its page, re-decodes it by its declared charset, extracts a title and
 * main content, and writes either one file per article or rows batched into CSV files. The static
 * counters count and sum, the static lasttime list and file, and the instance CSV buffer are
 * shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using GetMainContent;
using System.Web;
using System.Threading;
using log4net;
using Global;
using Machining;
using TextExtractor;
namespace GetResult
{
    public class GetResultHelper
    {
        private ILog logger = log4net.LogManager.GetLogger(typeof(GetResultHelper));
        /// <summary>
        /// Index used in the next CSV file name; it is incremented after each flush.
        /// </summary>
        private int csvNumber=0;
        /// <summary>
        /// CSV rows buffered by every GetArticles call queued from this instance, guarded by
        /// lock(sb).
        /// </summary>
        StringBuilder sb = new StringBuilder();
        private int sbsum = 0;
        /// <summary>
        /// Each keyword call adds the number of URLs it queued, and each worker subtracts one when
        /// it starts.
        /// </summary>
        public static int count = 0;
        /// <summary>
        /// Overwritten without synchronisation by every worker, so it holds whichever URL was
        /// started last.
        /// </summary>
        public static string nowUrl = string.Empty;
        /// <summary>
        /// Holds "keyword date url" lines; the whole list is rewritten to lasttime.txt each time a
        /// line is added, so lines build up across calls.
        /// </summary>
        public static List<string> lasttime = new List<string>();
        /// <summary>
        /// Incremented once when each keyword call ends and decremented by each worker that reaches
        /// its last line.
        /// </summary>
        public static int sum = 0;
        /// <summary>
        /// "No" until lasttime.txt is loaded, then holds the file's text for the regex lookups
        /// below.
        /// </summary>
        public static string keywordtime = "No";
        public void GetbaiduxinwenURL(string keyword, string threadcount,Param1 p)
        {
            string path = Directory.GetCurrentDirectory();
            #region 结果集
            // Caps worker threads process-wide at threadcount; Convert.ToInt32 throws if
            // threadcount is not numeric.
            ThreadPool.SetMaxThreads(Convert.ToInt32(threadcount), 1000);
            int first = 0;
            string url = string.Empty;
            string html = string.Empty;
            List<string> queuedUrls = new List<string>();
            #endregion
            #region 处理关键词
            // Percent-encodes in gb2312 to match the ie=gb2312 parameter of the search URL.
            string key = HttpUtility.UrlEncode(keyword, System.Text.Encoding.GetEncoding("gb2312"));
            WebClient wc =new WebClient();
           
            #endregion
            #region 遍历关键词，获取URL
            // After the first load keywordtime is never "No" again, even for an empty file, so the
            // file is read at most once per process.
            if (keywordtime == "No")
            {
                Lock.state = "no";
                lock (Lock.state)
                {
                    if (!File.Exists(path + "\\lasttime.txt"))
                    {
                        File.Create(path + "\\lasttime.txt").Dispose();
                    }
                    FileStream fs = new FileStream(path + "\\lasttime.txt", FileMode.Open);
                    StreamReader m_streamReader = new StreamReader(fs, System.Text.Encoding.Default);
                    keywordtime = m_streamReader.ReadToEnd();
                    m_streamReader.Dispose();
                    fs.Dispose();
                    Lock.state = "ok";
                }
            }      
            Match mtime = Regex.Match(keywordtime, Regex.Escape(keyword) + "\\s(\\d{4}-\\d{1,2}-\\d{1,2}\\s\\d{2}:\\d{2})");
            // pn advances by the page size rn=20, so offsets 0 to 740 request 38 pages.
            for (int j = 0; j < 760; j += 20)
            {
                try
                {
                    url = "http://news.baidu.com/ns?bt=0&et=0&si=&rn=20&tn=newsA&ie=gb2312&ct=0&word=" + key + "&pn=" + j + "&cl=2";//新闻
                    wc.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)");
                    wc.Encoding = System.Text.Encoding.GetEncoding("gb2312");
                    html = wc.DownloadString(url);//获取原码
                    // Groups[1] is the result link and Groups[5] its date and time; groups 2 to 4
                    // only belong to the URL pattern.
                    MatchCollection mc = Regex.Matches(html, "<a\\shref=\"(http(s)?://([\\w-]+\\.)+[\\w-]+(/[\\w- ./?%&=]*)?)\\s\"[\\s\\S]*?(\\d{4}-\\d{1,2}-\\d{1,2}\\s\\d{2}:\\d{2})</nobr></font><br><font");
                    foreach (Match m in mc)
                    {
                        // An exact keyword, date and URL line from an earlier run means the crawl
                        // has reached results already handled.
                        Match recorded = Regex.Match(keywordtime, Regex.Escape(keyword) + "\\s" + m.Groups[5].Value + "\\s" + Regex.Escape(m.Groups[1].Value));
                        if (recorded.Success)
                        {
                            // If even the top result is already recorded, it is still appended to
                            // lasttime and the file is rewritten before returning.
                            if (j == 0 && first == 0)
                            {
                                lasttime.Add(keyword + " " + m.Groups[5].Value + " " + m.Groups[1].Value);
                                if (!File.Exists(path + "\\lasttime.txt"))
                                {
                                    File.Create(path + "\\lasttime.txt").Dispose();
                                }
                                FileStream fs = new FileStream(path + "\\lasttime.txt", FileMode.Create);
                                StreamWriter m_streamWriter = new StreamWriter(fs, System.Text.Encoding.Default);
                                foreach (string s in lasttime)
                                {
                                    m_streamWriter.Write(s + "\r\n");
                                }
                                m_streamWriter.Dispose();
                                fs.Dispose();
                            }

                            // Updates the counters the same way as the normal end of the loop, so
                            // an early stop is counted like a full crawl.
                            Interlocked.Add(ref count, queuedUrls.Count);
                            Interlocked.Increment(ref sum);
                            logger.Debug("关键词“" + keyword + "“最后更新于" + m.Groups[5].Value + " URL为" + m.Groups[1].Value);

                            return;
                        }
                        // Only the top result of the first page is compared with the recorded
                        // time; it is queued and becomes the new recorded line when no record
                        // exists or its date is later.
                        if (j == 0 && first == 0)
                        {
                            if (!mtime.Success || Convert.ToDateTime(m.Groups[5].Value) > Convert.ToDateTime(mtime.Groups[1].Value))
                            {
                                lasttime.Add(keyword + " " + m.Groups[5].Value + " " + m.Groups[1].Value);
                                if (!File.Exists(path + "\\lasttime.txt"))
                                {
                                    File.Create(path + "\\lasttime.txt").Dispose();
                                }
                                FileStream fs = new FileStream(path + "\\lasttime.txt", FileMode.Create);
                                StreamWriter m_streamWriter = new StreamWriter(fs, System.Text.Encoding.Default);
                                foreach (string s in lasttime)
                                {
                                    m_streamWriter.Write(s + "\r\n");
                                }
                                m_streamWriter.Dispose();
                                fs.Dispose();
                                p.url = keyword;
                                GetbaiduxinwenURLParm urlParm = new GetbaiduxinwenURLParm();
                                urlParm.p = p;
                                urlParm.now = m.Groups[1].Value;
                                queuedUrls.Add(urlParm.now);
                                ThreadPool.QueueUserWorkItem(new WaitCallback(GetArticles), urlParm);
                            }
                        }
                        else
                        {
                            p.url = keyword;
                            GetbaiduxinwenURLParm urlParm = new GetbaiduxinwenURLParm();
                            urlParm.p = p;
                            urlParm.now = m.Groups[1].Value;
                            queuedUrls.Add(urlParm.now);
                            ThreadPool.QueueUserWorkItem(new WaitCallback(GetArticles), urlParm);
                        }

                        // first becomes 1 after the first result, so the top-result handling runs
                        // once per call.
                        if (first == 0)
                        {
                            first++;
                        }
                    }
                    // The client is disposed after each page and used again on the next iteration.
                    wc.Dispose();
                }
                catch (Exception ex)
                {
                    // A failed page is logged and the loop goes on with the next offset.
                    wc.Dispose();
                    logger.Error(ex.Message.ToString() + "线程号" + Thread.CurrentThread.GetHashCode());
                }
                #endregion
            }
            // Reached only when none of the 38 pages held a recorded result.
            Interlocked.Add(ref count, queuedUrls.Count);
            Interlocked.Increment(ref sum);
        }
        /// <summary>
        /// Thread-pool callback that receives a GetbaiduxinwenURLParm holding the shared Param1 and
        /// one result URL.
        /// </summary>
        public void GetArticles(object px)
        {
            GetbaiduxinwenURLParm urlParm = (GetbaiduxinwenURLParm)px;
            Global.Param1 param = urlParm.p;
            String url = urlParm.now;
            nowUrl = url;
            #region 参数
            string tag = param.tag;
            string tagurl = param.tagurl;
            bool inserttag = param.inserttag;
            bool original = param.original;
            string path = param.path;
            string doccount = param.doccount;
            string keyword = param.url;
            string charset="gbk";
            #endregion
            // Decremented before the download, so count tracks URLs queued but not yet started.
            Interlocked.Decrement(ref count);
            #region 提取文章
            try
            {
                WebClient wc = new WebClient();
                wc.Encoding = System.Text.Encoding.GetEncoding("gbk");
                wc.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)");
                string html = wc.DownloadString(url);
                wc.Dispose();
                // The lazy match stops at the next quote, e.g. content="text/html; charset=utf-8"
                // gives "utf-8"; a name the runtime does not know makes GetEncoding throw into the
                // catch below.
                Match charsetMatch = Regex.Match(html, "charset=\"?(.+?)\"");
                if (charsetMatch.Success)
                {
                    charset = charsetMatch.Groups[1].Value;
                }
                // Any other charset text, including "GBK" in upper case, makes the page download
                // again decoded with that encoding.
                if (charset != "gbk")
                {
                    WebClient wcs = new WebClient();
                    wcs.Encoding = System.Text.Encoding.GetEncoding(charset);
                    wcs.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)");
                    string fullUrl = url;
                    if (!fullUrl.Contains("http://"))
                    {
                        fullUrl = "http://" + fullUrl;
                    }
                    html = wcs.DownloadString(url);//获取原码
                    wcs.Dispose();
                }
                string titlePattern = "<title>(.+?)</title>";//标题
                Match titleMatch = Regex.Match(html, titlePattern, RegexOptions.IgnoreCase);
                string title = string.Empty;
                if (titleMatch.Success)
                {
                    title = titleMatch.Groups[1].Value;
               
                    // Example: "Headline - Portal_News" becomes "Headline - Portal" after the '_'
                    // cut and "Headline " after the '-' cut.
                    string aa = title.Replace('\\',' ').Replace('/', ' ').Replace(' ', ' ');
                    string aa11 = aa.Split('_')[0];
                    string aa12 = aa11.Split('-')[0];
                    title = aa12;
                    Machining.MachiningHelper helper = new Machining.MachiningHelper();
                    title = helper.TitleOriginal(title);
                }
                else
                {
                    return;
                }
                string siteUrl = Regex.Match(url, "(http://.+?)(/|\\?)").Groups[1].Value;
                string content = GetMainContent.GetMainContentHelper.GetMainContent(html, siteUrl,tag,tagurl,inserttag,original,keyword);
                    // Text under 300 characters counts as a failed extraction and nothing is
                    // written.
                    if (content.Length < 300) {
                        logger.Error(url + "未能提取到正文线程号" + Thread.CurrentThread.GetHashCode());
                        return;
                    }
                    // Characters not allowed in file names split the title and are rejoined as
                    // spaces, then the '_' and '-' cuts are applied again.
                    title = string.Join(" ", title.Replace('\\', ' ').Replace('/', ' ').Split(Path.GetInvalidFileNameChars())).Split('_')[0].Split('-')[0];
                    if (!Directory.Exists(Path.Combine(path, tag)))
                    {
                        Directory.CreateDirectory(Path.Combine(path, tag));
                    }
                    // xzs selects CSV batching; otherwise each article gets its own file.
                    if (Global.parm.xzs)
                    {
                        lock (sb)
                        {
                            sb.Append(title + ",<br>" + content + "\r\n");
                            sbsum++;
                            // The buffer is flushed after its 31st row, appended to the CSV named
                            // by csvNumber.
                            if (sbsum > 30)
                            {
                                using (StreamWriter sw = new StreamWriter(path + "\\" + tag + "\\" + csvNumber + ".csv", true, System.Text.Encoding.Default))
                                {
                                    sw.Write(sb);
                                }
                                sb.Remove(0, sb.Length);
                                sbsum = 0;
                                csvNumber = csvNumber + 1;
                            }
                        }
                    }
                    else
                    {
                        string suffix = ".html";
                        if (Global.parm.txt)
                        {
                            suffix = ".txt";
                        }
                        // FileMode.Create overwrites an earlier article with the same cleaned
                        // title; the text is written in the page's own charset.
                        FileStream fs = new FileStream(path + "\\" + tag + "\\" + title + suffix, FileMode.Create);
                        StreamWriter m_streamWriter = new StreamWriter(fs, System.Text.Encoding.GetEncoding(charset));
                        m_streamWriter.Write(content);
                        m_streamWriter.Dispose();
                    }
            }
            catch (Exception ex)
            {
                logger.Error(url
                    + ex.Message.ToString() + "线程号" + Thread.CurrentThread.GetHashCode());
            }
            #endregion
            // The returns after a missing title or short content leave the method before this
            // line.
            Interlocked.Decrement(ref sum);
        }
    }
}
