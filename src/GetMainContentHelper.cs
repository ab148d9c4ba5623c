/*
 * Turns a page's HTML into article text joined by <br>. TextExtractorHelper picks the lines,
 * relative image paths are made absolute against siteUrl, then the text around each keyword may be
 * reworded and the first occurrence of tag may be linked to tagurl.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Machining;
using TextExtractor;
namespace GetMainContent
{
    public class GetMainContentHelper
    {
        public static string GetMainContent(string html, string siteUrl, string tag, string tagurl, bool inserttag, bool original, string keyword)
        {
            string content = string.Join("<br>", TextExtractorHelper.GetText(html));
            // The lookahead skips srcs that already start with http: or https:, and one leading
            // slash is consumed, so both /p/1.jpg and p/1.jpg become siteUrl + /p/1.jpg.
            content = Regex.Replace(content, "(<img\\b[^>]*?\\ssrc=[\"']?)(?![\"']|https?:)/?", "${1}" + siteUrl + "/", RegexOptions.IgnoreCase);
            if (original)
            {
                MachiningHelper helper = new MachiningHelper();
                // Splitting on keyword and rejoining with it rewrites only the text between
                // occurrences, so the keyword itself stays intact even when it contains listed
                // words.
                content = string.Join(keyword, content.Split(new[] { keyword }, StringSplitOptions.None).Select(helper.TitleOriginal));
            }
            if (inserttag)
            {
                // The count of 1 links only the first match, and Escape makes every character of
                // tag literal.
                content = new Regex(Regex.Escape(tag)).Replace(content, m => "<a href=\"" + tagurl + "\">" + tag + "</a>", 1);
            }
            return content;
        }
    }
}
