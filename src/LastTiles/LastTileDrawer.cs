/*
 * Builds a closing screen of eight tiles in a four-by-two grid at the bottom of an 800×480 target,
 * each tile paired with its own texture and with the render target passed to
 * LoadContent(RenderTarget2D). Update drives the tiles. From 5 s of part time it eases the tiles'
 * back source rectangles and a strip copied straight from that render target, and from 19.5 s it
 * ramps a black overlay and sets Finished after 1000 ms. Draw paints the tiles, then the strip,
 * then the overlay into RenderTarget. The overload taking a render target must run before Update
 * or Draw, because the parameterless LoadContent creates nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Common.Easing;

namespace Demo.LastTiles
{
    public class LastTileDrawer:DemoPart
    {
        /// <summary>
        /// Filled only through CreateTile, in the order 2*column+row, which is also the order of
        /// FlipTimes.
        /// </summary>
        List<Tile> _tiles;
        new Random _r = new Random(5511234);
        SpriteBatch spriteBatch;
        SpriteFont _font;
        FirstPart.ImageTile _imageTile;
        /// <summary>
        /// Region of the received render target drawn unchanged over the tiles; it starts as the
        /// top 116 rows and is recomputed every frame after the 5 s mark.
        /// </summary>
        Rectangle _upperRectangle = new Rectangle(0, 0, 800, 116);



        /// <summary>
        /// Time accumulated since the 5 s mark; it drives both the tile border easing and the strip
        /// easing.
        /// </summary>
        TimeSpan _bordershowtime;




        RenderTarget2D _lastVerticeRenderTarget;

        bool _fadetoblack;

        /// <summary>
        /// Milliseconds accumulated since the 19.5 s mark; Draw derives the overlay alpha from it
        /// and Update ends the part at 1000.
        /// </summary>
        float _fadetoblackTime;
        /// <summary>
        /// A single black pixel that Draw stretches over the whole 800×480 target for the fade.
        /// </summary>
        Texture2D _blackTexture;

        public override void Initialize() { }

        public override void LoadContent()
        {
        }

        public void LoadContent(RenderTarget2D lastverticerendertarget)
        {
            // Kept for the strip drawn in Draw; the same target is also handed to every Tile as
            // its first texture.
            _lastVerticeRenderTarget = lastverticerendertarget;

            RenderTarget = new RenderTarget2D(GraphicsDevice, 800, 480);



            spriteBatch = new SpriteBatch(GraphicsDevice);

            _font = Content.Load<SpriteFont>("Tiledrawer\\font");
            _tiles = new List<Tile>();

            var textures = new[]{
                Content.Load<Texture2D>("Tiledrawer\\weathertile"),
                Content.Load<Texture2D>("Lasttiledrawer\\wideloadtile"),
                Content.Load<Texture2D>("Lasttiledrawer\\musicby"),
                Content.Load<Texture2D>("Lasttiledrawer\\assembly"),            
                Content.Load<Texture2D>("Lasttiledrawer\\graphicsby"),
                Content.Load<Texture2D>("Lasttiledrawer\\codeby"),
                Content.Load<Texture2D>("Lasttiledrawer\\3dassetsby"),
                Content.Load<Texture2D>("Lasttiledrawer\\ananasmurskatile"),
                };
            _blackTexture = new Texture2D(GraphicsDevice, 1, 1);
                _blackTexture.SetData(new[] { Color.Black });
           

            // Grid cells are 182 px apart: column x = 10 + 182*i gives 10, 192, 374, 556. Row y =
            // 470 - texture height - 182*j puts row 0 with its bottom 10 px above the bottom edge
            // and row 1 one cell higher; a 172 px texture gives y = 298 and 116.
            var size = 172;
            var margin = 10;

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    var x = margin + (size + margin) * i;
                    var y = ((-margin) + 480 - textures[i*2+j].Height) - (size + margin) * j;

                    var tile = CreateTile(new Vector2(x, y), 
                        lastverticerendertarget,
                        textures[2*i+j],
                       size + margin, size + margin);
                    // The FlipTimes index matches the texture index, so each texture keeps its own
                    // flip moment.
                    tile.FlipTime = FlipTimes[2*i + j];
                 }
            }

           // A separate fixed seed gives each tile the same count value on every run.
           var r = new Random(13452);
            for (int i = 0; i < _tiles.Count; i++)
            {
                _tiles[i].count = r.Next(); 
            }
        
        }


        /// <summary>
        /// The position supplies both the rectangle's corner and a separate vector; the only call
        /// passes 182 for both height and width, so their swapped order has no effect there.
        /// </summary>
        Tile CreateTile(Vector2 position, Texture2D texture, Texture2D backtexture, float height, float width)
        {
            var tile = new Tile(texture, backtexture, new Rectangle((int)position.X, (int)position.Y, (int)width, (int)height), position);
            _tiles.Add(tile);
            return tile;
        }


        public override void Begin(GameTime gameTime)
        {
            
        }



        public override void End(GameTime gameTime)
        {

        }




        public override void Update(GameTime gameTime)
        {
            count = 0;
            base.Update(gameTime);
            foreach (Tile tile in _tiles)
            {
                tile.Update(gameTime);
            }


            if (ElapsedTime >= TimeSpan.FromSeconds(5))
            {
                _bordershowtime+=gameTime.ElapsedGameTime;
                
                // Reading the easing arguments as elapsed, start, change and duration, width and
                // height go from 182 toward 170 over 600 ms and then keep their last value.
                if (_bordershowtime.TotalMilliseconds <= 600)
                {
                    foreach (var tile in _tiles)
                    {
                        tile.BackSourceRect.Width = (int)Linear.EaseInOut((float)_bordershowtime.TotalMilliseconds, 182, -12, 600f);
                        tile.BackSourceRect.Height = (int)Linear.EaseInOut((float)_bordershowtime.TotalMilliseconds, 182, -12, 600f);
                    }
                }

                // Time is clamped at 600 ms so the strip freezes at its end state: Y eases from
                // 116 to 0 and Height from 116 to 10. At the first frame the strip covers rows
                // 116–231, and it ends as the top 10 rows.
                _upperRectangle.Y = (int)Quintic.EaseIn(Math.Min((float)_bordershowtime.TotalMilliseconds, 600f), 116, -116, 600f);
                _upperRectangle.Height = (int)Quintic.EaseIn(Math.Min((float)_bordershowtime.TotalMilliseconds, 600f), 116, -106, 600f);
            }


            if (ElapsedTime >= TimeSpan.FromSeconds(19.5))
            {
                _fadetoblackTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                _fadetoblack = true;
                
                if (_fadetoblackTime >= 1000)
                {
                    Finished = true;
                }
            }

        }


        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(RenderTarget);
            GraphicsDevice.Clear(Color.Black);
            
            spriteBatch.Begin();
            foreach (Tile tile in _tiles)
            {
                tile.Draw(spriteBatch);
            }


            // Using one rectangle as both source and destination keeps the strip aligned pixel for
            // pixel with the other scene's frame.
            spriteBatch.Draw(
                 (Texture2D)_lastVerticeRenderTarget,
                 _upperRectangle,
                 _upperRectangle,
                 Color.White);


            if (_fadetoblack)
            {
                // col falls from 255 over the first 600 ms, and the clamp keeps it from going
                // below 0. Tinting the black pixel leaves RGB at 0 while alpha 255-col rises, so
                // the overlay goes from clear to opaque; near 300 ms col is about 127 and the
                // screen is about half covered.
                var col = (int)Linear.EaseInOut(_fadetoblackTime, 255, -255, 600f);

                col = Math.Max(0,col);
                spriteBatch.Draw(_blackTexture, new Rectangle(0, 0, 800, 480), new Color(col, col, col, 255-col));
                Debug.WriteLine(col);              
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Indexed by 2*column+row, so row 0 of column 1 flips at 9.2 s and row 1 of column 1 at 12
        /// s.
        /// </summary>
        static readonly TimeSpan[] FlipTimes =
        { 
                TimeSpan.FromSeconds(7),
                TimeSpan.FromSeconds(12),
              
                   TimeSpan.FromSeconds(9.2),
                TimeSpan.FromSeconds(12),
                TimeSpan.FromSeconds(10.5),
                TimeSpan.FromSeconds(11),
                TimeSpan.FromSeconds(10),
                 TimeSpan.FromSeconds(8),
        
        
        };
        
        
        int count = 0;

    }
}
