/*
 * Separate game that reports an exception. On the first frame where the guide is free, it shows a
 * message box offering to return or view details, then either exits or draws the exception text on
 * a black screen. Pressing Back on the first controller exits at any time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Blocks.Utils
{
  public class ErrorGame : Game
  {
    private const string ERROR_TITLE = "Error!";
    private const string ERROR_MESSAGE = "An error has occurred and Blocks must shut down. We're sorry for the inconvenience";
    private static readonly string[] ERROR_BUTTONS = new string[] { "Return to Dashboard", "View Error Details" };

    private bool _errorShown;

    private Exception _exception;
    private bool _showFullException;

    private string _errorString;

    private SpriteBatch _spriteBatch;
    private SpriteFont _font;

    public ErrorGame(Exception e)
    {
      _exception = e;
      // The displayed text leads with the exit hint, followed by the exception's ToString output
      // with its type, message and stack trace.
      _errorString = "Press BACK on Controller 1 to exit\n\n" + e.ToString();
      _errorShown = false;
      _showFullException = false;

      GraphicsDeviceManager g = new GraphicsDeviceManager(this);

      g.PreferredBackBufferWidth = 1280;
      g.PreferredBackBufferHeight = 720;

      Content.RootDirectory = "Content";
    }

    protected override void Initialize()
    {
      // The guide needs gamer services, so a new component is created only when
      // Blocks.GamerServices is null; otherwise the existing one is added after base
      // initialization.
      if (Blocks.GamerServices == null)
        Components.Add(new GamerServicesComponent(this));

      base.Initialize();

      if (Blocks.GamerServices != null)
        Components.Add(Blocks.GamerServices);
    }

    protected override void LoadContent()
    {
      _spriteBatch = new SpriteBatch(GraphicsDevice);
      _font = Content.Load<SpriteFont>("Fonts/Arial14");
    }

    protected override void Update(GameTime gameTime)
    {
      if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
        Exit();

      if (!_errorShown)
      {
        try
        {
          // If the guide is busy or showing the box throws, _errorShown stays false and the box is
          // tried again next frame.
          if (!Guide.IsVisible)
          {
            Guide.BeginShowMessageBox(PlayerIndex.One, ERROR_TITLE, ERROR_MESSAGE, ERROR_BUTTONS, 0, MessageBoxIcon.Error,
              delegate(IAsyncResult result)
              {
                int? buttonPressed = Guide.EndShowMessageBox(result);
                // Index 1 is View Error Details; any other choice, or no choice (null), exits.
                if (buttonPressed.HasValue && buttonPressed.Value == 1)
                  _showFullException = true;
                else
                  Exit();
              }, null);

            _errorShown = true;
          }
        }
        catch { }
      }

      base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
      GraphicsDevice.Clear(Color.Black);

      if (_showFullException && _font != null)
      {
        // Text starts at the top-left corner of the title-safe area.
        Vector2 m_displayMessagePosition = new Vector2(GraphicsDevice.Viewport.TitleSafeArea.X, GraphicsDevice.Viewport.TitleSafeArea.Y);
        _spriteBatch.Begin();
        _spriteBatch.DrawString(_font, _errorString, m_displayMessagePosition, Color.White);
        _spriteBatch.End();
      }

      base.Draw(gameTime);
    }
  }
}
