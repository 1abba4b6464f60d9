/*
 * A tile whose face is a 3x3 mosaic of small tiles, each flipping on its own schedule. The mosaic
 * is rendered into a private target and then drawn squeezed horizontally by the parent tile's flip
 * scale. The small tiles are updated and drawn only until this tile's own first half-flip ends;
 * after that only the base back face shows. Draw interrupts the caller's sprite batch to switch
 * render targets, then reopens it with a default Begin on CurrentRenderTarget.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Demo.FirstPart
{
    public class ImageTile : Tile
    {
        private List<Tile> _tiles;

        private Random _r = new Random(545);
        private RenderTarget2D rendertarget;
        private GraphicsDevice _gdevice;
        private const int ImageTiles = 9;

        /// <summary>
        /// Holds one flip delay per small tile, indexed in grid order. It must have at least
        /// ImageTiles entries.
        /// </summary>
        private TimeSpan[] Fliptimes =
        {
            TimeSpan.FromMilliseconds(150),
            TimeSpan.FromMilliseconds(2000),
            TimeSpan.FromMilliseconds(170),
            TimeSpan.FromMilliseconds(190),
            TimeSpan.FromMilliseconds(1200),
            TimeSpan.FromMilliseconds(850),
            TimeSpan.FromMilliseconds(1259),
            TimeSpan.FromMilliseconds(8600),
            TimeSpan.FromMilliseconds(6700)
        };
        public RenderTarget2D CurrentRenderTarget;

        public ImageTile(Texture2D planeTileTexture, Texture2D backTexture, Rectangle backTextureSourceRect,
                         Vector2 position, ContentManager content, GraphicsDevice gdevice, RenderTarget2D activeTarget)
            : base(planeTileTexture, backTexture, backTextureSourceRect, position)
        {
            _gdevice = gdevice;
            CurrentRenderTarget = activeTarget;
            _tiles = new List<Tile>();
            var frontTexture = content.Load<Texture2D>(@"Tiledrawer\smalltile_f");
            for (int i = 0; i < ImageTiles; i++)
            {
                var backtex = content.Load<Texture2D>(@"Tiledrawer\smalltile" + i);
                // Tile i sits at column i % 3 and row i / 3, so i = 5 lands at (2 * width,
                // height). The back source rect is a square whose side is the texture's height.
                var tile = new Tile(frontTexture, backtex, new Rectangle(0, 0, backtex.Height, backtex.Height), new Vector2((i % 3) * backtex.Width, (i / 3) * backtex.Height));
                tile.FlipTime = Fliptimes[i];

                _tiles.Add(tile);
            }
            // Sized to the front texture so the mosaic lines up with the tile face it covers.
            rendertarget = new RenderTarget2D(gdevice, planeTileTexture.Width, planeTileTexture.Height);

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (!FirstFlipDone)
            {
                foreach (var tile in _tiles)
                {
                    tile.Update(gameTime);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            if (!FirstFlipDone)
            {
                spriteBatch.End();
                
                _gdevice.SetRenderTarget(rendertarget);
                _gdevice.Clear(Color.Black);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                foreach (var tile in _tiles)
                {
                    tile.Draw(spriteBatch);
                }
                spriteBatch.End();
                
                // Switches back to the caller's target, which TileDrawer repoints each frame, and
                // reopens the batch so the caller's later draws and End still pair up.
                _gdevice.SetRenderTarget(CurrentRenderTarget);
                _gdevice.Clear(Color.Black);
                spriteBatch.Begin();

                // Scaling about the top-centre makes the mosaic narrow toward its middle, the same
                // way base.Draw scales the front face.
                var origin = new Vector2(_visibleTexture.Width / 2, 0);
                spriteBatch.Draw(rendertarget, Position + origin, null, Color.White, 0f, origin, new Vector2(FlippingScale, 1f), SpriteEffects.None, 0f);
            }
        }

    }
}
