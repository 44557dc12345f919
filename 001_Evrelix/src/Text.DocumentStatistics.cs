using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Evrelix
{
    /// <summary>
    /// Provides additional text utility members.
    /// </summary>
    public partial class Text
    {
        /// <summary>
        /// Calculates a number of document statistics.
        /// </summary>
        public sealed class DocStats
        {
            /// <summary>
            /// Gets or sets the Automated Readability Index of a document.
            /// </summary>
            /// <value>The Automated Readability Index of a document.</value>
            public decimal AutomatedReadabilityIndex
            {
                get { return _automatedReadabilityIndex; }
                set { _automatedReadabilityIndex = value; }
            }


            /// <summary>
            /// Gets or sets the characters count of a document.
            /// </summary>
            /// <value>The characters count of a document.</value>
            public int CharacterCount
            {
                get { return _characterCount; }
                set { _characterCount = value; }
            }


            /// <summary>
            /// Gets or sets the characters per word of a document.
            /// </summary>
            /// <value>The characters per word of a document.</value>
            public decimal CharactersPerWord
            {
                get { return _charactersPerWord; }
                set { _charactersPerWord = value; }
            }


            /// <summary>
            /// Gets or sets the Coleman-Liau Index of a document.
            /// </summary>
            /// <value>The Coleman-Liau Index of a document.</value>
            public decimal ColemanLiauIndex
            {
                get { return _colemanLiauIndex; }
                set { _colemanLiauIndex = value; }
            }


            /// <summary>
            /// Gets or sets the consonant count of a document.
            /// </summary>
            /// <value>The consonant count of a document.</value>
            public int ConsonantCount
            {
                get { return _consonantCount; }
                set { _consonantCount = value; }
            }


            /// <summary>
            /// Gets or sets the ratio of consonants to vowels of a document.
            /// </summary>
            /// <value>The ratio of consonants to vowels of a document.</value>
            public decimal ConsonantsPerVowel
            {
                get { return _consonantsPerVowel; }
                set { _consonantsPerVowel = value; }
            }


            /// <summary>
            /// Gets or sets the digit count of a document.
            /// </summary>
            /// <value>The digit count of a document.</value>
            public int DigitCount
            {
                get { return _digitCount; }
                set { _digitCount = value; }
            }


            /// <summary>
            /// Gets or sets the Flesch-Kincaid Grade Level readability of a document.
            /// </summary>
            /// <value>The Flesch-Kincaid Grade Level readability of a document.</value>
            public decimal FleschKincaidGradeLevel
            {
                get { return _fleschKincaidGradeLevel; }
                set { _fleschKincaidGradeLevel = value; }
            }

            
            /// <summary>
            /// Gets or sets the Flesch-Kincaid readability result of a document.
            /// </summary>
            /// <value>The Flesch-Kincaid readability result of a document.</value>
            public string FleschKincaidReadability
            {
                get { return _fleschKincaidReadability; }
                set { _fleschKincaidReadability = value; }
            }


            /// <summary>
            /// Gets or sets the Flesch-Kincaid Reading Age of a document.
            /// </summary>
            /// <value>The Flesch-Kincaid Reading Age of a document.</value>
            public decimal FleschKincaidReadingAge
            {
                get { return _fleschKincaidReadingAge; }
                set { _fleschKincaidReadingAge = value; }
            }


            /// <summary>
            /// Gets or sets the Flesch Reading Ease of a document.
            /// </summary>
            /// <value>The Flesch Reading Ease of a document.</value>
            public decimal FleschReadingEase
            {
                get { return _fleschReadingEase; }
                set { _fleschReadingEase = value; }
            }


            /// <summary>
            /// Gets or sets the Gunning Fog Index of a document.
            /// </summary>
            /// <value>The Gunning Fog Index of a document.</value>
            public decimal GunningFogIndex
            {
                get { return _gunningFogIndex; }
                set { _gunningFogIndex = value; }
            }


            /// <summary>
            /// Gets or sets the ignored symbol count of a document.
            /// </summary>
            /// <value>The ignored symbol count of a document.</value>
            public int IgnoredSymbolCount
            {
                get { return _ignoredSymbolCount; }
                set { _ignoredSymbolCount = value; }
            }


            /// <summary>
            /// Gets or sets the number count of a document.
            /// </summary>
            /// <value>The number count of a document.</value>
            public int NumberCount
            {
                get { return _numberCount; }
                set { _numberCount = value; }
            }


            /// <summary>
            /// Gets or sets the unique word count of a document.
            /// </summary>
            /// <value>The unique word count of a document.</value>
            public int UniqueWordCount
            {
                get { return _uniqueWordCount; }
                set { _uniqueWordCount = value; }
            }


            /// <summary>
            /// Gets or sets the sentence count of a document.
            /// </summary>
            /// <value>The sentence count of a document.</value>
            public int SentenceCount
            {
                get { return _sentenceCount; }
                set { _sentenceCount = value; }
            }


           /// <summary>
            /// Gets or sets the single word count of a document.
            /// </summary>
            /// <value>The single word count of a document.</value>
            public int SingleWordsCount
            {
                get { return _singleWordsCount; }
                set { _singleWordsCount = value; }
            }


            /// <summary>
            /// Gets or sets the SMOG Index of a document.
            /// </summary>
            /// <value>The SMOG Index of a document.</value>
            public decimal SMOGIndex
            {
                get { return _smogIndex; }
                set { _smogIndex = value; }
            }
            

            /// <summary>
            /// Gets or sets the syllable count of a document.
            /// </summary>
            /// <value>The syllable count of a document.</value>
            public int SyllableCount
            {
                get { return _syllableCount; }
                set { _syllableCount = value; }
            }


            /// <summary>
            /// Gets or sets the syllables per word of a document.
            /// </summary>
            /// <value>The syllables per word of a document.</value>
            public decimal SyllablesPerWord
            {
                get { return _syllablesPerWord; }
                set { _syllablesPerWord = value; }
            }


            /// <summary>
            /// Gets or sets the symbol count of a document.
            /// </summary>
            /// <value>The symbol count of a document.</value>
            public int SymbolCount
            {
                get { return _symbolCount; }
                set { _symbolCount = value; }
            }


            /// <summary>
            /// Gets or sets the vowel count of a document.
            /// </summary>
            /// <value>The vowel count of a document.</value>
            public int VowelCount
            {
                get { return _vowelCount; }
                set { _vowelCount = value; }
            }


            /// <summary>
            /// Gets or sets the word count of a document.
            /// </summary>
            /// <value>The word count of a document.</value>
            public int WordCount
            {
                get { return _wordCount; }
                set { _wordCount = value; }
            }


            /// <summary>
            /// Gets or sets the words per sentence of a document.
            /// </summary>
            /// <value>The words per sentence of a document.</value>
            public decimal WordsPerSentence
            {
                get { return _wordsPerSentence; }
                set { _wordsPerSentence = value; }
            }


            #region Private Members

            /// <summary>
            /// The character count.
            /// </summary>
            private int _characterCount = 0;

            /// <summary>
            /// The consonant count.
            /// </summary>
            private int _consonantCount = 0;

            /// <summary>
            /// The consonants dictionary.
            /// Container for consonants heard from the document.
            /// </summary>
            private SortedDictionary<string, int> _consonantsDictionary = new SortedDictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            /// <summary>
            /// The digit count.
            /// </summary>
            private int _digitCount = 0;

            /// <summary>
            /// The ignored symbol count.
            /// </summary>
            private int _ignoredSymbolCount = 0;

            /// <summary>
            /// The number count.
            /// </summary>
            private int _numberCount = 0;

            /// <summary>
            /// The unique word count.
            /// </summary>
            private int _uniqueWordCount = 0;

            /// <summary>
            /// The sentence count.
            /// </summary>
            private int _sentenceCount = 0;

            /// <summary>
            /// The singles word count.
            /// </summary>
            private int _singleWordsCount = 0;

            /// <summary>
            /// The syllable count.
            /// </summary>
            private int _syllableCount = 0;

            /// <summary>
            /// The symbol count.
            /// </summary>
            private int _symbolCount = 0;

            /// <summary>
            /// The terminators dictionary.
            /// Container for sentence terminators heard from the document.
            /// </summary>
            private SortedDictionary<string, int> _terminatorsDictionary = new SortedDictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            /// <summary>
            /// The vowel count.
            /// </summary>
            private int _vowelCount = 0;

            /// <summary>
            /// The vowels dictionary.
            /// Container for vowels heard from the document.
            /// </summary>
            private SortedDictionary<string, int> _vowelsDictionary = new SortedDictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            /// <summary>
            /// The word count.
            /// </summary>
            private int _wordCount = 0;

            /// <summary>
            /// The words dictionary.
            /// Container for words heard from the document.
            /// </summary>
            private SortedDictionary<string, int> _wordsDictionary = new SortedDictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            /// <summary>
            /// The XML writer settings definition.
            /// </summary>
            private XmlWriterSettings _xmlWriterSettings = new XmlWriterSettings();

            /// <summary>
            /// The Automated Readability Index of a document.
            /// </summary>
            private decimal _automatedReadabilityIndex = 0;

            /// <summary>
            /// The characters per word of a document.
            /// </summary>
            private decimal _charactersPerWord = 0;

            /// <summary>
            /// The Coleman-Liau Index of a document.
            /// </summary>
            private decimal _colemanLiauIndex = 0;

            /// <summary>
            /// The consonants per vowel of a document.
            /// </summary>
            private decimal _consonantsPerVowel = 0;

            /// <summary>
            /// The Flesch-Kincaid Grade Level readability of a document.
            /// </summary>
            private decimal _fleschKincaidGradeLevel = 0;

            /// <summary>
            /// The Flesch-Kincaid readability result of a document.
            /// </summary>
            private string _fleschKincaidReadability = string.Empty;

            /// <summary>
            /// The Flesch-Kincaid Reading Age of a document.
            /// </summary>
            private decimal _fleschKincaidReadingAge = 0;

            /// <summary>
            /// The Flesch Reading Ease of a document.
            /// </summary>
            private decimal _fleschReadingEase = 0;

            /// <summary>
            /// The Gunning Fog Index of a document.
            /// </summary>
            private decimal _gunningFogIndex = 0;

            /// <summary>
            /// The SMOG Index of a document.
            /// </summary>
            private decimal _smogIndex = 0;

            /// <summary>
            /// The syllables per word of a document.
            /// </summary>
            private decimal _syllablesPerWord = 0;

            /// <summary>
            /// The words per sentence of a document.
            /// </summary>
            private decimal _wordsPerSentence = 0;

            /// <summary>
            /// Counter of special words containing 3 or more syllables.
            /// </summary>
            private decimal _smogComplexWords = 0;

            /// <summary>
            /// The alphabet used for document parsing.
            /// </summary>
            private DocumentAlphabet _alphabet = null;

            #endregion

            #region Construction & Destruction

            /// <summary>
            /// Initializes a new instance of the <see cref="DocStats"/> class.
            /// </summary>
            public DocStats(string alphabetFilename, bool ignoreCase)
            {
                // Loading the alphabet happens here, so a missing or malformed file fails the
                // construction of DocStats itself.
                _alphabet = new DocumentAlphabet(alphabetFilename, ignoreCase);
                // Fragment conformance lets one writer emit several sibling root elements, and
                // lets output skip an XML declaration.
                _xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
            }


            /// <summary>
            /// Finalizes an instance of the <see cref="DocStats"/> class.
            /// </summary>
            ~DocStats()
            {
                _alphabet = null;
                _consonantsDictionary = null;
                _terminatorsDictionary = null;
                _vowelsDictionary = null;
                _wordsDictionary = null;
                _xmlWriterSettings = null;
            }

            #endregion

            #region Public Members


            /// <summary>
            /// Analyzes the word.
            /// </summary>
            /// <param name="word">The word.</param>
            /// <param name="performLetterFrequency">if set to <c>true</c> [perform letter frequency].</param>
            /// <param name="performWordFrequency">if set to <c>true</c> [perform word frequency].</param>
            public void AnalyzeWord(string word, bool performLetterFrequency, bool performWordFrequency)
            {
                // Each call handles one token, and every counter accumulates across calls until
                // Calculate reads them.
                word = word.Trim();

                if (string.IsNullOrEmpty(word)) { return; }

                // The alphabet entries were lowered at load when IgnoreCase is set, so the word
                // must be lowered too for them to match.
                if (_alphabet.IgnoreCase) { word = word.ToLowerInvariant(); }
                if (word.Length == 0) { return; }

                /*
                 * Check and negate special sounds.
                 */
                int prefixScan;

                // Each prefix entry is tested once, in file order; if a prefix appears twice in a
                // row in the word, it is stripped twice only when it is listed twice.
                for (prefixScan = 0; prefixScan < _alphabet.IgnorePrefix.Length; ++prefixScan)
                {
                    if (word.StartsWith(_alphabet.IgnorePrefix[prefixScan]))
                    {
                        ++IgnoredSymbolCount;
                        word = word.Substring(_alphabet.IgnorePrefix[prefixScan].Length);
                    }

                    if (word.Length == 0) { break; }
                }

                if (word.Length == 0) { return; }
                
                int suffixScan;

                // Suffixes are stripped before terminators, so an ignored trailing symbol such as
                // a quote does not hide a terminator behind it.
                for (suffixScan = 0; suffixScan < _alphabet.IgnoreSuffix.Length; ++suffixScan)
                {
                    if (word.EndsWith(_alphabet.IgnoreSuffix[suffixScan]))
                    {
                        ++IgnoredSymbolCount;
                        word = word.Remove(word.Length - _alphabet.IgnoreSuffix[suffixScan].Length);
                    }

                    if (word.Length == 0) { break; }
                }
                
                if (word.Length == 0) { return; }

                int symbolScan;

                for (symbolScan = 0; symbolScan < _alphabet.IgnoreAny.Length; ++symbolScan)
                {
                    // Replace removes every occurrence, but the ignored-symbol counter grows by
                    // only one per entry found, however many times it appears.
                    if (word.Contains(_alphabet.IgnoreAny[symbolScan]))
                    {
                        word = word.Replace(_alphabet.IgnoreAny[symbolScan], string.Empty);

                        ++IgnoredSymbolCount;
                    }

                    if (word.Length == 0) { break; }
                }

                /*
                 * Check any terminator id.
                 */
                int terminatorScan;

                // Each terminator found counts one sentence and is counted in the terminator
                // frequency; a word can end several sentences if stacked terminators are all
                // listed.
                for (terminatorScan = 0; terminatorScan < _alphabet.Terminators.Length; ++terminatorScan)
                {
                    if (word.EndsWith(_alphabet.Terminators[terminatorScan]))
                    {
                        ++SentenceCount;
                        word = word.Remove(word.Length - _alphabet.Terminators[terminatorScan].Length);

                        if (!_terminatorsDictionary.ContainsKey(_alphabet.Terminators[terminatorScan]))
                        {
                            _terminatorsDictionary.Add(_alphabet.Terminators[terminatorScan], 1);
                        }
                        else
                        {
                            ++_terminatorsDictionary[_alphabet.Terminators[terminatorScan]];
                        }
                    }

                    if (word.Length == 0) { break; }
                }

                // A word made only of terminators adds to the sentence count but not to the word
                // count.
                if (word.Length == 0) { return; }
                ++WordCount;

                // The frequency key is the word after ignores and terminators are removed, but
                // before numbers and letters are consumed.
                if (performWordFrequency)
                {
                    if (!_wordsDictionary.ContainsKey(word))
                    {
                        _wordsDictionary.Add(word, 1);
                    }
                    else
                    {
                        ++_wordsDictionary[word];
                    }
                }

                /*
                 * Check any numbers id.
                 */
                bool foundNumber = false;
                int numberScan, numberSearchWithinCount;

                // The scans below consume the word: each matched token is removed, so whatever is
                // left later counts as symbols.
                for (numberScan = 0; numberScan < _alphabet.Numbers.Length; ++numberScan)
                {
                    if (word.Contains(_alphabet.Numbers[numberScan]))
                    {
                        numberSearchWithinCount = 0;

                        int foundNumberLength = 0;

                        foundNumberLength = word.Length;
                        word = word.Replace(_alphabet.Numbers[numberScan], string.Empty);
                        // The occurrence count comes from the drop in length divided by the token
                        // length; "1212" with the token "12" goes from 4 to 0, giving 2.
                        numberSearchWithinCount = (foundNumberLength - word.Length) / _alphabet.Numbers[numberScan].Length;
                        // Each number token adds the syllables configured for it, once per
                        // occurrence.
                        SyllableCount += _alphabet.NumbersSyllables[numberScan] * numberSearchWithinCount;
                        DigitCount += numberSearchWithinCount;
                        CharacterCount += _alphabet.Numbers[numberScan].Length * numberSearchWithinCount;

                        foundNumber = true;
                    }

                    if (word.Length == 0) { break; }
                }

                if (foundNumber)
                {
                    // A word counts as one number however many number tokens it contains.
                    ++NumberCount;
                }

                if (word.Length == 0) { return; }

                /*
                 * Check any vowel id.
                 */
                int vowelScan, vowelSearchWithinCount, vowelCount = 0;

                // Entries earlier in the list win, so a multi-letter vowel placed before its
                // single letters is counted as one vowel and not as two.
                for (vowelScan = 0; vowelScan < _alphabet.Vowels.Length; ++vowelScan)
                {
                    if (word.Contains(_alphabet.Vowels[vowelScan]))
                    {
                        vowelSearchWithinCount = 0;

                        int foundVowelLength = 0;

                        foundVowelLength = word.Length;
                        word = word.Replace(_alphabet.Vowels[vowelScan], string.Empty);
                        vowelSearchWithinCount = (foundVowelLength - word.Length) / _alphabet.Vowels[vowelScan].Length;
                        CharacterCount += _alphabet.Vowels[vowelScan].Length * vowelSearchWithinCount;
                        VowelCount += vowelSearchWithinCount;
                        // Each vowel occurrence counts as one syllable, so "banana" with "a" gives
                        // 3 vowels and 3 syllables.
                        SyllableCount += vowelSearchWithinCount;
                        vowelCount += vowelSearchWithinCount;
                        
                        if (performLetterFrequency)
                        {
                            if (!_vowelsDictionary.ContainsKey(_alphabet.Vowels[vowelScan]))
                            {
                                _vowelsDictionary.Add(_alphabet.Vowels[vowelScan], vowelSearchWithinCount);
                            }
                            else
                            {
                                _vowelsDictionary[_alphabet.Vowels[vowelScan]] += vowelSearchWithinCount;
                            }
                        }
                    }

                    if (word.Length == 0) { break; }
                }

                // A word with three or more vowel occurrences counts as complex for the SMOG and
                // Gunning Fog scores.
                if (vowelCount > 2) { ++_smogComplexWords; }
                if (word.Length == 0) { return; }

                /*
                 * Check any consonant id.
                 */
                int consonantScan, consonantSearchWithinCount;

                for (consonantScan = 0; consonantScan < _alphabet.Consonants.Length; ++consonantScan)
                {
                    if (word.Contains(_alphabet.Consonants[consonantScan]))
                    {
                        consonantSearchWithinCount = 0;

                        int foundConsonantLength = 0;

                        foundConsonantLength = word.Length;
                        word = word.Replace(_alphabet.Consonants[consonantScan], string.Empty);
                        consonantSearchWithinCount = (foundConsonantLength - word.Length) / _alphabet.Consonants[consonantScan].Length;
                        CharacterCount += _alphabet.Consonants[consonantScan].Length * consonantSearchWithinCount;
                        ConsonantCount += consonantSearchWithinCount;

                        if (performLetterFrequency)
                        {
                            if (!_consonantsDictionary.ContainsKey(_alphabet.Consonants[consonantScan]))
                            {
                                _consonantsDictionary.Add(_alphabet.Consonants[consonantScan], consonantSearchWithinCount);
                            }
                            else
                            {
                                _consonantsDictionary[_alphabet.Consonants[consonantScan]] += consonantSearchWithinCount;
                            }
                        }
                    }

                    if (word.Length == 0) { break; }
                }

                // Anything left that matched no alphabet entry counts as a symbol, and as
                // characters too.
                SymbolCount += word.Length;
                CharacterCount += word.Length;
            }


            /// <summary>
            /// Calculates extra statistcs.
            /// </summary>
            public void Calculate(bool ignoreSingleOccurrenceWords)
            {
                FleschKincaidReadability = "Unreadable";
                // If any divisor is zero, Calculate returns with "Unreadable" and leaves every
                // ratio and score at its earlier value.
                if (CharacterCount == 0 || SentenceCount == 0 || WordCount == 0 || VowelCount == 0) { return; }

                CharactersPerWord = Decimal.Divide(CharacterCount, WordCount);
                ConsonantsPerVowel = Decimal.Divide(ConsonantCount, VowelCount);
                SyllablesPerWord = Decimal.Divide(SyllableCount, WordCount);
                WordsPerSentence = Decimal.Divide(WordCount, SentenceCount);

                ArrayList foundSingleWords = new ArrayList();

                // Single-use words can only be found when word frequency was collected; otherwise
                // the dictionary is empty and this counts nothing.
                foreach (KeyValuePair<string, int> kvp in _wordsDictionary)
                {
                    if (kvp.Value == 1)
                    {
                        if (ignoreSingleOccurrenceWords) { foundSingleWords.Add(kvp.Key); }
                        // The single-word total grows on every call, so calling Calculate twice
                        // counts these words again.
                        ++_singleWordsCount;
                    }
                }

                // The removal happens after the enumeration, because a SortedDictionary cannot be
                // changed while it is being enumerated.
                if (ignoreSingleOccurrenceWords && foundSingleWords.Count > 0)
                {
                    foreach (string word in foundSingleWords)
                    {
                        _wordsDictionary.Remove(word);
                    }
                }

                foundSingleWords = null;
                // When single-use words are removed, this counts only the words seen more than
                // once.
                UniqueWordCount = _wordsDictionary.Count;

                /*
                * Calulate the Automated Readability Index.
                * http://en.wikipedia.org/wiki/Automated_Readability_Index
                */
                AutomatedReadabilityIndex = Decimal.Multiply(CharactersPerWord, 4.71M);
                // With 5 characters per word and 10 words per sentence, the ARI is 23.55 + 5 -
                // 21.43 = 7.12.
                AutomatedReadabilityIndex = Decimal.Add(AutomatedReadabilityIndex, Decimal.Multiply(WordsPerSentence, 0.5M));
                AutomatedReadabilityIndex = Decimal.Subtract(AutomatedReadabilityIndex, 21.43M);

                /*
                 * Calculate the Coleman-Liau Index.
                 * http://en.wikipedia.org/wiki/Coleman-Liau_Index
                 */
                ColemanLiauIndex = Decimal.Multiply(CharactersPerWord, 5.89M);
                // This is sentences per word times 30, which equals sentences per 100 words times
                // 0.3.
                ColemanLiauIndex = Decimal.Subtract(ColemanLiauIndex, Decimal.Multiply(Decimal.Divide(SentenceCount, WordCount), 30M));
                ColemanLiauIndex = Decimal.Subtract(ColemanLiauIndex, 15.8M);

                /*
                 * Calculate the Flesch-Kincaid Grade level.
                 * http://en.wikipedia.org/wiki/Flesch-Kincaid_Grade_level
                 */
                FleschKincaidGradeLevel = Decimal.Multiply(WordsPerSentence, 0.39M);
                // With 10 words per sentence and 1.5 syllables per word, the grade is 3.9 + 17.7 -
                // 15.59 = 6.01.
                FleschKincaidGradeLevel = Decimal.Add(FleschKincaidGradeLevel, Decimal.Multiply(SyllablesPerWord, 11.8M));
                FleschKincaidGradeLevel = Decimal.Subtract(FleschKincaidGradeLevel, 15.59M);

                // Results at or below zero are raised to 1, so the grade level is never reported
                // below 1.
                if (FleschKincaidGradeLevel <= 0) { FleschKincaidGradeLevel = 1; }

                /*
                 * Calculate the Flesch-Kincaid Reading Age.
                 * http://en.wikipedia.org/wiki/Flesch-Kincaid_Grade_level
                 */
                FleschKincaidReadingAge = Decimal.Multiply(WordsPerSentence, 0.39M);
                FleschKincaidReadingAge = Decimal.Add(FleschKincaidReadingAge, Decimal.Multiply(SyllablesPerWord, 11.8M));
                // This uses the same terms as the grade level, offset by 5 instead of 15.59; the
                // example above gives 11.01.
                FleschKincaidReadingAge = Decimal.Subtract(FleschKincaidReadingAge, 10.59M);

                if (FleschKincaidReadingAge <= 0) { FleschKincaidReadingAge = 1; }

                // The age is rounded up, so 11.01 becomes 12.
                int readingAge = (int)Decimal.Ceiling(FleschKincaidReadingAge);

                if (readingAge <= 0) { FleschKincaidReadability = "Unreadable"; }
                // The checks run in ascending order and later ones overwrite earlier ones, so the
                // highest threshold reached decides the label; an age of 12 gives AdultFiction.
                if (readingAge <= 5) { FleschKincaidReadability = "Primer"; }
                if (readingAge >= 6) { FleschKincaidReadability = "ChildrensStory"; }
                if (readingAge >= 8) { FleschKincaidReadability = "YoungAdultFiction"; }
                if (readingAge >= 12) { FleschKincaidReadability = "AdultFiction"; }
                if (readingAge >= 14) { FleschKincaidReadability = "NewsArticle"; }
                if (readingAge >= 16) { FleschKincaidReadability = "HighSchoolEssay"; }
                if (readingAge >= 18) { FleschKincaidReadability = "CollegeThesis"; }

                /*
                 * Calculate the Flesch Reading Ease.
                 * http://en.wikipedia.org/wiki/Flesch_Reading_Ease
                 */
                FleschReadingEase = Decimal.Subtract(206.835M, Decimal.Multiply(1.015M, WordsPerSentence));
                // The example above gives 206.835 - 10.15 - 126.9 = 69.785.
                FleschReadingEase = Decimal.Subtract(FleschReadingEase, Decimal.Multiply(84.6M, SyllablesPerWord));

                /*
                 * Calculate the Gunning Fog index.
                 * http://en.wikipedia.org/wiki/Gunning_Fog_Index
                 */
                GunningFogIndex = Decimal.Add(WordsPerSentence, Decimal.Multiply(Decimal.Divide(_smogComplexWords, WordCount), 100M));
                GunningFogIndex = Decimal.Multiply(GunningFogIndex, 0.4M);

                /*
                 * Calculate the SMOG Index.
                 * http://en.wikipedia.org/wiki/SMOG
                 */
                SMOGIndex = Decimal.Multiply(_smogComplexWords, Decimal.Divide(30M, SentenceCount));
                // Decimal has no square root, so the value goes through double and is converted
                // back.
                SMOGIndex = (decimal)Math.Sqrt((double)SMOGIndex);
                SMOGIndex = Decimal.Add(SMOGIndex, 3M);
            }


            /// <summary>
            /// Gets the sorted words.
            /// </summary>
            /// <returns>The sorted words.</returns>
            public string GetSortedWords()
            {
                StringBuilder sb = new StringBuilder();
                // Both methods share the fragment settings, so the returned string holds a single
                // element with no XML declaration.
                XmlWriter writer = XmlWriter.Create(sb, _xmlWriterSettings);

                SortAscending(writer, _wordsDictionary, "Words", "Word");

                writer.Flush();
                writer = null;

                return sb.ToString();
            }


            /// <summary>
            /// Gets a list of sorted words.
            /// </summary>
            /// <returns>A string array containing sorted words.</returns>
            public string[] GetSortedWordsList()
            {
                // The dictionary keeps its keys in order, ignoring case under the invariant
                // culture, so the array comes out sorted alphabetically.
                string[] list = new string[_wordsDictionary.Count];

                if (_wordsDictionary.Count > 0)
                {
                    int wordIteration = 0;
                    foreach (KeyValuePair<string, int> wordOccurrence in _wordsDictionary)
                    {
                        list[wordIteration] = wordOccurrence.Key;
                        ++wordIteration;
                    }
                }

                return list;
            }


            /// <summary>
            /// Gets the word frequencies.
            /// </summary>
            /// <returns>The word frequencies.</returns>
            public string GetWordsFrequency()
            {
                // The builder grows with the number of distinct words.
                StringBuilder sb = new StringBuilder(8000);
                XmlWriter writer = XmlWriter.Create(sb, _xmlWriterSettings);

                SortByFrequency(writer, _wordsDictionary, "WordsFrequency", "Word");

                writer.Flush();
                writer = null;

                return sb.ToString();
            }

            #region SortAscending

            /// <summary>
            /// Sorts the ascending.
            /// </summary>
            /// <param name="writer">The writer.</param>
            /// <param name="dict">The dict.</param>
            /// <param name="parentTagName">Name of the parent tag.</param>
            /// <param name="tagName">Name of the tag.</param>
            private void SortAscending(XmlWriter writer, SortedDictionary<string, int> dict, string parentTagName, string tagName)
            {
                if (writer == null) { throw new ArgumentNullException("writer"); }
                if (dict == null) { throw new ArgumentNullException("dict"); }
                if (string.IsNullOrEmpty(parentTagName)) { throw new ArgumentException("parentTagName is null or empty."); }
                if (string.IsNullOrEmpty(tagName)) { throw new ArgumentException("parentTagName is null or empty."); }

                writer.WriteStartElement(parentTagName);

                if (dict.Count > 0)
                {
                    foreach (KeyValuePair<string, int> kvp in dict)
                    {
                        writer.WriteStartElement(tagName);
                        // The output is in dictionary key order, which is alphabetical and ignores
                        // case under the invariant culture.
                        writer.WriteAttributeString("occurrences", kvp.Value.ToString());
                        writer.WriteString(kvp.Key);
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
            }

            #endregion

            #region SortByFrequency

            /// <summary>
            /// Sorts the by frequency.
            /// </summary>
            /// <param name="writer">The writer.</param>
            /// <param name="dict">The dict.</param>
            /// <param name="parentTagName">Name of the parent tag.</param>
            /// <param name="tagName">Name of the tag.</param>
            private void SortByFrequency(XmlWriter writer, SortedDictionary<string, int> dict, string parentTagName, string tagName)
            {
                if (writer == null) { throw new ArgumentNullException("writer"); }
                if (dict == null) { throw new ArgumentNullException("dict"); }
                if (string.IsNullOrEmpty(parentTagName)) { throw new ArgumentException("parentTagName is null or empty."); }
                if (string.IsNullOrEmpty(tagName)) { throw new ArgumentException("parentTagName is null or empty."); }

                writer.WriteStartElement(parentTagName);

                if (dict.Count > 0)
                {
                    ArrayList sortRef = new ArrayList();

                    foreach (KeyValuePair<string, int> kvp in dict)
                    {
                        // Counts are zero-padded to six digits, so a plain string comparison sorts
                        // them numerically; "000012|x" sorts after "000003|y".
                        sortRef.Add(kvp.Value.ToString("000000") + "|" + kvp.Key);
                    }

                    SortWordsDescending sortRef2 = new SortWordsDescending();

                    // The descending comparer puts the highest count first, and ties are ordered
                    // by key in reverse.
                    sortRef.Sort(sortRef2);
                    sortRef2 = null;

                    int i;
                    string[] sortFrequency;

                    for (i = 0; i < sortRef.Count; ++i)
                    {
                        sortFrequency = sortRef[i].ToString().Split(new char[] { '|' }, 2);
                        writer.WriteStartElement(tagName);
                        // The integer round-trip strips the zero padding added for sorting.
                        writer.WriteAttributeString("occurrences", System.Convert.ToInt32(sortFrequency[0]).ToString());
                        writer.WriteString(sortFrequency[1]);
                        writer.WriteEndElement();
                    }

                    sortRef = null;
                }

                writer.WriteEndElement();
            }

            #endregion


            /// <summary>
            /// Serializes the document statistics into XML.
            /// </summary>
            /// <returns>
            /// The XML string representation of the document statistics.
            /// </returns>
            public string Serialize()
            {
                StringBuilder builder = new StringBuilder(8000, 1000000);
                XmlWriter writer = XmlWriter.Create(builder, _xmlWriterSettings);

                // Elements are written in a fixed order, and the output has no declaration because
                // of the fragment settings.
                writer.WriteStartElement("DocumentStatistics");

                /*
                 * Letters.
                 */
                writer.WriteElementString("Characters", CharacterCount.ToString());
                writer.WriteElementString("Consonants", ConsonantCount.ToString());
                writer.WriteElementString("Vowels", VowelCount.ToString());
                writer.WriteElementString("Numbers", NumberCount.ToString());
                writer.WriteElementString("Digits", DigitCount.ToString());
                writer.WriteElementString("Symbols", SymbolCount.ToString());

                writer.WriteElementString("IgnoredSymbols", IgnoredSymbolCount.ToString());

                writer.WriteElementString("UniqueWords", UniqueWordCount.ToString());
                writer.WriteElementString("Words", WordCount.ToString());
                writer.WriteElementString("Syllables", SyllableCount.ToString());

                writer.WriteElementString("Sentences", SentenceCount.ToString());

                /*
                 * Ratios.
                 */
                writer.WriteElementString("WordsPerSentence", WordsPerSentence.ToString("0.00"));
                writer.WriteElementString("CharactersPerWord", CharactersPerWord.ToString("0.00"));
                writer.WriteElementString("SyllablesPerWord", SyllablesPerWord.ToString("0.00"));
                writer.WriteElementString("ConsonantsPerVowel", ConsonantsPerVowel.ToString("0.00"));

                /*
                 * Readability.
                 */
                writer.WriteElementString("AutomatedReadabilityGradeLevel", AutomatedReadabilityIndex.ToString("0.00"));
                writer.WriteElementString("ColemanLiauGradeLevel", ColemanLiauIndex.ToString("0.00"));
                writer.WriteElementString("FleschKincaidGradeLevel", FleschKincaidGradeLevel.ToString("0.00"));
                writer.WriteElementString("FleschKincaidReadability", FleschKincaidReadability);
                writer.WriteElementString("FleschKincaidReadingAge", FleschKincaidReadingAge.ToString("0.00"));
                writer.WriteElementString("FleschReadingEase", FleschReadingEase.ToString("0.00"));
                writer.WriteElementString("GunningFogGradeLevel", GunningFogIndex.ToString("0.00"));
                writer.WriteElementString("SMOGGradeLevel", SMOGIndex.ToString("0.00"));

                /*
                 * Heard terminators frequency.
                 */
                SortByFrequency(writer, _terminatorsDictionary, "TerminatorsFrequency", "Terminator");

                /*
                 * Heard vowels frequency.
                 */
                SortAscending(writer, _vowelsDictionary, "Vowels", "Vowel");
                // Each letter dictionary is written twice, once alphabetically and once by
                // frequency; both stay empty unless letter frequency was collected.
                SortByFrequency(writer, _vowelsDictionary, "VowelsFrequency", "Vowel");

                /*
                * Heard consonants frequency.
                */
                SortAscending(writer, _consonantsDictionary, "Consonants", "Consonant");
                SortByFrequency(writer, _consonantsDictionary, "ConsonantsFrequency", "Consonant");

                writer.WriteEndElement();

                writer.Flush();
                writer = null;

                return builder.ToString();
            }

            #endregion

            #region DocumentAlphabet Class

            /// <summary>
            /// A basic container class.
            /// </summary>
            private sealed class DocumentAlphabet
            {
                #region CTOR

                private bool _ignoreCase = true;

                /// <summary>
                /// Initializes a new instance of the <see cref="DocumentAlphabet"/> class.
                /// </summary>
                /// <param name="filename">The filename.</param>
                /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
                public DocumentAlphabet(string filename, bool ignoreCase)
                {
                    if (string.IsNullOrEmpty(filename)) { throw new ArgumentException("filename is null or empty."); }
                    if (!File.Exists(filename)) { throw new FileNotFoundException(string.Concat("File '", filename, "' not found.")); }

                    _ignoreCase = ignoreCase;

                    // A list the file does not size stays empty.
                    this.Consonants = new string[0];
                    this.IgnoreAny = new string[0];
                    this.IgnorePrefix = new string[0];
                    this.IgnoreSuffix = new string[0];
                    this.Numbers = new string[0];
                    this.NumbersSyllables = new int[0];
                    this.Terminators = new string[0];
                    this.Vowels = new string[0];

                    int consonantCount = 0;
                    int ignoreAnyCount = 0;
                    int ignorePrefixCount = 0;
                    int ignoreSuffixCount = 0;
                    int numbersCount = 0;
                    int terminatorsCount = 0;
                    int vowelsCount = 0;

                    XmlTextReader reader = null;

                    try
                    {
                        reader = new XmlTextReader(filename);
                        // A null resolver stops the reader from fetching external DTDs or entities
                        // named in the file.
                        reader.XmlResolver = null;

                        while (reader.Read())
                        {
                            // Each count attribute sizes its array, so the container element must
                            // come before its children; an entry with no sized array, or more
                            // children than the count, throws.
                            if (reader.Name == "Consonants" && reader.GetAttribute("count") != null)
                            {
                                this.Consonants = new string[Convert.ToInt32(reader.GetAttribute("count"))];
                            }

                            if (reader.Name == "Ignore")
                            {
                                // One Ignore element can size all three ignore lists, and each is
                                // sized only when its own attribute is present.
                                if (reader.GetAttribute("anyCount") != null) { this.IgnoreAny = new string[Convert.ToInt32(reader.GetAttribute("anyCount"))]; }
                                if (reader.GetAttribute("prefixCount") != null) { this.IgnorePrefix = new string[Convert.ToInt32(reader.GetAttribute("prefixCount"))]; }
                                if (reader.GetAttribute("suffixCount") != null) { this.IgnoreSuffix = new string[Convert.ToInt32(reader.GetAttribute("suffixCount"))]; }
                            }

                            if (reader.Name == "Numbers" && reader.GetAttribute("count") != null)
                            {
                                this.Numbers = new string[Convert.ToInt32(reader.GetAttribute("count"))];
                                this.NumbersSyllables = new int[Convert.ToInt32(reader.GetAttribute("count"))];
                            }

                            if (reader.Name == "Terminators" && reader.GetAttribute("count") != null)
                            {
                                this.Terminators = new string[Convert.ToInt32(reader.GetAttribute("count"))];
                            }

                            if (reader.Name == "Vowels" && reader.GetAttribute("count") != null)
                            {
                                this.Vowels = new string[Convert.ToInt32(reader.GetAttribute("count"))];
                            }

                            /*
                             * Consonants.
                             */
                            if (reader.Name == "Consonant")
                            {
                                // ReadString leaves the reader on the end tag, and then the
                                // loop continues at the next node.
                                this.Consonants[consonantCount] = reader.ReadString().Trim();
                                if (_ignoreCase) { this.Consonants[consonantCount] = this.Consonants[consonantCount].ToLowerInvariant(); }
                                ++consonantCount;
                            }

                            /* 
                             * Ignores.
                             */
                            if (reader.Name == "IgnoreAny")
                            {
                                this.IgnoreAny[ignoreAnyCount] = reader.ReadString().Trim();
                                if (_ignoreCase) { this.IgnoreAny[ignoreAnyCount] = this.IgnoreAny[ignoreAnyCount].ToLowerInvariant(); }
                                ++ignoreAnyCount;
                            }

                            if (reader.Name == "IgnorePrefix")
                            {
                                this.IgnorePrefix[ignorePrefixCount] = reader.ReadString().Trim();
                                if (_ignoreCase) { this.IgnorePrefix[ignorePrefixCount] = this.IgnorePrefix[ignorePrefixCount].ToLowerInvariant(); }
                                ++ignorePrefixCount;
                            }

                            if (reader.Name == "IgnoreSuffix")
                            {
                                this.IgnoreSuffix[ignoreSuffixCount] = reader.ReadString().Trim();
                                if (_ignoreCase) { this.IgnoreSuffix[ignoreSuffixCount] = this.IgnoreSuffix[ignoreSuffixCount].ToLowerInvariant(); }
                                ++ignoreSuffixCount;
                            }

                            /*
                             * Numbers.
                             */
                            if (reader.Name == "Number" && reader.HasAttributes)
                            {
                                // Number entries carry their values in the digit and syllables
                                // attributes rather than in their text.
                                this.Numbers[numbersCount] = reader.GetAttribute("digit").Trim();
                                this.NumbersSyllables[numbersCount] = Convert.ToInt32(reader.GetAttribute("syllables").Trim());
                                // Only the digit is lowered; the syllable count is a number, so
                                // case does not apply to it.
                                if (_ignoreCase) { this.Numbers[numbersCount] = this.Numbers[numbersCount].ToLowerInvariant(); }
                                ++numbersCount;
                            }

                            /*
                             * Terminators.
                             */
                            if (reader.Name == "Terminator")
                            {
                                this.Terminators[terminatorsCount] = reader.ReadString().Trim();
                                if (_ignoreCase) { this.Terminators[terminatorsCount] = this.Terminators[terminatorsCount].ToLowerInvariant(); }
                                ++terminatorsCount;
                            }

                            /*
                             * Vowels.
                             */
                            if (reader.Name == "Vowel")
                            {
                                this.Vowels[vowelsCount] = reader.ReadString().Trim();
                                if (_ignoreCase) { this.Vowels[vowelsCount] = this.Vowels[vowelsCount].ToLowerInvariant(); }
                                ++vowelsCount;
                            }
                        }
                    }
                    catch
                    {
                        // Any parse, conversion or indexing error is reported as a
                        // FileLoadException, and the original exception is not kept.
                        throw new FileLoadException(string.Concat("Failed to load alphabet configuration file '", filename, "'."));
                    }
                    finally
                    {
                        reader.Close();
                        reader = null;
                    }
                }


                /// <summary>
                /// Finalizes an instance of the <see cref="DocumentAlphabet"/> class.
                /// </summary>
                ~DocumentAlphabet()
                {
                    this.Consonants = null;
                    this.IgnoreAny = null;
                    this.IgnorePrefix = null;
                    this.IgnoreSuffix = null;
                    this.Numbers = null;
                    this.NumbersSyllables = null;
                    this.Terminators = null;
                    this.Vowels = null;
                }

                #endregion

                #region Public Members

                /// <summary>
                /// Gets or sets the consonants.
                /// </summary>
                /// <value>The consonants.</value>
                public string[] Consonants { get; set; }


                /// <summary>
                /// Gets or sets the ignore any symbol sequences.
                /// </summary>
                /// <value>The ignore any symbol sequences.</value>
                public string[] IgnoreAny { get; set; }


                /// <summary>
                /// Gets a value indicating whether this <see cref="DocumentAlphabet"/> is ignoring case.
                /// </summary>
                /// <value><c>true</c> if ignore case; otherwise, <c>false</c>.</value>
                public bool IgnoreCase { get { return _ignoreCase; } }


                /// <summary>
                /// Gets or sets the ignore any symbol sequences that start the parsed word.
                /// </summary>
                /// <value>The ignore any symbol sequences that start the parsed word.</value>
                public string[] IgnorePrefix { get; set; }


                /// <summary>
                /// Gets or sets the ignore any symbol sequences that terminate the parsed word.
                /// </summary>
                /// <value>The ignore any symbol sequences that terminate the parsed word.</value>
                public string[] IgnoreSuffix { get; set; }
                

                /// <summary>
                /// Gets or sets the numbers.
                /// </summary>
                /// <value>The numbers.</value>
                public string[] Numbers { get; set; }


                /// <summary>
                /// Gets or sets the syllables per number.
                /// </summary>
                /// <value>The syllables per number.</value>
                public int[] NumbersSyllables { get; set; }


                /// <summary>
                /// Gets or sets the terminators.
                /// </summary>
                /// <value>The terminators.</value>
                public string[] Terminators { get; set; }


                /// <summary>
                /// Gets or sets the vowels.
                /// </summary>
                /// <value>The vowels.</value>
                public string[] Vowels { get; set; }

                #endregion
            }
            #endregion

            #region SortWordsDescending Class
            /// <summary>
            /// Compares strings in descending order.
            /// </summary>
            private sealed class SortWordsDescending : IComparer
            {
                #region IComparer Members

                /// <summary>
                /// Compares the two words.
                /// </summary>
                /// <param name="a">a.</param>
                /// <param name="b">b.</param>
                int IComparer.Compare(Object a, Object b)
                {
                    string left = (string)a;
                    string right = (string)b;

                    // This inverts string.Compare, so sorting with this comparer gives descending
                    // order under the current culture.
                    if (string.Compare(left, right) < 0) { return 1; }
                    if (string.Compare(left, right) > 0) { return -1; }

                    return 0;
                }
                #endregion
            }
            #endregion
        }
    }
}
