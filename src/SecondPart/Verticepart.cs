/*
 * Turns a model's edge list into a field of drifting, colour-cycling line particles that later fly
 * into place as the model's wireframe and then move away. LoadContent reads vertex pairs from the
 * model's Tag and builds parallel lists indexed the same way: particle state in pVertices, target
 * ends in tVertices, morph progress in transationRate, and three velocity slots per vertex. Each
 * Update moves the particles around a wandering attractor, blends pairs toward their targets as a
 * morph wave passes, and fills vertices and correctlyPositionedVertices. Draw renders both arrays
 * as line lists into a scratch target, then composites it with jittered copies into the part's
 * RenderTarget.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Demo.LastVertice;

namespace Demo.SecondPart
{
    public class Verticepart : DemoPart
    {
        SpriteBatch spriteBatch;

        Model tank;
        Matrix world;
        Matrix projection;
        Matrix tankworld;

        Camera _camera;
        int cw;
        int ch;
        float ratio;

        short[] polygonIndexes;
        short[] edges;
        VertexPositionColor[] vertices;
        VertexPositionColor[] correctlyPositionedVertices;
        List<short> indexes;

        BasicEffect _effect;
        Texture2D tex;

        #region Helper 
        Dictionary<string, object> tagData;
        VertexDeclaration vertexDeclaration;
        int _verticeOffset;
        #endregion

        RenderTarget2D renderTarget;

        /// <summary>
        /// Target segment ends in model space; each source pair is stored twice so this list stays
        /// index-aligned with pVertices.
        /// </summary>
        List<VertexPositionColor> tVertices = new List<VertexPositionColor>();
        /// <summary>
        /// Particle segments kept at 500 times the normalized space Update works in; index i is the
        /// trailing end and i+1 the moving head.
        /// </summary>
        List<VertexPositionColor> pVertices = new List<VertexPositionColor>();
        /// <summary>
        /// Three floats per vertex: x speed, y speed, and a per-update damping factor in [0.93,
        /// 0.95).
        /// </summary>
        List<float> velocities = new List<float>();
        /// <summary>
        /// Morph progress per vertex, from 0 (free particle) to 1 (at its target), stepped by 0.05
        /// per update.
        /// </summary>
        List<float> transationRate = new List<float>();
        Random rnd = new Random(123);
        double _deg = 0;
        double _degCam = 0;
       
        Vector3 spawn = new Vector3(0, 0, 0);
        /// <summary>
        /// Alpha 120 is carried through every recolouring in Update.
        /// </summary>
        Color _color = Color.FromNonPremultiplied(0, 0, 0, 120);
        /// <summary>
        /// Front of the morph wave: pair index i is stepped only while count and i/50 meet the
        /// comparison in Update.
        /// </summary>
        int count = 0;
        Vector3 _tankPosition;

        float _escape;

        public Verticepart() :
            base()
        {
        }

        public override void End(GameTime gameTime)
        {
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Seconds of part time after which the wave moves forward instead of back.
        /// </summary>
        double MorphingStartTime = 6 + 20;

        public override void LoadContent()
        {
            // Scratch target for the line pass; the inherited RenderTarget receives the composited
            // result.
            renderTarget = new RenderTarget2D(GraphicsDevice, 800, 480);
            RenderTarget = new RenderTarget2D(GraphicsDevice, 800, 480);
            
            float near = 1.0f;
            float far = 20000;
            float fieldOfView = MathHelper.ToRadians(30.0f);
            float aspectRatio = GraphicsDevice.Viewport.AspectRatio;

            spriteBatch = new SpriteBatch(GraphicsDevice);

            tank = Content.Load<Model>("abraham");
            _camera = new Camera(GraphicsDevice.Viewport);

            tankworld = Matrix.CreateRotationY(1);
            world = Matrix.Identity;
            projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far);

            cw = 800;
            ch = 480;
            // 800/480 ≈ 1.667, used to widen x ranges to the screen's shape.
            ratio = (float)cw / (float)ch;

            _camera.Position = new Vector3(0, 350, 1000);
            _camera.LookAt = new Vector3(0, 100, 0);
            _tankPosition = new Vector3(0, 0, 0);
            
            _effect = new BasicEffect(GraphicsDevice);
            _effect.TextureEnabled = false;
            _effect.VertexColorEnabled = true;

            tex = Content.Load<Texture2D>("tank_ao");           
            
            // Needs a Tag dictionary holding "Vertices" and "Polygons"; if the Tag or the
            // "Vertices" entry has another type, the as-casts give null and the loop below throws.
            tagData = tank.Tag as Dictionary<String, Object>;

            List<Vector3> vl = tagData["Vertices"] as List<Vector3>;
            indexes = tagData["Polygons"] as List<short>;
            
            // Walks pairs and drops a trailing odd vertex: 7 vertices give 3 pairs, so each list
            // gets 12 entries.
            for (int i = 0; i < vl.Count - 1; i += 2)
            {

                tVertices.Add(new VertexPositionColor(vl[i], Color.White));
                tVertices.Add(new VertexPositionColor(vl[i + 1], Color.White));
                tVertices.Add(new VertexPositionColor(vl[i], Color.White));
                tVertices.Add(new VertexPositionColor(vl[i + 1], Color.White));

                var v = new VertexPositionColor(new Vector3(0, 0, -0), Color.White);
                pVertices.Add(v);
                pVertices.Add(v);
                pVertices.Add(v);
                pVertices.Add(v);

                // x and y speeds fall in (-0.05, 0.05); every third value is the damping factor.
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 1 * 0.02 + 0.93)));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 1 * 0.02 + 0.93)));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 1 * 0.02 + 0.93)));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)((rnd.NextDouble() * 1 * 0.02 + 0.93)));
                transationRate.Add(0);
                transationRate.Add(0);
                transationRate.Add(0);
                transationRate.Add(0);
            }

            // Sized to twice pVertices.Count, but Update writes only the first pVertices.Count
            // entries; the rest keep default transparent black and add nothing under additive
            // blending.
            vertices = new VertexPositionColor[pVertices.Count + tVertices.Count];
            correctlyPositionedVertices = new VertexPositionColor[pVertices.Count + tVertices.Count];
        }

        public override void Begin(GameTime gameTime)
        {

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            #region Extracerdinary movement maths 

            _deg += 0.04;
            // Three sines at different rates give each channel its own cycle; alpha is copied
            // forward unchanged.
            _color = Color.FromNonPremultiplied((int)(Math.Sin(_deg) * 127 + 125), (int)(Math.Sin(_deg * 1.4) * 100 + 145), (int)(Math.Cos(_deg / 2) * 120 + 125), _color.A);
            var ndeg = _deg;
            // One update in ten, the attractor is computed half a turn ahead, so its x flips sign;
            // _deg is restored afterwards.
            if (rnd.NextDouble() < 0.1) _deg += Math.PI;
            spawn.X = (float)(Math.Sin(_deg) * ratio * 0.3);
            spawn.Y = (float)(Math.Cos(_deg + Math.Sin(_deg * 0.4)) * 0.15);
            _deg = ndeg;

            #endregion

            _camera.Update(gameTime);

            // Offset, slight wobble, then a fixed turn of 1 radian about Y; rebuilt from scratch
            // every update.
            tankworld = Matrix.CreateTranslation(21, 1, 1) * Matrix.CreateRotationY((float)(Math.Sin(_deg) / 80)) * Matrix.CreateRotationZ((float)(Math.Cos(_deg) / 120)) * Matrix.CreateRotationY(1);

            _effect.GraphicsDevice.BlendState = BlendState.Additive;

            // The added step grows with distance: _escape reaches 5, then about 10.56, then about
            // 16.73.
            if (ElapsedTime >= TimeSpan.FromSeconds(38.7)) {
                _escape += 5 + _escape / 9;
                tankworld *= Matrix.CreateTranslation(-_escape, 0, _escape);
            }

            int vc = pVertices.Count;

            for (int i = 0; i < vc; i += 2) {
                int j = i * 3;
                VertexPositionColor a;
                VertexPositionColor b;
                
                a = pVertices[i];
                b = pVertices[i +1];

                // Work in normalized space, where the attractor and the respawn ranges are
                // defined.
                a.Position = a.Position / 500;
                b.Position = b.Position / 500;
                a.Color = _color;
                b.Color = _color;

                // Tail takes the head's previous x and y, so each segment draws one update of
                // motion.
                a.Position.X = b.Position.X;
                a.Position.Y = b.Position.Y;

                #region New vector chaos

                // Damping factor below 1 shrinks speed: 0.05 at 0.94 becomes 0.047.
                velocities[j] *= velocities[j + 2];
                velocities[j + 1] *= velocities[j + 2];

                b.Position.X += velocities[j];
                b.Position.Y += velocities[j + 1];
                
                // Vector from the tail to the attractor, mirrored through the origin.
                float dx = -spawn.X * ratio - a.Position.X;
                float dy = -spawn.Y - a.Position.Y;
                double dis = Math.Sqrt(dx * dx + dy * dy);
                // Within 0.03 the head respawns at a random spot with zero speed; between 0.03 and
                // 2 it is pulled toward the attractor; farther away nothing changes.
                if (dis < 2) {
                    if (dis < 0.03) {
                        b.Position.X = (float)((rnd.NextDouble() * 2 - 1) * ratio);
                        b.Position.Y = (float)((rnd.NextDouble() * 2 - 1));
                        b.Position.Z = b.Position.Z;
                        velocities[j] = 0;
                        velocities[j + 1] = 0;
                    } else {
                        dx /= (float)dis;
                        dy /= (float)dis;
                        // Pull fades linearly with distance: at dis 1 the factor is 0.5, so each
                        // speed gains 0.005 times the direction component.
                        dis = (2 - dis) / 2; 
                        velocities[j] += (float)(dx * dis * 0.01);
                        velocities[j + 1] += (float)(dy * dis * 0.01);
                    }
                }

                a.Position = a.Position * 500;
                b.Position = b.Position * 500;
                
                #endregion

                pVertices[i] = a;
                pVertices[i + 1] = b;

                if (ElapsedTime.TotalSeconds >= MorphingStartTime)
                {
                    // Stagger of 50 indices per update: pair 500 starts once count reaches 10, and
                    // each pair needs 20 updates to go from 0 to 1.
                    if (count >= i / 50)
                    {
                        transationRate[i] += 0.05f;
                        transationRate[i + 1] += 0.05f;
                        if (transationRate[i] > 1)
                            transationRate[i] = 1;
                        if (transationRate[i + 1] > 1)
                            transationRate[i + 1] = 1;
                    }
                }
                else
                {
                    // Before the start time the wave recedes, so pairs move back toward their
                    // particle positions.
                    if (count <= i / 50)
                    {
                        transationRate[i] -= 0.05f;
                        transationRate[i + 1] -= 0.05f;
                        if (transationRate[i] < 0)
                            transationRate[i] = 0;
                        if (transationRate[i + 1] < 0)
                            transationRate[i + 1] = 0;
                    }
                }

                var va1 = pVertices[i];
                var va2 = pVertices[i + 1];
                var vb1 = tVertices[i];
                var vb2 = tVertices[i + 1];

                // Linear blend from the particle position to the model-space target.
                a.Position = va1.Position * (1 - transationRate[i]) + vb1.Position * transationRate[i];
                b.Position = va2.Position * (1 - transationRate[i + 1]) + vb2.Position * transationRate[i + 1];

                // Moving pairs draw opaque; finished pairs dim to 100 until the last pair, which
                // the wave reaches last, also finishes.
                if (transationRate[i] > 0) a.Color.A = 255;
                if (transationRate[i + 1] > 0) b.Color.A = 255;
                if (transationRate[i] == 1 && transationRate[transationRate.Count - 1] != 1) a.Color.A = 100;
                if (transationRate[i + 1] == 1 && transationRate[transationRate.Count - 1] != 1) b.Color.A = 100;

                // A finished pair moves into correctlyPositionedVertices and is hidden in
                // vertices, since alpha 0 adds nothing under additive blending.
                if (transationRate[i] >= 1)
                {
                    correctlyPositionedVertices[i] = a;
                    correctlyPositionedVertices[i + 1] = b;
                    // Offset rises by at most one per finished pair per update and never passes
                    // that pair's index.
                    if (i > _verticeOffset) {
                        _verticeOffset++;
                    }
                    a.Color.A = 0;
                    b.Color.A = 0;
                }
                vertices[i] = a;
                vertices[i + 1] = b;
            }
            // Moves the wave front one step forward or back per update.
            if (ElapsedTime.TotalSeconds >= MorphingStartTime) {
                count++;
            }
            else
            {
                count--;
            }
            if (count < 0) count = 0;
            // Upper bound lets the front pass every pair index, since i/50 is below
            // vertices.Length/50.
            if (count > vertices.Length / 50) count = vertices.Length / 50;
        }

        public override void Draw(GameTime gameTime)
        {
            Matrix[] transforms = new Matrix[tank.Bones.Count];
            tank.CopyAbsoluteBoneTransformsTo(transforms);
            // Line pass on black with additive blending, so overlapping lines brighten.
            GraphicsDevice.SetRenderTarget(renderTarget);
            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.BlendState = BlendState.Additive;

            if (vertices.Length > 0 && vertices.Length - _verticeOffset > 0)
            {
                // Free particles use the identity world matrix.
                _effect.Parameters["WorldViewProj"].SetValue(world * _camera.ViewMatrix * projection);
                foreach (var pass in _effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    _effect.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
                }
            }

            if (correctlyPositionedVertices.Length > 0)
            {
                // Finished segments use tankworld, so they follow the wobble and the escape
                // motion.
                _effect.Parameters["WorldViewProj"].SetValue(tankworld * _camera.ViewMatrix * projection);
                foreach (var pass in _effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    _effect.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, correctlyPositionedVertices, 0, correctlyPositionedVertices.Length / 2);
                }
            }

            GraphicsDevice.SetRenderTarget(RenderTarget);
            GraphicsDevice.Clear(Color.Black);
            // Additive blending makes each extra copy brighten the image.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
            spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);
            // The bound calls rnd.Next() again on every check, so the number of copies is random
            // and can differ from a single draw of the bound.
            for (int i = 0; i < rnd.Next() % 3 + (Demo.musicUp ? 4 : 0); i++)
            {
                // Each axis offset falls in [-4, 4] pixels, scaled to [-16, 16] while musicUp is
                // set.
                spriteBatch.Draw(renderTarget, (Demo.musicUp ? 4 : 1) * new Vector2((rnd.Next() % 5) - (rnd.Next() % 5), (rnd.Next() % 5) - (rnd.Next() % 5)), Color.FromNonPremultiplied(255, 255, 255, Demo.musicUp ? 255 : 170));
            }
            spriteBatch.End();
        }

        public Camera Camera
        {
            get { return _camera; }
        }

        /// <summary>
        /// Assigned only in LoadContent, so it stays at the origin.
        /// </summary>
        public Vector3 Tankposition
        {
            get { return _tankPosition; }
        }
    }
}
