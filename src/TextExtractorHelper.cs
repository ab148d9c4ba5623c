/*
 * Reduces raw HTML to the lines of its main text block through a chain of regex passes;
 * GetMainContent joins the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
namespace TextExtractor
{
    public class TextExtractorHelper
    {
        //正文：汉字最多的块，<p>与<br>分段，保留<img>
        public static List<string> GetText(string html)
        {
            // Script, style and comment bodies are removed first, so their characters are not
            // counted. Every whitespace run becomes one space, so a newline inside a paragraph
            // ends up as a space.
            html = Regex.Replace(html, "<script[\\s\\S]*?</script>|<style[\\s\\S]*?</style>|<!--[\\s\\S]*?-->|\\s+", " ", RegexOptions.IgnoreCase);
            // Splitting on layout tags leaves the text between them. The piece with the most
            // characters in U+4E00 to U+9FA5 wins, and the first piece wins a tie; Split always
            // yields at least one piece, so First does not throw.
            string block = Regex.Split(html, "</?(?:body|div|td|tr|table|ul|li|form)\\b[^>]*>", RegexOptions.IgnoreCase)
                .OrderByDescending(b => Regex.Matches(b, "[\u4e00-\u9fa5]").Count).First();
            block = Regex.Replace(block, "<(?:p|br)\\b[^>]*>|</p>", "\n", RegexOptions.IgnoreCase);
            // Decoding runs after tag stripping, so an encoded &lt; in the text stays as text
            // instead of being removed as a tag.
            block = WebUtility.HtmlDecode(Regex.Replace(block, "<(?!img\\b)[^>]*>", "", RegexOptions.IgnoreCase));
            // Whitespace was collapsed earlier, so only the newlines put in for p and br tags
            // split lines here.
            return block.Split('\n').Select(s => s.Trim()).Where(s => s != "").ToList();
        }
    }
}
