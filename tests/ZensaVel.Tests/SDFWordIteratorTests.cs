using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;
using ZensaVel.sdfEngine;

namespace ZensaVel.Tests
{
    // The SDF word iterator's move to a word that the library index names, as a search result's
    // rectangles are found.
    public class SDFWordIteratorTests
    {
        private static SDFLine Line()
        {
            // Two words, and the space that readAllData appends after the last one.
            return new SDFLine { nWords = 2, words = new[] { new SDFWord { wordIndex = 0 }, new SDFWord { wordIndex = 1 }, new SDFWord { wordIndex = 2 } } };
        }

        [Fact]
        public void AWordOffThePageLeavesTheIteratorOnTheLineOfTheLastWordFound()
        {
            SDFLine[] lines = { Line(), Line() };
            SDFWordIterator iterator = (SDFWordIterator)RuntimeHelpers.GetUninitializedObject(typeof(SDFWordIterator));
            typeof(SDFWordIterator).GetField("sortedLines", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(iterator, lines);

            Assert.Same(lines[1].words[0], iterator.getWordAt(1, 0));
            Assert.Null(iterator.getWordAt(2, 0));
            Assert.Equal(1, iterator.CurrentLineIndex);
            Assert.Same(lines[1], iterator.CurrentLine);
            bool newLine = false;
            Assert.Same(lines[1].words[1], iterator.getNextSDFWord(ref newLine));
        }
    }
}
