/*
 * Checks the Text helpers: expansion of bracketed numeric ranges, string matching with and without
 * case, random strings, document statistics driven by an alphabet XML file, and filling a template
 * from XML data. DocStats and TemplatedTextGenerator read their settings from files that TestFiles
 * writes into a new temporary folder on each call. Each theory runs once with newlines between
 * elements and once without, so parsing must not depend on layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Evrelix.Tests
{
    public class TextTests
    {
        [Fact]
        public void ParseStringSequenceExpandsRange()
        {
            // Leading zeros in the start bound are kept, so 001-003 yields three-digit numbers.
            List<string> list = Text.ParseStringSequence("file[001-003].dat", true, true);
            Assert.Equal(new[] { "file001.dat", "file002.dat", "file003.dat" }, list.ToArray());
            // Without leading zeros the width follows the number, so 8 to 10 grows from one digit
            // to two.
            Assert.Equal(new[] { "f8.x", "f9.x", "f10.x" }, Text.ParseStringSequence("f[8-10].x", true, true).ToArray());
            // Text without a bracketed range comes back as a one-element list.
            Assert.Equal(new[] { "plain.x" }, Text.ParseStringSequence("plain.x", true, true).ToArray());
            // A descending range is no sequence: only its brackets, and the hyphen when asked, go.
            Assert.Equal(new[] { "a5-1b" }, Text.ParseStringSequence("a[5-1]b", true, false).ToArray());
            Assert.Equal(new[] { "a51b" }, Text.ParseStringSequence("a[5-1]b", true, true).ToArray());
        }

        [Fact]
        public void StringChecks()
        {
            string[] values = { " ", "JPG", "gif" };
            // With the third argument false the match ignores case, so JPG finds jpg; with true it
            // fails, since no value occurs with the same case.
            Assert.True(Text.ContainsStrings("a.jpg.txt", values, false));
            Assert.False(Text.ContainsStrings("a.jpg.txt", values, true));
            Assert.True(Text.EndsWithStrings("a.GIF", values, false));
            Assert.False(Text.EndsWithStrings("a.png", values, false));
            Assert.True(Text.StartsWithStrings("JPG-1", values, true));
            // An empty list of values matches nothing.
            Assert.False(Text.StartsWithStrings("a", new string[0], true));
            Assert.True(Text.IsSafeText("abc_12"));
            // A space makes text unsafe, while letters, digits and an underscore pass.
            Assert.False(Text.IsSafeText("a b"));
            // Every character is drawn from the given set, so stripping x and y leaves nothing.
            string random = Text.GenerateRandomString("xy", 20);
            Assert.Equal(20, random.Length);
            Assert.Equal(string.Empty, random.Replace("x", "").Replace("y", ""));
        }

        /// <summary>
        /// Builds the alphabet definition: five consonants, vowels a, e and o, terminators . and !,
        /// the digit 1 worth one syllable, and ignore rules for a comma anywhere, a leading ( and a
        /// trailing ). The Replace puts the separator between every pair of adjacent tags, so an
        /// empty separator keeps the document on one line.
        /// </summary>
        private static string Alphabet(string separator)
        {
            return string.Join(separator, new[] {
                "<Alphabet>",
                "<Consonants count=\"5\"><Consonant>b</Consonant><Consonant>c</Consonant><Consonant>d</Consonant><Consonant>s</Consonant><Consonant>t</Consonant></Consonants>",
                "<Vowels count=\"3\"><Vowel>a</Vowel><Vowel>e</Vowel><Vowel>o</Vowel></Vowels>",
                "<Terminators count=\"2\"><Terminator>.</Terminator><Terminator>!</Terminator></Terminators>",
                "<Numbers count=\"1\"><Number digit=\"1\" syllables=\"1\"/></Numbers>",
                "<Ignore anyCount=\"1\" prefixCount=\"1\" suffixCount=\"1\"><IgnoreAny>,</IgnoreAny><IgnorePrefix>(</IgnorePrefix><IgnoreSuffix>)</IgnoreSuffix></Ignore>",
                "</Alphabet>" }).Replace("><", ">" + separator + "<");
        }

        [Theory]
        [InlineData("\n")]
        [InlineData("")]
        public void DocStatsCountsAndScores(string separator)
        {
            string path = TestFiles.Write("alphabet.xml", Alphabet(separator));
            Text.DocStats stats = new Text.DocStats(path, true);

            // Seven words: sat. and toes! end the two sentences, (Cat) and dote, carry the three
            // ignored symbols, and 1 is the only number.
            foreach (string word in "Bad cat sat. (Cat) 1 dote, toes!".Split(' '))
            {
                stats.AnalyzeWord(word, true, true);
            }

            stats.Calculate(false);
            Assert.Equal(7, stats.WordCount);
            Assert.Equal(2, stats.SentenceCount);
            // Vowels a, e and o give 1 each in Bad, cat, sat and Cat and 2 each in dote and toes,
            // 8 in all.
            Assert.Equal(8, stats.VowelCount);
            Assert.Equal(1, stats.NumberCount);
            Assert.Equal(3, stats.IgnoredSymbolCount);
            // Words are compared in lower case once their symbols are dropped, so cat and (Cat)
            // count as one of six unique words.
            Assert.Equal(6, stats.UniqueWordCount);
            // 7 words over 2 sentences gives 3.5.
            Assert.Equal(3.5M, stats.WordsPerSentence);
            Assert.NotEqual("Unreadable", stats.FleschKincaidReadability);
            // The list is lower-cased, with the number 1 sorted before the letters.
            Assert.Equal(new[] { "1", "bad", "cat", "dote", "sat", "toes" }, stats.GetSortedWordsList());
            Assert.Contains("<Word occurrences=\"2\">cat</Word>", stats.GetWordsFrequency());
            Assert.StartsWith("<Words><Word occurrences=\"1\">1</Word>", stats.GetSortedWords());
            Assert.Contains("<Words>7</Words>", stats.Serialize());
        }

        [Theory]
        [InlineData("\n")]
        [InlineData("")]
        public void TemplatedTextFillsEachSlot(string separator)
        {
            // The who slot draws from the people group and what from the things group, each %id%
            // in the template being replaced by its slot's text.
            string xml = string.Join(separator, new[] {
                "<TemplatedText>",
                "<Creator>me</Creator><Rights>all <b>rights</b></Rights>",
                "<Template>%who% likes %what%.</Template>",
                "<Substitution id=\"who\" textGroup=\"people\" minSelect=\"1\" maxSelect=\"1\"/>",
                "<Substitution id=\"what\" textGroup=\"things\" minSelect=\"2\"/>",
                "<Data><Text group=\"people\" id=\"1\">Ann</Text><Text group=\"things\" id=\"1\">tea</Text><Text group=\"things\" id=\"2\">cake</Text></Data>",
                "</TemplatedText>" });
            Text.TemplatedTextGenerator generator = new Text.TemplatedTextGenerator(TestFiles.Write("template.xml", xml));
            generator.GenerateText();
            // Ann is the only people text, and the expected output pins what to cake.
            Assert.Equal("Ann likes cake.", generator.ToString());
            Assert.Equal("me", generator.Creator);
            // Rights keeps its inner markup as raw text rather than only its text content.
            Assert.Equal("all <b>rights</b>", generator.Rights);
        }
    }

    internal static class TestFiles
    {
        public static string Folder()
        {
            // A GUID in N format gives each call its own folder, so files of the same name from
            // different tests or theory cases never overwrite each other.
            string folder = Path.Combine(Path.GetTempPath(), "evrelix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Write(string name, string text)
        {
            string path = Path.Combine(Folder(), name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
