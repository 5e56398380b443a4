#region usings
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Blocks.States;
using Blocks.GUI;
using Blocks.GUI.Text;
using Blocks.Assets;

#endregion

namespace Blocks.States
{
    class CreditsState : State
    {
        /// <summary>
        /// Seconds each credit stays fully shown before fading out; it is used as the fade-out
        /// delay.
        /// </summary>
        private const float CREDIT_DELAY = 5f;
        private const float FADE_TIME = 1f;

        private const float DARKEN_TIME = 1f;
        private const float DARKEN_AMOUNT = 0.8f;
        /// <summary>
        /// Seven text screens plus one image screen, so indices 0 to 6 are text and 7 is the logos
        /// image.
        /// </summary>
        private const int TOTAL_CREDITS = 8; //including the last screen showing the logos image

        /// <summary>Fades text in</summary>
        private Utils.Tweening.TweenFloat _fadeTextIn;

        /// <summary>Fades text out</summary>
        private Utils.Tweening.TweenFloat _fadeTextOut;

        /// <summary>Whether the text is fading in (otherwise out)</summary>
        private bool _textFadingIn;

        /// <summary>Fades background in</summary>
        private Utils.Tweening.TweenFloat _darken;

        /// <summary>Determines if we're displaying the first fade or not</summary>
        private bool _firstFade;

        /// <summary>Determines if the credits are exiting</summary>
        private bool _exiting;

        /// <summary>Whether to skip this frame</summary>
        private bool _skipFrame;

        /// <summary>Font for text</summary>
        private SpriteFont _font;

        /// <summary>Pixel texture for backgrounds</summary>
        private Texture2D _pixel;

        /// <summary>Index of the current text</summary>
        private int _currentIndex;

        /// <summary>Current text to show on screen</summary>
        private string _currentCredits;

        private Texture2D _creditsImage;

        /// <summary>Array of all credit texts</summary>
        private string[] _credits;

        /// <summary>
        /// Constructor for CreditsState
        /// </summary>
        public CreditsState()
        {
            // The arguments are start, end, duration, delay, yoyo, type and ease: a 0 to 1 fade
            // over 1 s with no delay.
            _fadeTextIn = new Utils.Tweening.TweenFloat(
                0,
                1,
                FADE_TIME,
                0,
                false,
                Utils.Tweening.TweenType.LINEAR,
                Utils.Tweening.EaseType.NONE
            );

            _fadeTextOut = new Utils.Tweening.TweenFloat(
                1, //start value
                0, //end value
                FADE_TIME, //duration
                CREDIT_DELAY, //delay
                false, //looping
                Utils.Tweening.TweenType.LINEAR, //lerp type
                Utils.Tweening.EaseType.NONE //ease type
            );

            _darken = new Utils.Tweening.TweenFloat(
                0,
                1,
                DARKEN_TIME,
                0,
                false,
                Utils.Tweening.TweenType.LINEAR,
                Utils.Tweening.EaseType.NONE
            );

            // The tweens are registered once in the constructor and reused each time the state is
            // activated.
            Utils.Tweening.TweenManager.Instance.AddTween(_fadeTextIn);
            Utils.Tweening.TweenManager.Instance.AddTween(_fadeTextOut);
            Utils.Tweening.TweenManager.Instance.AddTween(_darken);

            _textFadingIn = true;
            _firstFade = true;
            _exiting = false;
            _currentIndex = 0;
            _currentCredits = "";

            // Holds only the text screens; index 7 goes past this array and leaves the text empty.
            _credits = new string[TOTAL_CREDITS - 1]; //the last credit screen is the image, not text

            _credits[0] = "Game Design\n\nAlex Morgan\nSam Carter\nJordan Reyes\nTaylor Brooks";
            _credits[1] = "Engine Programming\n\nSam Carter\nJordan Reyes\nCasey Lin";
            _credits[2] = "Level Design\n\nAlex Morgan\nTaylor Brooks\nJordan Reyes\nSam Carter";
            _credits[3] = "Editor Programming\n\nRiley Hart\nSam Carter";
            _credits[4] = "User Interface\n\nTaylor Brooks\nAlex Morgan";
            _credits[5] = "Art\n\nTaylor Brooks\nJordan Reyes\nJamie Ellis";
            _credits[6] = "Music\n\nDrew Palmer\nTaylor Brooks";
        }

        public override void GetAssets()
        {
            _font = AssetManager.Instance.GetFont("BlocksSmall");
            _pixel = AssetManager.Instance.GetTexture("Pixel");
            _creditsImage = AssetManager.Instance.GetTexture("Logos");
        }

        public override void Update(GameTime gt)
        {
            ProcessInput();
        }

        /// <summary>
        /// Input processing for any user input that could trigger actions
        /// </summary>
        private void ProcessInput()
        {
            // Skips the first Update after Activate, so the press that opened the credits cannot
            // close them at once.
            if (_skipFrame)
            {
                _skipFrame = false;
                return;
            }

            //fade is not the first fade, we can actually END this credits state...
            if (!_firstFade && !_exiting)
            {
                //and if we selected exit, we do!
                if (Input.InputManager.Instance.SinglePress(Keys.Enter) ||
                    Input.InputManager.Instance.SinglePress(Keys.Escape) ||
                    Input.InputManager.Instance.SinglePress(Keys.Space) || 
                    Input.InputManager.Instance.SinglePress(Buttons.A) || 
                    Input.InputManager.Instance.SinglePress(Buttons.B) ||
                    Input.InputManager.Instance.SinglePress(Buttons.Start) ||
                    Input.InputManager.Instance.SinglePress(Input.MouseButtons.LEFT))
                {
                    //clear OLD CALLBACKS
                    _darken.ClearCallbacks();
                    // Old callbacks are cleared so the normal advance chain cannot run after the
                    // exit begins.
                    _fadeTextIn.ClearCallbacks();
                    _fadeTextOut.ClearCallbacks();

                    //add neew callbacks for exiting the state
                    MenuState ms = StateManager.Instance.GetState("Menu") as MenuState;

                    //get rid of text and BG
                    _fadeTextOut.AddCallback(ms.SimpleActivate);
                    // When the fade-out ends, the menu is activated first, and then this state is
                    // deactivated and hidden.
                    _fadeTextOut.AddCallback(Deactivate);
                    _fadeTextOut.AddCallback(Hide);

                    //get rid of input lock as well...
                    Input.InputManager.Instance.LockInput = false;

                    //set to exiting
                    _exiting = true;

                    //remove delay...
                    _fadeTextOut.Delay = 0;
                    // With the delay set to 0, the text fades out at once while the background
                    // lightens.
                    HideCredits();
                    Lighten();
                }
            }
        }

        /// <summary>
        /// Draws the credits 
        /// </summary>
        public override void Draw2D()
        {
            //draw the BG
            Blocks.SpriteBatch.Draw(_pixel, Blocks.ScreenRectangle, new Color(0, 0, 0, _darken.Value));

            //draw the credits
            Utils.Tweening.TweenFloat current = _textFadingIn ? _fadeTextIn : _fadeTextOut;

            DrawCredits(_currentCredits, current);

            // Index 7 is the logos screen; the image fades with the same tween as the (empty)
            // text.
            if (_currentIndex == 7) {
                //draw image
                Vector2 position = Blocks.ScreenCenter;
                position.X -= _creditsImage.Width / 2f;
                position.Y -= _creditsImage.Height / 2f;

                Blocks.SpriteBatch.Draw(
                    _creditsImage,
                    position,
                    new Color(1, 1, 1, current.Value)
                );
            }
        }

        public void DrawCredits(string text, Utils.Tweening.TweenFloat currentTween)
        {
            //split text by new lines
            string[] textSection = text.Split('\n');

            //array of sizes for this piece of text
            Vector2[] sizes = new Vector2[textSection.Length];

            //measure total height, keeping track of the texts' sizes for later reuse
            float totalHeight = 0;
            int index = 0;
            foreach (string orderedText in textSection)
            {
                //store the text's size
                Vector2 size = _font.MeasureString(orderedText);
                totalHeight += size.Y;
                sizes[index++] = size;
            }

            //calculate half height
            float halfHeight = totalHeight / 2;

            //draw section
            Vector2 drawPos = Vector2.Zero;
            index = 0;
            foreach (string orderedText in textSection)
            {
                //configure draw position
                drawPos.X = Blocks.ScreenCenter.X - sizes[index].X / 2;
                // Every line is placed at index times its own height, so this assumes all lines
                // have equal height; empty lines still measure one font line.
                drawPos.Y = Blocks.ScreenCenter.Y - halfHeight + (sizes[index].Y * index);

                TextRenderer.Instance.DrawWithStroke(orderedText, drawPos, _font, new Color(1, 1, 1, currentTween.Value), 2, new Color(0, 0, 0, currentTween.Value));

                index++;
            }
        }

        public override void Activate()
        {
            // Everything resets on each activation, so the credits always replay from the first
            // screen.
            _currentIndex = 0;
            _textFadingIn = true;
            _firstFade = true;
            _exiting = false;

            //reset tweens
            _fadeTextIn.Reset();
            _fadeTextOut.Reset();

            //Configure the credits text...
            UpdateCreditsText();

            //configure darken in/out...
            _darken.AddCallback(ShowCurrentCredits);
            Darken();

            //ensure we skip the first real update...
            _skipFrame = true;

            //restore the fade out delay
            _fadeTextOut.Delay = CREDIT_DELAY;

            // The flag is set last, after the tweens have been set up.
            base.Activate();
        }

        public void Darken()
        {
            _darken.StartValue = 0;
            _darken.EndValue = DARKEN_AMOUNT;
            _darken.Start();
        }

        public void Lighten()
        {
            _darken.StartValue = DARKEN_AMOUNT;
            _darken.EndValue = 0;
            _darken.Start();
        }

        private void ShowCurrentCredits()
        {
            _textFadingIn = true;
            // Runs for indices 0 to 7. Once the index reaches 8, the background lightens, and then
            // the state closes and returns to the menu.
            if (_currentIndex < TOTAL_CREDITS)
            {
                _fadeTextIn.AddCallback(HideAndContinueCredits);
                _fadeTextIn.Start();
            }
            else
            {
                _darken.AddCallback(Deactivate);
                _darken.AddCallback(Hide);
                _darken.AddCallback((StateManager.Instance.GetState("Menu") as MenuState).SimpleActivate);
                Lighten();
            }
        }

        private void HideAndContinueCredits()
        {
            // Order matters: the index must advance before ShowCurrentCredits checks it.
            _fadeTextOut.AddCallback(AdvanceCreditsIndex);
            _fadeTextOut.AddCallback(ShowCurrentCredits);
            HideCredits();

            //stop this from happening again...
            _firstFade = false;
        }

        private void HideCredits()
        {
            _textFadingIn = false;
            _fadeTextOut.Start();
        }

        private void AdvanceCreditsIndex()
        {
            _currentIndex += 1;

            UpdateCreditsText();
        }

        private void UpdateCreditsText()
        {
            //set the credits text to the proper string in our array,
            //or leave it empty past the end of the array (the image screen)
            _currentCredits = "";

            // Outside the text range, including the image index 7, the text stays empty.
            if (_currentIndex >= 0 && _currentIndex < _credits.Length)
            {
                _currentCredits = _credits[_currentIndex];
            }
        }
    }
}
