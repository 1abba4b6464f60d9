using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemoTests
{
    /// <summary>
    /// The program's own Demo, started once for every test: DemoPart caches the first device it
    /// sees in a static, so a second Game would leave the parts on the first one's device.
    /// </summary>
    public class DemoFixture
    {
        /// <summary>
        /// The demo's TargetElapsedTime, 333333 ticks.
        /// </summary>
        public static readonly TimeSpan Frame = TimeSpan.FromTicks(333333);

        public TestDemo Demo { get; private set; }

        private Lazy<DemoRun> _run;

        public DemoFixture()
        {
            Demo = new TestDemo();
            // Under Xvfb the window may never be focused; the demo's 3 minute sleep while
            // inactive would stall each Tick.
            Demo.InactiveSleepTime = TimeSpan.Zero;
            Demo.RunOneFrame();
            _run = new Lazy<DemoRun>(() => new DemoRun(Demo));
        }

        public GraphicsDevice Device { get { return Demo.GraphicsDevice; } }

        /// <summary>
        /// The whole demo, played once from the start and shared by the tests that read it.
        /// </summary>
        public DemoRun Run { get { return _run.Value; } }

        public static GameTime At(int frame)
        {
            return new GameTime(TimeSpan.FromTicks(Frame.Ticks * frame), Frame);
        }

        /// <summary>
        /// Hands a new part the demo's content and graphics and loads it, as Demo does.
        /// </summary>
        public T Load<T>(T part) where T : Demo.DemoPart
        {
            part.InitDemoPart(Demo.Content, (GraphicsDeviceManager)Demo.Services.GetService(typeof(IGraphicsDeviceManager)), Demo);
            part.Initialize();
            part.LoadContent();
            return part;
        }

        public static Color[] Pixels(RenderTarget2D target)
        {
            var pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels;
        }

        public Color[] Screen()
        {
            var pixels = new Color[Device.PresentationParameters.BackBufferWidth * Device.PresentationParameters.BackBufferHeight];
            Device.GetBackBufferData(pixels);
            return pixels;
        }

        /// <summary>
        /// A target filled with one colour, to stand for a scene whose pixels a part shows.
        /// </summary>
        public RenderTarget2D Filled(Color color)
        {
            var target = new RenderTarget2D(Device, 800, 480, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            Device.SetRenderTarget(target);
            Device.Clear(color);
            Device.SetRenderTarget(null);
            return target;
        }
    }

    public class TestDemo : Demo.Demo
    {
        public void Frame(GameTime gameTime)
        {
            Update(gameTime);
            Draw(gameTime);
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Demo.Demo).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }
    }

    /// <summary>
    /// One frame of the whole run, as seen after Demo's Update and Draw.
    /// </summary>
    public class DemoFrame
    {
        public TimeSpan Time;
        public string Current;
        public string Next;
        public bool MusicUp;
        public float BeatPhase;
        public SoundState Music;
    }

    public class DemoRun
    {
        public List<DemoFrame> Frames = new List<DemoFrame>();
        public bool Exited;

        public DemoRun(TestDemo demo)
        {
            Demo.Demo._elapsedTime = TimeSpan.Zero;
            Demo.Demo.musicUp = false;
            Demo.Demo.beatPhase = 0;
            demo.Exiting += (sender, e) => { Exited = true; e.Cancel = true; };
            Demo.DemoPart next = null;
            for (int frame = 1; frame < 5000 && !(next is Demo.LastTiles.LastTileDrawer && next.Finished); frame++)
            {
                demo.Frame(DemoFixture.At(frame));
                next = demo.Field<Demo.DemoPart>("_nextPart");
                Frames.Add(new DemoFrame
                {
                    Time = Demo.Demo._elapsedTime,
                    Current = Name(demo.Field<Demo.DemoPart>("_currentPart")),
                    Next = Name(next),
                    MusicUp = Demo.Demo.musicUp,
                    BeatPhase = Demo.Demo.beatPhase,
                    Music = Demo.Demo.musicInstance.State
                });
            }
            // Exit only asks the game loop to stop; the loop's next Tick ends the game, with no
            // further Update when Exit was called.
            demo.Tick();
        }

        private static string Name(Demo.DemoPart part)
        {
            return part == null ? null : part.GetType().Name;
        }
    }

    [CollectionDefinition("Demo")]
    public class DemoCollection : ICollectionFixture<DemoFixture>
    {
    }
}
