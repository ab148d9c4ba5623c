// The caller's part: example.exe OUTPUT TAG [-txt] [-csv] [-original] [-tagurl=URL] KEYWORD...
using System.Linq;
using System.Threading;
using GetResult;
using Global;
namespace Example
{
    /// <summary>
    /// Every argument after OUTPUT and TAG that does not start with a dash becomes a keyword, but
    /// the Skip(2)/Where check runs before the loop and args[0]/args[1] are used blindly, so fewer
    /// than two arguments fails inside the loop or runs nothing.
    /// </summary>
    public class ExampleHelper
    {
        public static void Main(string[] args)
        {
            log4net.Config.BasicConfigurator.Configure();
            // The -txt and -csv switches set process-wide static flags, so they hold for every
            // keyword; -csv is stored in xzs.
            parm.txt = args.Contains("-txt");
            parm.xzs = args.Contains("-csv");
            // Substring(8) drops the eight-character -tagurl= prefix; without that switch tagurl
            // stays null, which also turns inserttag off.
            string tagurl = args.Where(a => a.StartsWith("-tagurl=")).Select(a => a.Substring(8)).FirstOrDefault();
            GetResultHelper helper = new GetResultHelper();
            // Each keyword gets its own Param1, so per-keyword changes made elsewhere cannot leak
            // into the next one.
            foreach (string keyword in args.Skip(2).Where(a => !a.StartsWith("-")))
            {
                Param1 p = new Param1();
                p.path = args[0];
                p.tag = args[1];
                p.original = args.Contains("-original");
                p.tagurl = tagurl;
                p.inserttag = tagurl != null;
                helper.GetbaiduxinwenURL(keyword, "10", p);
            }
            // Main returns only once the pool reports every worker thread free, checking every 500
            // ms; pool threads are background threads and would end with the process.
            int max, available, io;
            do
            {
                Thread.Sleep(500);
                ThreadPool.GetMaxThreads(out max, out io);
                ThreadPool.GetAvailableThreads(out available, out io);
            } while (available < max);
        }
    }
}
