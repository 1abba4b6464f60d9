/*
 * Runs a full-screen demo as an XNA game that plays a series of demo parts in fixed stages, moving
 * on by total elapsed time or by each part's Finished flag. All parts are set up in Initialize and
 * loaded in LoadContent. Update then advances the current part and any next part, and switches
 * stages one step per frame. After a two-second black lead-in, one music track starts, and a table
 * of millisecond marks turns its time into a repeating beat that drives the static beatPhase pulse
 * and musicUp flag. Draw layers the current and next parts' render targets onto the screen when
 * the current part has one.
 */
namespace Demo
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;

    using global::Demo.FirstPart;
    using global::Demo.SecondPart;
    using global::Demo.TankRoaming;
    using global::Demo.Metro;
    using global::Demo.LastVertice;
    using global::Demo.LastTiles;

    public class Demo : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        /// <summary>
        /// _currentPart is always updated and drawn; _nextPart, when not null, is updated and drawn
        /// alongside it and layered with it in Draw.
        /// </summary>
        DemoPart _currentPart;
        DemoPart _nextPart;

        // Demo parts
        TileDrawer _tileDrawer;
        SecondPart.TestSegment _testSegment;
        Verticepart _verticePart;
        TankPart _tankPart;
        MetroPart _metroPart;
        LastVerticePart _lastVertice;
        LastTileDrawer _lastTileDrawer;

        /// <summary>
        /// Game time summed across Update calls, including the two-second lead-in; the stage
        /// switches at 42 s and 100 s use this clock, not time since the music started.
        /// </summary>
        public static TimeSpan _elapsedTime;

        private enum Demostage { Tiles, Vertices, Tank, Metro, LastVertice, LastPart }

        /// <summary>
        /// Set to _elapsedTime on the first Update after the lead-in, when the music starts; all
        /// beat timing is measured from it.
        /// </summary>
        private TimeSpan? musicBegan = null;
        Demostage _stage;

        public static SoundEffect music;
        public static SoundEffectInstance musicInstance;
        public static bool musicUp = false;
        /// <summary>
        /// Beat pulse: set to 1 when a new beat window opens and lowered by 8 per second, so it
        /// falls from 1 to 0 in 0.125 s.
        /// </summary>
        public static float beatPhase = 0f;

        /// <summary>
        /// Milliseconds from music start; each adjacent pair bounds one beat window, so the 16
        /// marks give 15 windows, and the last mark ends a cycle.
        /// </summary>
        public static int[] SOUND_SYNC = {1020,
                1260, 1500, 1740, 1980, 2220, 2460, 2700, 2940, 3300, 3420, 3660, 3780, 4020, 4260, 4500
            };
        /// <summary>
        /// Music-relative time at which the current beat cycle started; 0 during the first cycle.
        /// </summary>
        public static int lastTick = 0;
        /// <summary>
        /// Becomes -1020 once lastTick is nonzero, so later cycles skip the 1020 ms lead before the
        /// first mark.
        /// </summary>
        public static int offsetAfterFirst = 0;
        /// <summary>
        /// Starts at -1 so the first window entered also triggers a pulse.
        /// </summary>
        int soundIndex = -1;

        public Demo()
        {
            graphics = new GraphicsDeviceManager(this);
            this.graphics.IsFullScreen = true;

            Content.RootDirectory = "Content";
            // 333333 ticks is 33.3 ms, a fixed step of about 30 updates per second.
            TargetElapsedTime = TimeSpan.FromTicks(333333);
            InactiveSleepTime = TimeSpan.FromMinutes(3);

            _tileDrawer = new TileDrawer();
            _verticePart = new Verticepart();

            _tankPart = new TankPart();

            _metroPart = new MetroPart();

            _lastTileDrawer = new LastTileDrawer();
            _lastVertice = new LastVerticePart();
            

        }

        /// <summary>
        /// Each part gets the content manager, graphics manager and this game and then initializes,
        /// all before base.Initialize, which in XNA goes on to call LoadContent.
        /// </summary>
        protected override void Initialize()
        {
            _tileDrawer.InitDemoPart(this.Content, this.graphics, this);
            _tileDrawer.Initialize();

            _verticePart.InitDemoPart(this.Content, this.graphics, this);
            _verticePart.Initialize();

            _tankPart.InitDemoPart(this.Content, this.graphics, this);
            _tankPart.Initialize();

            _metroPart.InitDemoPart(this.Content, this.graphics, this);
            _metroPart.Initialize();

            _lastTileDrawer.InitDemoPart(this.Content, this.graphics, this);
            _lastTileDrawer.Initialize();

            _lastVertice.InitDemoPart(this.Content, this.graphics, this);
            _lastVertice.Initialize();

            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The demo opens with the tile part and the vertice part both active; leaving the
            // Tiles stage later promotes the vertice part to current.
            _nextPart = _verticePart;
            _currentPart = _tileDrawer;

            _verticePart.LoadContent();
            _tileDrawer.LoadContent();

            _tankPart.LoadContent();

            _metroPart.LoadContent();

            _lastVertice.LoadContent();
            // Takes the last vertice part's render target, so _lastVertice has to load before this
            // call.
            _lastTileDrawer.LoadContent(_lastVertice.RenderTarget);

            music = Content.Load<SoundEffect>("drumnbass_v2");
            musicInstance = music.CreateInstance();
            // The track plays once; the beat timing in Update keeps cycling regardless.
            musicInstance.IsLooped = false;

        }
        private void MockLoadContent()
        {
            _currentPart = _tankPart;
            _nextPart = null;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            _elapsedTime += gameTime.ElapsedGameTime;

            // Nothing runs during the first two seconds: no parts, no music and no stage changes.
            // Draw shows black for the same span.
            if(_elapsedTime <= TimeSpan.FromSeconds(2))
                return;

            if (!musicBegan.HasValue)
            {
                musicInstance.Play();
                musicBegan = _elapsedTime;
            }
                 

            beatPhase -= (float) gameTime.ElapsedGameTime.TotalSeconds * 8;
            if (beatPhase < 0)
            {
                beatPhase = 0;
            }

            if (lastTick > 0)
            {
                offsetAfterFirst = -1020;
            }

            // In the first cycle the limit is 0 + 4500 + 0, so at about 4500 ms lastTick takes the
            // current music time, say 4510. From the next frame the offset is -1020 and window i
            // starts at SOUND_SYNC[i] + 3490. Window 0 then opens at 4510, and the next wrap comes
            // at 4510 + 3480, so later cycles last 3480 ms.
            if (_elapsedTime.TotalMilliseconds - musicBegan.Value.TotalMilliseconds > lastTick + SOUND_SYNC[SOUND_SYNC.Length-1] + offsetAfterFirst)
                lastTick = (int)_elapsedTime.TotalMilliseconds - (int) musicBegan.Value.TotalMilliseconds;
                    
            // Windows exclude both ends, so a frame exactly on a mark matches none and leaves the
            // previous state in place.
            for (int i = 0; i < SOUND_SYNC.Length - 1; i++)
            {
                if (_elapsedTime.TotalMilliseconds - musicBegan.Value.TotalMilliseconds > SOUND_SYNC[i] + lastTick + offsetAfterFirst && 
                    _elapsedTime.TotalMilliseconds - musicBegan.Value.TotalMilliseconds < SOUND_SYNC[i+1] + lastTick + offsetAfterFirst)
                {
                    // Only the first frame inside a window restarts the pulse.
                    if (soundIndex != i)
                    {
                        beatPhase = 1f;
                    }
                    soundIndex = i;
                    // True in odd-numbered windows and false in even ones; it keeps its last value
                    // between windows and stays false before the first mark.
                    musicUp = i%2 == 1;
                        
                    break;
                }
            }
              

            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            if (_currentPart != null)
            {
                _currentPart.Update(gameTime);
            }
            if (_nextPart != null)
            {
                _nextPart.Update(gameTime);
            }
            // Only one branch of this chain runs per frame, so stages advance at most one step at
            // a time; _stage starts at Tiles, the enum default.
            if (_stage == Demostage.Vertices && _elapsedTime >= TimeSpan.FromSeconds(42))
            {
                _stage = Demostage.Tank;

                // The tank part takes over the vertice part's camera, so the view carries on from
                // where it was.
                _tankPart.Camera = _verticePart.Camera;

                _currentPart = _tankPart;
                _nextPart = null;                        
            }
            else if (_stage == Demostage.Tank && _tankPart.Finished)
            {
                _currentPart = _metroPart;
                _stage = Demostage.Metro;
                            
            }
            else if (_stage == Demostage.Metro && _metroPart.Finished)
            {
                _stage = Demostage.LastVertice;
                _currentPart = _lastVertice;
                            
            }
            else if (_stage == Demostage.LastVertice && _elapsedTime >= TimeSpan.FromSeconds(100))
            {
                _stage = Demostage.LastPart;
                _nextPart = _lastTileDrawer;
                // The final tile part is layered over the last vertice part instead of under it.
                _nextPart.AlwaysDrawOnTop = true;
            }
            else if (_stage == Demostage.LastPart && _lastTileDrawer.Finished)
            {
                this.Exit();                            
            }
            else if (_stage == Demostage.Tiles && _currentPart != null && _currentPart.Finished)
            {
                // Stepping the enum moves from Tiles to Vertices, and the vertice part set as next
                // in LoadContent becomes current.
                _stage++;
                _currentPart = _nextPart;
                _nextPart = null;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            if(_elapsedTime <= TimeSpan.FromSeconds(2))
            {
                this.GraphicsDevice.Clear(Color.Black);
                return;
            }
            // Without a current render target, the current part draws on its own and any next part
            // is neither drawn nor layered.
            if (_currentPart.RenderTarget != null)
            {
                _currentPart.Draw(gameTime);
                 // Source
                RenderTarget2D src = _currentPart.RenderTarget;

                RenderTarget2D dst = null;
                if (_nextPart != null)
                {
                    _nextPart.Draw(gameTime);
                    dst = _nextPart.RenderTarget;
                }

                // Both parts draw first, then output returns to the screen, which is cleared
                // before the layers go on.
                GraphicsDevice.SetRenderTarget(null);
                GraphicsDevice.Clear(Color.Black);


                // Non-premultiplied blending lets alpha in each target show the layers beneath it.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
                // The next part goes beneath the current one unless it is flagged to draw on top.
                if (_nextPart != null && !_nextPart.AlwaysDrawOnTop)
                {
                    spriteBatch.Draw(dst, Vector2.Zero, Color.White);
                }

                spriteBatch.Draw(src, Vector2.Zero, Color.White);

                if (_nextPart != null && _nextPart.AlwaysDrawOnTop)
                {
                    spriteBatch.Draw(dst, Vector2.Zero, Color.White);
                }
                spriteBatch.End();


            }
            else
            {
                _currentPart.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        public RenderTarget2D CurrentScreen { get { return _currentPart.RenderTarget; } }
        /// <summary>
        /// Null whenever no next part is active.
        /// </summary>
        public RenderTarget2D NextScreen { get { if (_nextPart != null) { return _nextPart.RenderTarget; } else return null; } }
        public RenderTarget2D ActiveRendertarget { get; set; }
    }
}
