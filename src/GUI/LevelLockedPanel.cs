/*
 * Shows a centred "level locked" message on top of a GUI background panel. The constructor reads
 * the screen and title-safe sizes and sizes one rectangle from the message texture. Draw paints
 * both textures into that rectangle, but only after Show has been called and until Hide is called.
 */
using Blocks.Assets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.GUI
{
	public class LevelLockedPanel
	{
		#region Constants
		public const float DEFAULT_FADE_TIME    = 0.3f;

		public const float OPTIONS_SIZE_RATIO   = 0.85f;
		public const float RATINGS_SIZE_RATIO   = 1.1f;
		public const float UNLOCK_SIZE_RATIO    = 1.1f;
		public const float BACKGROUND_SIZE_RATIO= 0.7f;
		public const float BACKGROUND_FADE_TIME = 0.5f;
		public const float BACKGROUND_MAX_FADE  = 0.75f;

		public const float MESSAGE_FADE_TIME    = 0.5f;
		public const int MESSAGE_Y_OFFSET       = -150;
		public const float MESSAGE_START_SCALE  = 0.75f;
		public const float MESSAGE_END_SCALE    = 1f;
		#endregion Constants


		#region Fields
		private float _halfScreenHeight;
		private float _halfScreenWidth;

		private SpriteFont _font;
		private Texture2D _lockedLevelTexture;
		private Texture2D _guiBackgroundTexture;
		private Rectangle _guiRectangle;

		private bool _fading;
		private bool _visible;
		private float _sizeRatio;


		#region Properties
		public bool Fading
		{
			get { return _fading; }
		}

		public bool Visible
		{
			get { return _visible; }
		}
		#endregion Properties
		#endregion Fields


		public LevelLockedPanel()
		{
			_halfScreenWidth = Blocks.ScreenRectangle.Width / 2f;
			_halfScreenHeight = Blocks.ScreenRectangle.Height / 2f;
            
			_lockedLevelTexture = AssetManager.Instance.GetTexture("Message_LevelLocked");
			_guiBackgroundTexture = AssetManager.Instance.GetTexture("GUIBackground");

			// The float cast keeps the division from truncating. For example, a 1152-wide
			// title-safe area and a 1024-wide texture give 1152 / 1024 * 0.7 = 0.7875, so the
			// panel spans 70% of the safe width.
			_sizeRatio = (float)Blocks.TitleSafeArea.Width / _lockedLevelTexture.Width * BACKGROUND_SIZE_RATIO;

			_guiRectangle = new Rectangle();
			_guiRectangle.Width = (int)(_lockedLevelTexture.Width * _sizeRatio);
			_guiRectangle.Height = (int)(_lockedLevelTexture.Height * _sizeRatio);
			// Centres the box on screen. On a 1280-wide screen, an 806-wide panel gets X = 640 -
			// 403 = 237, and the int casts drop any fraction.
			_guiRectangle.X = (int)(_halfScreenWidth - _guiRectangle.Width / 2f);
			_guiRectangle.Y = (int)(_halfScreenHeight - _guiRectangle.Height / 2f);

			_font = AssetManager.Instance.GetFont("BlocksSmall");
		}

		public void Update(GameTime gt)
		{
		}

		public void Draw()
		{
			if(!_visible)
				return;

			// The background is drawn first so the message lands on top of it. Both are stretched
			// to the same rectangle, and the calls need an open SpriteBatch.
			Blocks.SpriteBatch.Draw(_guiBackgroundTexture, _guiRectangle, Color.White);
			Blocks.SpriteBatch.Draw(_lockedLevelTexture, _guiRectangle, Color.White);
		}

		public void Show()
		{
			_visible = true;
		}

		public void Hide()
		{
			_visible = false;
		}
	}
}
