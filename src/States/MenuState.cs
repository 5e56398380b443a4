/*
 * Runs the main menu: it draws the logo and a vertical list of items, moves the highlight on up
 * and down input, and on confirm sends Play, Options and Clear Data through a sign-in check and a
 * storage-device check before switching to the matching state. Storage selection is asynchronous.
 * DetermineStorageDevice opens the device selector, StorageDeviceCallback stores the choice per
 * gamer and runs ProcessMenuSelection again, and Update shows the deferred sign-in or no-device
 * warnings once the Guide has closed. The _fading and _storageLocationRequested flags block input
 * while a transition or the selector is pending.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using Blocks.Sound;
using Blocks.Assets;
using Blocks.Input;
using Blocks.GUI.Text;
using Blocks.Cameras;
using Blocks.Utils;
using Blocks.Utils.Tweening;

namespace Blocks.States
{
    class MenuState : State
    {
        private SoundManager _soundManager = SoundManager.Instance;
        private Rectangle _logoRect;
        private Texture2D _logoTexture;

        // For the "Coming Soon" arcade versions
        private const float LOGO_SCALE = .65f;
        private Texture2D _comingSoonTexture;
        /// <summary>
        /// Built in the constructor with its top at the screen height, then passed through
        /// CenterRectangle and MakeTitleSafe.
        /// </summary>
        private Rectangle _comingSoonRect;
        private const float COMING_SOON_SCALE = .6f;

        /// <summary>
        /// Six text positions indexed like _selectedMenuItem; entry 5 is drawn only in trial mode,
        /// where the list has an extra item.
        /// </summary>
        private Vector2[] _menuOffsets;
        /// <summary>
        /// Horizontal shift added to the highlighted item's position: 50 units times the resolution
        /// scale.
        /// </summary>
        private Vector2 _menuIndent;
        private Vector2 _menuPosition;
        private Vector2 _menuScale;

        private SpriteFont _smallerFont, _biggerFont;

        /// <summary>
        /// Set when the fade-out to Level Select starts, and cleared by DoneFading (the fade-in
        /// callback added in Activate) or by ActivateNoFade. ProcessInput, ProcessMenuSelection and
        /// ChangeMenuIndex all ignore input while it is set.
        /// </summary>
        private bool _fading;
        /// <summary>
        /// Index of the highlighted item: 0 Play, 1 Options, 2 Credits, 3 Clear Data, 4 Exit in the
        /// full version or Unlock Full Version in trial mode, 5 Exit in trial mode only.
        /// </summary>
        private int _selectedMenuItem;

        /// <summary>
        /// Set while the storage device selector opened by DetermineStorageDevice is pending;
        /// ProcessInput returns early until StorageDeviceCallback clears it.
        /// </summary>
        private bool _storageLocationRequested;
        /// <summary>
        /// PlayerIndex, cast to int, of the player who last went through DetermineStorageDevice; -1
        /// means none, so the next call treats the player as changed.
        /// </summary>
        private int _lastActivePlayer;

        public bool _isFirst = true;
        private bool _useStorageDevice;

        /// <summary>
        /// Set by StorageDeviceCallback when no device was chosen; Update shows the warning once
        /// the Guide closes and then retries the highlighted item.
        /// </summary>
        private bool _showMemoryUnitWarning;
        /// <summary>
        /// Set when ProcessMenuSelection opens the sign-in screen; Update checks the player again
        /// after the Guide closes.
        /// </summary>
        private bool _showMustSignInWarning;

        /// <summary>
        /// Device each signed-in gamer picked, so the selector opens once per gamer; a cancelled
        /// pick is stored as null and later reused as no device. OnGamerSignedOut removes the
        /// gamer's entry.
        /// </summary>
        private Dictionary<Gamer, StorageDevice> _storageDeviceMap;
        public Dictionary<Gamer, StorageDevice> StorageDeviceMap
        {
            get { return _storageDeviceMap; }
        }

        public MenuState()
        {
            _fading = false;
            _useStorageDevice = true;
            _selectedMenuItem = 0;
            _storageLocationRequested = false;

            _logoTexture = AssetManager.Instance.GetTexture("Splash");
            _logoRect = Utilities.MakeTitleSafe(new Rectangle(-105, 50,
                (int)(_logoTexture.Width * LOGO_SCALE * Blocks.ResolutionScale),
                (int)(_logoTexture.Height * LOGO_SCALE * Blocks.ResolutionScale)), true);

            _comingSoonTexture = AssetManager.Instance.GetTexture("ComingSoon");
            _comingSoonRect = new Rectangle(0, Blocks.ScreenRectangle.Height, (int)(_comingSoonTexture.Width * COMING_SOON_SCALE), (int)(_comingSoonTexture.Height * COMING_SOON_SCALE));
            _comingSoonRect = Utilities.MakeTitleSafe(
                Utilities.CenterRectangle(_comingSoonRect, true, false), false);

            _lastActivePlayer = -1;

            _storageDeviceMap = new Dictionary<Gamer, StorageDevice>();
            // Subscribes to the static sign-out event so a signed-out gamer's stored device is
            // dropped.
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(OnGamerSignedOut);

            _menuScale = Vector2.One * Blocks.ResolutionScale;
            _menuIndent = new Vector2(50, 0) * Blocks.ResolutionScale;
            _menuPosition = new Vector2(100, 375) * Blocks.ResolutionScale;
            // With ResolutionScale 1 the items sit at x = 100 and y = 375, 465, 525, 585, 645 and
            // 705: the first gap, after PLAY in the bigger font, is 90 units and the rest are 60.
            _menuOffsets = new Vector2[6];
            _menuOffsets[0] = _menuPosition + new Vector2(0, 0) * Blocks.ResolutionScale;
            _menuOffsets[1] = _menuPosition + new Vector2(0, 90) * Blocks.ResolutionScale;
            _menuOffsets[2] = _menuPosition + new Vector2(0, 150) * Blocks.ResolutionScale;
            _menuOffsets[3] = _menuPosition + new Vector2(0, 210) * Blocks.ResolutionScale;
            _menuOffsets[4] = _menuPosition + new Vector2(0, 270) * Blocks.ResolutionScale;
            _menuOffsets[5] = _menuPosition + new Vector2(0, 330) * Blocks.ResolutionScale;
        }

        /// <summary>
        /// Draw2D passes both fonts to the text renderer and the constructor does not load them, so
        /// this must run before the first draw.
        /// </summary>
        public override void GetAssets()
        {
            _smallerFont = AssetManager.Instance.GetFont("BlocksSmall");
            _biggerFont = AssetManager.Instance.GetFont("BlocksLarge");
        }

        public override void Update(GameTime gt)
        {
            // Input is handled first, so a confirm this frame can set either warning flag before
            // the checks below.
            ProcessInput();

            // Runs after StorageDeviceCallback found no device. Once the Guide closes it shows the
            // warning and re-enters the item that asked for storage. If the cancelled pick was
            // recorded in _storageDeviceMap, DetermineStorageDevice reuses that null entry and
            // continues without a device.
            if (_showMemoryUnitWarning)
            {
                if (!Guide.IsVisible)
                {
                    // Cleared before re-entering, since DetermineStorageDevice returns false while
                    // this flag is set.
                    _showMemoryUnitWarning = false;
                    ShowMemoryUnitWarning();
                    // The final else stands for Clear Data, the third item that goes through
                    // storage selection.
                    if (_selectedMenuItem == 0)
                        GoToLevelSelectState();
                    else if (_selectedMenuItem == 1)
                        GoToOptionState();
                    else
                        GoToClearDataState();
                }
            }

            // After the sign-in screen closes, the warning appears only if the active player is
            // still not signed in. The flag is cleared only on that path or by Activate, so the
            // check repeats each frame while the Guide is closed.
            if (_showMustSignInWarning)
            {
                if (!Guide.IsVisible)
                {
                    var loggedIn = false;
                    foreach (var gamer in Gamer.SignedInGamers)
                        if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                        {
                            loggedIn = true;
                            break;
                        }
                    if (loggedIn == false)
                    {
                        ShowMustSignInWarning();
                        _showMustSignInWarning = false;
                    }
                }
            }
        }

        /// <summary>
        /// Up and Down move the highlight, and Enter or A confirms; all are ignored during a fade
        /// or while the storage selector is pending.
        /// </summary>
        private void ProcessInput()
        {
            if (_fading == true)
                return;

            if (_storageLocationRequested == true)
                return;

            if (InputManager.Instance.SinglePress(Keys.Up) == true ||
                InputManager.Instance.SinglePress(Buttons.DPadUp) == true ||
                InputManager.Instance.SinglePress(Buttons.LeftThumbstickUp) == true)
                ChangeMenuIndex(false);

            if (InputManager.Instance.SinglePress(Keys.Down) == true ||
                InputManager.Instance.SinglePress(Buttons.DPadDown) == true ||
                InputManager.Instance.SinglePress(Buttons.LeftThumbstickDown) == true)
                ChangeMenuIndex(true);

            if (InputManager.Instance.SinglePress(Keys.Enter) == true ||
                InputManager.Instance.SinglePress(Buttons.A) == true)
                ProcessMenuSelection();
        }

        /// <summary>
        /// Acts on the highlighted item. StorageDeviceCallback also calls it once a device has been
        /// picked, so the chosen item continues after the asynchronous selector.
        /// </summary>
        private void ProcessMenuSelection()
        {
            if (_fading == true)
                return;

            // Shared by the cases, each of which scans Gamer.SignedInGamers for the gamer on
            // InputManager's PlayerIndex.
            var loggedIn = false;
            switch (_selectedMenuItem)
            {
                default: break;

                // Play
                case 0:

                    // Not Signed In
                    foreach (var gamer in Gamer.SignedInGamers)
                        if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                        {
                            loggedIn = true;
                            break;
                        }

                    // When the player is not signed in, a one-pane sign-in screen opens unless the
                    // Guide is already up, and Update shows the warning if sign-in does not
                    // happen.
                    if (loggedIn == false)
                    {
                        if (Guide.IsVisible == false)
                        {
                            Guide.ShowSignIn(1, false);
                            _showMustSignInWarning = true;
                        }
                        break;
                    }

                    GoToLevelSelectState();
                break;

                // Option
                case 1:
                    // Not Signed In
                    foreach (var gamer in Gamer.SignedInGamers)
                        if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                        {
                            loggedIn = true;
                            break;
                        }

                    if (loggedIn == false)
                    {
                        if (Guide.IsVisible == false)
                        {
                            Guide.ShowSignIn(1, false);
                            _showMustSignInWarning = true;
                        }
                        break;
                    }

                    GoToOptionState();
                break;

                // Credits
                case 2:
                    SoundManager.Instance.PlayStateChange();
                    // Credits needs no profile or storage, so it switches state directly.
                    CreditsState cs = (CreditsState)StateManager.Instance.GetState("Credits");
                    cs.Show();
                    cs.Activate();
                    Deactivate();
                    break;

                // Clear Data
                case 3:
                    // Not Signed In
                    foreach (var gamer in Gamer.SignedInGamers)
                        if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                        {
                            loggedIn = true;
                            break;
                        }

                    if (loggedIn == false)
                    {
                        if (Guide.IsVisible == false)
                        {
                            Guide.ShowSignIn(1, false);
                            _showMustSignInWarning = true;
                        }
                        break;
                    }

                    GoToClearDataState();
                    break;

                // Exit in the full version
                // Unlock Full Version in trial mode
                case 4:
                    // In the full version item 4 exits. In trial mode it opens the marketplace, or
                    // a message box when the matching gamer lacks purchase privileges; nothing
                    // happens if no signed-in gamer matches.
                    if (Guide.IsTrialMode == false)
                    {
                        SoundManager.Instance.PlayStateChange();
                        Blocks.ExitGame();
                    }
                    else
                    {
                        if (Guide.IsVisible == false)
                        {
                            foreach (var gamer in Gamer.SignedInGamers)
                            {
                                if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                                {
                                    if (gamer.Privileges.AllowPurchaseContent == true)
                                    {
                                        Guide.ShowMarketplace(InputManager.Instance.PlayerIndex);
                                    }
                                    else
                                    {
                                        Guide.BeginShowMessageBox(gamer.PlayerIndex,
                                            "Unable to Purchase", "You are unable to purchase content. Please try again when signed in with an Xbox LIVE profile.", new string[] { "Return to game" }, 0,
                                            MessageBoxIcon.Warning, null, null);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                break;

                // Exit in trial mode
                case 5:
                    // ChangeMenuIndex reaches index 5 only when Guide.IsTrialMode is true.
                    SoundManager.Instance.PlayStateChange();
                    Blocks.ExitGame();
                break;
            }
        }

        private void ChangeMenuIndex(bool increment)
        {
            if (_fading == true)
                return;

            if (increment == true)
                _selectedMenuItem++;
            else
                _selectedMenuItem--;

            // numItems is the highest valid index, not a count: 4 gives five items and 5 gives
            // six. Moving down from 4 in the full version gives 5, which wraps to 0; moving up
            // from 0 gives -1, which wraps to 4.
            var numItems = 4;
            if (Guide.IsTrialMode == true)
                numItems = 5;

            if (_selectedMenuItem > numItems)
                _selectedMenuItem = 0;

            if (_selectedMenuItem < 0)
                _selectedMenuItem = numItems;

            _soundManager.PlayRandomSelect();
        }

        /// <summary>
        /// Each item is drawn white and shifted right by _menuIndent when highlighted, and gray
        /// otherwise; PLAY uses the bigger font with a 3.0 stroke, and the rest use the smaller
        /// font with 2.0.
        /// </summary>
        public override void Draw2D()
        {
            Blocks.SpriteBatch.Draw(_logoTexture, _logoRect, Color.White);
            Blocks.SpriteBatch.Draw(_comingSoonTexture, _comingSoonRect, Color.White);

            TextRenderer.Instance.DrawWithStroke("PLAY",
                _selectedMenuItem == 0 ? _menuOffsets[0] + _menuIndent : _menuOffsets[0],
                _biggerFont,
                _selectedMenuItem == 0 ? Color.White : Color.Gray,
                3.0f, Color.Black, true, _menuScale);

            TextRenderer.Instance.DrawWithStroke("OPTIONS",
                _selectedMenuItem == 1 ? _menuOffsets[1] + _menuIndent : _menuOffsets[1],
                _smallerFont,
                _selectedMenuItem == 1 ? Color.White : Color.Gray,
                2.0f, Color.Black, true, _menuScale);

            TextRenderer.Instance.DrawWithStroke("CREDITS",
                _selectedMenuItem == 2 ? _menuOffsets[2] + _menuIndent : _menuOffsets[2],
                _smallerFont,
                _selectedMenuItem == 2 ? Color.White : Color.Gray,
                2.0f, Color.Black, true, _menuScale);

            TextRenderer.Instance.DrawWithStroke("CLEAR DATA",
                _selectedMenuItem == 3 ? _menuOffsets[3] + _menuIndent : _menuOffsets[3],
                _smallerFont,
                _selectedMenuItem == 3 ? Color.White : Color.Gray,
                2.0f, Color.Black, true, _menuScale);

            // Full Version Unlock for Trial Mode
            if (Guide.IsTrialMode)
            {
                // Ends up as the purchase privilege of the matching gamer; when false, the Unlock
                // item stays dark gray even when highlighted.
                var loggedIn = false;
                foreach (var gamer in Gamer.SignedInGamers)
                    if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                        loggedIn = gamer.Privileges.AllowPurchaseContent;

                if (loggedIn == true)
                {
                    TextRenderer.Instance.DrawWithStroke("UNLOCK FULL VERSION",
                        _selectedMenuItem == 4 ? _menuOffsets[4] + _menuIndent : _menuOffsets[4],
                        _smallerFont,
                        _selectedMenuItem == 4 ? Color.White : Color.Gray,
                        2.0f, Color.Black, true, _menuScale);
                }
                else
                {
                    TextRenderer.Instance.DrawWithStroke("UNLOCK FULL VERSION",
                        _selectedMenuItem == 4 ? _menuOffsets[4] + _menuIndent : _menuOffsets[4],
                        _smallerFont,
                        _selectedMenuItem == 4 ? Color.DarkGray : Color.Gray,
                        2.0f, Color.Black, true, _menuScale);
                }

                // Exit Option
                TextRenderer.Instance.DrawWithStroke("EXIT",
                    _selectedMenuItem == 5 ? _menuOffsets[5] + _menuIndent : _menuOffsets[5],
                    _smallerFont,
                    _selectedMenuItem == 5 ? Color.White : Color.Gray,
                    2.0f, Color.Black, true, _menuScale);
            }
            // Exit if option is not Trial Mode
            else
            {
                // Exit Option
                TextRenderer.Instance.DrawWithStroke("EXIT",
                    _selectedMenuItem == 4 ? _menuOffsets[4] + _menuIndent : _menuOffsets[4],
                    _smallerFont,
                    _selectedMenuItem == 4 ? Color.White : Color.Gray,
                    2.0f, Color.Black, true, _menuScale);
            }
        }

        /// <summary>
        /// Fade-in callback registered by Activate; it reopens input once the menu has faded in.
        /// </summary>
        private void DoneFading()
        {
            _fading = false;
        }

        /// <summary>
        /// Return path used by OptionState, set in GoToOptionState. It skips the fade and the
        /// island setup that Activate does, and reopens input at once.
        /// </summary>
        public void ActivateNoFade()
        {
            _fading = false;
            base.Activate();
        }

        /// <summary>
        /// Full entry into the menu. It fades in from white, with DoneFading clearing _fading at
        /// the end, rebuilds the island backdrop in GameState and forces day terrain. It also
        /// clears pending warnings so none carry over from an earlier visit.
        /// </summary>
        public override void Activate()
        {
            FadeIn(Color.White);
            AddFadeInCallback(new TransitionCallback(DoneFading));
            ((MenuCamera)CameraManager.Instance.GetCamera("Menu")).MainMenu = true;

            GameState gameState = (GameState)StateManager.Instance.GetState("Game");
            gameState.CreateIsland(new Vector3(40, 230, Blocks.ZPlane + 140));
            gameState.SetShadowsToIsland();
            gameState.TurnOffEnvironmentParticles();

            // Set Day Level
            Blocks.CurrentTimeOfDay = Blocks.TimeOfDay.Day;
            gameState.SetTerrainMaterial(AssetManager.Instance.GetMaterial("TerrainDay"));
            gameState.CurrentLevel.SetDay();
            // Set Night Music
            SoundManager.Instance.PlayTimeOfDayMusic(Blocks.TimeOfDay.Night);

            // And RichPresence
            Utilities.SetPresenceMenu();


            _showMustSignInWarning = false;
            _showMemoryUnitWarning = false;

            // Zeroes both rumble motors so no vibration carries over from the previous state.
            InputManager.Instance.RumbleHighFreq(0);
            InputManager.Instance.RumbleLowFreq(0);
            base.Activate();
        }

        /// <summary>
        /// Activates with only the rumble reset: no fade, no island or music changes, and _fading
        /// left as it is.
        /// </summary>
        public void SimpleActivate()
        {
            InputManager.Instance.RumbleHighFreq(0);
            InputManager.Instance.RumbleLowFreq(0);
            base.Activate();
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        #region Game State Changes

        /// <summary>
        /// Returns true when the menu may go on with the current Blocks.StorageDevice, which may be
        /// null, after loading data, options and replay info. Returns false while a no-device
        /// warning is pending or a selector is open; StorageDeviceCallback then runs the selection
        /// again.
        /// </summary>
        private bool DetermineStorageDevice()
        {
            if (_showMemoryUnitWarning == true)
                return false;

            // If another player activated the menu
            if (_lastActivePlayer != (int)InputManager.Instance.PlayerIndex)
            {
                Blocks.StorageDevice = null;
            }

            // True here means a selector is still needed. It becomes false only when the gamer
            // already has an entry in _storageDeviceMap, and stays true when the player is not
            // among the signed-in gamers.
            var loggedIn = true;
            // The later player-changed test compares with the player from before this call.
            int previousPlayer = _lastActivePlayer;
            _lastActivePlayer = (int)InputManager.Instance.PlayerIndex;
            // Reuse or request happens only when there is no device yet, no selector is already
            // open, and storage use is on.
            if (Blocks.StorageDevice == null && _storageLocationRequested == false && _useStorageDevice == true)
            {
                // Check if the person who hit "A" has ever chosen a storage device before
                foreach (var gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == InputManager.Instance.PlayerIndex)
                    {
                        if (_storageDeviceMap.ContainsKey(gamer))
                        {
                            Blocks.StorageDevice = _storageDeviceMap[gamer];
                            loggedIn = false;
                        }
                        break;
                    }
                }

                if (loggedIn == true)
                {
                    _storageLocationRequested = true;
                    Guide.BeginShowStorageDeviceSelector(InputManager.Instance.PlayerIndex, new AsyncCallback(StorageDeviceCallback), null);
                }
            }

            // No device and no reused entry means a freshly opened or still pending selector, or
            // storage use is off; the caller stops here.
            if (Blocks.StorageDevice == null)
            {
                if (loggedIn == true)
                    return false;
            }

            // Only load from storage if player changed
            if (previousPlayer != (int)InputManager.Instance.PlayerIndex)
                UserData.Instance.LoadData();

            // Always load options
            UserData.Instance.LoadOptions();

            // And see if we need to show the replay icon
            UserData.Instance.CheckForExistingReplays();

            return true;
        }

        /// <summary>
        /// Completion of the selector opened in DetermineStorageDevice. It records the pick, null
        /// if cancelled, under the gamer on _lastActivePlayer, then calls ProcessMenuSelection so
        /// the highlighted item continues.
        /// </summary>
        private void StorageDeviceCallback(IAsyncResult result)
        {
            _storageLocationRequested = false;
            Blocks.StorageDevice = Guide.EndShowStorageDeviceSelector(result);

            foreach (var gamer in Gamer.SignedInGamers)
            {
                // Dictionary.Add throws on an existing key; the selector opens only when this
                // gamer had no entry. After a sign-out _lastActivePlayer is -1, no gamer matches,
                // and nothing is recorded.
                if (gamer.PlayerIndex == (PlayerIndex)_lastActivePlayer)
                {
                    _storageDeviceMap.Add(gamer, Blocks.StorageDevice);
                    break;
                }
            }

            // A null device sets the warning flag, so the ProcessMenuSelection call below stops in
            // DetermineStorageDevice and Update takes over.
            if (Blocks.StorageDevice == null)
            {
                _showMemoryUnitWarning = true;
            }
            else
            {
                // Unsubscribed first, so repeated picks keep a single handler.
                StorageDevice.DeviceChanged -= UserData.DeviceChangedHandler;
                StorageDevice.DeviceChanged += UserData.DeviceChangedHandler;
            }

            // In trial mode UserData.Instance.ClearData runs after every selection.
            if (Guide.IsTrialMode == true)
                UserData.Instance.ClearData();

            ProcessMenuSelection();
        }

        /// <summary>
        /// Input is locked before the storage check. On success the menu fades out to white, and
        /// these callbacks run in order when the fade ends: the menu deactivates and hides, data
        /// loads, GameState darkens and removes the island, and Level Select activates, shows and
        /// fades in.
        /// </summary>
        public void GoToLevelSelectState()
        {
            InputManager.Instance.LockInput = true;
            if (DetermineStorageDevice() == false)
                return;

            GameState game = (GameState)StateManager.Instance.GetState("Game");
            State levelSelect = StateManager.Instance.GetState("LevelSelect");

            FadeOut(Color.White);
            AddFadeOutCallback(new TransitionCallback(Deactivate));
            AddFadeOutCallback(new TransitionCallback(Hide));
            AddFadeOutCallback(new TransitionCallback(UserData.Instance.LoadData));
            AddFadeOutCallback(new TransitionCallback(game.DarkenImmediately));
            AddFadeOutCallback(new TransitionCallback(game.RemoveIsland));
            AddFadeOutCallback(new TransitionCallback(levelSelect.Activate));
            AddFadeOutCallback(new TransitionCallback(levelSelect.Show));
            AddFadeOutCallback(new TransitionCallback(levelSelect.FadeIn));

            // Blocks menu input until Activate's fade-in callback or ActivateNoFade clears it.
            _fading = true;

            SoundManager.Instance.PlayStateChange();
        }

        public void GoToOptionState()
        {
            InputManager.Instance.LockInput = true;
            if (DetermineStorageDevice() == false)
                return;

            OptionState opState = ((OptionState)StateManager.Instance.GetState("Option"));
            // Options comes back through ActivateNoFade, so the menu returns without a fade and
            // without rebuilding the island.
            opState.SetReturnStateMethod(new OptionState.ActivationDelegate(ActivateNoFade));
            opState.Show();
            opState.Activate();
            Deactivate();

            SoundManager.Instance.PlayStateChange();
        }

        public void GoToClearDataState()
        {
            InputManager.Instance.LockInput = true;
            if (DetermineStorageDevice() == false)
                return;

            // Switches at once, without a fade, as Options does.
            ClearDataState cl = ((ClearDataState)StateManager.Instance.GetState("ClearData"));
            cl.Show();
            cl.Activate();
            Deactivate();

            SoundManager.Instance.PlayStateChange();
        }

        #endregion

        #region Guide and Storage Device

        /// <summary>
        /// Setting _lastActivePlayer to -1 makes the next storage check treat any player as new,
        /// which clears the device and reloads data; Remove on a gamer with no entry does nothing.
        /// </summary>
        public void OnGamerSignedOut(object sender, SignedOutEventArgs args)
        {
            _lastActivePlayer = -1;
            _storageDeviceMap.Remove(args.Gamer);
        }

        /// <summary>
        /// The message box opens asynchronously with no callback, so Update goes straight on to the
        /// menu item after calling this.
        /// </summary>
        public void ShowMemoryUnitWarning()
        {
            Guide.BeginShowMessageBox(InputManager.Instance.PlayerIndex,
                "Warning!", "You have not selected a storage device. Your progress will not be saved.", new string[] { "Return to game" }, 0,
                MessageBoxIcon.Warning, null, null);
        }

        public void ShowMustSignInWarning()
        {
            Guide.BeginShowMessageBox(InputManager.Instance.PlayerIndex,
                "Warning!", "You have not selected a profile. Please log in to continue.", new string[] { "Return to game" }, 0,
                MessageBoxIcon.Warning, null, null);
        }

        #endregion
    }
}
