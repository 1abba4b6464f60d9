/*
 * Pans and rotates a map texture through a fixed list of waypoints while green arcs grow and
 * branch behind it, then fades to black and sets Finished. Update works out the map offset, pivot,
 * rotation and fade level from game time. Draw renders the arcs as lines into bgRT and the map
 * into rt, then composites both onto the back buffer. While Demo.musicUp is set, Draw also adds
 * flickering green copies, and it finishes with a black overlay for the fade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo.LastVertice;

using Microsoft.Xna.Framework.Input.Touch;

namespace Demo.Metro
{
    public class MetroPart : DemoPart
    {
        Matrix world;
        Matrix projection;

        Camera _camera;

        int cw;
        int ch;
        float ratio;

        short[] polygonIndexes;
        short[] edges;

        BasicEffect _effect;
        VertexDeclaration vertexDeclaration;
        GraphicsDeviceManager graphics;

        SpriteBatch spriteBatch;
        RenderTarget2D rt;
        Texture2D mapTexture;

        /// <summary>
        /// locations, times and rotations are parallel arrays indexed by targetIndex. Entry i gives
        /// a waypoint, the milliseconds taken to reach it from entry i-1, and the map rotation in
        /// radians there. Update negates each location before using it as the map offset.
        /// </summary>
        Vector2[] locations = new Vector2[] 
        {
            new Vector2(-300f,164f),
            new Vector2(734f,164f),
            new Vector2(950f,721f),
            new Vector2(880f,741f),

            new Vector2(400f,741f),
            new Vector2(-210f,372f),
            new Vector2(-210f,-140f),
            new Vector2(-210f,-340f)

        };

        int[] times = new int[]
        {
            500,
            5000,
            4000,
            1000,
            3500,
            2000,
            3500,
            1000
        };

        float[] rotations = new float[]
        {

            0.0f,
            0.0f,
            -1.3659099f,
            -1.57079632f,
            -1.57079632f,
            0.0f,
            0.0f,
            0.0f
        };

        Vector2 mapLocation = Vector2.Zero;
        float mapRotation;
        Vector2 mapOrigin = Vector2.Zero;
        /// <summary>
        /// -1 marks that no segment start time has been taken yet; the first Update stores the
        /// current game time here.
        /// </summary>
        int previousTime = -1;
        int targetIndex = 0;
        float addRot;

        Random rnd = new Random(6645524);

        RenderTarget2D bgRT;

        /// <summary>
        /// lineSpawns and lineLength are parallel: each arc center has the angle its arc has swept
        /// so far.
        /// </summary>
        List<Vector2> lineSpawns = new List<Vector2>();
        List<Vector2> lineDirs = new List<Vector2>();
        List<float> lineLength = new List<float>();

        /// <summary>
        /// Line-list vertices, always added in pairs, so each consecutive pair forms one segment.
        /// </summary>
        List<VertexPositionColor> vertices = new List<VertexPositionColor>();

        double _deg = 0f;
        double _degCam = 0f;

        Texture2D lineTex;

        Texture2D previous;
        Texture2D blackTex;
        List<float> velocities = new List<float>();
        uint[] previousData;

        /// <summary>
        /// Fade level from 0 to 255; Draw covers the screen with black at alpha 255 minus this
        /// value.
        /// </summary>
        int fadeInCount = 0;

        int count = 0;

        Color _color = Color.FromNonPremultiplied(0,0,0,140);

        int divider = 4000;

        Vector3 spawn = new Vector3(0, 0, 0);

        public override void End(GameTime gameTime)
        {
        }

        public override void Initialize()
        {

        }

        public override void LoadContent()
        {
            // A 1x1 black texture, stretched over the viewport in Draw for the fade overlay.
            blackTex = new Texture2D(GraphicsDevice, 1, 1);
            blackTex.SetData(new[] { Color.Black });

            float aspectRatio;
            float fieldOfView;
            float nearClipPlane;
            float farClipPlane;

            nearClipPlane = 1;
            farClipPlane = 2000;
            fieldOfView = MathHelper.ToRadians(30);
            aspectRatio = GraphicsDevice.Viewport.AspectRatio;

            _camera = new Camera(GraphicsDevice.Viewport);
            world = Matrix.Identity;
            projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearClipPlane, farClipPlane);


            cw = 800;
            ch = 480;
            ratio = cw / ch;


            // The camera is given no curves, so its Update builds the view from this fixed
            // position 105 units back, looking at the origin.
            _camera.Position = new Vector3(0, 0, -105);
            _camera.LookAt = new Vector3(0, 0, 0);

            _effect = new BasicEffect(GraphicsDevice);
            spriteBatch = new SpriteBatch(GraphicsDevice);

            rt = new RenderTarget2D(GraphicsDevice, cw, ch);
            mapLocation = locations[0];

            lineTex = Content.Load<Texture2D>("lineTex");

            mapTexture = Content.Load<Texture2D>("metromap");

            // The arc layer is a third of the map's size; Draw scales it up when compositing.
            bgRT = new RenderTarget2D(GraphicsDevice, mapTexture.Width / 3, mapTexture.Height / 3);

            previousData = new uint[bgRT.Width * bgRT.Height];

            _effect.Projection = Matrix.CreateOrthographic(cw, ch, -50, 10);

            previous = new Texture2D(GraphicsDevice, bgRT.Width, bgRT.Height);
            _effect.VertexColorEnabled = true;
        }
        TimeSpan offset;
        bool fadingOut = false;

        public override void Begin(GameTime gameTime)
        {
        }

        bool first = true;

        public override void Update(GameTime gameTime)
        {
            count++;

            if (previousTime < 0) previousTime = (int)gameTime.TotalGameTime.TotalMilliseconds;

            // Fade-in rises by 3 per update, so full brightness comes after 85 updates.
            fadeInCount += 3;
            if (fadeInCount > 255) fadeInCount = 255;

            // Reached during fade-out: the value written by the fade-out formula below, plus 3,
            // must still be below zero.
            if (fadeInCount < 0 && fadingOut)
            {
                Finished = true;
            }

            // Every fifth update adds an arc center with x in -50 to 49 and y in -25 to 24.
            if (count % 5 == 0)
            {
                lineSpawns.Add(new Vector2(rnd.Next() % 100 - 50,rnd.Next() % 50 - 25));
                lineLength.Add(0.0f);
            }

            // When the current segment's duration has passed, move to the next waypoint and
            // restart the segment clock.
            if (gameTime.TotalGameTime.TotalMilliseconds - previousTime > times[targetIndex])
            {
                addRot += 0.1f;
                targetIndex++;
                previousTime = (int)gameTime.TotalGameTime.TotalMilliseconds;
            }

            if (targetIndex >= locations.Length) targetIndex = locations.Length - 1;

            divider = times[targetIndex];

            Vector2 previousLoc = -1f * locations[Math.Max(0,targetIndex-1)];
            Vector2 targetLoc = -1f * locations[targetIndex];

            // Fraction of the current segment elapsed. For example, at targetIndex 1 and 2500 ms
            // into its 5000 ms, alpha is 0.5 and X becomes 300 - (300 + 734) * 0.5 = -217. The
            // pivot then becomes (217, 164) + (400, 240) = (617, 404).
            float alpha = (float)(gameTime.TotalGameTime.TotalMilliseconds - previousTime) / divider;

            float previousRot = rotations[Math.Max(0, targetIndex - 1)];
            float targetRot = rotations[targetIndex];

            if (alpha != 0)
            {
                mapLocation.X = previousLoc.X - (previousLoc.X - targetLoc.X) * alpha;
                mapLocation.Y = previousLoc.Y - (previousLoc.Y - targetLoc.Y) * alpha;

                // The pivot is the waypoint shifted by half the 800x480 screen. Draw places this
                // texture point at rt's origin and rotates around it.
                mapOrigin = -mapLocation + new Vector2(400, 240);

                mapRotation = previousRot + (targetRot - previousRot) * alpha;
            }
            else
            {
                mapLocation.X = previousLoc.X;
                mapLocation.Y = previousLoc.Y;

                mapOrigin = -mapLocation + new Vector2(400, 240);
                mapRotation = previousRot;
            }

            _camera.Update(gameTime);

            // On the last waypoint, fade-out starts once and records its start time. fadeInCount
            // then falls from 255 at 255 per second, reaching 0 after one second.
            if (targetIndex == times.Length - 1)
            {
                if (!fadingOut)
                {
                    fadingOut = true;
                    offset = gameTime.TotalGameTime;
                }

                fadeInCount = (int)(255 - (gameTime.TotalGameTime - offset).TotalMilliseconds / 1000.0f * 255);
            }

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(bgRT);

            GraphicsDevice.Clear(Color.FromNonPremultiplied(0, 0, 0, 0));




            // The loop bound reads Count on every pass, so centers added inside the loop are also
            // processed in the same frame.
            for (int i = 0; i < lineSpawns.Count; i++)
            {
                Vector2 line = lineSpawns[i];

                float len = lineLength[i];

                // Each arc has a radius of i % 20 + 5 (5 to 24) and sweeps 0.5 radian per frame in
                // 0.1-radian segments until it passes a full circle.
                if (len < Math.PI * 2)
                {
                    VertexPositionColor? added = null;
                    for (float ang = len; ang < len + 0.5f; ang += 0.1f)
                    {
                        added = new VertexPositionColor(new Vector3
                            (
                                line.X + (float)Math.Sin(ang) * (i % 20 + 5),
                                line.Y + (float)Math.Cos(ang) * (i % 20 + 5),
                                0
                            ),
                            Color.Green);

                        vertices.Add((VertexPositionColor)added);

                        added = new VertexPositionColor(new Vector3
                            (
                                line.X + (float)Math.Sin(ang + 0.1) * (i % 20 + 5),
                                line.Y + (float)Math.Cos(ang + 0.1) * (i % 20 + 5),
                                0
                            ),
                            Color.Green);

                        vertices.Add((VertexPositionColor)added);
                    }
                    // There is a 1 in 40 chance per frame that a new arc center is spawned at the
                    // last endpoint drawn, which makes the arcs branch.
                    if (rnd.Next() % 40 == 0 && added != null)
                    {
                        lineSpawns.Add(new Vector2(added.Value.Position.X,added.Value.Position.Y));
                        lineLength.Add(0.0f);
                    }
                }

                // The angle still advances after a full circle, so finished arcs add no more
                // vertices.
                lineLength[i] = len + 0.5f;
            }

            // Oldest vertices are dropped to keep at most 65000. Because the count is even and
            // 65000 is even, whole pairs are removed and segments stay aligned.
            while (vertices.Count > 65000)
            {
                vertices.RemoveAt(0);
            }

            _effect.Parameters["WorldViewProj"].SetValue(world * _camera.ViewMatrix * projection); foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                if (vertices.Count > 10)
                {
                    pass.Apply();
                    // The vertex count is halved because each line-list primitive uses two
                    // vertices.
                    _effect.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices.ToArray(), 0, vertices.Count / 2);
               }
            }

            GraphicsDevice.SetRenderTarget(rt);
            GraphicsDevice.Clear(Color.FromNonPremultiplied(0, 0, 0, 0));

            spriteBatch.Begin();
            // Scale pulses between 1.4 and 1.6 as count advances through the cosine.
            spriteBatch.Draw(mapTexture, Vector2.Zero, null, Color.White, mapRotation,mapOrigin, 1.5f + (float)Math.Cos(count/50f) * 0.1f, SpriteEffects.None, 0);
            spriteBatch.End();

            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.FromNonPremultiplied(0, 0, 0, 0));

                spriteBatch.Begin();
                // The arc layer is drawn at 4x scale with the pivot divided by 4 and the same
                // rotation, so it turns with the map, at partial alpha.
                spriteBatch.Draw(bgRT, Vector2.Zero, null, Color.FromNonPremultiplied(255, 255, 255, 150), mapRotation, mapOrigin/4,4, SpriteEffects.None, 0);
            spriteBatch.Draw(rt, rt.Bounds, Color.White);
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
                    // The loop bound rolls a new random number on each pass, so the number of
                    // ghost copies varies from frame to frame. Each copy is offset 25 pixels left
                    // or right and tinted a different green for each side.
                    for (int i = 0; i < rnd.Next() % 10; i++)
                    {
                        if (Demo.musicUp)
                        {
                            Vector2 newVal = new Vector2((rnd.Next() % 2 == 0 ? -1 : 1) * 25, 0);

                            spriteBatch.Draw(rt, newVal, Color.FromNonPremultiplied(0, newVal.X > 0.0f ? 255 : 120, 0, 170));
                        }
                    }
                spriteBatch.End();

            spriteBatch.Begin();

            // The black overlay is skipped at full brightness; otherwise its alpha is the
            // complement of the fade level.
            if (fadeInCount < 255) spriteBatch.Draw(blackTex, GraphicsDevice.Viewport.Bounds, new Color(0,0,0,255 - fadeInCount));
         
            spriteBatch.End();
        }
    }
}
