/*
 * Checks both noise segments the same way. Each is loaded and then drawn twice into a white-filled
 * target, and the copies read back after frames 1 and 2 are compared. The test checks that every
 * pixel was covered, that the first frame's texture was disposed, and that most pixels changed
 * between the two frames.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Demo;
using Xunit;

namespace DemoTests
{
    [Collection("Demo")]
    public class NoiseTests
    {
        private DemoFixture _fixture;

        public NoiseTests(DemoFixture fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData(typeof(Demo.SecondPart.TestSegment))]
        [InlineData(typeof(Demo.LastVertice.TestSegment))]
        public void EachFrameDrawsNewNoiseOverTheWholeScreen(Type type)
        {
            // The segment types share only DemoPart, so each is created from its Type and loaded
            // through the fixture.
            var noise = _fixture.Load((DemoPart)Activator.CreateInstance(type));
            // No channel of the noise reaches 255, so white left over is a pixel not drawn.
            var target = _fixture.Filled(Color.White);
            // Each call updates and draws frame n into the white target, then reads the target
            // back.
            Func<int, Color[]> frame = n =>
            {
                noise.Update(DemoFixture.At(n));
                _fixture.Device.SetRenderTarget(target);
                noise.Draw(DemoFixture.At(n));
                _fixture.Device.SetRenderTarget(null);
                return DemoFixture.Pixels(target);
            };
            var first = frame(1);
            // The texture is taken through reflection between the two frames, so the test can see
            // whether frame 2 disposed it.
            var firstTexture = (Texture2D)type.GetField("_testTexture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(noise);
            var second = frame(2);
            Assert.DoesNotContain(Color.White, first);
            // Each frame's texture is released when the next one is made.
            Assert.True(firstTexture.IsDisposed);
            // More than half of the pixels must differ between the two frames.
            Assert.True(first.Zip(second, (a, b) => a != b).Count(changed => changed) > first.Length / 2, "the noise did not change");
        }
    }
}
