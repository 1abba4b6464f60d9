/*
 * Animates one tile that, once its FlipTime has passed, flips horizontally. Its width eases from
 * full to zero, the texture swaps to the back texture, then the width eases back to full and
 * Flipped is set. Update drives the FlippingScale and texture state that Draw reads. While
 * Demo.musicUp is set, Draw may add an additive bright copy on top, chosen for each tile by the
 * parity of a random pick.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Demo.LastTiles
{
    public class Tile
    {
        #region Fields
        /// <summary>
        /// Total time accumulated over all Update calls; once it reaches FlipTime the flip starts,
        /// and it keeps counting afterward.
        /// </summary>
        protected TimeSpan _elapsedTime;

        public bool Flipped;

        public bool Flipping;

        protected float FlippingScale;

        TimeSpan _flippingTime;

        Texture2D _frontTexture;

        Texture2D _backTexture;

        protected Texture2D _visibleTexture;

        public Rectangle BackSourceRect;

        protected bool _useSourcerect;

        protected bool FirstFlipDone = false;
        #endregion

        #region Properties
        public Vector2 Position { get; set; }

        public TimeSpan FlipTime { get; set; }

        public int count = 0;

        /// <summary>
        /// Every tile seeds its own Random with the same value, so the first roll is identical
        /// across tiles and only count makes their parity differ.
        /// </summary>
        Random rnd = new Random(134);

        bool picked = false;
        int pick = 0;
        #endregion

        #region Methods
        public Tile(Texture2D planeTileTexture, Texture2D backTexture, Rectangle backTextureSourceRect, Vector2 position)
        {
            this._frontTexture = planeTileTexture;
            this.Position = position;
            this._backTexture = backTexture;
            this.BackSourceRect = backTextureSourceRect;
            this.FlippingScale = 1f;
            this._visibleTexture = this._frontTexture;
            this._useSourcerect = true;
        }

        public virtual void Update(GameTime gameTime)
        {
            this._elapsedTime += gameTime.ElapsedGameTime;

            if (this._elapsedTime >= this.FlipTime && !this.Flipped)
            {
                this.Flipping = true;
            }

            if (this.Flipping && !FirstFlipDone)
            {

                // Quartic::easeIn(float time, float begin, float change, float duration);
                this._flippingTime += gameTime.ElapsedGameTime;
                // First half: the quartic ease-in with begin 1 and change -1 moves the width scale
                // from full toward zero over a 400 ms duration, measured by _flippingTime.
                this.FlippingScale = (float)Common.Easing.Quartic.EaseIn((float)this._flippingTime.TotalMilliseconds, 1f, -1f, 400f);
            }
            else if (this.Flipping && FirstFlipDone)
            {
                this._flippingTime += gameTime.ElapsedGameTime;
                this.FlippingScale = (float)Common.Easing.Quartic.EaseOut((float)this._flippingTime.TotalMilliseconds, 0f, 1f, 400f);
            }

            // At zero width the texture is swapped and _flippingTime is reset, so the ease-out
            // half starts again from 0 ms; from here on Draw uses the whole back texture without a
            // source rectangle.
            if (this.FlippingScale <= 0.0f && !FirstFlipDone)
            {
                this._visibleTexture = this._backTexture;
                this._useSourcerect = false;
                this._flippingTime = TimeSpan.Zero;
                FirstFlipDone = true;
            }

            // The flip ends once the ease-out scale reaches 1; clearing Flipping stops further
            // scale changes, so the tile stays at full width.
            if (FirstFlipDone && Flipping && FlippingScale >= 1.0f)
            {
                Flipped = true;
                Flipping = false;
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            // A pick is rolled once per rise of Demo.musicUp and cleared when it drops, so the
            // overlay choice stays fixed for each rise and is rolled again on the next one.
            if (!picked && Demo.musicUp)
            {
                picked = true;
                pick = rnd.Next() + count;
            }
            else if (!Demo.musicUp) picked = false;

            if (this._useSourcerect)
            {
                Rectangle src = this.BackSourceRect;

                Vector2 origin = new Vector2(src.Width / 2, 0);

                // The rectangle is shifted right by half the source width, and the origin pulls it
                // back by the scaled half width, so the center stays fixed. With source width 80,
                // Position.X 100 and scale 0.5, the 40-pixel-wide image spans 120 to 160, centered
                // at 140.
                Rectangle rec = new Rectangle((int)(this.Position.X + origin.X), (int)this.Position.Y, (int)(src.Width * this.FlippingScale), src.Height);
                spriteBatch.Draw(_visibleTexture, rec, src, Color.White, 0.0f, origin, SpriteEffects.None, 0f);
                if (Demo.musicUp && pick % 2 == 0)
                {
                    // The caller's batch must already be open. It is ended, an additive batch
                    // draws the glow copy, and a default Begin reopens it, so settings the caller
                    // passed to its own Begin are not restored.
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                    spriteBatch.Draw(_visibleTexture, rec, src, Color.FromNonPremultiplied(255, 255, 255, 180), 0.0f, origin, SpriteEffects.None, 0f);
                    spriteBatch.End();
                    spriteBatch.Begin();
                }
            }
            else
            {
                // The same centered horizontal squash as above, done here with a vector scale on
                // the whole texture and the origin at half its width.
                Vector2 origin = new Vector2(this._visibleTexture.Width / 2, 0);

                    spriteBatch.Draw(this._visibleTexture, Vector2.Add(Position, origin), null, Color.White, 0f, origin, new Vector2(this.FlippingScale, 1f), SpriteEffects.None, 0);
                    if (Demo.musicUp && pick % 2 == 0)
                    {
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                        spriteBatch.Draw(this._visibleTexture, Vector2.Add(Position, origin), null, Color.White, 0f, origin, new Vector2(this.FlippingScale, 1f), SpriteEffects.None, 0);
                        spriteBatch.End();
                        spriteBatch.Begin();
                    }
                }
        }
        #endregion
    }
}
