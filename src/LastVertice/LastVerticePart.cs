/*
 * Treats pairs of line vertices as particles drifting in a scaled-down 2D space toward a wandering
 * attractor. Once part time reaches MorphingStartTime*20 seconds, it blends them group by group
 * into segments from the vertex list in the loaded model's Tag. LoadContent fills parallel lists
 * in step: four particle vertices, four target vertices and four blend rates per source pair, plus
 * twelve velocity floats. Update simulates the particles and writes blended copies into vertices.
 * Draw renders that array as a LineList to a private target and stacks jittered additive copies
 * into RenderTarget. LoadContent must run first because Update indexes the arrays it allocates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Common;

namespace Demo.LastVertice
{
    public class LastVerticePart : DemoPart
    {

        /// <summary>
        /// Phase angle advanced 0.04 per Update; it drives both the colour cycle and the attractor
        /// position.
        /// </summary>
        private double _deg = 0;
        private double _degCam = 0;

        SpriteBatch spriteBatch;
        /// <summary>
        /// Attractor in simulation space; Update rewrites X and Y every frame.
        /// </summary>
        Vector3 spawn = new Vector3(0, 000, 000);

        // Declare camera 
        private Camera _camera;


        private Model tank;

        Matrix world, projection,tankworld;

        int cw, ch;
        float ratio;

        /// <summary>
        /// Target positions. Each source pair is appended twice, so the indices line up with
        /// pVertices and transationRate.
        /// </summary>
        List<VertexPositionColor> tVertices = new List<VertexPositionColor>();
        List<VertexPositionColor> pVertices = new List<VertexPositionColor>();


        /// <summary>
        /// Floats in groups of three per particle vertex: x speed, y speed and a per-frame
        /// multiplier. The pair starting at index i reads the group at 3*i.
        /// </summary>
        List<float> velocities = new List<float>();
        /// <summary>
        /// Blend weight per vertex: 0 is the particle position and 1 is the model position; always
        /// clamped to that range.
        /// </summary>
        List<float> transationRate = new List<float>();
        Random rnd = new Random(123);

        /// <summary>
        /// Alpha 120 is carried through every recolour, because each call passes _color.A back in.
        /// </summary>
        Color _color = Color.FromNonPremultiplied(0, 0, 0, 120);

        short[] polygonIndexes;
        short[] edges;

        /// <summary>
        /// Output of Update and the array Draw renders as lines.
        /// </summary>
        VertexPositionColor[] vertices;
        VertexPositionColor[] correctlyPositionedVertices;

        List<short> indexes;

        BasicEffect _effect;

        Texture2D tex;
        Dictionary<string, object> tagData;

        VertexDeclaration vertexDeclaration;

        private int _verticeOffset;

        /// <summary>
        /// Private target that receives the lines; RenderTarget receives the glow composite built
        /// from it.
        /// </summary>
        RenderTarget2D renderTarget;
       


        Vector3 _tankPosition;
        public Camera Camera { get { return _camera; } }

        public Vector3 Tankposition { get { return _tankPosition; } }

        int count = 0;

        /// <summary>
        /// Compared after multiplying by 20, so the morph threshold is 520 s of part time.
        /// </summary>
        double MorphingStartTime = 26;
        float _escape;

        public LastVerticePart()
        {
        }


       
        public override void End(GameTime gameTime)
        {

        }



        public override void Initialize()
        {

        }


        public override void LoadContent()
        {
            renderTarget = new RenderTarget2D(GraphicsDevice,800,480);
            RenderTarget = new RenderTarget2D(GraphicsDevice, 800, 480);

            float nearClip = 1.0f;
            float farClip = 20000;
            float fieldOfView = MathHelper.ToRadians(30.0f);
            float aspectRatio = (float)GraphicsDevice.Viewport.AspectRatio;


            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The model's Tag must be a dictionary holding "Vertices" as List<Vector3> and
            // "Polygons" as List<short>; a missing key or a different type throws.
            tank = Content.Load<Model>("abraham");

            _camera = new Camera(GraphicsDevice.Viewport);


            // Second draw pass rotates by 1 radian about Y.
            tankworld = Matrix.CreateRotationY(1);
            world = Matrix.Identity;
            projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearClip, farClip);
            cw = 800;
            ch = 480;
             // ratio 800/480 ≈ 1.667 widens the x range of simulation space to match the screen.
             ratio =  (float)cw / ch;




            _camera.Position = new Vector3(0, 350, 1000);
            _camera.LookAt = new Vector3(0, 100, 0);

            _tankPosition = new Vector3(0, 00, 0);

            _effect = new BasicEffect(GraphicsDevice);
            _effect.TextureEnabled = false;
            _effect.VertexColorEnabled = true;
          
            tex =  Content.Load<Texture2D>("tank_ao");
            tagData = (Dictionary<string, object>)tank.Tag;
            List<Vector3> vertexList = (List<Vector3>)tagData["Vertices"];

            indexes = (List<short>)tagData["Polygons"];

            // Steps two at a time, treating (i, i+1) as one segment. The Count-1 bound drops an
            // odd trailing vertex, and an empty list yields no particles and zero-length arrays.
            for (int i = 0; i < vertexList.Count-1; i+=2)
            {
                tVertices.Add(new VertexPositionColor(vertexList[i], Color.White));
                tVertices.Add(new VertexPositionColor(vertexList[i+1], Color.White));

                tVertices.Add(new VertexPositionColor(vertexList[i], Color.White));
                tVertices.Add(new VertexPositionColor(vertexList[i+1], Color.White));

                // Every particle starts at the origin.
                var vert = new VertexPositionColor(new Vector3(0, 0, -0), Color.White);
                pVertices.Add(vert);
                pVertices.Add(vert);
                pVertices.Add(vert);
                pVertices.Add(vert);


                // x and y speeds fall within ±0.05, and the multiplier within [0.93, 1.01); a
                // multiplier above 1 lets a speed grow until the attractor or a respawn changes
                // it.
                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)(rnd.NextDouble() * 1 * 0.08 + 0.93));


                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)(rnd.NextDouble() * 1 * 0.08 + 0.93));


                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.05));
                velocities.Add((float)(rnd.NextDouble() * 1 * 0.08 + 0.93));



                // The fourth group uses a wider ±0.35 speed range.
                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.35));
                velocities.Add((float)( (rnd.NextDouble() * 2 - 1) * 0.35));
                velocities.Add((float)(rnd.NextDouble() *1* 0.08 + 0.93));




                transationRate.Add(0);
                transationRate.Add(0);
                transationRate.Add(0);
                transationRate.Add(0);

            }

            // Sized for the particle and target counts together.
            vertices = new VertexPositionColor[pVertices.Count+tVertices.Count];
            correctlyPositionedVertices = new VertexPositionColor[pVertices.Count+tVertices.Count];
    }
        
        public override void Begin(GameTime gameTime)
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _deg += 0.04;

       // Channels swing about -2..252 (red), 45..245 (green) and 5..245 (blue), each at a
       // different rate.
       _color = Color.FromNonPremultiplied((int)(Math.Sin(_deg) * 127 + 125), (int)(Math.Sin(_deg * 1.4) * 100 + 145), (int)(Math.Cos(_deg / 2) * 120 + 125), (int)(_color.A));



            // With 10% probability the phase is shifted by π for this frame only, mirroring the
            // attractor because sin(x+π) = -sin(x). The phase is then restored so the colour cycle
            // stays smooth.
            double _deg2 = _deg;
            if (rnd.NextDouble() < 0.1) _deg +=Math.PI;
            spawn.X = (float)(Math.Sin(_deg) * ratio*0.1);
            spawn.Y = (float)(Math.Cos(_deg + Math.Sin(_deg * 0.4)) * 0.1);
            _deg = _deg2;
            _camera.Update(gameTime);



           ((GraphicsResource)_effect).GraphicsDevice.BlendState = BlendState.Additive;
            int iters = pVertices.Count;


            for (int i = 0; i < iters; i += 2)
            {

                // Offset into velocities: the pair at i = 2 uses floats 6, 7 and 8.
                int ix = i * 3;
                var pvert1 = pVertices[i];
                var pvert2 = pVertices[(i + 1)];


                // Divided by 500 into simulation space, then multiplied back after the physics.
                pvert1.Position = pvert1.Position / 500;
                pvert2.Position = pvert2.Position / 500;

                pvert1.Color = _color;
                pvert2.Color = _color;

                // The tail takes the head's previous x and y, so each segment spans the last
                // frame's movement as a streak.
                pvert1.Position.X = pvert2.Position.X;
                pvert1.Position.Y = pvert2.Position.Y;

                velocities[ix] = velocities[ix] * velocities[ix+2];
                
                velocities[ix+1] = velocities[ix+1] * velocities[ix + 2];


                float x = pvert2.Position.X;
                x = x + velocities[ix];
                pvert2.Position.X = x;
                float y = pvert2.Position.Y;
                y = y + velocities[ix + 1];
                pvert2.Position.Y = y;

                float dirX,dirY;

                // Direction from the tail (the old head) to the attractor at (-spawn.X*ratio,
                // -spawn.Y).
                dirX = -spawn.X * ratio- pvert1.Position.X;
                dirY = -spawn.Y - pvert1.Position.Y;

                var distance = Math.Sqrt(dirX * dirX + dirY * dirY);

                // Within 2 units, a head closer than 0.03 respawns at random in [-ratio,
                // ratio]×[-1, 1] with zero speed. Otherwise the pull grows as the head nears; at
                // distance 1 it adds (2-1)/2*0.01 = 0.005 along the unit direction.
                if (distance < 2)
                {
                    if (distance < 0.03)
                    {
                        pvert2.Position.X = (float)((rnd.NextDouble() * 2 - 1) * ratio);
                        pvert2.Position.Y = (float)(rnd.NextDouble() * 2 - 1);
                        pvert2.Position.Z = pvert2.Position.Z;
                        velocities[ix] = 0;
                        velocities[ix + 1] = 0;
                    }
                    else
                    {
                        dirX /= (float)distance;
                        dirY /= (float)distance;
                        distance = (2 - distance) / 2d;
                        
                        velocities[ix] = velocities[ix] + (float)(dirX * distance * 0.01);
                        velocities[ix + 1] = velocities[ix + 1] + (float)(dirY * distance * 0.01);
                        
                        
                    }
                        
                }

                pvert1.Position = pvert1.Position * 500;
                pvert2.Position = pvert2.Position * 500;
                // Particle state is stored before blending, so the simulation continues unaffected
                // by the morph; only vertices receives the blended result.
                pVertices[i] = pvert1;
                pVertices[i + 1] = pvert2;
                
                // After the threshold, pairs in groups i/50 ≤ count gain 0.05 per frame and reach
                // 1 in 20 frames; before it, groups i/50 ≥ count lose 0.05 per frame. With count
                // 3, i < 200 is affected.
                if (ElapsedTime.TotalSeconds >= MorphingStartTime * 20)
                {


                    if (count >= (i / 50))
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
                    if (count <= (i / 50))
                    {

                        transationRate[i] -= 0.05f;
                        transationRate[i + 1] -= 0.05f;
                        if (transationRate[i] < 0)
                            transationRate[i] = 0;
                        
                        if (transationRate[i + 1] < 0)
                            transationRate[i + 1] = 0;
                    }
                }
                var pv1 = pVertices[i];
                var pv2 = pVertices[i + 1];

                var ctv1 = tVertices[i];
                var ctv2 = tVertices[(i + 1)];

                // Linear blend: a rate of 0.25 places the vertex 75% at the particle and 25% at
                // the target.
                pvert1.Position = pv1.Position * (1 - transationRate[i]) + ctv1.Position * transationRate[i];
                pvert2.Position = pv2.Position * (1- transationRate[i+1]) + ctv2.Position*transationRate[i+1];



                // Any blending makes the vertex fully opaque.
                if (transationRate[i] > 0)
                    pvert1.Color.A = (byte)255;
                if(transationRate[i+1] > 0)
                    pvert2.Color.A = (byte)255;


                

                // Fully arrived vertices are dimmed to alpha 100 until the last rate in the list
                // reaches 1. The exact comparison works because the rates are clamped to exactly
                // 1.
                if (transationRate[i] == 1 && (transationRate[transationRate.Count - 1] != 1))
                    pvert1.Color.A = (byte)100;
                if(transationRate[i+1] == 1 && (transationRate[transationRate.Count - 1] != 1))
                    pvert2.Color.A = (byte)100;

                vertices[i] = pvert1;
                vertices[i + 1] = pvert2;
            }
            // count moves one group per frame toward full or empty, bounded to [0,
            // vertices.Length/50].
            if (ElapsedTime.TotalSeconds >= MorphingStartTime*20)
            {
                count+=1;
            }
            else
            {
                count-=1;
            }

            if (count < 0)
                count = 0;
            if (count > (vertices.Length / 50))
                count = (vertices.Length / 50);
        }


        public override void Draw(GameTime gameTime)
        {
            // Copy the model's bone transforms. These represent the meshes base orientation.
            Matrix[] transforms = new Matrix[tank.Bones.Count];
            tank.CopyAbsoluteBoneTransformsTo(transforms);


            
            GraphicsDevice.SetRenderTarget(renderTarget);
            GraphicsDevice.Clear(Color.Black);

            GraphicsDevice.BlendState = BlendState.Additive;

            if (vertices.Length > 0 && vertices.Length - _verticeOffset > 0)
            {
                // Combines the identity world, the camera's view and the projection into one
                // matrix.
                _effect.Parameters["WorldViewProj"].SetValue(world * _camera.ViewMatrix * projection);
                foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    ((GraphicsResource)_effect).GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList,
                        vertices, 0, vertices.Length/2);
                }
            }


            if (correctlyPositionedVertices.Length > 0)
            {
                // Same draw with the world rotated 1 radian about Y.
                _effect.Parameters["WorldViewProj"].SetValue(tankworld * _camera.ViewMatrix * projection);
                foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    ((GraphicsResource)_effect).GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList,
                           correctlyPositionedVertices, 0, correctlyPositionedVertices.Length / 2);

                }
            }

            GraphicsDevice.SetRenderTarget(RenderTarget);
            GraphicsDevice.Clear(Color.Black);

            // Additive blending makes overlapping copies add brightness.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);
            spriteBatch.Draw(renderTarget, Vector2.Zero, Color.White);


            // The bound is redrawn at every check, so there are 8 to 10 copies (12 to 14 when
            // Demo.musicUp). Each copy is offset within ±4 px, or ±16 px when the music is up,
            // with alpha 170 or 255, which blurs and brightens the lines.
            for (int n = 0; n < ((rnd.Next() % 3) + (Demo.musicUp?4:0)+8); n++)
			{
                spriteBatch.Draw(renderTarget, new Vector2((Demo.musicUp?4:1) * (rnd.Next() % 5 - rnd.Next() % 5), ((rnd.Next() % 5) - (rnd.Next() % 5))), Color.FromNonPremultiplied(255, 255, 255, Demo.musicUp?255:170));
            }


            spriteBatch.End();
        }

    }

}
