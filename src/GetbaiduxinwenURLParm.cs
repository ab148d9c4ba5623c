/*
 * Bundles one keyword's Param1 with a single article URL held in now.
 */
using Global;
namespace GetResult
{
    public class GetbaiduxinwenURLParm
    {
        public Param1 p;
        public string now;
    }
}
