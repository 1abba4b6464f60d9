/*
 * Shows full-screen noise: an 80 by 48 texture is filled with random colors in Initialize and
 * replaced by a new random one on every Update, and Draw stretches it over an 800 by 480 area.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Demo.LastVertice
{
    public class TestSegment : DemoPart
    {
        SpriteBatch _spriteBatch;
        Texture2D _testTexture;

        Random _r;

        public override void LoadContent()
        {
        }

        public override void Begin(GameTime gameTime)
        {
           
        }

        public override void End(GameTime gameTime)
        {
           
        }

        public override void Initialize()
        {
            // The fixed seed gives the same noise sequence on every run.
            _r = new Random(123123);
            _spriteBatch = new SpriteBatch(this.GraphicsDevice);
            _testTexture = new Texture2D(this.GraphicsDevice, 80, 48);

            var colors = new Color[80 * 48];
            for (int index = 0; index < 80 * 48; index++)
            {
                // Next(255) returns 0 to 254, so no channel ever reaches 255.
                colors[index] = new Color(_r.Next(255), _r.Next(255), _r.Next(255));
            }

            this._testTexture.SetData(colors);
        }

        public override void Update(GameTime gameTime)
        {
            // A new texture is created here rather than refilling the one from Initialize; the
            // previous one is disposed.
            _testTexture.Dispose();
            _testTexture = new Texture2D(GraphicsDevice, 80, 48);
            var colors = new Color[80 * 48];
            for (int index = 0; index < 80 * 48; index++)
            {
                colors[index] = new Color(_r.Next(255), _r.Next(255), _r.Next(255));
            }

            this._testTexture.SetData(colors);
        }

        public override void Draw(GameTime gameTime)
        {
            _spriteBatch.Begin();
            // Stretching 80x48 to 800x480 turns each texel into a 10 by 10 block.
            _spriteBatch.Draw(_testTexture, new Rectangle(0, 0, 800, 480), Color.White);
            _spriteBatch.End();
        }
    }
}
