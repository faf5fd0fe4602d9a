/*
 * Hosts TalteVan on MonoGame. The constructor fixes a 480x800 back buffer at 30 updates a second
 * and links the game object back to this host. LoadContent builds the shared drawing resources and
 * then tells the game its size. Each Update turns Escape and the left mouse button into key 0 and
 * touch 1 before running one game step, and Draw paints only when the game asks for it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TalteVan
{
	/// <summary>
	/// The host: a 480x800 window at 30 frames a second that drives TalteVan. The mouse stands for
	/// the touch screen and Escape for the phone's Back button.
	/// </summary>
	public class Game1 : Game
	{
		public GraphicsDeviceManager graphics;
		public SpriteBatch spriteBatch;
		public BasicEffect basicEffect;
		public RasterizerState rasterizerState;
		public Texture2D tex;
		public VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[5];
		public Rectangle clipRectangle;
		public TalteVan game;
		private bool backDown;
		private bool mouseDown;

		public Game1()
		{
			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = 480;
			graphics.PreferredBackBufferHeight = 800;
			graphics.PreferHalfPixelOffset = true;
			IsFixedTimeStep = true;
			// 333333 ticks of 100 ns is 33.3 ms, so fixed steps run 30 times a second.
			TargetElapsedTime = new TimeSpan(333333);
			IsMouseVisible = true;
			game = new TalteVan();
			// The back link and start time are set before mrp_preinits runs; setup that needs the
			// graphics device waits for LoadContent.
			game.xnagame = this;
			game.p_startTimeTicks = DateTime.Now.Ticks;
			game.mrp_preinits();
		}

		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);
			// One white texel, so with vertex colours enabled, textured triangles come out in
			// their plain vertex colour.
			tex = new Texture2D(GraphicsDevice, 1, 1);
			tex.SetData(new[] { Color.White });
			basicEffect = new BasicEffect(GraphicsDevice);
			basicEffect.TextureEnabled = true;
			basicEffect.VertexColorEnabled = true;
			// Maps pixel coordinates with y growing downward; the half-pixel shift goes with
			// PreferHalfPixelOffset.
			basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0.5f, 480.5f, 800.5f, 0.5f, 0, 1);
			rasterizerState = new RasterizerState();
			rasterizerState.ScissorTestEnable = true;
			rasterizerState.CullMode = CullMode.None;
			SetStates();
			game.mrp_initSize(480, 800);
		}

		private void SetStates()
		{
			GraphicsDevice.BlendState = BlendState.AlphaBlend;
			GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
			GraphicsDevice.RasterizerState = rasterizerState;
			GraphicsDevice.DepthStencilState = DepthStencilState.None;
		}

		public void gfx_setClip(int x, int y, int w, int h)
		{
			// The requested clip is cut to the back buffer, e.g. (-10, 0, 50, 50) becomes (0, 0,
			// 40, 50).
			Rectangle screen = new Rectangle(0, 0, GraphicsDevice.PresentationParameters.BackBufferWidth, GraphicsDevice.PresentationParameters.BackBufferHeight);
			GraphicsDevice.ScissorRectangle = Rectangle.Intersect(new Rectangle(x, y, w, h), screen);
		}

		protected override void Update(GameTime gameTime)
		{
			if(game.p_exitrunko)
			{
				Exit();
				return;
			}
			bool back = Keyboard.GetState().IsKeyDown(Keys.Escape);
			// Only changes are passed on, so holding Escape sends one press and one release.
			if(back != backDown)
			{
				if(back)
					game.mrp_keyPressed(0);
				else
					game.mrp_keyReleased(0);
				backDown = back;
			}
			MouseState mouse = Mouse.GetState();
			long ms = game.p_xna_getCurrentMS();
			// Touch 1 is created on the first pressed frame, moved on later ones and released on
			// the first frame after the button goes up.
			if(mouse.LeftButton == ButtonState.Pressed)
			{
				if(!mouseDown)
					game.mrp_multitouch_create(1, ms, mouse.X, mouse.Y);
				else
					game.mrp_multitouch_move(1, ms, mouse.X, mouse.Y);
			}
			else if(mouseDown)
			{
				game.mrp_multitouch_release(1, ms);
			}
			mouseDown = mouse.LeftButton == ButtonState.Pressed;
			game.mrp_runkoMain();
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			if(game.p_isUpdateAvailable())
				game.p_ShowUpdateAvailableDialog();
			// The repaint flag is cleared after painting, so frames with nothing new draw nothing.
			if(game.runko_state == 1 && game.repaintScreen)
			{
				// States and the full-screen clip are set again before each paint.
				SetStates();
				clipRectangle = new Rectangle(0, 0, 480, 800);
				GraphicsDevice.ScissorRectangle = clipRectangle;
				GraphicsDevice.Textures[0] = tex;
				basicEffect.CurrentTechnique.Passes[0].Apply();
				game.p_realPaint();
				game.repaintScreen = false;
			}
			base.Draw(gameTime);
		}

		protected override void OnActivated(object sender, EventArgs args)
		{
			// Focus changes reach the game only after it has left state 0.
			if(game.runko_state > 0)
				game.showNotify();
			base.OnActivated(sender, args);
		}

		protected override void OnDeactivated(object sender, EventArgs args)
		{
			if(game.runko_state > 0)
				game.hideNotify();
			base.OnDeactivated(sender, args);
		}
	}
}
