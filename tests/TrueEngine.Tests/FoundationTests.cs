using System;
using System.Drawing;
using AdvanceMath;
using TE;
using Xunit;

namespace TrueEngine.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void RandomizerKeepsItsDocumentedRanges()
        {
            var random = new Randomizer(1234);
            var bounds = new Bounds { Left = -10f, Right = 30f, Top = 5f, Bottom = 6f };
            for (int i = 0; i < 200; i++)
            {
                Assert.False(random.Bool(0f));
                Assert.True(random.Bool(1f));
                Assert.Equal(1, random.Sign(1f));
                float f = random.Float(-2f, 3f);
                Assert.InRange(f, -2f, 3f);
                Vector2D p = random.PointInsideBounds(bounds);
                Assert.InRange(p.X, -10f, 30f);
                Assert.InRange(p.Y, 5f, 6f);
            }
            // The same seed gives the same sequence.
            Assert.Equal(new Randomizer(7).Float(), new Randomizer(7).Float());
        }

        [Fact]
        public void WaveAndWeightedSourcesScaleByTheirCurrentWeight()
        {
            var weight = new ValueSource(2f);
            var weighted = new WeightedValueSource(3f, weight);
            Assert.Equal(6f, weighted.Value);
            weight.SetValue(0.5f);
            Assert.Equal(1.5f, weighted.Value);

            var wave = new SineWaveGenerator(2f);
            wave.AddToSeed((float)Math.PI / 4f);
            Assert.Equal(1f, wave.Value, 4);
            // The phase wraps back once it passes a full turn.
            wave.AddToSeed((float)Math.PI);
            Assert.Equal((float)Math.PI / 2f, wave.Seed, 4);
            wave.AddToSeed((float)Math.PI / 2f);
            Assert.Equal(-1f, wave.Value, 4);
        }

        [Fact]
        public void EscapedStringsHoldNoSeparatorsAndRoundTrip()
        {
            string source = "a/b c\r\nline2\t\\n end\\";
            string escaped = StringHelper.EncodeEscaped(source);
            Assert.DoesNotContain("/", escaped);
            Assert.DoesNotContain("\n", escaped);
            Assert.DoesNotContain("\r", escaped);
            Assert.Equal(source, StringHelper.DecodeEscaped(escaped));

            string text = "3\nÄänikirja ♪\r\nlast";
            string decoded = StringHelper.DecodeFromBase64(StringHelper.EncodeToBase64(text));
            Assert.Equal(text, decoded);

            int next;
            Assert.Equal("3", StringHelper.GetLine(decoded, 0, out next));
            Assert.Equal(1, next);
            Assert.Equal("Äänikirja ♪", StringHelper.GetLine(decoded, next + 1, out next));
            Assert.Equal("last", StringHelper.GetLine(decoded, next + 1, out next));
            Assert.Equal(decoded.Length, next);
        }

        [Fact]
        public void InterpolationsReachTheirTargetsWithoutOvershooting()
        {
            Assert.Equal(0.25f, Matf.CosineInterpolate(0f, 1f, 1f / 3f), 4);
            Assert.Equal(4f, Matf.CosineInterpolate(2f, 4f, 1f), 4);
            // A long frame must not carry a fade past its target.
            Assert.Equal(10f, Matf.InterpolateTowardsValue(0f, 10f, 5f, 1f));
            Assert.Equal(2.5f, Matf.InterpolateTowardsValue(0f, 10f, 0.25f, 1f));
            Assert.Equal(0.4f, Matf.AdjustTowardsValue(0.5f, 0.4f, 1f, 0.5f));
            Assert.Equal(0.75f, Matf.AdjustTowardsValue(0.5f, 1f, 0.5f, 0.5f));
            Assert.Equal(1.5f, Matf.MinMaxNormalize(4f, 1f, 3f));
            Assert.Equal(1f, Matf.ClampToZeroOneRange(1.5f));
            Assert.Equal(16, Matf.NextPowerOfTwo(9));
            Assert.Equal(16, Matf.NextPowerOfTwo(16));
        }

        [Fact]
        public void ColorsConvertToBytesClampedAndPacked()
        {
            ColorF orange = ColorF.FromColor(Color.FromArgb(128, 255, 102, 0));
            Assert.Equal(0.4f, orange.G, 4);
            Assert.Equal(Color.FromArgb(128, 255, 102, 0), orange.ToColor());
            Assert.Equal(0xFF660080u, orange.ToRGBAUint());

            var tooBright = new ColorF(2f, -1f, 0.5f);
            Assert.Equal(Color.FromArgb(255, 255, 0, 128), tooBright.ToColor());
            tooBright.ColorCorrect();
            Assert.Equal(new ColorF(1f, 0f, 0.5f, 1f), tooBright);

            ColorF mid = Matf.LinearInterpolate(ColorF.Black, ColorF.White, 0.5f);
            Assert.Equal(0.5f, mid.B, 4);
            Assert.False(mid.IsPitchBlack);
            Assert.True(new ColorF(0f, 0f, 0f, 1f).IsPitchBlack);
        }
    }
}
