using TE;
using Xunit;

namespace TrueEngine.Tests
{
    public class CsvTests
    {
        [Fact]
        public void EscapeAndUnescapeRoundTripQuotesAndCommas()
        {
            string s = "a \"b\", c";
            string escaped = Csv.Escape(s);
            Assert.Equal("\"a \"\"b\"\", c\"", escaped);
            Assert.Equal(s, Csv.Unescape(escaped));
            Assert.Equal("plain", Csv.Escape("plain"));
        }
    }
}
