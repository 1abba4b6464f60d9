/*
 * Runs a wireframe demo segment in which a tank model rolls across a ground grid built from a
 * heightmap while a camera follows it. LoadContent reads the low byte of each ground-texture pixel
 * as a height and builds line-list vertices for both ground and tank. Each Update moves the tank
 * toward −Z, samples heights around it to tilt and lift it, moves the camera by scripted demo
 * times and recolours the ground on beats. Draw renders both line lists through one BasicEffect.
 * Once a height sample falls off the map, ground and tank drift apart until the part sets
 * Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Demo.LastVertice;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;


namespace Demo.TankRoaming
{
	public class TankPart : DemoPart
	{
		/// <summary>
		/// Four vertices (two line segments) per grid cell; buildGround fills cells 0 to 29849,
		/// reaching index 119399.
		/// </summary>
		VertexPositionColor[] vertices = new VertexPositionColor[120000];
		int groundWidth = 150;
		int groundHeight = 200;
		/// <summary>
		/// Camera offset from the tank; Update rotates it 90° about Y before adding it to the tank
		/// position.
		/// </summary>
		Vector3 thirdPersonReference = new Vector3(-2200f, 650f, 700f);
		const float Groundscale = 100;
		const int tankwidth = 300;
		const int tankheight = 700;
		Model tank;
		Camera _camera;
		int curx = 0;
		int cury = 0;
		Matrix tankworld;
        Random _r = new Random(124912854);

		Matrix projection;

		public Camera Camera
		{
			get { return _camera; }
			// Assigning a camera resets its position and look target; Update replaces both every
			// frame while the tank is on the map.
			set
			{
				_camera = value;
				_camera.Position = new Vector3(1000f, 350f, 1000.0f);
				_camera.LookAt = new Vector3(0, Groundscale, 0);
			}
		}

		public override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

			// Starts mid-width, three rows from the far edge: X = 75 × 100 = 7500, Z = 197 × 100 =
			// 19700, Y = 0.
			_tankPosition = new Vector3((groundWidth / 2) * Groundscale, 0, (groundHeight - 3) * Groundscale);


			tank = Content.Load<Model>("abraham");
			tex = Content.Load<Texture2D>("tank_ao");

			// The model's Tag must be a dictionary holding a "Vertices" list of Vector3; the casts
			// throw InvalidCastException if the types differ.
			Dictionary<string, object> recievedTag = (Dictionary<string, object>)tank.Tag;
			_tankVertices = ((List<Vector3>)recievedTag["Vertices"]).ToArray();

			buildTankVertices();
			Camera = new Camera(GraphicsDevice.Viewport);

			float nearClipPlane = 1;
			float farClipPlane = 20000;

			float fieldOfView = MathHelper.ToRadians(30);
			float aspectRatio = (float)GraphicsDevice.Viewport.AspectRatio;
			// Both draw calls use this projection, not Camera.ProjectionMatrix.
			projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearClipPlane, farClipPlane);
			groundTex = Content.Load<Texture2D>("ground");
            this.groundtexture = Content.Load<Texture2D>("groundtexture");
			world = Matrix.Identity;
			effect = new BasicEffect(GraphicsDevice);
			cw = 800;
			ch = 480;

			ratio = cw / ch;
			effect.TextureEnabled = false;
			effect.VertexColorEnabled = true;


			effect.Alpha = 1f;
			Camera.Position = new Vector3(_tankPosition.X + 300, 8200, _tankPosition.Y + 400);

			// Reads a 150 × 200 block at (400, 400) of the ground texture; heights are divided by
			// 8 and every coordinate is scaled by 100.
			buildGround(new Rectangle(400, 400, groundWidth, groundHeight), 8.0f, Groundscale);
		}

		public override void Begin(GameTime gameTime)
		{
		}

		public override void End(GameTime gameTime)
		{
		}

		public override void Initialize()
		{

		}


		/// <summary>
		/// Pairs consecutive model vertices into line segments of one light grey; with an odd count
		/// the last vertex is dropped.
		/// </summary>
		private void buildTankVertices()
		{

			List<VertexPositionColor> vers = new List<VertexPositionColor>();
			for (int i = 0; i < _tankVertices.Length - 1; i += 2)
			{
				var v1 = (new VertexPositionColor
				{

					Position = _tankVertices[i],
					Color = new Color(221, 218, 224)
				}
				);
				vers.Add(v1);
				v1 = (new VertexPositionColor
				{
					Position = _tankVertices[i + 1],
					Color = new Color(221, 218, 224)
				}
				);
				vers.Add(v1);


			}
			tVertices = vers.ToArray();
		}


		private float _levelfactor;
		private float _tankXrotation = 0;
		private float _tankZrotation = 0;
		private float _escape = 0;

		private void buildGround(Rectangle bitmapArea, float levelAmount, float scale)
		{
			this._levelfactor = levelAmount;

			// Sized a row plus two beyond the pixels requested; GetData fills only the first
			// 30000, so the rest stay zero.
			uint[] heightData = new uint[(((groundWidth * groundHeight) + groundWidth) + 2)];
			groundTex.GetData<uint>(
				0, // mip level
				bitmapArea,
				heightData,
				0,
				(groundWidth * groundHeight));

			//     heightData is a uint[] array
			//             that contains the pixel data of the PNG
			this._heightmapData = heightData;
			//     bitmapArea is a rectangle
			//             that defines the area of the PNG to pull the data from
			for (int i = 0; i < ((groundHeight * groundWidth) - groundWidth); i++)
			{
				// Cell i sits at column i % 150 and row i / 150 and emits a segment to its right
				// neighbour and one to the cell in the next row; the loop stops a row early so i +
				// 150 stays in the filled data. A low byte of 200 gives a height of 200 / 8 × 100
				// = 2500.
				int p = i * 4;
				VertexPositionColor v1;
				v1 = (new VertexPositionColor
				{
					Color = new Color(166, 93, 3),

					Position = new Vector3((i % groundWidth), (heightData[i] & 0x000000FF) / levelAmount, (float)Math.Floor((double)(i / groundWidth)))
				});


				v1.Position = v1.Position * scale;
				vertices[p] = v1;
				// In the last column (i % 150 = 149), i + 1 is the first pixel of the next row,
				// drawn at x = 150.
				v1 = new VertexPositionColor
				{
					Color = new Color(166, 93, 3),
					Position = new Vector3((i % groundWidth) + 1, (heightData[i + 1] & 0x000000FF) / levelAmount, (float)Math.Floor((double)(i / groundWidth)))

				};
				v1.Position = v1.Position * scale;
				vertices[p + 1] = v1;
				v1 = new VertexPositionColor
				{
					Color = new Color(166, 93, 3),
					Position = new Vector3((i % groundWidth), (heightData[i] & 0x000000FF) / levelAmount, (float)Math.Floor((double)(i / groundWidth)))

				};
				v1.Position = v1.Position * scale;
				vertices[p + 2] = v1;
				v1 = new VertexPositionColor
				{
					Color = new Color(166, 93, 3),

					Position = new Vector3((i % groundWidth), (heightData[i + groundWidth] & 0x000000FF) / levelAmount, (float)Math.Floor((double)(i / groundWidth) + 1))
				};
				v1.Position = v1.Position * scale;
				vertices[p + 3] = v1;


			}

		}


		/// <summary>
		/// Smoothed tilt angles; null until the first on-map Update seeds them with 0.
		/// </summary>
		private System.Nullable<float> _previousXRotation;


		private System.Nullable<float> _previousZRotation;

		/// <summary>
		/// Whether the ground currently carries a beat colour, so the base colour is restored only
		/// once.
		/// </summary>
		bool updated = false;
		public override void Update(GameTime gameTime)
		{

			effect.GraphicsDevice.BlendState = BlendState.Opaque;
			_deg += 0.04f;
			_degCam += 0.04f;
			Vector3 lookatWhereTankIs = _tankPosition;
			// The tank advances 35 units toward −Z each frame; the look target is 10 units ahead
			// of its position before this move.
			_tankPosition.Z -= tankspeed;
			lookatWhereTankIs.Z -= 10;

			// Map indices of the tank's cell and of points 200 units (two cells) away in ±Z and
			// ±X. At (7500, 19700) these are 29625 for the tank, 29325 and 29925 in Z, and 29627
			// and 29623 in X.
			int indn = (int)((_tankPosition.Z) / Groundscale) * groundWidth + (int)(_tankPosition.X / Groundscale);
			int indn1 = (int)(((_tankPosition.Z) - 200) / Groundscale) * groundWidth + (int)(_tankPosition.X / Groundscale);
			int indn2 = (int)(((_tankPosition.Z) + 200) / Groundscale) * groundWidth + (int)(_tankPosition.X / Groundscale);

			int indn3 = (int)(((_tankPosition.Z)) / Groundscale) * groundWidth + (int)((_tankPosition.X + 200) / Groundscale);
			int indn4 = (int)(((_tankPosition.Z)) / Groundscale) * groundWidth + (int)((_tankPosition.X - 200) / Groundscale);


			// Any sample off the map starts the exit. Moving toward −Z, indn1 first goes negative
			// on the 560th Update (Z = 19700 − 35 × 560 = 100), when (100 − 200) / 100 truncates
			// to −1, giving −75.
			if (indn >= _heightmapData.Length || indn3 >= _heightmapData.Length || indn4 >= _heightmapData.Length || indn1 >= _heightmapData.Length || indn2 >= _heightmapData.Length || indn3 <= 0 || indn4 <= 0 || indn1 <= 0 || indn2 <= 0)
			{


				// The offset grows by 5 plus a fifth of itself (5, 11, 18.2, …), pushing the
				// ground up and the tank down until 600 ends the part; Camera.Update is skipped
				// here, so the view stays still.
				_escape += 5 + _escape / 5;
				world = Matrix.CreateTranslation(0, _escape, 0);
				tankworld = Matrix.CreateTranslation(0, -_escape, 0);
				if (_escape >= 600)
				{
					this.Finished = true;
				}
			}
			else
			{
				// Heights in world units, matching buildGround: low byte × 100 / 8.
				var ps = (_heightmapData[indn] & 0x000000FF) * Groundscale / _levelfactor;
				var ps3 = (_heightmapData[indn3] & 0x000000FF) * Groundscale / _levelfactor;
				var ps4 = (_heightmapData[indn4] & 0x000000FF) * Groundscale / _levelfactor;
				var ps1 = (_heightmapData[indn1] & 0x000000FF) * Groundscale / _levelfactor;
				var ps2 = (_heightmapData[indn2] & 0x000000FF) * Groundscale / _levelfactor;

				Matrix spinningMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(90));
				// Turns the height difference across 400 units into a tilt: equal heights give
				// acos(0) − 90° = 0. The argument stays within ±1 only while the heights differ by
				// at most 500 (low bytes 40 apart); beyond that Math.Acos returns NaN.
				_tankZrotation = (float)(Math.Acos(((ps1 - ps2) / 500)) - MathHelper.ToRadians(90));
				_tankXrotation = (float)(Math.Acos(((ps3 - ps4) / 500)) - MathHelper.ToRadians(90));
                float extra = 0;
                float ztestra = .1f;
                // The eased targets always carry a −0.1 rad bias on the second angle; after 54.5 s
                // of total game time, a separate clock from the camera script's, the biases become
                // +0.2 and −0.3.
                if (gameTime.TotalGameTime.TotalSeconds > 54.5f)
                {
                    extra = .2f;
                    ztestra = .3f;
                }
				if (_previousXRotation != null && _previousZRotation != null)
				{
					// Each step covers a tenth or a sixth of the gap to the target angle and a
					// fifth for height, so rising from 0 toward 1000 gives 200, 360, 488, …; the
					// first frame only seeds zeros.
					_previousXRotation += (_tankZrotation - _previousXRotation.Value+extra) / 10;
                    
					_previousZRotation += (_tankXrotation - _previousZRotation.Value-ztestra) /6;
					_tankPosition.Y += (ps - _tankPosition.Y) / 5;
				}
				else
				{
					_previousXRotation = 0;
					_previousZRotation = 0;
				}

				// The tilts come before the fixed −90° yaw and the translation, so they act about
				// the model's own axes.
				tankworld = Matrix.Identity * Matrix.CreateRotationX(_previousXRotation.Value) 
					* Matrix.CreateRotationZ(_previousZRotation.Value) 
					* Matrix.CreateRotationY(-MathHelper.ToRadians(90))
					* Matrix.CreateTranslation(_tankPosition);


				Vector3 tcamr = _tankPosition;
				// Rotating (−2200, 650, 700) by 90° about Y gives about (700, 650, 2200), behind
				// and above a tank heading toward −Z.
				Vector3 tcamr2 = Vector3.Transform(thirdPersonReference, spinningMatrix);
				tcamr += tcamr2;
				Camera.LookAt = lookatWhereTankIs;
                // The checks are not exclusive: every threshold already passed adds its offset. At
                // 45.0 s the first two apply (Z −3000, X −60, Y +60); past 45.1 s Z nets 0 while X
                // and Y reach −90 and +90.
                if (Demo._elapsedTime.TotalSeconds>44.7f)
                {
                    tcamr.Z-=1000;
                    tcamr.X-=30;
                    tcamr.Y+=30;
                }
                if (Demo._elapsedTime.TotalSeconds>44.9f)
                {
                    tcamr.Z-=2000;
                    tcamr.X-=30;
                    tcamr.Y+=30;
                }
                if (Demo._elapsedTime.TotalSeconds>45.1f)
                {
                    tcamr.Z+=3000;
                    tcamr.X-=30;
                    tcamr.Y+=30;
                }
                if (Demo._elapsedTime.TotalSeconds>47.45f)
                {
                    tcamr.Z+=1000;
                    tcamr.X-=300;
                    tcamr.Y+= 30;
                }
                if (Demo._elapsedTime.TotalSeconds>47.65f)
                {
                    tcamr.Z-=100;
                    tcamr.X-=300;
                    tcamr.Y+=30;
                }
                if (Demo._elapsedTime.TotalSeconds>48.7f)
                {
                    tcamr.Z-=300;
                    tcamr.X+=200;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>49.0f)
                {
                    tcamr.Z-=500;
                    tcamr.X+=600;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>52.7f)
                {
                    tcamr.Z-=500;
                    tcamr.X+=600;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>52.9f)
                {
                    tcamr.Z-=00;
                    tcamr.X-=1200;
                    tcamr.Y+= 000;
                }
                if (Demo._elapsedTime.TotalSeconds>55)
                {
                    tcamr.Z-=500;
                    tcamr.X+=600;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>55.2)
                {
                    tcamr.Z-=500;
                    tcamr.X-=600;
                    tcamr.Y-=300;
                }
                if (Demo._elapsedTime.TotalSeconds>55.4)
                {
                    tcamr.Z-=500;
                    tcamr.X-=600;
                    tcamr.Y-=300;
                }
                if (Demo._elapsedTime.TotalSeconds>56.7)
                {
                    tcamr.Z-=500;
                    tcamr.X+=600;
                    tcamr.Y-=300;
                }
                if (Demo._elapsedTime.TotalSeconds>56.9)
                {
                    tcamr.Z-=500;
                    tcamr.X-=600;
                    tcamr.Y-=300;
                }
                if (Demo._elapsedTime.TotalSeconds>57.1)
                {
                    tcamr.Z-=2500;
                    tcamr.X-=600;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>58.9)
                {
                    tcamr.Z-=2000;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>59.1)
                {
                    tcamr.Z-=2000;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>59.2)
                {
                    tcamr.Z+=2000;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>59.3)
                {
                    tcamr.Z+=2000;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>59.6)
                {
                    tcamr.Z+=2000;
                    tcamr.X-=600;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>59.8)
                {
                    tcamr.Z+=2000;
                    tcamr.X-=600;
                    tcamr.Y+= 300;
                }
                if (Demo._elapsedTime.TotalSeconds>60.1)
                {
                    tcamr.Z-=2000;
                    tcamr.X+=600;
                    tcamr.Y-=300;
                }
                if (Demo._elapsedTime.TotalSeconds>60.2)
                {
                    tcamr.Z-=2000;
                    tcamr.X-=600;
                    tcamr.Y+= 300;
                }
				Camera.Position = tcamr;

                // && binds before ||, so this recolours when music first comes up or whenever the
                // beat phase is positive; a phase of 1 gives (217, 164, 4). The next frame without
                // a beat restores the base brown through the else branch.
                if (Demo.musicUp && !updated || Demo.beatPhase>0)
                {
                    updated = true;    
            		Camera.Position = tcamr;

                    Color cb = Color.FromNonPremultiplied((int)(166 + Demo.beatPhase * 51), (int)(93 + Demo.beatPhase * 71), (int)(3 + Demo.beatPhase * 1), 255);

                  for(int t=0;t<vertices.Length;t++)
                      {
                        vertices[t].Color = cb;


                       }
                }
                else if (updated)
                {
                    updated = false;
                    Color cb = new Color(166, 93, 3);

                  for(int t=0;t<vertices.Length;t++)
                      {
                        vertices[t].Color = cb;


                       }
                }

              

				TouchCollection touchCollection = TouchPanel.GetState();
				int ts = 0;
				if (touchCollection.Count > 0)
				{
					ts = (int)(((int)touchCollection[0].Position.X)+ _tankPosition.Y);
				}

				// With no curves set, Camera.Update builds the view from the Position and LookAt
				// assigned above.
				Camera.Update(gameTime);
			}
		}
		private int count = 0;
		public override void Draw(GameTime gameTime)
		{
			// The ground is drawn before the tank with depth testing on, so overlaps resolve by
			// depth.
			GraphicsDevice.BlendState = BlendState.Opaque;
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;
			GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
			GraphicsDevice.SetRenderTarget(null);


			GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

			DrawGround();
			DrawTank();

		}

		private void DrawGround()
		{
			// Combines the ground's world matrix, lifted during the exit, with the camera view and
			// this part's projection; all 120000 vertices go out as 60000 segments.
			effect.Parameters["WorldViewProj"].SetValue(world * Camera.ViewMatrix * projection);
			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();

				effect.GraphicsDevice.DrawUserPrimitives
				(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
			}

		}
		Vector3 _tankPosition;

		Matrix world;
		float _tankRotation;
		SpriteBatch spriteBatch;
		Texture2D tex;
		Texture2D groundTex;
        
        Texture2D groundtexture;
		/// <summary>
		/// Only the low byte of each pixel is read as height; the array's length of 30152 bounds
		/// the lookups in Update.
		/// </summary>
		private uint[] _heightmapData;
		BasicEffect effect;
		private double _deg;
		private float _degCam;
		private int cw;
		private int ch;
		float ratio;
		/// <summary>
		/// Units per Update; elapsed time is not applied, so speed follows the frame rate.
		/// </summary>
		float tankspeed = 35;
		private VertexPositionColor[] tVertices;

		private Vector3[] _tankVertices;

		private void DrawTank()
		{



			// tankworld holds tilt, yaw and position while on the map, and only a downward
			// translation during the exit.
			effect.Parameters["WorldViewProj"].SetValue(tankworld * _camera.ViewMatrix * projection);
			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();

				effect.GraphicsDevice.DrawUserPrimitives
				(PrimitiveType.LineList, tVertices, 0, tVertices.Length / 2);
			}


		}
	}
}
