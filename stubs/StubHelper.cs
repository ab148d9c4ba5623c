// Stand-in for Baidu News search and the news sites its results link to (no machine here reaches them).
// An HTTP proxy on 127.0.0.1: stubs.exe PORT SITES; the callers set http_proxy=http://127.0.0.1:PORT.
// news.baidu.com/ns lists the pages under SITES whose text holds the word, newest first;
// any other http://host/path answers the file SITES/host/path, or 404.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
namespace Stubs
{
    public class StubHelper
    {
        public static void Main(string[] args)
        {
            Start(Convert.ToInt32(args[0]), args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
        //端口为0时取空闲端口，返回所用端口
        public static int Start(int port, string sites)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Answer(client, sites)).Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
        private static void Answer(TcpClient client, string sites)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string line = reader.ReadLine();
                if (line == null)
                {
                    return;
                }
                // Only the request line is used; the method and headers are ignored, and each
                // reply is HTTP/1.0 with the connection closed, unlike a normal web server.
                string target = line.Split(' ')[1];
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                Uri uri = new Uri(target);
                string file = Path.Combine(sites, uri.Host + uri.AbsolutePath);
                byte[] body = uri.Host == "news.baidu.com" ? Search(target, sites) : File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                // Status follows body length, so an existing empty file gets 404 here, where a
                // normal server answers 200 with no body.
                string status = body.Length > 0 ? "200 OK" : "404 Not Found";
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
        private static byte[] Search(string target, string sites)
        {
            Encoding gb2312 = Encoding.GetEncoding("gb2312");
            var query = HttpUtility.ParseQueryString(target.Substring(target.IndexOf('?')), gb2312);
            var results = from file in Directory.GetFiles(sites, "*", SearchOption.AllDirectories)
                          let bytes = File.ReadAllBytes(file)
                          let charset = Regex.Match(Encoding.ASCII.GetString(bytes), "charset=\"?([\\w-]+)").Groups[1].Value
                          let text = Encoding.GetEncoding(charset == "" ? "gb2312" : charset).GetString(bytes)
                          where text.Contains(query["word"])
                          let date = Regex.Match(text, "\\d{4}-\\d{2}-\\d{2} \\d{2}:\\d{2}").Value
                          orderby date descending
                          select "<div class=\"result\"><h3><a href=\"http://" + file.Substring(sites.TrimEnd('/').Length + 1).Replace('\\', '/') + " \" target=\"_blank\">"
                              + Regex.Match(text, "<title>(.*?)</title>").Groups[1].Value + "</a></h3><font><nobr>" + date + "</nobr></font><br><font size=-1></font></div>\r\n";
            int pn = Convert.ToInt32(query["pn"]);
            int rn = Convert.ToInt32(query["rn"]);
            return gb2312.GetBytes("<html><body><div id=\"ecad\"></div>" + string.Concat(results.Skip(pn).Take(rn)) + "<p class=\"pg\"></p></body></html>");
        }
    }
}
