/*
 * Tests the word rules applied during in-book search and library indexing, calling public static
 * helpers on ZenrinixDoc directly and private ones through reflection. Instances for the private
 * methods are created with RuntimeHelpers.GetUninitializedObject, so no constructor runs and the
 * tests pass only if those methods need no constructor-set state. Search options are handed over
 * as a string dictionary, just as the code under test reads them.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace ZensaVel.Tests
{
    // The rules that both find in a book and the library index apply to each word.
    public class WordRulesTests
    {
        /// <summary>
        /// Flags are the exact strings "True" or "False"; other spellings such as "true" or "yes"
        /// are not treated as set.
        /// </summary>
        private static Dictionary<string, string> Options(string matchCase, string ignoreDiac, string ignoreHamza, string wholeWord = "False")
        {
            return new Dictionary<string, string>
            {
                { "matchCase", matchCase }, { "ignoreDiac", ignoreDiac }, { "ignoreHamza", ignoreHamza }, { "wholeWord", wholeWord }
            };
        }

        [Fact]
        public void LatinWordsAreLoweredUnlessCaseMatters()
        {
            Assert.Equal("physics", ZenrinixDoc.filterWord("Physics", Options("False", "True", "True"), true));
            Assert.Equal("Physics", ZenrinixDoc.filterWord("Physics", Options("True", "True", "True"), true));
            // Lowering happens only when matchCase is "False"; a missing key or a null dictionary
            // leaves the case as given.
            Assert.Equal("Physics", ZenrinixDoc.filterWord("Physics", new Dictionary<string, string>(), true));
            Assert.Equal("Physics", ZenrinixDoc.filterWord("Physics", null, true));
        }

        [Fact]
        public void ArabicWordsAreReversedStrippedOfDiacriticsAndHamzaFolded()
        {
            // alef with hamza above, beh with fatha, teh: reversed, the fatha dropped, the alef folded.
            string word = "\u0623\u0628\u064E\u062A";
            // The final argument controls reversal: true gives teh, beh, alef, while false keeps
            // the original order.
            Assert.Equal("\u062A\u0628\u0627", ZenrinixDoc.filterWord(word, Options("False", "True", "True"), true));
            Assert.Equal("\u0623\u0628\u062A", ZenrinixDoc.filterWord(word, Options("False", "True", "False"), false));
            Assert.Equal("\u0627\u0628\u064E\u062A", ZenrinixDoc.filterWord(word, Options("False", "False", "True"), false));
            // Neither "true" nor "yes" switches a rule on, so the word comes back unchanged, fatha
            // and hamza included.
            Assert.Equal(word, ZenrinixDoc.filterWord(word, Options("False", "true", "yes"), false));
        }

        [Fact]
        public void ArabicIsTheMajorityOrATieAndReversalIsByCharacter()
        {
            Assert.True(ZenrinixDoc.isArabicStr("\u0628\u062A x"));
            Assert.True(ZenrinixDoc.isArabicStr("\u0628x"));
            // Digits count as neither Arabic nor Latin, so a 0 to 0 tie counts as Arabic.
            Assert.True(ZenrinixDoc.isArabicStr("2024"));
            Assert.False(ZenrinixDoc.isArabicStr("ab\u0628"));
            Assert.Equal("cba", ZenrinixDoc.reverseArabicStr("abc"));
            Assert.Equal("", ZenrinixDoc.reverseArabicStr(""));
        }

        [Fact]
        public void WordsMatchWholeOrInPart()
        {
            MethodInfo match = typeof(ZenrinixDoc).GetMethod("wordByWordMatch", BindingFlags.NonPublic | BindingFlags.Instance);
            // The method is invoked on a ZenrinixSDFDoc instance whose fields are all left at
            // their defaults.
            object doc = RuntimeHelpers.GetUninitializedObject(typeof(ZenrinixSDFDoc));
            bool Match(string src, string wholeWord, string find) =>
                (bool)match.Invoke(doc, new object[] { src, Options("False", "True", "True", wholeWord), find });

            Assert.True(Match("Thermodynamics", "False", "dynamic"));
            Assert.False(Match("Thermodynamics", "True", "dynamic"));
            Assert.True(Match("Dynamic", "True", "dynamic"));
            Assert.False(Match("static", "False", "dynamic"));
        }

        [Fact]
        public void IndexedWordsAreTrimmedLoweredAndAtLeastThreeLong()
        {
            MethodInfo filter = typeof(SearchDatabaseManager).GetMethod("filterWord", BindingFlags.NonPublic | BindingFlags.Instance);
            object index = RuntimeHelpers.GetUninitializedObject(typeof(SearchDatabaseManager));
            string Filter(string word) => (string)filter.Invoke(index, new object[] { word });

            Assert.Equal("book", Filter("(Book),"));
            Assert.Equal("abc", Filter("abc"));
            Assert.Equal("a1b2", Filter("A1B2"));
            // The apostrophe is inside the word, so trimming cannot remove it, and the word is
            // rejected.
            Assert.Null(Filter("it's"));
            // After trimming, "ab." leaves "ab", whose two characters are fewer than the minimum
            // of three.
            Assert.Null(Filter("ab."));
            Assert.Null(Filter("...ab"));
            Assert.Null(Filter("..."));
        }
    }
}
