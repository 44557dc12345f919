using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Evrelix
{
    /// <summary>
    /// Provides text utility members.
    /// </summary>
    public partial class Text
    {
        /// <summary>
        /// Determines whether the string contains any of the strings.
        /// </summary>
        /// <param name="text">The string to check.</param>
        /// <param name="values">The full strings to search inside of text.</param>
        /// <param name="caseSensitive">if set to <c>true</c> comparison is case sensitive.</param>
        /// <returns><c>true</c> if text contains any of the strings; otherwise, <c>false</c>.</returns>
        public static bool ContainsStrings(string text, string[] values, bool caseSensitive)
        {
            // The caller must pass a non-null values array whose entries are non-null, because
            // each entry is trimmed before it is compared.
            if (string.IsNullOrEmpty(text)) { throw new ArgumentException("text is null or empty."); }
            if (values.Length == 0) { return false; }

            // Stays false unless a non-blank entry matches, so an array holding only blank or
            // whitespace entries returns false.
            bool retVal = false;

            // Entries are trimmed in both branches, so " ab " matches "ab" inside the text but
            // never the spaces around it.
            if (caseSensitive)
            {
                for (int containsIndex = 0; containsIndex < values.Length; ++containsIndex)
                {
                    if (values[containsIndex].Trim() != string.Empty && text.Contains(values[containsIndex].Trim()))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            else
            {
                // Both sides are lowered with the invariant culture, so the result does not depend
                // on the current thread culture.
                text = text.ToLowerInvariant();

                for (int containsIndex = 0; containsIndex < values.Length; ++containsIndex)
                {
                    string valIgnoreCase = values[containsIndex].Trim().ToLowerInvariant();

                    if (valIgnoreCase != string.Empty && text.Contains(valIgnoreCase))
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Determines whether the string ends with any of the strings.
        /// </summary>
        /// <param name="text">The string to check.</param>
        /// <param name="values">The full strings to search inside of text.</param>
        /// <param name="caseSensitive">if set to <c>true</c> comparison is case sensitive.</param>
        /// <returns><c>true</c> if text ends with any of the strings; otherwise, <c>false</c>.</returns>
        public static bool EndsWithStrings(string text, string[] values, bool caseSensitive)
        {
            // The same rules as ContainsStrings apply here: the text must not be empty, and blank
            // entries never match.
            if (string.IsNullOrEmpty(text)) { throw new ArgumentException("text is null or empty."); }
            if (values.Length <= 0) { return false; }

            bool retVal = false;

            if (caseSensitive)
            {
                for (int containsIndex = 0; containsIndex < values.Length; ++containsIndex)
                {
                    if (values[containsIndex].Trim() != string.Empty && text.EndsWith(values[containsIndex].Trim()))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            else
            {
                // Both the text and each entry are lowered with the invariant culture before the
                // suffix test.
                text = text.ToLowerInvariant();

                for (int containsIndex = 0; containsIndex < values.Length; ++containsIndex)
                {
                    string valIgnoreCase = values[containsIndex].Trim().ToLowerInvariant();

                    if (valIgnoreCase != string.Empty && text.EndsWith(valIgnoreCase))
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Generates a random string.
        /// </summary>
        /// <param name="characters">The characters to use.</param>
        /// <param name="length">The length of the returned string.</param>
        /// <returns>The random generated string.</returns>
        public static string GenerateRandomString(string characters, int length)
        {
            // A null or empty alphabet is rejected, because Next(0, 0) would leave nothing to
            // index.
            if (string.IsNullOrEmpty(characters)) { throw new ArgumentException("characters is null or empty."); }
            if (length == 0) { throw new ArgumentOutOfRangeException("length is zero."); }

            // The seed comes from the clock, so two calls within the same tick produce the same
            // string.
            Random getNumber = new Random(unchecked((int)DateTime.Now.Ticks));
            StringBuilder randomString = new StringBuilder();
            int characterIndex;

            for (characterIndex = 0; characterIndex < length; ++characterIndex)
            {
                // Next(0, Length) has an exclusive upper bound, so every character in the alphabet
                // can be picked and the index never runs past the end.
                randomString.Append(characters[getNumber.Next(0, characters.Length)]);
                // This draws a value and throws it away, so the next character is taken from a
                // later value in the sequence.
                getNumber.Next();
            }

            getNumber = null;
            return randomString.ToString();
        }

        
        /// <summary>
        /// Determines whether the specified text contains only safe characters.
        /// </summary>
        /// <param name="text">The text to analyze.</param>
        /// <returns>
        /// 	<c>true</c> if the text only contains safe characters; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSafeText(string text)
        {
            if (string.IsNullOrEmpty(text)) { throw new ArgumentException("text is null or empty."); }

            // Only ASCII letters, digits and underscore pass, and the anchors require every
            // character of the text to match.
            return Regex.IsMatch(text, @"^[a-zA-Z0-9_]+$", RegexOptions.CultureInvariant);
        }


        /// <summary>
        /// Generates a string list.
        /// </summary>
        /// <param name="text">The string containing an alpha-numeric sequence.</param>
        /// <param name="removeBrackets">If <c>true</c>, removes brackets from the string if sequence is not valid.</param>
        /// <param name="removeHyphen">If <c>true</c>, removes hypen from the string if sequence is not valid.</param>
        /// <returns>The string list.</returns>
        /// <remarks>Example: file[001-009].dat</remarks>
        public static List<string> ParseStringSequence(string text, bool removeBrackets, bool removeHyphen)
        {
            if (string.IsNullOrEmpty(text)) { throw new ArgumentException("text is null or empty."); }

            List<string> tempList = new List<string>();
            bool isValidSequence = true;
            int start = 0;
            int end = 0;
            int startLength = 0;
            int endLength = 0;
            // The hyphen is searched for after the bracket, and the closing bracket after the
            // hyphen, so only a "[a-b]" in that order is recognised.
            int bracketStart = text.IndexOf('[');
            int hyphenStart = text.IndexOf('-', bracketStart + 1);
            int bracketEnd = text.IndexOf(']', hyphenStart + 1);

            // A span under 4 means "[" and "]" are fewer than four characters apart, which leaves
            // no room for a digit on each side of the hyphen; "[1-]" is one such case.
            if (bracketStart == -1 || bracketEnd == -1 || hyphenStart == -1 || (bracketEnd - bracketStart) < 4) { isValidSequence = false; }

            if (isValidSequence)
            {
                startLength = text.Substring(bracketStart + 1, hyphenStart - bracketStart - 1).Length;
                endLength = text.Substring(hyphenStart + 1, bracketEnd - hyphenStart - 1).Length;

                // The padding width is taken from the shorter side: "[1-10]" gives width 1 and
                // yields 1..10, while "[001-009]" gives width 3.
                if (startLength > endLength) { startLength = endLength; }
                if (startLength < 1 || endLength < 1) { isValidSequence = false; }
            }

            if (isValidSequence)
            {
                // If a side is not a number, TryParse leaves it at 0, so "[a-5]" expands from 0 to
                // 5.
                int.TryParse(text.Substring(bracketStart + 1, hyphenStart - bracketStart - 1), out start);
                int.TryParse(text.Substring(hyphenStart + 1, bracketEnd - hyphenStart - 1), out end);

                // A descending range such as "[9-1]" is treated as invalid rather than expanded in
                // reverse.
                if ((end - start) < 0) { isValidSequence = false; }
            }

            if (isValidSequence)
            {
                // Build the list.
                string scanTop = text.Substring(0, bracketStart);
                string scanBottom = text.Substring(bracketEnd + 1);

                for (int active = start; active <= end; ++active)
                {
                    // For "file[001-009].dat" this adds file001.dat through file009.dat, each
                    // padded to three digits.
                    tempList.Add(scanTop + active.ToString("d" + startLength) + scanBottom);
                }
            }

            // An invalid sequence always produces a one-item list holding the input, transformed
            // as the flags request.
            if (!isValidSequence)
            {
                // Transform the string.
                if (removeHyphen)
                {
                    if (bracketEnd > hyphenStart && hyphenStart > bracketStart && bracketStart >= 0)
                    {
                        text = text.Remove(hyphenStart, 1);
                    }
                }

                if (removeBrackets)
                {
                    if (bracketEnd > hyphenStart && hyphenStart > bracketStart && bracketStart >= 0)
                    {
                        text = text.Remove(bracketStart, 1);
                    }

                    text = text.Replace("[", string.Empty).Replace("]", string.Empty);
                }

                // Clear has no effect on the result here, because nothing is added to the list
                // when the sequence is invalid.
                tempList.Clear();
                tempList.Add(text);
            }

            return tempList;
        }


        /// <summary>
        /// Determines whether the string starts with any of the strings.
        /// </summary>
        /// <param name="text">The string to check.</param>
        /// <param name="values">The full strings to search inside of text.</param>
        /// <param name="caseSensitive">if set to <c>true</c> comparison is case sensitive.</param>
        /// <returns><c>true</c> if text starts with any of the strings; otherwise, <c>false</c>.</returns>
        public static bool StartsWithStrings(string text, string[] values, bool caseSensitive)
        {
            // The same rules as ContainsStrings apply here: entries are trimmed, blank entries are
            // skipped, and a non-null array is required.
            if (string.IsNullOrEmpty(text)) { throw new ArgumentException("text is null or empty."); }
            if (values.Length == 0) { return false; }

            bool retVal = false;

            if (caseSensitive)
            {
                for (int containsIndex = 0; containsIndex < values.Length; ++containsIndex)
                {
                    if (values[containsIndex].Trim() != string.Empty && text.StartsWith(values[containsIndex].Trim()))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            else
            {
                // Both the text and each entry are lowered with the invariant culture before the
                // prefix test.
                text = text.ToLowerInvariant();

                for (int containsIndex = 0; containsIndex < values.Length; ++containsIndex)
                {
                    string valIgnoreCase = values[containsIndex].Trim().ToLowerInvariant();

                    if (valIgnoreCase != string.Empty && text.StartsWith(valIgnoreCase))
                    {
                        retVal = true;
                        break;
                    }
                }
            }

            return retVal;
        }
    }
}
