/*
 * Holds the settings passed between the parts: Param1 per keyword job, and static flags in parm
 * that every thread reads.
 */
namespace Global
{
    public class Param1
    {
        public string tag;
        public string tagurl;
        public bool inserttag;
        public bool original;
        public string path;
        public string doccount;
        public string url;
    }
    public class parm
    {
        public static bool xzs;
        public static bool txt;
    }
    public class Lock
    {
        public static string state;
    }
}
