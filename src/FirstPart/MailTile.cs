/*
 * A tile that shows a running counter, drawn rotated a quarter turn and squeezed along with the
 * tile while its front face is up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Demo.FirstPart
{
    public class MailTile : Tile
    {
        private int _mailCount;
        private SpriteFont _font;

        public MailTile(Texture2D planeTileTexture, Texture2D backTexture, Rectangle backTextureSourceRect, Vector2 position, SpriteFont font)
            : base(planeTileTexture, backTexture, backTextureSourceRect, position)
        {
            _font = font;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Counts once per 0.3 s of the tile's own elapsed time, truncated: 1 s gives 3.
            _mailCount = (int)(_elapsedTime.TotalSeconds / 0.3f);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            // Skips the number once the scale has eased below zero.
            if (!FirstFlipDone && FlippingScale >= 0f)
            {
                spriteBatch.DrawString(_font, _mailCount.ToString(), Position + new Vector2(125, 65), Color.White, -MathHelper.PiOver2, new Vector2(0, _visibleTexture.Height / 2), FlippingScale, SpriteEffects.None, 0f);
            }
        }
    }
}
