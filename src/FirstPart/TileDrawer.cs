/*
 * The first demo part. Eight tiles in a 4x2 grid each flip, on their own delay, from their own
 * face to the matching region of Demo.NextScreen, so the flipped tiles together show the next
 * screen. Two of the tiles are replaced by a counter tile and a mosaic tile. From 16.2 s the gaps
 * between tiles close and a strip of the next screen opens above the grid; at 22 s the part
 * reports Finished. Everything is drawn into the part's own 800x480 RenderTarget.
 */
using Common.Easing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Demo.FirstPart
{
    public class TileDrawer : DemoPart
    {

        private List<Tile> _tiles;

        /// <summary>
        /// Delays are indexed 2 * x + y, which is the order in which CreateTile adds tiles.
        /// </summary>
        private static readonly TimeSpan[] FlipTimes =
        {
            TimeSpan.FromSeconds(12),
            TimeSpan.FromSeconds(7),
            TimeSpan.FromSeconds(6),
            TimeSpan.FromSeconds(8),
            TimeSpan.FromSeconds(3),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(12.5),
            TimeSpan.FromSeconds(10),
        };

        private Random _r = new Random(5511234);

        private SpriteBatch spriteBatch;

        /// <summary>
        /// For 172-pixel textures the upper tile row starts at Y 116, where this strip begins
        /// empty. The strip grows upward to reveal the top of the next screen.
        /// </summary>
        private Rectangle _upperRectangle = new Rectangle(0, 116, 800, 0);
        private SpriteFont _font;
        private ImageTile _imageTile;
        private TimeSpan _borderHidetime;
        public TileDrawer()
        {
        }

        public override void Initialize()
        {

        }

        public override void LoadContent()
        {
            RenderTarget = new RenderTarget2D(GraphicsDevice, 800, 480);
            spriteBatch = new SpriteBatch(GraphicsDevice);
            _font = Content.Load<SpriteFont>(@"Tiledrawer\font");

            _tiles = new List<Tile>();
            var tileTextures = new[]
                {
                    Content.Load<Texture2D>(@"Tiledrawer\weathertile"),
                    Content.Load<Texture2D>(@"Tiledrawer\assembly"),
                    Content.Load<Texture2D>(@"Tiledrawer\floutile"),
                    Content.Load<Texture2D>(@"Tiledrawer\floutile"),
                    Content.Load<Texture2D>(@"Tiledrawer\randomtile"),
                    Content.Load<Texture2D>(@"Tiledrawer\weathertile"),
                    Content.Load<Texture2D>(@"Tiledrawer\ananasmurskatile"),
                    Content.Load<Texture2D>(@"Tiledrawer\wideloadtile")
                };

            var mailTileTexture = Content.Load<Texture2D>(@"Tiledrawer\mailtile");
            var imageTileTexture = Content.Load<Texture2D>(@"Tiledrawer\emptytile");


            const float tileSize = 172;
            const float tileMargin = 10;
            for (var x = 0; x < 4; x++)
                for (var y = 0; y < 2; y++)
                {
                    // Columns step by 182: x = 2 gives 10 + 364 = 374. Rows are stacked from the
                    // bottom, 10 px above it, so a 172-pixel texture sits at Y 298 in row 0 and Y
                    // 116 in row 1.
                    var tilePositionX = tileMargin + (tileSize + tileMargin) * x;
                    var tilePositionY = -tileMargin + 480 - tileTextures[x * 2 + y].Height -
                                        (tileSize + tileMargin) * y;

                    // The back source rect equals the tile's screen rect, so the flipped face
                    // shows the part of NextScreen that lies beneath the tile.
                    var t = CreateTile(new Vector2(tilePositionX, tilePositionY), tileTextures[2 * x + y],
                                       Demo.NextScreen,
                                       tileSize, tileSize);
                    t.FlipTime = FlipTimes[2*x+y];
                }

            // Index 3 (column 1, upper row) becomes the counter tile and index 0 (column 0, lower
            // row) becomes the mosaic tile. Each keeps the replaced tile's position, back rect and
            // delay.
            var tile = _tiles[3];
            _tiles.RemoveAt(3);
            Tile mt = new MailTile(mailTileTexture, Demo.NextScreen, tile.BackSourceRect, tile.Position, _font);
            mt.FlipTime = tile.FlipTime;
            _tiles.Insert(3, mt);

            tile = _tiles[0];
            _tiles.RemoveAt(0);
            _imageTile = new ImageTile(imageTileTexture, Demo.NextScreen, tile.BackSourceRect, tile.Position, Content, Demo.GraphicsDevice, Demo.CurrentScreen);
            _imageTile.FlipTime = tile.FlipTime;
            _tiles.Insert(0, _imageTile);

            var countRandom = new Random(13452);
            // Runs after the swaps so the replacement tiles get a value too. The fixed seed keeps
            // each tile's glow choice repeatable.
            for (var i = 0; i < _tiles.Count; i++)
                _tiles[i].count = countRandom.Next();
        }

        private Tile CreateTile(Vector2 position, Texture2D texture, Texture2D backtexture, float height, float width)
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

        private int count = 0;
        public override void Update(GameTime gameTime)
        {
            count = 0;
            base.Update(gameTime);
            foreach (var t in _tiles)
            {
                t.Update(gameTime);
            }

            if (ElapsedTime >= TimeSpan.FromSeconds(16.2))
            {
                _borderHidetime += gameTime.ElapsedGameTime;
                if (_borderHidetime.TotalMilliseconds <= 600)
                {
                    foreach (var tile in _tiles)
                    {
                        // Over 600 ms every back rect grows from 172 by up to 11 to close the
                        // 10-pixel gaps. The values freeze at the last frame inside the window,
                        // which can fall just short of the end value.
                        tile.BackSourceRect.Width =
                            (int)Linear.EaseInOut((float)_borderHidetime.TotalMilliseconds, 172, 11, 600);
                        tile.BackSourceRect.Height =
                            (int)Linear.EaseInOut((float)_borderHidetime.TotalMilliseconds, 172, 11, 600);
                    }
                    _upperRectangle.Y =
                        (int)Quintic.EaseOut((float)_borderHidetime.TotalMilliseconds, 116, -116, 600);
                    _upperRectangle.Height = (int)Quintic.EaseOut((float)_borderHidetime.TotalMilliseconds, 0, 116, 600);
                }
            }
            if (ElapsedTime >= TimeSpan.FromSeconds(22))
            {
                Finished = true;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(RenderTarget);
            GraphicsDevice.Clear(Color.Black);
            // Points the mosaic tile at this target, because its Draw switches away and must
            // return here rather than to the screen it was built with.
            _imageTile.CurrentRenderTarget = RenderTarget;
            spriteBatch.Begin();
            foreach (var tile in _tiles)
            {
                tile.Draw(spriteBatch);
            }

            // Using the same rectangle as both source and destination keeps the strip aligned with
            // the next screen's pixels.
            spriteBatch.Draw((Texture2D)Demo.NextScreen, _upperRectangle, _upperRectangle, Color.White);
            spriteBatch.End();
        }
    }
}
