/*
 * Rewrites text with synonyms from the embedded synonyms.txt resource, which is loaded once into a
 * static dictionary when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
namespace Machining
{
    public class MachiningHelper
    {
        private static Dictionary<string, string> words = LoadWords();
        private static Dictionary<string, string> LoadWords()
        {
            using (StreamReader reader = new StreamReader(typeof(MachiningHelper).Assembly.GetManifestResourceStream("synonyms.txt")))
            {
                // Each non-empty line is key=value; a duplicate key or a line without = throws
                // during type initialization, and anything after a second = is dropped.
                return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split('=')).ToDictionary(w => w[0], w => w[1]);
            }
        }
        public string TitleOriginal(string title)
        {
            // Longer keys come first in the alternation, so a longer word beats a shorter one
            // starting at the same place; matches never overlap and replaced text is not scanned
            // again. For example, 政府宣布新计划 becomes 官方公布新规划.
            string pattern = string.Join("|", words.Keys.OrderByDescending(w => w.Length).Select(Regex.Escape));
            return Regex.Replace(title, pattern, m => words[m.Value]);
        }
    }
}
