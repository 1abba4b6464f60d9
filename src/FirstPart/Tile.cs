/*
 * A card that flips from a front texture to a region of a back texture. After FlipTime it shrinks
 * horizontally to zero, swaps faces, then grows back to full width. Update drives the flip from
 * accumulated game time, and Draw renders the current face scaled by FlippingScale. While
 * Demo.musicUp is set, Draw adds an additive glow pass on some tiles. Because Draw may end and
 * restart the caller's sprite batch, callers must draw tiles between their own Begin and End.
 */
using Common.Easing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Demo.FirstPart
{
    public class Tile
    {
        public Vector2 Position
        {
            get;
            set;
        }

        public bool Flipped;

        public bool Flipping;

        protected TimeSpan _elapsedTime;

        protected float FlippingScale;

        private TimeSpan _flippingTime;

        private Texture2D _frontTexture;

        private Texture2D _backTexture;

        protected Texture2D _visibleTexture;

        public Rectangle BackSourceRect;

        protected bool _useSourcerect;

        protected bool FirstFlipDone;

        public TimeSpan FlipTime
        {
            get;
            set;
        }

        public int count = 0;
        /// <summary>
        /// Every tile seeds this with the same value, so their random sequences match. The per-tile
        /// count added in Draw is what sets the tiles apart.
        /// </summary>
        Random rnd = new Random(134);
        bool picked = false;
        int pick = 0;
        public Tile(Texture2D planeTileTexture, Texture2D backTexture, Rectangle backTextureSourceRect, Vector2 position)
        {
            _frontTexture = planeTileTexture;
            Position = position;
            _backTexture = backTexture;
            BackSourceRect = backTextureSourceRect;
            FlippingScale = 1f;
            _visibleTexture = _frontTexture;
        }

        public virtual void Update(GameTime gameTime)
        {
            // If FlipTime is left at zero, the flip starts on the very first update.
            _elapsedTime += gameTime.ElapsedGameTime;

            if (_elapsedTime >= FlipTime && !Flipped)
            {
                Flipping = true;
            }

            if (Flipping && !FirstFlipDone)
            {

                _flippingTime += gameTime.ElapsedGameTime;
                // In the first half, the scale eases from 1 toward 0 over 400 ms of flip time,
                // with a change of -1. It can end just below 0 on the frame that crosses.
                FlippingScale = Quartic.EaseIn((float)_flippingTime.TotalMilliseconds, 1, -1, 400);
            }
            else
                if (Flipping && FirstFlipDone)
                {
                    _flippingTime += gameTime.ElapsedGameTime;
                    FlippingScale = Quartic.EaseOut((float)_flippingTime.TotalMilliseconds, 0, 1, 400);
                }

            // Swapping faces and resetting the flip clock here makes the second half start from
            // scale 0 with the back texture and its source rect.
            if (FlippingScale <= 0f && !FirstFlipDone)
            {
                _visibleTexture = _backTexture;
                _useSourcerect = true;
                _flippingTime = TimeSpan.Zero;
                FirstFlipDone = true;
            }
            // Once the back face is at full width the tile is done. With Flipped set and Flipping
            // cleared, neither easing branch runs again, so the scale stops changing.
            if (FirstFlipDone && Flipping && FlippingScale >= 1)
            {
                Flipped = true;
                Flipping = false;
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // Makes one pick on each rising edge of Demo.musicUp. The flag is cleared while
            // musicUp is down, so the next rise picks again.
            if (!picked && Demo.musicUp)
            {
                picked = true;
                // The sum can wrap negative under unchecked arithmetic. pick % 2 is then 0 or -1,
                // so only even sums still glow.
                pick = rnd.Next()+count;
            }
            else if(!Demo.musicUp)
                picked = false;

            if (_useSourcerect)
            {
                var sourceRect = BackSourceRect;
                var origin = new Vector2(sourceRect.Width / 2, 0);
                // The destination width follows FlippingScale, while the height stays at the
                // source rect's height.
                var destRectangle = new Rectangle((int)(Position.X + origin.X), (int)Position.Y, (int)(sourceRect.Width * FlippingScale), sourceRect.Height);
                spriteBatch.Draw(_visibleTexture, destRectangle, sourceRect, Color.White, 0f, origin, SpriteEffects.None, 0f);
                if (Demo.musicUp)
                {
                    if (pick % 2 == 0)
                    {
                        // Additive blending needs a new batch. It is restarted afterwards with the
                        // blend state that the caller's batch leaves on the device at End, so the
                        // caller's Begin/End pairing and blending still hold.
                        spriteBatch.End();
                        var blendState = spriteBatch.GraphicsDevice.BlendState;
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                        spriteBatch.Draw(_visibleTexture, destRectangle, sourceRect, Color.FromNonPremultiplied(255, 255, 255, 180), 0f, origin, SpriteEffects.None, 0f);
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Deferred, blendState);
                    }
                }
            }
            else
            {
                var origin = new Vector2(_visibleTexture.Width / 2, 0);
                spriteBatch.Draw(_visibleTexture, Vector2.Add(Position, origin), null, Color.White, 0f, origin, new Vector2(FlippingScale, 1f), SpriteEffects.None, 0f);
                if (Demo.musicUp)
                {
                    if (pick % 2 == 0)
                    {
                        // This is the same additive pass as in the back-face branch, but drawn in
                        // full white instead of alpha 180.
                        spriteBatch.End();
                        var blendState = spriteBatch.GraphicsDevice.BlendState;
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                        spriteBatch.Draw(_visibleTexture, Vector2.Add(Position, origin), null, Color.White, 0f, origin, new Vector2(FlippingScale, 1f), SpriteEffects.None, 0f);
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Deferred, blendState);
                    }
                }
            }
        }
    }
}
