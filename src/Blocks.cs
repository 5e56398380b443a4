/*
 * Runs the XNA game that hosts the program and shares its core services through static properties.
 * The constructor sets up the graphics device manager and publishes the game and content manager.
 * Initialize picks a back buffer size, fills the screen, lighting and option values, and starts
 * the singleton managers and cameras. LoadContent, which XNA calls from inside base.Initialize,
 * loads a few assets at once, declares materials and post-process passes, queues every other asset
 * by key, and then builds the states. Update and Draw pass each frame to the managers in a fixed
 * order. Setting CurrentTimeOfDay swaps the bloom settings, and ExitGame raises a flag that the
 * next Update acts on.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Blocks.Cameras;
using Blocks.GUI.Text;
using Blocks.Particles;
using Blocks.Physics;
using Blocks.PostProcessing;
using Blocks.Sound;
using Blocks.States;
using Blocks.Utils;
using Blocks.Utils.Tweening;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using Blocks.Assets;
using Blocks.Shadows;
using Blocks.Input;


namespace Blocks
{
    /// <summary>
    /// Game subclass that owns the frame loop. Most of its state is static, so other code reaches
    /// the device, the sprite batch and the shared options without holding a reference to the
    /// instance. Those statics hold real values only after Initialize and LoadContent have run.
    /// </summary>
    public class Blocks : Microsoft.Xna.Framework.Game
    {

        /// <summary>
        /// Fixed light colours for the three times of day. Initialize copies LightDay into
        /// CurrentLight. Changing the time of day does not switch these for you.
        /// </summary>
        public static Vector3 LightDay { get { return _lightDay; } }
        public static Vector3 LightDusk { get { return _lightDusk; } }
        public static Vector3 LightNight { get { return _lightNight; } }

        /// <summary>
        /// Null until Initialize copies it from the graphics device manager, which happens after
        /// AdjustResolutionXbox has already applied the chosen back buffer.
        /// </summary>
        public static GraphicsDevice Device
        {
            get
            {
                return _device;
            }
        }

        /// <summary>
        /// Null until the very end of Initialize, after base.Initialize has already run
        /// LoadContent, so nothing built during LoadContent or CreateStates can use it at
        /// construction time.
        /// </summary>
        public static GamerServicesComponent GamerServices
        {
            get
            {
                return _gamerServices;
            }
        }

        /// <summary>
        /// Created at the start of LoadContent. Draw wraps the states' 2D pass in Begin and End on
        /// this batch, so 2D code should draw into it without calling Begin itself.
        /// </summary>
        public static SpriteBatch SpriteBatch
        {
            get
            {
                return _spriteBatch;
            }
        }

        /// <summary>
        /// Set once in the constructor to the game's own Content manager, whose root directory is
        /// already "Content" at that point.
        /// </summary>
        public static ContentManager ContentManager
        {
            get
            {
                return _contentManager;
            }
        }

        /// <summary>
        /// Holds the single game instance, assigned in the constructor. Building a second Blocks
        /// object would silently replace it.
        /// </summary>
        public static Blocks BlocksGame
        {
            get
            {
                return _blocksGame;
            }
        }

        /// <summary>
        /// Initialize resets this to false. Nothing in this class sets it to true, so it changes
        /// only through this setter.
        /// </summary>
        public static bool LoadComplete
        {
            get
            {
                return _loadComplete;
            }
            set
            {
                _loadComplete = value;
            }
        }

        /// <summary>
        /// One unseeded System.Random created in the constructor and shared by every caller.
        /// System.Random is not thread-safe, so calls from more than one thread need their own
        /// instance or a lock.
        /// </summary>
        public static Random Random
        {
            get
            {
                return _random;
            }
        }

        /// <summary>
        /// Copied from the viewport in Initialize, after the back buffer size has been applied. It
        /// therefore matches the final resolution, not the default one.
        /// </summary>
        public static Rectangle TitleSafeArea
        {
            get
            {
                return _titleSafeArea;
            }
        }

        /// <summary>
        /// Full-screen rectangle at origin (0,0), sized to the viewport. At 1280x720 it is
        /// {0,0,1280,720}.
        /// </summary>
        public static Rectangle ScreenRectangle
        {
            get
            {
                return _screenRectangle;
            }
        }

        /// <summary>
        /// Midpoint of ScreenRectangle, worked out in floats. At 1280x720 it is (640, 360), and an
        /// odd width such as 1281 gives 640.5 instead of being truncated.
        /// </summary>
        public static Vector2 ScreenCenter
        {
            get
            {
                return _screenCenter;
            }
        }

        /// <summary>
        /// Starts at 0 in the constructor and becomes 5900 in Initialize, before CreateCameras
        /// places the menu camera at ZPlane + 300. Setting it later does not move that camera,
        /// because its position was already computed as a Vector3 value.
        /// </summary>
        public static float ZPlane
        {
            get
            {
                return _zPlane;
            }
            set
            {
                _zPlane = value;
            }
        }

        /// <summary>
        /// True when the viewport's width-to-height ratio is above 1.5. For example, 1280/720 gives
        /// about 1.78 (true), while 640/480 gives about 1.33 (false).
        /// </summary>
        public static bool IsWidescreen
        {
            get
            {
                return _isWidescreen;
            }
        }

        /// <summary>
        /// Initialize clears this to null. It stays null until some caller stores a device through
        /// the setter.
        /// </summary>
        public static StorageDevice StorageDevice
        {
            get
            {
                return _storageDevice;
            }
            set
            {
                _storageDevice = value;
            }
        }

        /// <summary>
        /// Fixed to "Blocks" by the constructor. It is never changed in this class.
        /// </summary>
        public static string GameTitle
        {
            get
            {
                return _gameTitle;
            }
        }

        /// <summary>
        /// Reading returns the stored value. Writing goes through UpdateTimeOfDay, which also
        /// applies the matching bloom settings. Initialize writes the field directly, so no bloom
        /// settings are applied at startup. The setter does not change CurrentLight.
        /// </summary>
        public static TimeOfDay CurrentTimeOfDay
        {
            get { return _timeOfDay; }
            set
            {
                UpdateTimeOfDay(value);
            }
        }

        /// <summary>
        /// Plain storage for the active light colour. It starts as LightDay and is independent of
        /// CurrentTimeOfDay unless callers keep the two in step.
        /// </summary>
        public static Vector3 CurrentLight
        {
            get { return _light; }
            set { _light = value; }
        }

        /// <summary>
        /// Option flag that Initialize switches on. This class only stores it.
        /// </summary>
        public static bool GhostBlock
        {
            get { return _ghostBlock; }
            set { _ghostBlock = value; }
        }

        /// <summary>
        /// Option flag that Initialize switches on. Draw still calls the post-process manager every
        /// frame; this class does not read the flag itself.
        /// </summary>
        public static bool PostProcessEnabled
        {
            get { return _postProcessEnabled; }
            set { _postProcessEnabled = value; }
        }

        /// <summary>
        /// Never set in Initialize, so it keeps the default false until a caller changes it.
        /// </summary>
        public static bool InvertControls
        {
            get { return _invertControls; }
            set { _invertControls = value; }
        }

        /// <summary>
        /// Starts at MAX_MUSIC_VOLUME. The setter stores any value as given, with no clamping to a
        /// range.
        /// </summary>
        public static float MusicVolume
        {
            get { return _musicVolume; }
            set { _musicVolume = value; }
        }

        /// <summary>
        /// Starts at MAX_SFX_VOLUME. Like MusicVolume, the setter stores the value without checking
        /// its range.
        /// </summary>
        public static float SoundVolume
        {
            get { return _soundVolume; }
            set { _soundVolume = value; }
        }

        /// <summary>
        /// Ratio of the back buffer height to 1080, written by the resolution methods. Pixel values
        /// laid out for 1080p are multiplied by it: at 720 lines it is 0.6667, so a 300-pixel
        /// element becomes 200.
        /// </summary>
        public static float ResolutionScale
        {
            get { return _resolutionScale; }
            set { _resolutionScale = value; }
        }

        /// <summary>
        /// Explicit values 0 to 2. UpdateTimeOfDay has a branch for each one; a cast value outside
        /// that range is still stored but applies no bloom settings.
        /// </summary>
        public enum TimeOfDay
        {
            Day = 0,
            Dusk = 1,
            Night = 2,
            
        }


        /// <summary>
        /// Upper volume bounds, also used by Initialize as the starting music and sound volumes.
        /// </summary>
        public const float MAX_MUSIC_VOLUME = 1f;
        public const float MAX_SFX_VOLUME = 1f;

        /// <summary>
        /// Created in the constructor. The resolution methods change its preferred sizes and call
        /// ApplyChanges on it.
        /// </summary>
        private GraphicsDeviceManager _graphics;

        private static GamerServicesComponent _gamerServices;
        /// <summary>
        /// Each field caches a manager's singleton Instance when the game object is built.
        /// Initialize, Update, Draw and UnloadContent then call those cached references.
        /// </summary>
        private BlocksPhysics _blocksPhysics = BlocksPhysics.Instance;
        private AssetManager _assetManager = AssetManager.Instance;
        private PhysicsDebug _physicsDebug = PhysicsDebug.Instance;
        private InputManager _inputManager = InputManager.Instance;
        private TextRenderer _textRenderer = TextRenderer.Instance;
        private TweenManager _tweenManager = TweenManager.Instance;
        private StateManager _stateManager = StateManager.Instance;
        private ShadowManager _shadowManager = ShadowManager.Instance;
        private ParticleManager _particleManager = ParticleManager.Instance;
        private CameraManager _cameraManager = CameraManager.Instance;
        private PostProcessManager _postProcessManager = PostProcessManager.Instance;
        private UserData _userData = UserData.Instance;
        private SoundManager _soundManager = SoundManager.Instance;
        private Profiler _profiler = Profiler.Instance;

        /// <summary>
        /// Backing fields for the static properties above. All are static, so there is one copy for
        /// the whole process, filled mostly by the constructor and Initialize.
        /// </summary>
        private static Rectangle _titleSafeArea;
        private static Rectangle _screenRectangle;
        private static Vector2 _screenCenter;
        private static GraphicsDevice _device;
        private static SpriteBatch _spriteBatch;
        private static ContentManager _contentManager;
        private static Blocks _blocksGame;
        private static Random _random;
        private static float _zPlane;
        private static bool _isWidescreen;
        /// <summary>
        /// Raised by ExitGame and checked at the top of every Update.
        /// </summary>
        private static bool _exit;
        private static bool _loadComplete;
        private static StorageDevice _storageDevice;
        private static string _gameTitle;

        /// <summary>
        /// Written by Initialize directly and by UpdateTimeOfDay. Only the latter also applies
        /// bloom settings.
        /// </summary>
        private static TimeOfDay _timeOfDay;
        private static Vector3 _light;

        private static bool _ghostBlock;
        private static bool _postProcessEnabled;
        private static bool _invertControls;

        private static float _musicVolume;
        private static float _soundVolume;

        /// <summary>
        /// Written by whichever resolution method runs. It is meant to stay in step with the back
        /// buffer height it was derived from.
        /// </summary>
        private static float _resolutionScale;

        //Nifty solid color renderer
        private Texture2D _pixel;

        /// <summary>
        /// RGB multipliers. Day is plain white, dusk lowers green and blue, and night lowers red
        /// and green while keeping blue at full.
        /// </summary>
        private static Vector3 _lightDay = new Vector3(1.0f, 1.0f, 1.0f);
        private static Vector3 _lightDusk = new Vector3(0.9f, 0.8f, 0.75f);
        private static Vector3 _lightNight = new Vector3(0.85f, 0.85f, 1.0f);

        /// <summary>
        /// One set per time of day. UpdateTimeOfDay calls ApplySettings on the one that matches.
        /// The six arguments are passed to BloomSettings as they stand.
        /// </summary>
        private static BloomSettings _bloomDay = new BloomSettings(0.75f, 2.0f, 1.25f, 1.0f, 1.0f, 1.0f);
        private static BloomSettings _bloomDusk = new BloomSettings(0.5f, 5.0f, 1.25f, 1.0f, 1.0f, 1.0f);
        private static BloomSettings _bloomNight = new BloomSettings(0.7f, 8.0f, 1.25f, 1.0f, 1.25f, 1.0f);
        

        /// <summary>
        /// Runs before the graphics device exists, so it only configures the device manager and
        /// fills the statics that need no device. Initialize does the rest.
        /// </summary>
        public Blocks()
        {
            // XNA's SetProcessorAffinity, available on Xbox 360, pins the calling thread (the one
            // that runs the game loop) to hardware thread 1.
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(1);

            _graphics = new GraphicsDeviceManager(this);
            // This starting value does not last: AdjustResolutionXbox sets vertical sync again for
            // whichever mode it picks.
            _graphics.SynchronizeWithVerticalRetrace = false;
            _graphics.PreferMultiSampling = true;
            // Subscribed before the device is created, so the callback's 4x multisample settings
            // apply to the first device and to every later ApplyChanges.
            _graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(PreparingDeviceSettingsCallback);

            _gameTitle = "Blocks";
            
           // Must be set before any Content.Load call. Every asset path in LoadContent is relative
           // to this folder.
           Content.RootDirectory = "Content";



            // Publishes the instance and its content manager so static callers can reach them. The
            // values set below are defaults that Initialize mostly replaces.
            _contentManager = Content;
            _blocksGame = this;
            _isWidescreen = false;
            _zPlane = 0.0f;
            _random = new Random();
            _exit = false;
        }

        private void FindBestResolutionPC()
        {
        }

        /// <summary>
        /// Picks 1080p only when the display mode is exactly 1920x1080; any other mode falls back
        /// to 1280x720. It then records the matching ResolutionScale.
        /// </summary>
        private void AdjustResolutionXbox()
        {
            // Readable here because XNA creates the graphics device before it calls Initialize,
            // which is where this method is called from.
            DisplayMode mode = GraphicsDevice.DisplayMode;

            //High def, we can do 1080p
            if (mode.Width == 1920 && mode.Height == 1080)
            {
                // In the 1080p branch vertical sync is turned off; the 720p branch below turns it
                // on.
                _graphics.SynchronizeWithVerticalRetrace = false;
                _graphics.PreferredBackBufferWidth = 1920;
                _graphics.PreferredBackBufferHeight = 1080;
                _graphics.IsFullScreen = true;
                // ApplyChanges resets the device with the new size, which is why Initialize reads
                // the viewport only after this method returns.
                _graphics.ApplyChanges();

                _resolutionScale = 1.0f;
            }
            else
            {
                _graphics.SynchronizeWithVerticalRetrace = true; //To support 60FPS on 720p we need this to be TRUE
                _graphics.PreferredBackBufferWidth = 1280;
                _graphics.PreferredBackBufferHeight = 720;
                _graphics.IsFullScreen = true;
                _graphics.ApplyChanges();

                // 1280/1920 = 0.6667, the same as 720/1080, so this matches the height-based scale
                // that AdjustResolutionPC would give for 720 lines.
                _resolutionScale = (1280f / 1920f);
            }
        }

        /// <summary>
        /// This function figures out if we can use a specific width and height
        /// resolution for this pc and applies it if so
        /// </summary>
        private bool AdjustResolutionPC(int width, int height, bool fullscreen)
        {
            // Accepts the requested size only if the current display mode is at least as large in
            // both width and height.
            DisplayMode mode = GraphicsDevice.DisplayMode;

            if (mode.Width >= width && mode.Height >= height)
            {
                _graphics.PreferredBackBufferWidth = width;
                _graphics.PreferredBackBufferHeight = height;
                _graphics.IsFullScreen = fullscreen;
                // Runs only in the accepted branch. When the method returns false, the back buffer
                // and ResolutionScale stay as they were.
                _graphics.ApplyChanges();

                //Resolution scales compared to 1080p.  I scaled all the pixel values based on
                //1920x1080, so to scale back to look right on smaller resolutions we need this.
                if (height == 1080)
                {
                    _resolutionScale = 1.0f;
                }
                else
                {

                    // Integer height divided by a float gives a float ratio. For example, 900
                    // lines gives 0.8333 and 720 lines gives 0.6667.
                    _resolutionScale = height / 1080.0f;

                }

                return true;

            }
            // Returned when the display is smaller than requested. Callers can then try a smaller
            // size.
            return false;
        }


        // Enable 4x MSAA
        void PreparingDeviceSettingsCallback(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // The presentation parameters passed in are the ones the device will be created or
            // reset with, so changes here take effect on that creation or reset.
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
            pp.MultiSampleQuality = 0;
            // Sets four samples with quality level 0. This callback sets no other presentation
            // parameter.
            pp.MultiSampleType = MultiSampleType.FourSamples; 
        }


        /// <summary>
        /// Order matters here: the resolution first, then screen geometry from the resized
        /// viewport, then option defaults, then manager initialization, then cameras.
        /// base.Initialize calls LoadContent, and gamer services are added last of all.
        /// </summary>
        protected override void Initialize()
        {
            // Must come before any viewport read below, because it resizes the back buffer.
            AdjustResolutionXbox();


            _device = _graphics.GraphicsDevice;

            // Cleared here so no storage device carries over. A caller has to assign one later.
            _storageDevice = null;


            Viewport viewport = _device.Viewport;
            // The title-safe rectangle comes from the viewport of the resized back buffer.
            _titleSafeArea = viewport.TitleSafeArea;

            _screenRectangle = new Rectangle(0, 0, _device.Viewport.Width, _device.Viewport.Height);
            _screenCenter = new Vector2(_screenRectangle.Width / 2.0f, _screenRectangle.Height / 2.0f);

            // Depth reference used by CreateCameras for the menu camera, so it has to be set
            // before CreateCameras runs.
            _zPlane = 5900.0f;


            // Assigned directly rather than through CurrentTimeOfDay, so UpdateTimeOfDay and its
            // bloom change do not run at startup.
            _timeOfDay = TimeOfDay.Day;
            _light = LightDay;
            _ghostBlock = true;
            _postProcessEnabled = true;

            // Reset before any asset is queued. LoadContent runs later, inside base.Initialize.
            _loadComplete = false;

            _musicVolume = MAX_MUSIC_VOLUME;
            _soundVolume = MAX_SFX_VOLUME;


            IsMouseVisible = true;

            // The viewport is read again here. The cast to float keeps the ratio fractional;
            // integer division would turn 1280/720 into 1.
            viewport = _device.Viewport;
            _isWidescreen = ((float)viewport.Width / _device.Viewport.Height) > 1.5f;

            // Variable time step: XNA calls Update once per Draw with the real elapsed time,
            // instead of a fixed 1/60 second, and every manager receives that GameTime.
            IsFixedTimeStep = false;

            IsFixedTimeStep = false;

            // Managers are initialized in this order, and the camera manager comes before
            // CreateCameras, which registers cameras with it. The 0.5f and 512 arguments are
            // passed through as they stand.
            _assetManager.Initialize();

            _physicsDebug.Initialize();

            _inputManager.Initialize();

            _textRenderer.Initialize();

            _tweenManager.Initialize();

            _stateManager.Initialize(0.5f);

            _shadowManager.Initialize(512);
            
            _particleManager.Initialize();

            _userData.Initialize();

            _cameraManager.Initialize();

            _postProcessManager.Initialize();

            _soundManager.Initialize();

            _profiler.Initialize();

            // Must follow both the camera manager's Initialize and the assignment of ZPlane,
            // because the menu camera's position uses ZPlane.
            CreateCameras();

            // XNA's base.Initialize initializes the components already added and then calls
            // LoadContent, so all of LoadContent and CreateStates runs inside this call.
            base.Initialize();

            // Created after base.Initialize has gone over the component list. The explicit
            // Initialize call below runs the step that list pass would otherwise have done.
            _gamerServices = new GamerServicesComponent(this);

            Components.Add(_gamerServices);

            _gamerServices.Initialize();

        }

        /// <summary>
        /// Registers four cameras under string names and makes "Menu" current. Any code that
        /// switches cameras must use these exact names.
        /// </summary>
        private void CreateCameras()
        {
            // Debug camera starting at (10, 20, 50) with default settings.
            Camera debugCamera = new DebugCamera(
                new Vector3(10.0f, 20.0f, 50.0f),
                new CameraSettings());

            _cameraManager.AddCamera("Debug", debugCamera);

            
            //Flat camera positioned above the x/y plane looking down
            Camera blocksCamera = new BlocksCamera(
                new CameraSettings());

            _cameraManager.AddCamera("Blocks", blocksCamera);
            


            //Camera that helps with the main menu screen
            Camera menuCamera = new MenuCamera(
                new Vector3(0.0f, 500.0f / 2.0f, ZPlane + 300.0f),
                new CameraSettings());

            _cameraManager.AddCamera("Menu", menuCamera);

            //Camera to render shadows from
            CameraSettings shadowSettings = new CameraSettings();
            shadowSettings.NearClip = 1.0f;
            shadowSettings.FarClip = 3000.0f;
            shadowSettings.AutoUpdate = true;
            shadowSettings.ProjectionType = ProjectionType.ORTHOGRAPHIC;
            shadowSettings.OrthographicWidthHeight = 500.0f;

            ShadowCamera shadowCamera = new ShadowCamera(
                shadowSettings);

            _cameraManager.AddCamera("Shadow", shadowCamera);

            //Start with this camera as the active camera
            _cameraManager.SetCurrentCamera("Menu");
        }

        /// <summary>
        /// Loads a few assets immediately, declares materials and post-process passes that refer to
        /// assets by key, and queues everything else with AddAssetToLoad. It finishes by calling
        /// CreateStates. A key named by a material, such as "TerrainDiffuseDay", must match a key
        /// queued further down.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            //Level Info Render Target
            RenderTarget2D levelInfoTarget = new RenderTarget2D(Device, 1000, 1000, 1, SurfaceFormat.Color);
            _assetManager.AddRenderTarget(levelInfoTarget, "LevelInfo");

            //Menu Render Target
            RenderTarget2D menuPanelTarget = new RenderTarget2D(Device, 500, 2000, 1, SurfaceFormat.Color);
            _assetManager.AddRenderTarget(menuPanelTarget, "MenuPanel");




            // The night song is loaded at once so the sound manager has a startup song before the
            // queue is processed. The day and dusk songs are queued further down.
            _assetManager.AddSong(Content.Load<Song>("Audio/Music/The Game Begins"), "MusicNight");

            _soundManager.SetStartupSong(_assetManager.GetSong("MusicNight"));


            // These textures and the Arial14 font are loaded synchronously because CreateStates,
            // at the end of this method, passes them straight into the Melroto, Splash and Load
            // states. Moving any of them to the queued list would hand those states textures that
            // are not loaded yet.
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/melrotomedia"), "Melroto");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/circlemask"), "CircleMask");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/BlocksIntro"), "Splash");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/ComingSoon"), "ComingSoon");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/load"), "Load");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/load_0"), "Load0");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/load_1"), "Load1");
            _assetManager.AddTexture(Content.Load<Texture2D>("Textures/GUI/load_2"), "Load2");

            _assetManager.AddFont(Content.Load<SpriteFont>("Fonts/Arial14"), "Arial14");

            //Nifty solid-color renderer
            _pixel = new Texture2D(GraphicsDevice, 1, 1);
            _pixel.SetData(new Color[] { Color.White });
            _assetManager.AddTexture(_pixel, "Pixel");


            // Reads back the Arial14 font loaded just above. Moving that font to the queue would
            // give the profiler a font that is not loaded yet.
            _profiler.Font = _assetManager.GetFont("Arial14");
            _profiler.Background = _pixel;

            //Materials

            //**Terrain Shadowed Materials

            Material terrainDayShadow = new Material("TerrainDayShadow", "Terrain");
            terrainDayShadow.TechniqueName = "TerrainShadows";


            // Each call binds a texture key to a named effect parameter. All three terrain
            // variants share the two detail textures and differ only in their diffuse key.
            terrainDayShadow.AddTextureParameter(
                "TerrainDiffuseDay", "DiffuseTexture", MaterialTextureType.TEXTURE);
            terrainDayShadow.AddTextureParameter(
                "TerrainDetail", "DetailTexture", MaterialTextureType.TEXTURE);
            terrainDayShadow.AddTextureParameter(
                "Terrain2Detail", "Detail2Texture", MaterialTextureType.TEXTURE);

            // 6000 / 6f is an int divided by a float, which gives 1000f; 166.67f is passed as
            // written. The same two values are repeated in all six terrain materials.
            terrainDayShadow.AddParameter("detailScale", 166.67f);
            terrainDayShadow.AddParameter("detail2Scale", (6000 / 6f));

            // This material receives shadows and asks for the shadow view-projection and the
            // shadow map texture. The unshadowed terrain variants below leave these flags at their
            // defaults.
            terrainDayShadow.ReceiveShadows = true;
            terrainDayShadow.ShadowViewProjection = true;
            terrainDayShadow.ShadowMapTexture = true;

            // Same as the day variant except for the "TerrainDiffuseDusk" texture key.
            Material terrainDuskShadow = new Material("TerrainDuskShadow", "Terrain");
            terrainDuskShadow.TechniqueName = "TerrainShadows";


            terrainDuskShadow.AddTextureParameter(
                "TerrainDiffuseDusk", "DiffuseTexture", MaterialTextureType.TEXTURE);
            terrainDuskShadow.AddTextureParameter(
                "TerrainDetail", "DetailTexture", MaterialTextureType.TEXTURE);
            terrainDuskShadow.AddTextureParameter(
                "Terrain2Detail", "Detail2Texture", MaterialTextureType.TEXTURE);

            terrainDuskShadow.AddParameter("detailScale", 166.67f);
            terrainDuskShadow.AddParameter("detail2Scale", (6000 / 6f));

            terrainDuskShadow.ReceiveShadows = true;
            terrainDuskShadow.ShadowViewProjection = true;
            terrainDuskShadow.ShadowMapTexture = true;

            // Same as the day variant except for the "TerrainDiffuseNight" texture key.
            Material terrainNightShadow = new Material("TerrainNightShadow", "Terrain");
            terrainNightShadow.TechniqueName = "TerrainShadows";


            terrainNightShadow.AddTextureParameter(
                "TerrainDiffuseNight", "DiffuseTexture", MaterialTextureType.TEXTURE);
            terrainNightShadow.AddTextureParameter(
                "TerrainDetail", "DetailTexture", MaterialTextureType.TEXTURE);
            terrainNightShadow.AddTextureParameter(
                "Terrain2Detail", "Detail2Texture", MaterialTextureType.TEXTURE);

            terrainNightShadow.AddParameter("detailScale", 166.67f);
            terrainNightShadow.AddParameter("detail2Scale", (6000 / 6f));

            terrainNightShadow.ReceiveShadows = true;
            terrainNightShadow.ShadowViewProjection = true;
            terrainNightShadow.ShadowMapTexture = true;

            //**Terrain Un-Shadowed Materials

            Material terrainDay = new Material("TerrainDay", "Terrain");

            terrainDay.AddTextureParameter(
                "TerrainDiffuseDay", "DiffuseTexture", MaterialTextureType.TEXTURE);
            terrainDay.AddTextureParameter(
                "TerrainDetail", "DetailTexture", MaterialTextureType.TEXTURE);
            terrainDay.AddTextureParameter(
                "Terrain2Detail", "Detail2Texture", MaterialTextureType.TEXTURE);

            terrainDay.AddParameter("detailScale", 166.67f);
            terrainDay.AddParameter("detail2Scale", (6000 / 6f));

            Material terrainDusk = new Material("TerrainDusk", "Terrain");

            terrainDusk.AddTextureParameter(
                "TerrainDiffuseDusk", "DiffuseTexture", MaterialTextureType.TEXTURE);
            terrainDusk.AddTextureParameter(
                "TerrainDetail", "DetailTexture", MaterialTextureType.TEXTURE);
            terrainDusk.AddTextureParameter(
                "Terrain2Detail", "Detail2Texture", MaterialTextureType.TEXTURE);

            terrainDusk.AddParameter("detailScale", 166.67f);
            terrainDusk.AddParameter("detail2Scale", (6000 / 6f));

            Material terrainNight = new Material("TerrainNight", "Terrain");

            terrainNight.AddTextureParameter(
                "TerrainDiffuseNight", "DiffuseTexture", MaterialTextureType.TEXTURE);
            terrainNight.AddTextureParameter(
                "TerrainDetail", "DetailTexture", MaterialTextureType.TEXTURE);
            terrainNight.AddTextureParameter(
                "Terrain2Detail", "Detail2Texture", MaterialTextureType.TEXTURE);

            terrainNight.AddParameter("detailScale", 166.67f);
            terrainNight.AddParameter("detail2Scale", (6000 / 6f));


            //Skies

            Material skyDay = new Material("SkyDay", "Basic");

            skyDay.AddTextureParameter(
                "SkyDay", "Texture", MaterialTextureType.TEXTURE);

            // Only SkyDay sets uvScale and uvOffset. SkyDusk and SkyNight bind just their texture.
            skyDay.AddParameter("uvScale", new Vector2(1.0f, 1.0f));
            skyDay.AddParameter("uvOffset", new Vector2(0.0f, 0.0f));

            Material skyDusk = new Material("SkyDusk", "Basic");

            skyDusk.AddTextureParameter(
                "SkyDusk", "Texture", MaterialTextureType.TEXTURE);

            Material skyNight = new Material("SkyNight", "Basic");

            skyNight.AddTextureParameter(
                "SkyNight", "Texture", MaterialTextureType.TEXTURE);

            //Blocks

            Material block = new Material("Block", "Normal");

            block.AddTextureParameter(
                "Block", "Texture", MaterialTextureType.TEXTURE);

            block.AddTextureParameter(
                "BlockNormals", "NormalMap", MaterialTextureType.TEXTURE);

            // These flags request the eye position, both light positions and the light colour,
            // along with the shadow inputs.
            block.EyePosition = true;
            block.LightPosition = true;
            block.Light2Position = true;
            block.LightColor = true;
            block.ReceiveShadows = true;
            block.ShadowViewProjection = true;
            block.ShadowMapTexture = true;

            //Block Batch

            Material blockBatch = new Material("BlockBatch", "NormalBatch");

            blockBatch.AddTextureParameter(
                "Block", "Texture", MaterialTextureType.TEXTURE);

            blockBatch.AddTextureParameter(
                "BlockNormals", "NormalMap", MaterialTextureType.TEXTURE);

            blockBatch.EyePosition = true;
            blockBatch.LightPosition = true;
            blockBatch.Light2Position = true;
            blockBatch.LightColor = true;
            blockBatch.ReceiveShadows = true;
            blockBatch.ShadowViewProjection = true;
            blockBatch.ShadowMapTexture = true;


            //TNT Block

            Material explosionBlock = new Material("ExplosionBlock", "Normal");

            explosionBlock.AddTextureParameter(
                "TNT", "Texture", MaterialTextureType.TEXTURE);

            explosionBlock.AddTextureParameter(
                "TNTNormal", "NormalMap", MaterialTextureType.TEXTURE);

            explosionBlock.EyePosition = true;
            explosionBlock.LightPosition = true;
            explosionBlock.Light2Position = true;
            explosionBlock.LightColor = true;
            explosionBlock.AddParameter("normalAmount", 0.75f);
            explosionBlock.AddParameter("specularity", 0f);
            explosionBlock.ReceiveShadows = true;
            explosionBlock.ShadowViewProjection = true;
            explosionBlock.ShadowMapTexture = true;

            //TNT Block Batch

            Material explosionBatch = new Material("ExplosionBatch", "NormalBatch");

            explosionBatch.AddTextureParameter(
                "TNT", "Texture", MaterialTextureType.TEXTURE);

            explosionBatch.AddTextureParameter(
                "TNTNormal", "NormalMap", MaterialTextureType.TEXTURE);

            explosionBatch.EyePosition = true;
            explosionBatch.LightPosition = true;
            explosionBatch.Light2Position = true;
            explosionBatch.LightColor = true;
            explosionBatch.AddParameter("normalAmount", 0.75f);
            explosionBatch.AddParameter("specularity", 0f);
            explosionBatch.ReceiveShadows = true;
            explosionBatch.ShadowViewProjection = true;
            explosionBatch.ShadowMapTexture = true;

            // Batched block material for the menu: alpha-blended, with zero ambient, and no shadow
            // flags set.
            Material menuBlock = new Material("MenuBlock", "NormalBatch");

            menuBlock.AddTextureParameter(
                "Block", "Texture", MaterialTextureType.TEXTURE);

            menuBlock.AddTextureParameter(
                "BlockNormals", "NormalMap", MaterialTextureType.TEXTURE);

            menuBlock.Alpha = AlphaType.ALPHA_BLEND;
            menuBlock.EyePosition = true;
            menuBlock.LightPosition = true;
            menuBlock.Light2Position = true;
            menuBlock.LightColor = true;
            menuBlock.AddParameter("ambient", new Vector3(0.0f, 0.0f, 0.0f));
            menuBlock.UseDiffuseAlpha = false; //Mixing per batch and per vertex alpha doesn't seem to work

            // Binds the "MenuPanel" render target created at the top of LoadContent, blends it
            // with alpha, and turns all shadow inputs off.
            Material menuPanel = new Material("MenuPanel", "BasicBatch");

            menuPanel.AddTextureParameter(
                "MenuPanel", "Texture", MaterialTextureType.TEXTURE_RENDER_TARGET);

            menuPanel.Alpha = AlphaType.ALPHA_BLEND;
            menuPanel.ReceiveShadows = false;
            menuPanel.ShadowViewProjection = false;
            menuPanel.ShadowMapTexture = false;

            //Medal Materials

            Material gold = new Material("Gold", "Basic");

            gold.AddTextureParameter(
                "Gold", "Texture", MaterialTextureType.TEXTURE);

            gold.Alpha = AlphaType.ALPHA_BLEND;
            gold.ReceiveShadows = false;
            gold.ShadowViewProjection = false;
            gold.ShadowMapTexture = false;

            Material silver = new Material("Silver", "Basic");

            silver.AddTextureParameter(
                "Silver", "Texture", MaterialTextureType.TEXTURE);

            silver.Alpha = AlphaType.ALPHA_BLEND;
            silver.ReceiveShadows = false;
            silver.ShadowViewProjection = false;
            silver.ShadowMapTexture = false;

            Material bronze = new Material("Bronze", "Basic");

            bronze.AddTextureParameter(
                "Bronze", "Texture", MaterialTextureType.TEXTURE);

            bronze.Alpha = AlphaType.ALPHA_BLEND;
            bronze.ReceiveShadows = false;
            bronze.ShadowViewProjection = false;
            bronze.ShadowMapTexture = false;

            Material goldPerfection = new Material("GoldPerfection", "Basic");

            goldPerfection.AddTextureParameter(
                "GoldPerfection", "Texture", MaterialTextureType.TEXTURE);

            goldPerfection.Alpha = AlphaType.ALPHA_BLEND;
            goldPerfection.ReceiveShadows = false;
            goldPerfection.ShadowViewProjection = false;
            goldPerfection.ShadowMapTexture = false;

            Material silverPerfection = new Material("SilverPerfection", "Basic");

            silverPerfection.AddTextureParameter(
                "SilverPerfection", "Texture", MaterialTextureType.TEXTURE);

            silverPerfection.Alpha = AlphaType.ALPHA_BLEND;
            silverPerfection.ReceiveShadows = false;
            silverPerfection.ShadowViewProjection = false;
            silverPerfection.ShadowMapTexture = false;

            Material bronzePerfection = new Material("BronzePerfection", "Basic");

            bronzePerfection.AddTextureParameter(
                "BronzePerfection", "Texture", MaterialTextureType.TEXTURE);

            bronzePerfection.Alpha = AlphaType.ALPHA_BLEND;
            bronzePerfection.ReceiveShadows = false;
            bronzePerfection.ShadowViewProjection = false;
            bronzePerfection.ShadowMapTexture = false;

            //Win Screen

            //LevelInfo

            Material levelInfo = new Material("LevelInfo", "Basic");

            levelInfo.AddTextureParameter(
                "LevelInfo", "Texture", MaterialTextureType.TEXTURE_RENDER_TARGET);

            levelInfo.Alpha = AlphaType.ALPHA_BLEND;
            levelInfo.DepthRead = false;
            levelInfo.ReceiveShadows = false;
            levelInfo.ShadowViewProjection = false;
            levelInfo.ShadowMapTexture = false;

            //Platforms
            Material platform = new Material("Platform", "Normal");

            platform.AddTextureParameter(
                "Platform", "Texture", MaterialTextureType.TEXTURE);

            platform.AddTextureParameter(
                "PlatformNormal", "NormalMap", MaterialTextureType.TEXTURE);

            platform.EyePosition = true;
            platform.LightPosition = true;
            platform.Light2Position = true;
            platform.LightColor = true;
            platform.AddParameter("normalAmount", 0.25f);
            platform.ReceiveShadows = true;
            platform.ShadowViewProjection = true;
            platform.ShadowMapTexture = true;
 
            // Same textures as Platform, drawn alpha-blended at alpha 0.5. It neither receives nor
            // casts shadows, so the translucent copy leaves no shadow on the scene.
            Material ghostPlatform = new Material("GhostPlatform", "Normal");

            ghostPlatform.AddTextureParameter(
                "Platform", "Texture", MaterialTextureType.TEXTURE);

            ghostPlatform.AddTextureParameter(
                "PlatformNormal", "NormalMap", MaterialTextureType.TEXTURE);

            ghostPlatform.EyePosition = true;
            ghostPlatform.LightPosition = true;
            ghostPlatform.Light2Position = true;
            ghostPlatform.LightColor = true;
            ghostPlatform.Alpha = AlphaType.ALPHA_BLEND;
            ghostPlatform.AddParameter("normalAmount", 0.25f);
            ghostPlatform.AddParameter("alpha", 0.5f);
            ghostPlatform.ReceiveShadows = false;
            ghostPlatform.ShadowViewProjection = false;
            ghostPlatform.ShadowMapTexture = false;
            ghostPlatform.CastShadows = false;

            //Platform Child Materials

            //Fire

            Material platformFire = new Material("PlatformFire", "Basic");

            platformFire.AddTextureParameter(
                "FireAnimation", "Texture", MaterialTextureType.TEXTURE_ANIMATION);


            platformFire.SetAnimatedTextureTime("FireAnimation",0.1f);
            // Additive blending with DepthWrite off, so the flame brightens what is behind it
            // without blocking later geometry in the depth buffer. The flare below uses the same
            // pair.
            platformFire.Alpha = AlphaType.ADDITIVE;
            platformFire.ReceiveShadows = false;
            platformFire.ShadowViewProjection = false;
            platformFire.ShadowMapTexture = false;
            platformFire.DepthWrite = false;

            //Flare

            Material platformFlare = new Material("PlatformFlare", "Basic");
           
            platformFlare.AddTextureParameter(
                "LightFlare", "Texture", MaterialTextureType.TEXTURE);
            
            platformFlare.AddParameter("color", new Vector3(0.3f, 0.2f, 0.2f));
            platformFlare.Alpha = AlphaType.ADDITIVE;
            platformFlare.ReceiveShadows = false;
            platformFlare.ShadowViewProjection = false;
            platformFlare.ShadowMapTexture = false;
            platformFlare.DepthWrite = false;

            //Crates

            Material crate = new Material("Crate", "Normal");

            crate.AddTextureParameter(
                "Crate", "Texture", MaterialTextureType.TEXTURE);

            crate.AddTextureParameter(
                "CrateNormal", "NormalMap", MaterialTextureType.TEXTURE);

            crate.EyePosition = true;
            crate.LightPosition = true;
            crate.Light2Position = true;
            crate.LightColor = true;
            crate.AddParameter("normalAmount", 0.25f);
            crate.AddParameter("specularity", 0f);
            crate.ReceiveShadows = true;
            crate.ShadowViewProjection = true;
            crate.ShadowMapTexture = true;


            // Translucent counterpart of Crate with the same settings plus alpha 0.5 and alpha
            // blending, and with shadows off in both directions, as for GhostPlatform.
            Material ghostCrate = new Material("GhostCrate", "Normal");

            ghostCrate.AddTextureParameter(
                "Crate", "Texture", MaterialTextureType.TEXTURE);

            ghostCrate.AddTextureParameter(
                "CrateNormal", "NormalMap", MaterialTextureType.TEXTURE);


            ghostCrate.EyePosition = true;
            ghostCrate.LightPosition = true;
            ghostCrate.Light2Position = true;
            ghostCrate.LightColor = true;
            ghostCrate.Alpha = AlphaType.ALPHA_BLEND;
            ghostCrate.AddParameter("normalAmount", 0.25f);
            ghostCrate.AddParameter("specularity", 0f);
            ghostCrate.AddParameter("alpha", 0.5f);
            ghostCrate.ReceiveShadows = false;
            ghostCrate.ShadowViewProjection = false;
            ghostCrate.ShadowMapTexture = false;
            ghostCrate.CastShadows = false;

            //Environment
            Material islandGrass = new Material("IslandGrass", "LitWithShadows");

            islandGrass.AddTextureParameter(
                "IslandGrass", "Texture", MaterialTextureType.TEXTURE);

            islandGrass.EyePosition = true;
            islandGrass.LightPosition = true;
            islandGrass.Light2Position = true;
            islandGrass.LightColor = true;
            islandGrass.UseDiffuseAlpha = true;
            islandGrass.AddParameter("specularity", 0f);
            islandGrass.ReceiveShadows = true;
            islandGrass.ShadowViewProjection = true;
            islandGrass.ShadowMapTexture = true;
            islandGrass.Alpha = AlphaType.ALPHA_TEST;


            // Back-face culling is off so both faces of the skirt draw. No shadow flags are set
            // here; its shadow is cast by IslandSkirtShadowCast, which uses the same texture.
            Material islandSkirt = new Material("IslandSkirt", "LitWithShadows");

            islandSkirt.AddTextureParameter(
                "IslandSkirt", "Texture", MaterialTextureType.TEXTURE);

            islandSkirt.EyePosition = true;
            islandSkirt.LightPosition = true;
            islandSkirt.Light2Position = true;
            islandSkirt.LightColor = true;
            islandSkirt.UseDiffuseAlpha = true;
            islandSkirt.AddParameter("specularity", 0f);
            islandSkirt.Alpha = AlphaType.ALPHA_TEST;
            islandSkirt.CullMode = CullMode.None;


            // uvScale (2,2) tiles the rock texture twice on each axis. This is the only material
            // here that sets both ambient (0.2) and uvScale.
            Material islandRock = new Material("IslandRock", "Normal");

            islandRock.AddTextureParameter(
                "IslandRock", "Texture", MaterialTextureType.TEXTURE);

            islandRock.AddTextureParameter(
                "IslandRockNormal", "NormalMap", MaterialTextureType.TEXTURE);

            islandRock.EyePosition = true;
            islandRock.LightPosition = true;
            islandRock.Light2Position = true;
            islandRock.LightColor = true;
            islandRock.AddParameter("normalAmount", 0.5f);
            islandRock.AddParameter("specularity", 32.0f);
            islandRock.AddParameter("ambient", new Vector3(0.2f, 0.2f, 0.2f));
            islandRock.AddParameter("uvScale", new Vector2(2,2));
            islandRock.ReceiveShadows = true;
            islandRock.ShadowViewProjection = true;
            islandRock.ShadowMapTexture = true;

            // Tree and Fern share the same setup: alpha test, no culling and specularity 128. They
            // differ only in texture key.
            Material tree = new Material("Tree", "LitWithShadows");

            tree.AddTextureParameter(
                "Tree", "Texture", MaterialTextureType.TEXTURE);

            tree.EyePosition = true;
            tree.LightPosition = true;
            tree.Light2Position = true;
            tree.LightColor = true;
            tree.UseDiffuseAlpha = true;
            tree.AddParameter("specularity", 128.0f);
            tree.ReceiveShadows = true;
            tree.ShadowViewProjection = true;
            tree.ShadowMapTexture = true;
            tree.Alpha = AlphaType.ALPHA_TEST;
            tree.CullMode = CullMode.None;


            Material fern = new Material("Fern", "LitWithShadows");

            fern.AddTextureParameter(
                "Fern", "Texture", MaterialTextureType.TEXTURE);

            fern.EyePosition = true;
            fern.LightPosition = true;
            fern.Light2Position = true;
            fern.LightColor = true;
            fern.UseDiffuseAlpha = true;
            fern.AddParameter("specularity", 128.0f);
            fern.ReceiveShadows = true;
            fern.ShadowViewProjection = true;
            fern.ShadowMapTexture = true;
            fern.Alpha = AlphaType.ALPHA_TEST;
            fern.CullMode = CullMode.None;



            // Unlike Tree and Fern, Rock sets Alpha to NONE and culls clockwise faces explicitly.
            Material rock = new Material("Rock", "LitWithShadows");

            rock.AddTextureParameter(
                "Rock", "Texture", MaterialTextureType.TEXTURE);

            rock.EyePosition = true;
            rock.LightPosition = true;
            rock.Light2Position = true;
            rock.LightColor = true;
            rock.AddParameter("specularity", 128.0f);
            rock.ReceiveShadows = true;
            rock.ShadowViewProjection = true;
            rock.ShadowMapTexture = true;
            rock.Alpha = AlphaType.NONE;
            rock.CullMode = CullMode.CullClockwiseFace;

            //Lanterns


            //Lantern
            Material lantern = new Material("Lantern", "NormalBatch");

            lantern.AddTextureParameter(
                "Lantern", "Texture", MaterialTextureType.TEXTURE);

            lantern.AddTextureParameter(
                "LanternNormal", "NormalMap", MaterialTextureType.TEXTURE);

            lantern.EyePosition = true;
            lantern.LightPosition = true;
            lantern.Light2Position = true;
            lantern.LightColor = true;
            lantern.AddParameter("normalAmount", 1.0f);
            lantern.AddParameter("specularity", 16.0f);
            lantern.ReceiveShadows = false;
            lantern.ShadowViewProjection = true;
            lantern.ShadowMapTexture = true;

            //Lantern Child Materials

            //Fill
            Material lanternFill = new Material("LanternFill", "DoubleScroll");

            lanternFill.Time = true;

            lanternFill.AddTextureParameter(
                "Goopy", "Texture", MaterialTextureType.TEXTURE);

            lanternFill.AddTextureParameter(
                "Goopy", "Texture2", MaterialTextureType.TEXTURE);

            lanternFill.AddParameter("uvScale", new Vector2(0.5f, 1.0f));
            lanternFill.AddParameter("uvAnim", new Vector2(0.25f, 0.5f));

            lanternFill.AddParameter("uvScale2", new Vector2(0.75f, 1.25f));
            lanternFill.AddParameter("uvAnim2", new Vector2(-0.1f, -0.4f));

            lanternFill.AddParameter("color", new Vector3(0.5f, 0.6f, 0.8f));
            lanternFill.AddParameter("color2", new Vector3(0.5f, 0.6f, 0.8f));
    
            //Flare
            Material lanternFlare = new Material("LanternFlare", "Basic");

            lanternFlare.AddTextureParameter(
                "LightFlare", "Texture", MaterialTextureType.TEXTURE);

            lanternFlare.AddParameter("color", new Vector3(1.0f, 0.65f, 0.55f));
            lanternFlare.Alpha = AlphaType.ADDITIVE;
            lanternFlare.ReceiveShadows = false;
            lanternFlare.ShadowViewProjection = false;
            lanternFlare.ShadowMapTexture = false;
            lanternFlare.DepthWrite = false;


            //Shadow Materials
            Material shadow = new Material("Shadow", "Shadow");

            shadow.CullMode = CullMode.CullClockwiseFace;
            shadow.UseShadowCamera = true;
            shadow.TechniqueName = "Shadow";


            Material islandSkirtShadowCast = new Material("IslandSkirtShadowCast", "Shadow");

            islandSkirtShadowCast.CullMode = CullMode.CullClockwiseFace;
            islandSkirtShadowCast.UseShadowCamera = true;
            // Uses the "ShadowWithAlpha" technique and binds the skirt texture, so the cut-out
            // parts of the skirt's texture cast no shadow.
            islandSkirtShadowCast.TechniqueName = "ShadowWithAlpha";
            islandSkirtShadowCast.AddTextureParameter(
                "IslandSkirt", "Texture", MaterialTextureType.TEXTURE);

            Material treeShadowCast = new Material("TreeShadowCast", "Shadow");

            treeShadowCast.UseShadowCamera = true;
            treeShadowCast.TechniqueName = "Shadow";
            treeShadowCast.CullMode = CullMode.None;

            Material terrainShadowCast = new Material("TerrainShadowCast", "Shadow");

            terrainShadowCast.UseShadowCamera = true;
            terrainShadowCast.TechniqueName = "Shadow";


            // Batched shadow caster on the "ShadowBatch" effect.
            Material shadowBatch = new Material("ShadowBatch", "ShadowBatch");

            shadowBatch.CullMode = CullMode.CullClockwiseFace;
            shadowBatch.UseShadowCamera = true;
            shadowBatch.TechniqueName = "Shadow";

            //Populate all of the materials
            
            _assetManager.AddMaterialToPopulate(skyDay);
            _assetManager.AddMaterialToPopulate(skyDusk);
            _assetManager.AddMaterialToPopulate(skyNight);

            _assetManager.AddMaterialToPopulate(terrainDay);
            _assetManager.AddMaterialToPopulate(terrainDusk);
            _assetManager.AddMaterialToPopulate(terrainNight);

            _assetManager.AddMaterialToPopulate(terrainDayShadow);
            _assetManager.AddMaterialToPopulate(terrainDuskShadow);
            _assetManager.AddMaterialToPopulate(terrainNightShadow);

            _assetManager.AddMaterialToPopulate(block);
            _assetManager.AddMaterialToPopulate(blockBatch);

            _assetManager.AddMaterialToPopulate(explosionBlock);
            _assetManager.AddMaterialToPopulate(explosionBatch);

            _assetManager.AddMaterialToPopulate(shadowBatch);

            _assetManager.AddMaterialToPopulate(menuBlock);
            _assetManager.AddMaterialToPopulate(menuPanel);

            _assetManager.AddMaterialToPopulate(gold);
            _assetManager.AddMaterialToPopulate(silver);
            _assetManager.AddMaterialToPopulate(bronze);
            _assetManager.AddMaterialToPopulate(goldPerfection);
            _assetManager.AddMaterialToPopulate(silverPerfection);
            _assetManager.AddMaterialToPopulate(bronzePerfection);

            _assetManager.AddMaterialToPopulate(levelInfo);

            _assetManager.AddMaterialToPopulate(platform);
            _assetManager.AddMaterialToPopulate(ghostPlatform);


            _assetManager.AddMaterialToPopulate(platformFire);
            _assetManager.AddMaterialToPopulate(platformFlare);

            _assetManager.AddMaterialToPopulate(crate);
            _assetManager.AddMaterialToPopulate(ghostCrate);

            _assetManager.AddMaterialToPopulate(shadow);
            _assetManager.AddMaterialToPopulate(terrainShadowCast);
            _assetManager.AddMaterialToPopulate(islandSkirtShadowCast);
            _assetManager.AddMaterialToPopulate(islandGrass);
            _assetManager.AddMaterialToPopulate(islandSkirt);
            _assetManager.AddMaterialToPopulate(islandRock);

            _assetManager.AddMaterialToPopulate(tree);
            _assetManager.AddMaterialToPopulate(treeShadowCast);
            _assetManager.AddMaterialToPopulate(fern);

            _assetManager.AddMaterialToPopulate(rock);

            _assetManager.AddMaterialToPopulate(lantern);
            _assetManager.AddMaterialToPopulate(lanternFill);
            _assetManager.AddMaterialToPopulate(lanternFlare);

            //Post-Processing

            
            BloomExtract bloomExtract = new BloomExtract("BloomExtract", "BloomExtract", 0.5f);
            GaussianBlur gaussianBlurX = new GaussianBlur("GaussianBlurX", "GaussianBlur", BlurDirection.X, 8);
            GaussianBlur gaussianBlurY = new GaussianBlur("GaussianBlurY", "GaussianBlur", BlurDirection.Y, 8);

            BloomCombine bloomCombine = new BloomCombine("BloomCombine", "BloomCombine", 1.25f, 1.0f, 1.0f, 1.0f);

            // Registered in extract, blur X, blur Y, combine order.
            _assetManager.AddPostProcessToPopulate(bloomExtract);
            _assetManager.AddPostProcessToPopulate(gaussianBlurX);
            _assetManager.AddPostProcessToPopulate(gaussianBlurY);
            _assetManager.AddPostProcessToPopulate(bloomCombine);
            
            //Now load all of the assets

            //Audio
            _assetManager.AddAssetToLoad("Audio/Music/Sunny Skies", "MusicDay", AssetType.SONG);
            _assetManager.AddAssetToLoad("Audio/Music/As The Sun Goes Down", "MusicDusk", AssetType.SONG);

            _assetManager.AddAssetToLoad("Audio/Sounds/Explosion", "Explosion", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Failure", "Failure", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/NextLevel", "NextLevel", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Select_01", "Select1", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Select_02", "Select2", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Select_03", "Select3", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Select_04", "Select4", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Success", "Success", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Thruster", "Thruster", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/MoveIn", "MoveIn", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/MoveOut", "MoveOut", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/OptionChange", "OptionChange", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/PlatformHit_01", "Platform1", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/PlatformHit_02", "Platform2", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/PlatformHit_03", "Platform3", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/StateChange", "StateChange", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Tower_LargeLight2", "TowerLarge", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/Tower_SmallLight2", "TowerSmall", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/WinPerfection", "Perfection", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/WoodHit_01", "Wood1", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/WoodHit_02", "Wood2", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/WoodHit_03", "Wood3", AssetType.SOUND);
            _assetManager.AddAssetToLoad("Audio/Sounds/WoodHit_04", "Wood4", AssetType.SOUND);



            //Fonts
            _assetManager.AddAssetToLoad("Fonts/Arial20Bold", "Arial20Bold", AssetType.FONT);
            _assetManager.AddAssetToLoad("Fonts/BlocksExtraSmall", "BlocksExtraSmall", AssetType.FONT);
            _assetManager.AddAssetToLoad("Fonts/BlocksSmall", "BlocksSmall", AssetType.FONT);
            _assetManager.AddAssetToLoad("Fonts/BlocksMedium", "BlocksMedium", AssetType.FONT);
            _assetManager.AddAssetToLoad("Fonts/BlocksLarge", "BlocksLarge", AssetType.FONT);
            _assetManager.AddAssetToLoad("Fonts/BlocksExtraLarge", "BlocksExtraLarge", AssetType.FONT);

            //Models

            //Terrain Base Model
            _assetManager.AddAssetToLoad("Terrain/Height", "Terrain", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/Box", "Box", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/plane", "Plane", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/platform", "Platform", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/crate", "Crate", AssetType.MODEL);
            // The "crateNoCross" model is stored under the key "TNT".
            _assetManager.AddAssetToLoad("Models/crateNoCross", "TNT", AssetType.MODEL);

            _assetManager.AddAssetToLoad("Models/Wedge", "Wedge", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/HalfWedge", "HalfWedge", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/QuarterWedge", "QuarterWedge", AssetType.MODEL);


            _assetManager.AddAssetToLoad("Models/islandRock", "IslandRock", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/islandGrass", "IslandGrass", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/islandSkirt", "IslandSkirt", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/IslandHullTop", "IslandHullTop", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/IslandHullBottom", "IslandHullBottom", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/tree", "Tree", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/fern", "Fern", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/rock", "Rock", AssetType.MODEL);

            _assetManager.AddAssetToLoad("Models/lantern", "Lantern", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/lanternWing", "LanternWing", AssetType.MODEL);
            _assetManager.AddAssetToLoad("Models/lanternFill", "LanternFill", AssetType.MODEL);



            //Effects

            _assetManager.AddAssetToLoad("Effects/Normal", "Normal", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/NormalBatch", "NormalBatch", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/LitWithShadows", "LitWithShadows", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/Particle", "Particle", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/Terrain", "Terrain", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/Sky", "Sky", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/Basic", "Basic", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/BasicBatch", "BasicBatch", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/DoubleScroll", "DoubleScroll", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/Shadow", "Shadow", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/ShadowBatch", "ShadowBatch", AssetType.EFFECT);

            _assetManager.AddAssetToLoad("Effects/PostProcess/BloomExtract", "BloomExtract", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/PostProcess/GaussianBlur", "GaussianBlur", AssetType.EFFECT);
            _assetManager.AddAssetToLoad("Effects/PostProcess/BloomCombine", "BloomCombine", AssetType.EFFECT);
            


            //Levels 
            _assetManager.AddAssetToLoad("Levels/levels", "Manifest", AssetType.LEVEL_MANIFEST);

            //Tutorials            
            _assetManager.AddTutorialToLevel(0, "Tutorial_1_1");
            _assetManager.AddTutorialToLevel(0, "Tutorial_1_2");
            _assetManager.AddTutorialToLevel(0, "Tutorial_1_3");
            _assetManager.AddTutorialToLevel(0, "Tutorial_1_4");
            _assetManager.AddTutorialToLevel(0, "Tutorial_1_5");
            _assetManager.AddTutorialToLevel(1, "Tutorial_2_1");
            _assetManager.AddTutorialToLevel(2, "Tutorial_3_1");
            _assetManager.AddTutorialToLevel(2, "Tutorial_3_2");
            _assetManager.AddTutorialToLevel(2, "Tutorial_3_3");
            _assetManager.AddTutorialToLevel(3, "Tutorial_4_1");
            _assetManager.AddTutorialToLevel(4, "Tutorial_5_1");
            _assetManager.AddTutorialToLevel(4, "Tutorial_5_2");

            _assetManager.AddAssetToLoad("Levels/Screenshots/SampleSS", "SampleSS", AssetType.TEXTURE);

            //Sky
            _assetManager.AddAssetToLoad("Textures/Sky/SkyDay", "SkyDay", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Sky/SkyDusk", "SkyDusk", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Sky/SkyNight", "SkyNight", AssetType.TEXTURE);


            //GUI Elements
            _assetManager.AddAssetToLoad("Textures/GUI/logos", "Logos", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/arrow_head", "ArrowHead", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Locked", "Locked", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Countdown_1", "Countdown1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Countdown_2", "Countdown2", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Countdown_3", "Countdown3", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Countdown_Go", "CountdownGo", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/GUI/MedalGold", "Gold", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/MedalSilver", "Silver", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/MedalBronze", "Bronze", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/MedalGoldPerf", "GoldPerfection", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/MedalSilverPerf", "SilverPerfection", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/MedalBronzePerf", "BronzePerfection", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/GUI/LevelThumbnailFrame", "Frame", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/LevelSelectMainMenu", "LevelSelectMainMenu", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/LevelSelectOptions", "LevelSelectOptions", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/ReturnToGame", "ReturnToGame", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/GUIBackground", "GUIBackground", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/GUI/Win_Decent", "WinDecent", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Win_Good", "WinGood", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Win_Jawesome", "WinJawesome", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Win_Perfection", "WinPerfection", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Message_LevelLocked", "Message_LevelLocked", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/WinScreen_BtnMenu", "WinButtonMenu", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/WinScreen_BtnNext", "WinButtonNext", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/WinScreen_BtnReplay", "WinButtonReplay", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/WinScreen_Success", "WinSuccess", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/WinScreen_NewRecord", "WinRecord", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/WinScreen_NewLevels", "WinLevels", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/FailScreen_Failed", "Failed", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/replay", "Replay", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/Restart", "Restart", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/GUI/UnlockFullVersion", "UnlockFullVersion", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/GUI/ReplayAvailable", "ReplayAvailable", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/GUI/ClearDataAsk", "ClearDataAsk", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/ClearDataDone", "ClearDataDone", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/GUI/ClearData", "ClearData", AssetType.TEXTURE);

            //Options Screen
            _assetManager.AddAssetToLoad("Textures/Options/audio", "AudioHeader", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/graphics", "GraphicsHeader", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/game", "GameHeader", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Options/checked", "Checked", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/unchecked", "Unchecked", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Options/bloom", "OptionBloom", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/ghost", "OptionGhost", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/music", "OptionMusic", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/sfx", "OptionSFX", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Options/reverse", "OptionsReverse", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Options/close", "OptionClose", AssetType.TEXTURE);

            //Particles        
            _assetManager.AddAssetToLoad("Textures/Particles/Flare", "Flare", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Particles/fire", "Fire", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Particles/smoke", "Smoke", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Particles/leaf1", "Leaf", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Particles/firefly", "Firefly", AssetType.TEXTURE);
            


            //Terrain
            _assetManager.AddAssetToLoad("Textures/Terrain/detail", "TerrainDetail", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Terrain/detail2", "Terrain2Detail", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Terrain/DiffuseDay", "TerrainDiffuseDay", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Terrain/DiffuseDusk", "TerrainDiffuseDusk", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Terrain/DiffuseNight", "TerrainDiffuseNight", AssetType.TEXTURE);

            //Entities
            _assetManager.AddAssetToLoad("Textures/Entities/platform", "Platform", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/platform_norm", "PlatformNormal", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/crate", "Crate", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/crate_norm", "CrateNormal", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/island_grass", "IslandGrass", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/island_rock", "IslandRock", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/island_rock_norm", "IslandRockNormal", AssetType.TEXTURE);

            // The file "ivy2" is stored under "IslandSkirt", the key used by the skirt material
            // and its shadow caster.
            _assetManager.AddAssetToLoad("Textures/Entities/ivy2", "IslandSkirt", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/tree", "Tree", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/fern_diffuse", "Fern", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/rock", "Rock", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/Lantern", "Lantern", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/Lantern_norm", "LanternNormal", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/flare", "LightFlare", AssetType.TEXTURE);

            // The flame files are queued here as plain textures and queued again below as frames
            // of "FireAnimation".
            _assetManager.AddAssetToLoad("Textures/Entities/fTex1", "Flame1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/fTex2", "Flame2", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/fTex3", "Flame3", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/Goopy", "Goopy", AssetType.TEXTURE);

            _assetManager.AddAssetToLoad("Textures/Entities/crateTNT", "TNT", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Entities/crateTNT_norm", "TNTNormal", AssetType.TEXTURE);



            //Tutorial Boards
            _assetManager.AddAssetToLoad("Textures/Tutorials/1_1", "Tutorial_1_1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/1_2", "Tutorial_1_2", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/1_3", "Tutorial_1_3", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/1_4", "Tutorial_1_4", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/1_5", "Tutorial_1_5", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/2_1", "Tutorial_2_1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/3_1", "Tutorial_3_1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/3_2", "Tutorial_3_2", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/3_3", "Tutorial_3_3", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/4_1", "Tutorial_4_1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/5_1", "Tutorial_5_1", AssetType.TEXTURE);
            _assetManager.AddAssetToLoad("Textures/Tutorials/5_2", "Tutorial_5_2", AssetType.TEXTURE);

            //Other Animations
            _assetManager.AddAssetToLoad("Textures/Entities/fTex1", "FireAnimation", AssetType.TEXTURE_ANIMATED);
            _assetManager.AddAssetToLoad("Textures/Entities/fTex2", "FireAnimation", AssetType.TEXTURE_ANIMATED);
            _assetManager.AddAssetToLoad("Textures/Entities/fTex3", "FireAnimation", AssetType.TEXTURE_ANIMATED);

            
            //Skinning Algorithm Textures
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_01", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_02", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_03", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_04", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_05", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_06", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_07", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_08", "Block", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_09", "Block", AssetType.TEXTURE_ATLAS);

            _assetManager.AddAssetToLoad("Textures/Blocks/Block_01_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_02_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_03_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_04_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_05_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_06_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_07_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_08_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            _assetManager.AddAssetToLoad("Textures/Blocks/Block_09_norm", "BlockNormals", AssetType.TEXTURE_ATLAS);
            
            
            // Called last, and it uses only the textures loaded at once above. The queued assets
            // are not yet readable at this point.
            CreateStates();

        }

        /// <summary>
        /// Builds every state, registers each under a name, initializes them all, and then shows
        /// and activates only the Melroto state.
        /// </summary>
        public void CreateStates()
        {

            // Reuses the 1x1 white texture that LoadContent stored under "Pixel".
            _stateManager.Pixel = _assetManager.GetTexture("Pixel");

            // The loading state gets four textures in the order Load, Load0, Load1, Load2, all
            // loaded immediately in LoadContent.
            LoadState loadState = new LoadState(new Texture2D[]{
                _assetManager.GetTexture("Load"),
                _assetManager.GetTexture("Load0"),
                _assetManager.GetTexture("Load1"),
                _assetManager.GetTexture("Load2")
            });

            GameState gameState = new GameState();

            MelrotoState melrotoState = new MelrotoState(
                _assetManager.GetTexture("Melroto"),
                _assetManager.GetTexture("CircleMask"));

            SplashState splashState = new SplashState(_assetManager.GetTexture("Splash"));

            MenuState menuState = new MenuState();
            LevelSelectState levelSelectState = new LevelSelectState();
            //This state allows separate render targets, so we need to disable post-processing for it
            levelSelectState.AllowPostProcess = false;

            // Uses the same white pixel texture with the colour white.
            SolidState solidState = new SolidState(_pixel, Color.White);

            OptionState optionState = new OptionState();

            ClearDataState clearDataState = new ClearDataState();

            CreditsState creditsState = new CreditsState();

            // These names are the keys other code uses to switch between states. Renaming a state
            // here breaks any switch that uses the old string.
            _stateManager.AddState(gameState, "Game");
            _stateManager.AddState(melrotoState, "Melroto");
            _stateManager.AddState(splashState, "Splash");
            _stateManager.AddState(loadState, "Load");
            _stateManager.AddState(menuState, "Menu");
            _stateManager.AddState(levelSelectState, "LevelSelect");
            _stateManager.AddState(clearDataState, "ClearData");

            _stateManager.AddState(optionState, "Option");
            _stateManager.AddState(solidState, "Solid");

            _stateManager.AddState(creditsState, "Credits");

            // Initialize is called only after every state has been added. That way, a state that
            // looks up another by name during its Initialize will find it registered.
            loadState.Initialize();
            gameState.Initialize();
            melrotoState.Initialize();
            splashState.Initialize();
            menuState.Initialize();
            levelSelectState.Initialize();
            optionState.Initialize();
            clearDataState.Initialize();

            solidState.Initialize();

            creditsState.Initialize();

            // Only the Melroto state is shown and activated at start-up. Every other state stays
            // registered but inactive until something switches to it by name.
            melrotoState.Show();
            melrotoState.Activate();
        }

        protected override void UnloadContent()
        {
            // Releases the physics singleton and stops the music when XNA unloads content at
            // shutdown.
            _blocksPhysics.Dispose();

            _soundManager.StopMusic();
        }

        /// <summary>
        /// Handles the exit request first, then updates the managers in a fixed order. States run
        /// after input and tweens have been updated for this frame, and the camera and particles
        /// run after the states.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            //Exit back to Xbox Dashboard
            if (_exit)
            {
                // XNA's Exit requests the end of the game loop; the rest of this Update still runs
                // for the current frame.
                Exit();
            }

            // Physics steps first, so state logic later in this frame sees positions that are
            // already updated.
            _blocksPhysics.Update(gameTime);

            _soundManager.Update(gameTime);

            _assetManager.Update(gameTime);

            _inputManager.Update(gameTime);

            _tweenManager.Update(gameTime);

            _stateManager.Update(gameTime);

            // Cameras update after states, so they follow any camera switch or target change made
            // by a state this frame.
            _cameraManager.Update(gameTime);

            _particleManager.Update(gameTime);


            base.Update(gameTime);

        }

        /// <summary>
        /// Clears, lets states and post-processing prepare, draws the 3D pass that will be
        /// post-processed plus particles, applies post-processing, then draws the remaining 3D and
        /// finally the 2D layer on top.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            //Clear Main Buffer
            GraphicsDevice.Clear(Color.Black);

            //Prepare post-process textures
            _stateManager.PreDraw();

            _postProcessManager.PreDraw();

            //Draw Pre-Post 3D
            _stateManager.Draw(true);

            //Draw particles
            _particleManager.Draw();

            //Perform post process
            _postProcessManager.PostDraw();


            //Draw Post 3D
            _stateManager.Draw(false);

            // SaveStateMode.SaveState restores the device render states at End, so the sprite pass
            // does not leave its blend or depth settings on for the next frame's 3D drawing.
            _spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            //Draw 2D (draws when inactive)
            _stateManager.Draw2D();

            _spriteBatch.End();

            // XNA's base.Draw draws the registered drawable components, including gamer services,
            // after the game's own drawing.
            base.Draw(gameTime);

        }

        /// <summary>
        /// Only raises a flag. The actual Exit happens at the start of the next Update, so the
        /// current frame finishes normally.
        /// </summary>
        public static void ExitGame()
        {
            _exit = true;
        }

        /// <summary>
        /// Stores the new time of day, then applies the bloom set that matches it. For example,
        /// setting Dusk calls _bloomDusk.ApplySettings. CurrentLight is left unchanged, so callers
        /// set it separately.
        /// </summary>
        private static void UpdateTimeOfDay(TimeOfDay timeOfDay)
        {
            _timeOfDay = timeOfDay;

            if (_timeOfDay == TimeOfDay.Day)
            {
                _bloomDay.ApplySettings();
            }
            else if (_timeOfDay == TimeOfDay.Dusk)
            {
                _bloomDusk.ApplySettings();
            }
            else if (_timeOfDay == TimeOfDay.Night)
            {
                _bloomNight.ApplySettings();
            }

        }

    }
}
