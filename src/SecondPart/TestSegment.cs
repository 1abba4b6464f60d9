/*
 * Fills the screen with coarse random colour noise. An 80x48 texture of random pixels is rebuilt
 * on every update and stretched to 800x480, so each texel covers a 10x10 block.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Demo.SecondPart
{
    public class TestSegment : DemoPart
    {
        SpriteBatch _spriteBatch;
        Texture2D _testTexture;

        Random _r;

        public TestSegment()
        {
        }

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
            // The fixed seed makes the noise sequence repeat on every run. Next(255) gives channel
            // values from 0 to 254.
            _r = new Random(123123);
            // Initialize must run before Update, which disposes the texture created here.
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _testTexture = new Texture2D(GraphicsDevice, 80, 48);

            var col = new Color[80 * 48];
            for (int i = 0; i < 80 * 48; i++)
                col[i] = new Color(_r.Next(255), _r.Next(255), _r.Next(255));
            _testTexture.SetData(col);
        }

        public override void Update(GameTime gameTime)
        {
            // A fresh texture of new noise is built every frame, and the last one disposed.
            // ElapsedTime is not advanced here.
            _testTexture.Dispose();
            _testTexture = new Texture2D(GraphicsDevice, 80, 48);

            var col = new Color[80 * 48];
            for (int i = 0; i < 80 * 48; i++)
                col[i] = new Color(_r.Next(255), _r.Next(255), _r.Next(255));

            _testTexture.SetData(col);
        }

        public override void Draw(GameTime gameTime)
        {
            // No render target is set here, so this draws to whichever target is already bound.
            _spriteBatch.Begin();
            _spriteBatch.Draw(_testTexture, new Rectangle(0, 0, 800, 480), Color.White);
            _spriteBatch.End();
        }
    }
}
