using System.Collections.Generic;
using Xunit;

namespace Evrelix.Tests
{
    public class TextTests
    {
        [Fact]
        public void ParseStringSequenceExpandsRange()
        {
            List<string> list = Text.ParseStringSequence("file[001-003].dat", true, true);
            Assert.Equal(new[] { "file001.dat", "file002.dat", "file003.dat" }, list.ToArray());
        }
    }
}
