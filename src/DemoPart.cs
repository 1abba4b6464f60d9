/*
 * Base for a demo segment. InitDemoPart hands in the content manager, the graphics manager and the
 * owning Demo, and then the subclass's abstract hooks load, initialize, update and draw the part.
 * The graphics device is cached in a static field, so every part shares whichever device was read
 * first.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Demo
{
    public abstract class DemoPart
    {

        public Demo Demo { get; set; }
        private static GraphicsDevice _graphicsDevice;

        protected TimeSpan ElapsedTime;

        public abstract void LoadContent();
        public abstract void Begin(GameTime gameTime);
        public abstract void End(GameTime gameTime);

        public abstract void Initialize();
        public abstract void Draw(GameTime gameTime);

        public ContentManager Content { get; set; }
        public GraphicsDeviceManager Graphics { get; set; }

        public bool AlwaysDrawOnTop { get; set; }


        public void InitDemoPart(ContentManager content, GraphicsDeviceManager graphics, Demo demo)
        {
            Content = content;
            Graphics = graphics;
            Demo = demo;
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                // This reads Graphics on first use, so InitDemoPart must run before it; otherwise
                // Graphics is still null and this line throws.
                if (_graphicsDevice == null)
                {
                    _graphicsDevice = Graphics.GraphicsDevice;
                }
                return _graphicsDevice;
            }
        } public bool Finished { get; set; }
        public RenderTarget2D RenderTarget { get; set; }

        public virtual void Update(GameTime gameTime)
        {
            // A subclass that overrides Update must call this base method, or ElapsedTime stops
            // advancing.
            ElapsedTime += gameTime.ElapsedGameTime;
        }
    }
}
