using System.Net;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    public class FoundationSerializationTests
    {
        [Fact]
        public void ArrayTextKeepsTypeCountAndInvariantNumbers()
        {
            // Float and Vector3D arrays round trip in SerializationTests; this pins the text itself.
            Assert.Equal("F 3 1.5 -0.25 0.001", ArraySerializer.Serialize(new[] { 1.5f, -0.25f, 1e-3f }));
            string s = ArraySerializer.Serialize(new[] { new Vector2D(1f, -2f), new Vector2D(0.5f, 3f) });
            Assert.Equal("2 2 1 -2 0.5 3", s);
            Assert.Equal(new[] { new Vector2D(1f, -2f), new Vector2D(0.5f, 3f) }, (Vector2D[])ArraySerializer.DeSerialize(s));
            Assert.Null(ArraySerializer.DeSerialize(""));
        }

        [Fact]
        public void ValueStringsUseTheInvariantFormats()
        {
            // Only "1" reads as true; the words are not understood.
            Assert.True(ValueTypeStringConverter.Bool(true.ToStringInvariant()));
            Assert.False(ValueTypeStringConverter.Bool("true"));
            Assert.Equal("0", false.ToStringInvariant());
            Assert.Equal("0.5", 0.5f.ToStringInvariant());

            var endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 27015);
            string text = endpoint.ToStringInvariant();
            Assert.Equal("127:0:0:1:27015", text);
            Assert.Equal(endpoint, ValueTypeStringConverter.IPEndPoint(text));
        }

        [Fact]
        public void StructArraysRoundTripThroughAString()
        {
            var values = new[] { 1.5f, -2f, 1e10f };
            string text = StructArraySerializer.GetString(values);
            Assert.Equal(values, StructArraySerializer.GetArray<float>(text));
        }
    }
}
