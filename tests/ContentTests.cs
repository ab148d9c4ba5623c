/*
 * Checks content extraction on one fixed page and synonym rewriting, each against exact strings.
 */
using GetMainContent;
using Machining;
using Xunit;
namespace GetResult.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// The nav block has fewer CJK characters than the text block, and the script's characters
        /// are removed before counting, so the text block wins. The relative img and &amp;amp; test
        /// the src rewrite and entity decoding.
        /// </summary>
        private const string Page = "<html><head><title>新闻</title></head><body><div class=\"nav\"><a href=\"/\">首页</a><a href=\"/gn\">国内新闻</a></div>"
            + "<div class=\"text\"><script>var a = '脚本';</script><img src=\"/p/1.jpg\"><p>政府表示经济发展&amp;稳定。</p><p>市场继续\n发展。</p></div></body></html>";

        [Fact]
        public void GetMainContentKeepsTheArticleBlock()
        {
            // The newline inside the second paragraph comes out as a space, and &amp; as &.
            Assert.Equal("<img src=\"http://news.cn/p/1.jpg\"><br>政府表示经济发展&稳定。<br>市场继续 发展。",
                GetMainContentHelper.GetMainContent(Page, "http://news.cn", "经济", "http://t/", false, false, "经济发展"));
        }

        [Fact]
        public void OriginalRewritesListedWordsButNotTheKeyword()
        {
            // 政府, 表示, 市场, 继续 and the lone 发展 are rewritten, while 发展 inside the keyword 经济发展 is
            // kept.
            Assert.EndsWith("官方指出经济发展&稳定。<br>行市持续 进展。", GetMainContentHelper.GetMainContent(Page, "http://news.cn", "经济", "http://t/", false, true, "经济发展"));
        }

        [Fact]
        public void InserttagLinksTheTag()
        {
            // Only the first 经济 is linked, even though it sits inside the keyword.
            Assert.Contains("政府表示<a href=\"http://t/\">经济</a>发展", GetMainContentHelper.GetMainContent(Page, "http://news.cn", "经济", "http://t/", true, false, "经济发展"));
        }

        [Fact]
        public void TitleOriginalRewritesListedWords()
        {
            Assert.Equal("官方公布新规划", new MachiningHelper().TitleOriginal("政府宣布新计划"));
        }
    }
}
