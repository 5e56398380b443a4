/*
 * Runs a single level of a crate-balancing game. It builds the static block mesh, the explosive
 * and moving blocks, and the goal island with its lantern from a LevelDefinition, then steps play
 * on every frame. Update advances the level clock and records the crate and platform samples, or
 * plays back a stored replay onto the ghost copies. It then reads thruster input, pulls the crate
 * toward the platform and tests for a win (crate held in the island box long enough) or a fail
 * (idle crate, idle input, explosion or terrain contact). ReplayMode NONE, GHOST or FULL chooses
 * whether the real pair or the ghost pair is driven and shown. The expected order is Initialize
 * once, then LoadLevel followed by ResetLevel, then Update, PreDraw and Draw on each frame, with
 * ClearLevel tearing a level down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using BlocksExternalLibrary.Level;
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework.Graphics;
using Blocks.Entities;
using Blocks.Input;
using Blocks.Physics;
using Blocks.Utils;
using Blocks.Cameras;
using Blocks.Assets;
using Blocks.Shadows;
using Blocks.States;
using Blocks.Particles;
using Blocks.Sound;

namespace Blocks.Levels
{
    /// <summary>
    /// Everything this class creates is registered in its own EntityManager. The crate, platform,
    /// ghosts, terrain and sky live for the whole session. The level mesh, block batches and island
    /// hulls are rebuilt on each LoadLevel.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// The sky plane is scaled to SKY_WIDTH by SKY_HEIGHT. Each Draw re-centres it on the
        /// camera X/Y plus the two offsets, at the fixed SKY_POSITION_Z depth.
        /// </summary>
        private const float SKY_WIDTH = 23000;
        private const float SKY_HEIGHT = 11500;
        private const float SKY_CAMERA_OFFSET_X = -1000;
        private const float SKY_CAMERA_OFFSET_Y = 4000;
        private const float SKY_POSITION_Z = -8000;

        /// <summary>
        /// Crate movement of less than this distance between two frames counts as idle.
        /// CheckForFail fails the level after CRATE_IDLE_FAIL_TIME seconds of continuous crate
        /// idleness, or after INPUT_IDLE_FAIL_TIME seconds with no thruster press or release.
        /// </summary>
        private const float CRATE_IDLE_THRESHOLD = 0.01f;
        private const float CRATE_IDLE_FAIL_TIME = 5.0f;
        private const float INPUT_IDLE_FAIL_TIME = 30.0f;

        /// <summary>
        /// In FULL replay, once win or fail is set, UpdateReplayTimeout waits this many seconds and
        /// then returns the camera to the level menu.
        /// </summary>
        private const float REPLAY_AUTO_EXIT_TIME = 3.0f;

        /// <summary>
        /// These are offsets from the Blocks camera position. UpdateEmitters re-applies them every
        /// frame so that the leaf and firefly particles stay in view.
        /// </summary>
        private Vector3 LEAF_PARTICLE_OFFSET = new Vector3(0, 50, -60);
        private Vector3 FIREFLY_PARTICLE_OFFSET = new Vector3(0, 0, -60);

        private LevelDefinition _levelDefinition;
        private bool _levelLoaded;
        /// <summary>
        /// True only when LoadReplay in UserData succeeded. A failed load drops the mode back to
        /// NONE, so _replay is read only in GHOST or FULL.
        /// </summary>
        private bool _replayLoaded;
        private ReplayMode _replayMode;
        private float _replayTime;

        /// <summary>
        /// The index comes from AssetManager.GetLevelIndex when a level loads. Initialize sets it
        /// to -1.
        /// </summary>
        private int _currentLevelIndex;
        /// <summary>
        /// This indexes LevelDefinition.Tutorials. Any value outside the list range means no
        /// tutorial is shown, which is what TutorialFinished reports.
        /// </summary>
        private int _currentTutorial;
        
        /// <summary>
        /// Seconds since the last reset, frozen once win or fail is set. It is the clock for replay
        /// sampling, for event timestamps and for the thruster calls.
        /// </summary>
        private float _levelTime;
        private float _lanternTime;
        /// <summary>
        /// Accumulates frame time until one record interval has passed, then takes a transform
        /// sample.
        /// </summary>
        private float _recordTime;
        private float _crateIdleTime;
        private float _inputIdleTime;
        /// <summary>
        /// Update stores the GameTime it was given, so that CollisionCallback, which receives no
        /// time, can stamp explosion priming with the current frame's total time.
        /// </summary>
        private GameTime _prevGameTime;

        /// <summary>
        /// Starts true on each reset. CollisionCallback clears it when the crate touches the level
        /// mesh, the island hull bottom, an explosion block or a moving block.
        /// </summary>
        private bool _perfection;
        /// <summary>
        /// A default (empty) box has Min equal to Max. CheckForWin treats that as "no island" and
        /// returns early.
        /// </summary>
        private BoundingBox _winBox;
        /// <summary>
        /// Grows while the crate is inside the win box and shrinks at the same rate outside it. It
        /// is clamped to the range 0 to _onIslandTime.
        /// </summary>
        private float _currentOnIslandTime;
        /// <summary>
        /// Holds the previous frame's _winPercent, so that UpdateLantern can detect the single
        /// frame in which a threshold is crossed.
        /// </summary>
        private float _lastWinPercent;
        private float _onIslandTime;
        private float _winPercent;
        /// <summary>
        /// Holds the stored best time, or Single.MaxValue when there is none. A FULL replay is
        /// declared won when _levelTime reaches this value.
        /// </summary>
        private float _bestTime;
        private bool _win;
        private bool _fail;
        private bool _insideWinBox;
        private bool _newRecord;
        private bool _levelsUnlocked;

        private Platform _platform;
        /// <summary>
        /// The crate is a dynamic physics box. _ghostCrate has no physics and is only placed from
        /// replay samples.
        /// </summary>
        private PhysicsBox _crate;
        private BlocksPhysicsMaterial _cratePhysicsMaterial;
        private Vector3 _oldPlatformVelocity;
        /// <summary>
        /// The crate position from the previous CheckForFail call. The idle test measures movement
        /// against it.
        /// </summary>
        private Vector3 _oldCratePosition;
        private Entity _ghostCrate;

        /// <summary>
        /// Lets RemoveIsland skip its teardown when no island has been built yet.
        /// </summary>
        private bool _islandExists;
        private Vector3 _islandPosition;
        /// <summary>
        /// The visual island pieces are created on the first CreateIsland and then reused. Later
        /// islands only re-scale and re-place them.
        /// </summary>
        private Entity _islandGrass;
        private Entity _islandRock;
        private Entity _islandSkirt;
        private Entity _tree;
        private Entity _fern;
        private Entity _rock;
        private Entity _lantern;
        private Entity _lanternWingR1;
        private Entity _lanternWingR2;
        private Entity _lanternWingR3;
        private Entity _lanternWingL1;
        private Entity _lanternWingL2;
        private Entity _lanternWingL3;
        private Entity _lanternFill;
        private Entity _lanternFlare;

        /// <summary>
        /// The collision hulls are rebuilt and disposed with every island and are never drawn. Only
        /// contact with the bottom hull clears _perfection.
        /// </summary>
        private PhysicsMesh _islandHullTop;
        private PhysicsMesh _islandHullBottom;
        private BlocksPhysicsMaterial _islandPhysicsMaterial;

        /// <summary>
        /// All ten island and lantern emitters are created once in Initialize and registered with
        /// ParticleManager. Each CreateIsland moves them, and UpdateLantern starts or stops them by
        /// win progress.
        /// </summary>
        private Emitter _islandEmitter;
        private Emitter _lanternBottomExplode;
        private Emitter _lanternMiddleExplode;
        private Emitter _lanternTopExplode;
        private Emitter _lanternExplode;
        private Emitter _lanternBottomStream;
        private Emitter _lanternMiddleStream;
        private Emitter _lanternTopStream;
        private Emitter _lanternStream;
        private Emitter _lanternSmoke;

        private Emitter _leafEmitter;
        private Emitter _fireflyEmitter;

        /// <summary>
        /// The explosion and moving batches exist only while a level with such blocks is loaded.
        /// The lantern batch exists while an island does.
        /// </summary>
        private Batch _explosionBatch;
        private Batch _movingBatch;
        private Batch _lanternBatch;

        /// <summary>
        /// Eight block orientations, indexed by BlockDefinition.Rotation minus 1.
        /// </summary>
        private Matrix[] _blockRotations;

        /// <summary>
        /// A single static mesh holds every ordinary block of the level plus the perimeter wall.
        /// </summary>
        private PhysicsMesh _levelMesh;
        private BlocksPhysicsMaterial _levelPhysicsMaterial;
        private MovableBlock[] _movableBlocks;
        private ExplosionBlock[] _explosionBlocks;

        private BoundingBox _levelBB;
        private BoundingSphere _levelBS;
        /// <summary>
        /// The clock for the moving blocks. ResetLevel sets it back to 0, which replays each
        /// block's delay.
        /// </summary>
        private float _movableBlockTime;

        /// <summary>
        /// The loaded replay. The five indices below are cursors into its event lists. Each cursor
        /// moves forward only once the level time has reached the next entry, so entries are
        /// consumed in list order.
        /// </summary>
        private UserData.Replay _replay;
        private int _replayThrusterIndex;
        private int _replayCameraIndex;
        private int _replayCrateSoundIndex;
        private int _replayPlatformSoundIndex;
        private int _replayExplosionIndex;

        private PhysicsTerrain _terrain;
        private BlocksPhysicsMaterial _terrainPhysicsMaterial;

        private Entity _sky;

        private EntityManager _entityManager;

        /// <summary>
        /// A GameTime built with the default constructor, so its elapsed and total times are zero.
        /// It is passed when state must be refreshed without advancing time.
        /// </summary>
        private GameTime _gtZero;

        public int CurrentLevelIndex { get { return _currentLevelIndex; } }

        /// <summary>
        /// In FULL replay the ghost pair is the one that moves and is shown, so callers such as the
        /// camera get the ghost.
        /// </summary>
        public Entity Crate { get { return _replayMode == Levels.ReplayMode.FULL ? _ghostCrate : _crate; } }
        public Entity Platform { get { return _replayMode == Levels.ReplayMode.FULL ? _platform.GhostPlatform : _platform; } }

        public Vector3 IslandPosition { get { return _islandPosition; } }

        public bool Win { get { return _win; } }
        public bool Fail { get { return _fail; } }
        public float CurrentWinTime { get { return _currentOnIslandTime; } }
        public float WinTime { get { return _onIslandTime; } }
        public float LevelTime { get { return _levelTime; } }
        public bool LevelLoaded { get { return _levelLoaded; } }
        public LevelDefinition LevelDefinition { get { return _levelDefinition; } }

        public bool Perfection { get { return _perfection; } set { _perfection = value; } }
        public bool NewRecord { get { return _newRecord; } }
        public bool LevelsUnlocked { get { return _levelsUnlocked; } }

        public ReplayMode ReplayMode { get { return _replayMode; } }

        /// <summary>
        /// Returns null when the tutorial index is outside the definition's tutorial list. Example:
        /// with 2 tutorials, index 2 returns null.
        /// </summary>
        public Texture2D CurrentTutorial
        {
            get
            {
                if (_currentTutorial >= 0 && _currentTutorial < _levelDefinition.Tutorials.Count)
                    return _levelDefinition.Tutorials[_currentTutorial];
                return null;
            }
        }
        public bool TutorialFinished
        {
            get
            {
                return (_currentTutorial < 0 || _currentTutorial >= _levelDefinition.Tutorials.Count);
            }
        }

        /// <summary>
        /// The constructor only allocates. Physics, assets and emitters are set up later in
        /// Initialize, which needs the asset and particle managers.
        /// </summary>
        public Level()
        {
            _levelDefinition = null;
            _levelLoaded = false;

            _winBox = new BoundingBox();
            _levelBB = new BoundingBox();
            _levelBS = new BoundingSphere();

            _entityManager = new EntityManager();

            // Indices 0 to 3 are Z rotations of 0, 90, 180 and 270 degrees. Indices 4 to 7 add a
            // 180-degree Y turn to the 0, 270, 180 and 90 cases. Example: a block with Rotation 6
            // uses index 5, which is the 270-degree Z rotation then flipped about Y.
            _blockRotations = new Matrix[8];
            _blockRotations[0] = Matrix.Identity;
            _blockRotations[1] = Matrix.CreateRotationZ(MathHelper.ToRadians(90));
            _blockRotations[2] = Matrix.CreateRotationZ(MathHelper.ToRadians(180));
            _blockRotations[3] = Matrix.CreateRotationZ(MathHelper.ToRadians(270));
            _blockRotations[4] = _blockRotations[0] * Matrix.CreateRotationY(MathHelper.ToRadians(180));
            _blockRotations[5] = _blockRotations[3] * Matrix.CreateRotationY(MathHelper.ToRadians(180));
            _blockRotations[6] = _blockRotations[2] * Matrix.CreateRotationY(MathHelper.ToRadians(180));
            _blockRotations[7] = _blockRotations[1] * Matrix.CreateRotationY(MathHelper.ToRadians(180));
        }

        /// <summary>
        /// The order matters. The physics materials must exist before the terrain and crate that
        /// take them. The platform and crate must exist before CreateGhosts and ResetLevel place
        /// them. ResetLevel runs with _levelLoaded false, so it skips the emitter code, which is
        /// needed because the emitters are only created after it.
        /// </summary>
        public void Initialize()
        {
            // At this point _platform is still null. SetReplayMode checks for that and only stores
            // the mode.
            SetReplayMode(ReplayMode.NONE);

            _currentLevelIndex = -1;
            _perfection = true;
            _currentOnIslandTime = 0.0f;
            _lastWinPercent = 0.0f;
            _winPercent = 0.0f;
            // The crate must stay in the win box for 1.5 seconds in total, net of time spent
            // outside, before the level counts as won.
            _onIslandTime = 1.5f;
            _currentTutorial = 0;
            _win = false;
            _fail = false;
            _insideWinBox = false;
            _islandPosition = Vector3.Zero;
            _movableBlockTime = 0.0f;
            _lanternTime = 0.0f;
            _levelTime = 0.0f;
            _recordTime = 0.0f;
            _islandExists = false;
            _newRecord = false;
            _levelsUnlocked = false;
            // MaxValue means a FULL replay never ends through the best-time check in Update.
            _bestTime = Single.MaxValue;

            _replayThrusterIndex = 0;
            _replayCameraIndex = 0;
            _replayCrateSoundIndex = 0;
            _replayPlatformSoundIndex = 0;
            _replayExplosionIndex = 0;

            _oldPlatformVelocity = Vector3.Zero;
            _replayTime = 0;

            _gtZero = new GameTime();

            _terrainPhysicsMaterial = new BlocksPhysicsMaterial(0.75f, 0.75f, 0.50f);
            _cratePhysicsMaterial = new BlocksPhysicsMaterial(2.5f, 2.5f, 0.50f);
            _levelPhysicsMaterial = new BlocksPhysicsMaterial(0.75f, 0.75f, 0.50f);
            _islandPhysicsMaterial = new BlocksPhysicsMaterial(0.75f, 0.75f, 0.50f);

            _terrain = new PhysicsTerrain(AssetManager.Instance.GetModel("Terrain"), AssetManager.Instance.GetMaterial("TerrainDay"), _terrainPhysicsMaterial);
            // The terrain shares the collision callback, so the crate touching the terrain reaches
            // the FailLevel branch.
            _terrain.SetCollisionCallback(CollisionCallback);
            _terrain.ShadowCastMaterial = AssetManager.Instance.GetMaterial("TerrainShadowCast");
            _terrain.Backdrop.Material = AssetManager.Instance.GetMaterial("TerrainDay");

            _sky = new Entity(AssetManager.Instance.GetModel("Plane"), AssetManager.Instance.GetMaterial("SkyDay"));
            _entityManager.AddEntity(_sky);
            _sky.SetScale(new Vector3(SKY_WIDTH, SKY_HEIGHT, 1.0f));
            // This is only the initial placement. UpdateSky re-centres the sky on the camera every
            // Draw.
            _sky.SetTransform(new Vector3(0.0f, 0.0f, SKY_POSITION_Z), Matrix.Identity);

            CreatePlatformAndCrate();
            CreateGhosts();
            ResetLevel();

            _leafEmitter = new Emitter(new LeafSettings(), AssetManager.Instance.GetTexture("Leaf"));
            _fireflyEmitter = new Emitter(new FireflySettings(), AssetManager.Instance.GetTexture("Firefly"));

            ParticleManager.Instance.AddEmitter(_leafEmitter);
            ParticleManager.Instance.AddEmitter(_fireflyEmitter);

            _islandEmitter = new Emitter(new IslandSettings(), AssetManager.Instance.GetTexture("Flare"));
            ParticleManager.Instance.AddEmitter(_islandEmitter);
            // IslandEmitterUpdate is attached as a special update. It replaces the emitter's
            // position with a rotating world matrix about the island.
            _islandEmitter.AddSpecialUpdate(IslandEmitterUpdate);

            _lanternBottomStream = new Emitter(new LanternWingStreamSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternMiddleStream = new Emitter(new LanternWingStreamSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternTopStream = new Emitter(new LanternWingStreamSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternStream = new Emitter(new LanternStreamSettings(), AssetManager.Instance.GetTexture("Fire"));
            _lanternBottomExplode = new Emitter(new LanternWingExplosionSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternMiddleExplode = new Emitter(new LanternWingExplosionSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternTopExplode = new Emitter(new LanternWingExplosionSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternExplode = new Emitter(new LanternExplosionSettings(), AssetManager.Instance.GetTexture("Flare"));
            _lanternSmoke = new Emitter(new LanternSmokeSettings(), AssetManager.Instance.GetTexture("Smoke"));

            ParticleManager.Instance.AddEmitter(_lanternBottomStream);
            ParticleManager.Instance.AddEmitter(_lanternMiddleStream);
            ParticleManager.Instance.AddEmitter(_lanternTopStream);
            ParticleManager.Instance.AddEmitter(_lanternStream);
            ParticleManager.Instance.AddEmitter(_lanternBottomExplode);
            ParticleManager.Instance.AddEmitter(_lanternMiddleExplode);
            ParticleManager.Instance.AddEmitter(_lanternTopExplode);
            ParticleManager.Instance.AddEmitter(_lanternExplode);
            ParticleManager.Instance.AddEmitter(_lanternSmoke);
        }

        /// <summary>
        /// Builds the goal at the given position. Any previous island is removed first. The hulls
        /// are always recreated, while the visual pieces are created once and then re-placed. Every
        /// part is set by an offset from position, and the island models use a uniform scale of 10.
        /// </summary>
        public void CreateIsland(Vector3 position)
        {
            RemoveIsland();

            _islandPosition = position;

            Model islandRockModel = AssetManager.Instance.GetModel("IslandRock");
            Model islandGrassModel = AssetManager.Instance.GetModel("IslandGrass");
            Model islandSkirtModel = AssetManager.Instance.GetModel("IslandSkirt");
            Model islandHullTopModel = AssetManager.Instance.GetModel("IslandHullTop");
            Model islandHullBottomModel = AssetManager.Instance.GetModel("IslandHullBottom");
            Model treeModel = AssetManager.Instance.GetModel("Tree");
            Model fernModel = AssetManager.Instance.GetModel("Fern");
            Model rockModel = AssetManager.Instance.GetModel("Rock");
            Model lanternModel = AssetManager.Instance.GetModel("Lantern");
            Model lanternWingModel = AssetManager.Instance.GetModel("LanternWing");
            Model lanternFillModel = AssetManager.Instance.GetModel("LanternFill");
            Model planeModel = AssetManager.Instance.GetModel("Plane");

            // Both hull meshes get no render material and are made invisible, so they act purely
            // as collision. Each is finalized at the island position.
            _islandHullTop = new PhysicsMesh(null, _islandPhysicsMaterial, true);
            _islandHullTop.AddModel(islandHullTopModel, Vector3.Zero, Matrix.Identity, Vector3.One * 10);
            _islandHullTop.FinalizeMesh(position);
            _islandHullBottom = new PhysicsMesh(null, _islandPhysicsMaterial, true);
            _islandHullBottom.AddModel(islandHullBottomModel, Vector3.Zero, Matrix.Identity, Vector3.One * 10);
            _islandHullBottom.FinalizeMesh(position);
            _islandHullTop.Visible = false;
            _islandHullBottom.Visible = false;
            _entityManager.AddEntity(_islandHullTop);
            _entityManager.AddEntity(_islandHullBottom);

            if (_islandGrass == null)
                _islandGrass = new Entity(islandGrassModel, AssetManager.Instance.GetMaterial("IslandGrass"));
            _islandGrass.SetScale(Vector3.One * 10);
            _islandGrass.SetTransform(position, Matrix.Identity);
            if (_islandRock == null)
                _islandRock = new Entity(islandRockModel, AssetManager.Instance.GetMaterial("IslandRock"));
            _islandRock.SetScale(Vector3.One * 10);
            _islandRock.SetTransform(position, Matrix.Identity);
            if (_islandSkirt == null)
                _islandSkirt = new Entity(islandSkirtModel, AssetManager.Instance.GetMaterial("IslandSkirt"));
            _islandSkirt.SetScale(Vector3.One * 10);
            _islandSkirt.SetTransform(position, Matrix.Identity);
            _islandSkirt.ShadowCastMaterial = AssetManager.Instance.GetMaterial("IslandSkirtShadowCast");
            if (_tree == null)
                _tree = new Entity(treeModel, AssetManager.Instance.GetMaterial("Tree"));
            _tree.SetScale(new Vector3(0.9f, 1.0f, 0.9f));
            // The fixed offsets put the tree, fern and rock on the island top. The tree is scaled
            // 0.9 on X and Z but 1.0 on Y.
            _tree.SetTransform(position + new Vector3(6.15f, -2.0f, -9.5f), Matrix.Identity);
            _tree.ShadowCastMaterial = AssetManager.Instance.GetMaterial("TreeShadowCast");

            if (_fern == null)
                _fern = new Entity(fernModel, AssetManager.Instance.GetMaterial("Fern"));
            _fern.SetScale(Vector3.One * 0.15f);
            _fern.SetTransform(position + new Vector3(0.0f, 0.0f, -2.0f), Matrix.Identity);

            if (_rock == null)
                _rock = new Entity(rockModel, AssetManager.Instance.GetMaterial("Rock"));
            _rock.SetScale(Vector3.One * 0.3f);
            _rock.SetTransform(position + new Vector3(9.8f, 0.0f, 10.0f), Matrix.Identity);

            if (_lantern == null)
                _lantern = new Entity(lanternModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lantern.SetScale(Vector3.One * 3);
            // The lantern body is turned -90 degrees about Y and sits at offset (-10, -1, 10). All
            // wing, fill, flare and emitter offsets below are centred on that X of -10.
            _lantern.SetTransform(position + new Vector3(-10, -1, 10), Matrix.CreateRotationY(MathHelper.ToRadians(-90)));
            if (_lanternWingL1 == null)
                _lanternWingL1 = new Entity(lanternWingModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lanternWingL1.SetScale(Vector3.One * 3);
            // The left wings sit at X -9.7 and the right wings at X -10.3, at heights 5.25, 7.95
            // and 10.65. These are the closed positions that UpdateLantern later pushes outward.
            _lanternWingL1.SetTransform(position + new Vector3(-9.7f, 5.25f, 10), Matrix.Identity);
            if (_lanternWingL2 == null)
                _lanternWingL2 = new Entity(lanternWingModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lanternWingL2.SetScale(Vector3.One * 3);
            _lanternWingL2.SetTransform(position + new Vector3(-9.7f, 7.95f, 10), Matrix.Identity);
            if (_lanternWingL3 == null)
                _lanternWingL3 = new Entity(lanternWingModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lanternWingL3.SetScale(Vector3.One * 3);
            _lanternWingL3.SetTransform(position + new Vector3(-9.7f, 10.65f, 10), Matrix.Identity);
            if (_lanternWingR1 == null)
                _lanternWingR1 = new Entity(lanternWingModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lanternWingR1.SetScale(Vector3.One * 3);
            // The right wings are turned half a revolution about Y so that they mirror the left
            // wings.
            _lanternWingR1.SetTransform(position + new Vector3(-10.3f, 5.25f, 10), Matrix.CreateRotationY((float)Math.PI));
            if (_lanternWingR2 == null)
                _lanternWingR2 = new Entity(lanternWingModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lanternWingR2.SetScale(Vector3.One * 3);
            _lanternWingR2.SetTransform(position + new Vector3(-10.3f, 7.95f, 10), Matrix.CreateRotationY((float)Math.PI));
            if (_lanternWingR3 == null)
                _lanternWingR3 = new Entity(lanternWingModel, AssetManager.Instance.GetMaterial("Lantern"));
            _lanternWingR3.SetScale(Vector3.One * 3);
            _lanternWingR3.SetTransform(position + new Vector3(-10.3f, 10.65f, 10), Matrix.CreateRotationY((float)Math.PI));

            if (_lanternFill == null)
                _lanternFill = new Entity(lanternFillModel, AssetManager.Instance.GetMaterial("LanternFill"));
            _lanternFill.SetScale(new Vector3(3, 10, 1));
            // The fill starts at Y offset -1.75. UpdateLantern raises it to 7.5 as the win
            // progress reaches 1.
            _lanternFill.SetTransform(position + new Vector3(-10, -1.75f, 11.5f), Matrix.Identity);

            if (_lanternFlare == null)
                _lanternFlare = new Entity(planeModel, AssetManager.Instance.GetMaterial("LanternFlare"));
            _lanternFlare.SetScale(new Vector3(60, 40, 1));
            _lanternFlare.SetTransform(position + new Vector3(-10, 18.0f, 12.5f), Matrix.Identity);
            // The flare is hidden here. UpdateFlare shows it only once _winPercent reaches 1.
            _lanternFlare.Visible = false;

            // A new batch is made for each island from the reused lantern and wing entities.
            // RemoveIsland disposes it.
            _lanternBatch = new Batch(AssetManager.Instance.GetMaterial("Lantern"), AssetManager.Instance.GetMaterial("ShadowBatch"));
            _lanternBatch.AddEntity(_lantern);
            _lanternBatch.AddEntity(_lanternWingL1);
            _lanternBatch.AddEntity(_lanternWingL2);
            _lanternBatch.AddEntity(_lanternWingL3);
            _lanternBatch.AddEntity(_lanternWingR1);
            _lanternBatch.AddEntity(_lanternWingR2);
            _lanternBatch.AddEntity(_lanternWingR3);
            _lanternBatch.FinalizeBatch();

            _entityManager.AddEntity(_islandGrass);
            _entityManager.AddEntity(_islandRock);
            _entityManager.AddEntity(_islandSkirt);
            _entityManager.AddEntity(_tree);
            _entityManager.AddEntity(_fern);
            _entityManager.AddEntity(_rock);
            _entityManager.AddEntity(_lanternFill);
            _entityManager.AddEntity(_lanternFlare);
            _entityManager.AddEntity(_lanternBatch);

            _islandEmitter.CurrentPosition = position;
            _islandEmitter.Start();

            // The three wing streams sit on the lantern axis at the wing heights. The main stream
            // sits above them at height 14. The explode and smoke emitters copy these positions.
            _lanternBottomStream.CurrentPosition = position + new Vector3(-10, 5.25f, 10);
            _lanternMiddleStream.CurrentPosition = position + new Vector3(-10, 7.95f, 10);
            _lanternTopStream.CurrentPosition = position + new Vector3(-10, 10.65f, 10);
            _lanternStream.CurrentPosition = position + new Vector3(-10, 14f, 10);
            _lanternBottomExplode.CurrentPosition = _lanternBottomStream.CurrentPosition;
            _lanternMiddleExplode.CurrentPosition = _lanternMiddleStream.CurrentPosition;
            _lanternTopExplode.CurrentPosition = _lanternTopStream.CurrentPosition;
            _lanternExplode.CurrentPosition = _lanternStream.CurrentPosition;
            _lanternSmoke.CurrentPosition = _lanternStream.CurrentPosition;

            // The corners span X -22 to 22, Y 10 to 0 and Z -20 to 20 around the island. The Y
            // values are not in min/max order, so the box is passed through Utilities.NormalizeBox
            // before CheckForWin tests points against it.
            _winBox = new BoundingBox(new Vector3(-22, 10, -20) + position, new Vector3(22, 0, 20) + position);
            _winBox = Utilities.NormalizeBox(_winBox);

            _islandExists = true;
        }

        /// <summary>
        /// Moves the shadow-follow target from the platform to the island grass, using the same
        /// distance value of 500.
        /// </summary>
        public void SetShadowsToIsland()
        {
            ShadowManager.Instance.SetFollow(_islandGrass, 500.0f);
        }

        /// <summary>
        /// Only the hulls and the lantern batch are destroyed. The other island pieces are just
        /// unregistered and kept for the next CreateIsland. Resetting _winBox to empty stops
        /// CheckForWin. The emitters are reset but stay registered with ParticleManager.
        /// </summary>
        public void RemoveIsland()
        {
            if (!_islandExists)
                return;

            _entityManager.RemoveEntity(_islandHullTop);
            _entityManager.RemoveEntity(_islandHullBottom);
            _islandHullTop.RemoveFromPhysicsSystem();
            _islandHullTop.Dispose();
            _islandHullTop = null;
            _islandHullBottom.RemoveFromPhysicsSystem();
            _islandHullBottom.Dispose();
            _islandHullBottom = null;
            _entityManager.RemoveEntity(_islandGrass);
            _entityManager.RemoveEntity(_islandRock);
            _entityManager.RemoveEntity(_islandSkirt);
            _entityManager.RemoveEntity(_tree);
            _entityManager.RemoveEntity(_fern);
            _entityManager.RemoveEntity(_rock);
            _entityManager.RemoveEntity(_lanternFill);
            _entityManager.RemoveEntity(_lanternFlare);
            _entityManager.RemoveEntity(_lanternBatch);
            _lanternBatch.Dispose();
            _lanternBatch = null;

            _winBox = new BoundingBox();

            _islandEmitter.ResetEmitter();
            _lanternBottomStream.ResetEmitter();
            _lanternMiddleStream.ResetEmitter();
            _lanternTopStream.ResetEmitter();
            _lanternStream.ResetEmitter();
            _lanternBottomExplode.ResetEmitter();
            _lanternMiddleExplode.ResetEmitter();
            _lanternTopExplode.ResetEmitter();
            _lanternExplode.ResetEmitter();
            _lanternSmoke.ResetEmitter();

            _islandExists = false;
        }

        /// <summary>
        /// The ghost crate is a plain entity at the crate's 7.5 scale. The ghost platform belongs
        /// to Platform and is reached through _platform.GhostPlatform.
        /// </summary>
        private void CreateGhosts()
        {
            Model crateModel = AssetManager.Instance.GetModel("Crate");
            Model platformModel = AssetManager.Instance.GetModel("Platform");

            _ghostCrate = new Entity(crateModel, AssetManager.Instance.GetMaterial("GhostCrate"));
            _ghostCrate.SetScale(new Vector3(7.5f));
            _entityManager.AddEntity(_ghostCrate);
        }

        /// <summary>
        /// The crate is a dynamic 7.5-unit box with crate mass, starting at (0, 20, 0). Both the
        /// crate and the platform report contacts to CollisionCallback. Shadows follow the platform
        /// until ResetReplay or SetShadowsToIsland changes that.
        /// </summary>
        private void CreatePlatformAndCrate()
        {
            Model crateModel = AssetManager.Instance.GetModel("Crate");
            Model platformModel = AssetManager.Instance.GetModel("Platform");

            _crate = new PhysicsBox(crateModel, AssetManager.Instance.GetMaterial("Crate"), new Vector3(0,20,0), Matrix.Identity, new Vector3(7.5f, 7.5f, 7.5f), _cratePhysicsMaterial, PhysicsSettings.CRATE_MASS, PhysicsType.Dynamic, true);
            _crate.SetCollisionCallback(CollisionCallback);
            // The crate casts its shadow from the plain Box model instead of its own model.
            _crate.SetShadowStandIn(AssetManager.Instance.GetModel("Box"));

            _platform = new Platform(_entityManager);
            _platform.SetCollisionCallback(CollisionCallback);

            _entityManager.AddEntity(_platform);
            _entityManager.AddEntity(_crate);

            ShadowManager.Instance.SetFollow(_platform, 500f);
        }
        /// <summary>
        /// Time, recording and replay advance only while the level is neither won nor failed.
        /// Physics entities, moving blocks and explosions keep updating afterwards. Once win or
        /// fail is set, thrusters are forced off and only the replay timeout runs, so input, the
        /// crate pull and the win and fail checks stop.
        /// </summary>
        public void Update(GameTime gt)
        {
            // Stored first so that collision callbacks raised by this frame's physics update stamp
            // this frame's time.
            _prevGameTime = gt;
            // Runs before the early exit, so thruster sound state is checked on every frame,
            // including after win or fail.
            _platform.CheckThrusterSounds();
            UpdateFlare(gt);

            if (!_win && !_fail)
            {
                _levelTime += (float)gt.ElapsedGameTime.TotalSeconds;

                // In FULL replay nothing is recorded, because the real crate and platform are
                // hidden and not driven.
                if (_replayMode != ReplayMode.FULL)
                {
                    _recordTime += (float)gt.ElapsedGameTime.TotalSeconds;

                    if (_recordTime >= UserData.Instance.RecordTimeInterval)
                    {
                        UserData.Instance.AddReplayTransformData(_crate.Position.X, _crate.Position.Y, _crate.Orientation, _platform.Position.X, _platform.Position.Y, _platform.Orientation);
                        // The modulo keeps the leftover so that samples stay on the interval grid.
                        // Example: with an interval of 0.1 and _recordTime at 0.13, a sample is
                        // taken and 0.03 carries over. At most one sample is added per frame.
                        _recordTime %= UserData.Instance.RecordTimeInterval;
                    }
                }

                // Runs in every mode. It returns at once for NONE and otherwise moves the ghosts
                // to the interpolated sample for _levelTime.
                UpdateReplay(gt);

                // A FULL replay ends exactly at the stored best time. The clock is clamped to it
                // so the shown time matches the record.
                if (_replayMode == ReplayMode.FULL && _levelTime >= _bestTime)
                {
                    _levelTime = _bestTime;
                    _win = true;
                }
            }

            // Primed explosion blocks are checked against total game time before the entity
            // manager update.
            UpdateExplosionBlocks(gt);
            _entityManager.Update(gt);
            UpdateMovableBlocks(gt);

            // After the end of the level the platform thrusters are stopped every frame. In FULL
            // replay the auto-exit timer also runs.
            if (_win || _fail)
            {
                _platform.StopThrusters();
                AdjustThrusters(ThrusterAdjust.BOTH_OFF);
                UpdateReplayTimeout(gt);
                return;
            }

            ProcessInput(gt);
            UpdateCrateForce();
            CheckForWin(gt);
            UpdateEmitters(gt);
            UpdateLantern(gt);
            CheckForFail(gt);
        }
        /// <summary>
        /// Pulls the crate toward the platform. The direction vector is unnormalized, and dividing
        /// by its squared length makes the force magnitude the attraction constant divided by the
        /// distance. Example: at distance 10 the magnitude is one tenth of the constant, and at
        /// distance 20 it is one twentieth.
        /// </summary>
        public void UpdateCrateForce()
        {
            Vector3 dirVector = _platform.Position - _crate.Position;
            float forceScalar = PhysicsSettings.CRATE_PLATFORM_ATTRACTION_FORCE / dirVector.LengthSquared();
            _crate.ApplyForce(dirVector * forceScalar, ForceType.WORLD);
        }

        /// <summary>
        /// Skipped in FULL replay. The crate is idle when it moved less than CRATE_IDLE_THRESHOLD
        /// since the previous call. Any larger move clears the idle timer. _inputIdleTime is
        /// maintained by ProcessInput. FailLevel ignores repeated calls, so reaching the limit
        /// again on later frames has no further effect.
        /// </summary>
        public void CheckForFail(GameTime gt)
        {
            if (_replayMode == ReplayMode.FULL)
                return;

            Vector3 position = _crate.Position;
            // After ResetLevel the old position is zero, so the first comparison is made against
            // the origin and normally counts as movement.
            if ((_oldCratePosition - position).Length() < CRATE_IDLE_THRESHOLD)
            {
                _crateIdleTime += (float)gt.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                _crateIdleTime = 0.0f;
            }

            _oldCratePosition = _crate.Position;

            if (_crateIdleTime >= CRATE_IDLE_FAIL_TIME || _inputIdleTime >= INPUT_IDLE_FAIL_TIME)
            {
                FailLevel();
            }
        }

        public void UpdateSky()
        {
            Camera currentCamera = CameraManager.Instance.CurrentCamera;
            _sky.SetTransform(new Vector3(currentCamera.Position.X + SKY_CAMERA_OFFSET_X, currentCamera.Position.Y + SKY_CAMERA_OFFSET_Y, SKY_POSITION_Z), Matrix.Identity);
        }

        /// <summary>
        /// When the crate is held long enough this frame, the method latches the win. It truncates
        /// the time, decides whether it is a new record, saves the result and plays success. In
        /// FULL replay only the ghost crate is tested, and reaching the island only focuses the
        /// camera and turns the thrusters off. Update sets the replay's win when the best time is
        /// reached.
        /// </summary>
        private void CheckForWin(GameTime gt)
        {
            if (_winBox.Min == _winBox.Max)
                return;

            if (_replayMode == ReplayMode.FULL)
            {
                _insideWinBox = Utilities.PointBoxIntersect(_ghostCrate.Position, _winBox);
            }
            else
            {
                _insideWinBox = Utilities.PointBoxIntersect(_crate.Position, _winBox);
            }

            if (_insideWinBox)
            {
                // Inside time builds up and outside time drains at the same rate. Example: after
                // 1.0 s inside and 0.4 s outside the count is 0.6, so another 0.9 s inside is
                // needed to reach 1.5.
                _currentOnIslandTime += (float)gt.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                _currentOnIslandTime -= (float)gt.ElapsedGameTime.TotalSeconds;
            }

            if (_currentOnIslandTime < 0.0f)
                _currentOnIslandTime = 0.0f;

            if (_currentOnIslandTime >= _onIslandTime)
            {
                // Clamped so that _winPercent comes out at exactly 1.0.
                _currentOnIslandTime = _onIslandTime;

                BlocksCamera camera = CameraManager.Instance.GetCamera("Blocks") as BlocksCamera;
                camera.SetFocusOnIsland(true);

                AdjustThrusters(ThrusterAdjust.BOTH_OFF);

                if (_replayMode != ReplayMode.FULL)
                {
                    _win = true;
                    // Truncates to hundredths before comparing and saving. Example: 12.3456
                    // becomes 1234 and then 12.34, so records compare at the same precision as the
                    // shown time.
                    _levelTime = (int)(_levelTime * 100) / 100.0f;
                    float time = UserData.Instance.GetTime(_levelDefinition.UID);

                    // A negative stored time is taken as "no time yet", so the first finish of a
                    // level always counts as a new record.
                    if (time < 0)
                    {
                        _newRecord = true;
                    }
                    else
                    {
                        _newRecord = _levelTime < time;
                    }
                    // The return value of UpdateData is kept as the "levels unlocked" flag, which
                    // feeds the success sound and the LevelsUnlocked property.
                    _levelsUnlocked = UserData.Instance.UpdateData(_levelDefinition.UID, _levelTime, _perfection);
                    if (_newRecord)
                        UserData.Instance.ReplayIsValid = true;
                    UserData.Instance.Save(_levelDefinition.UID);
                }

                // The success sound takes the flags set just above.
                SoundManager.Instance.PlaySuccess(_newRecord || _perfection || _levelsUnlocked);
            }

            // The ratio is computed every frame the island exists. The previous value is kept so
            // that UpdateLantern can detect threshold crossings.
            _lastWinPercent = _winPercent;
            _winPercent = _currentOnIslandTime / _onIslandTime;
        }

        /// <summary>
        /// Maps _winPercent to the lantern animation. The bottom, middle and top wing pairs slide
        /// open over 0.2 to 0.25, 0.45 to 0.5 and 0.7 to 0.75, reaching 0.5, 1.0 and 1.5 units.
        /// Each pair's stream starts once that pair is fully open. At 1.0 the main stream and the
        /// smoke start.
        /// </summary>
        private void UpdateLantern(GameTime gt)
        {
            if (!_levelLoaded)
                return;

            float wingBottomOffsetX = 0, wingMiddleOffsetX = 0, wingTopOffsetX = 0;
            // The fill rises linearly with progress. At 0 it sits at -1.75, at 0.5 at 2.875, and
            // at 1 at 7.5.
            float fillOffsetY = -1.75f + _winPercent * 9.25f;
            
            if (_winPercent <= 0)
            {
                _lanternBottomStream.Stop();
                _lanternMiddleStream.Stop();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                // With no progress the island emitter runs at 25 particles per second. Every other
                // band sets it to 10.
                _islandEmitter.Settings.ParticlesPerSecond = 25;
            }
            else if (_winPercent <= 0.2f)
            {
                _lanternBottomStream.Stop();
                _lanternMiddleStream.Stop();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else if (_winPercent <= 0.25f)
            {
                // The bottom pair opens at 10 units per unit of progress. Example: progress 0.22
                // gives an offset of 0.2, and 0.25 gives the full 0.5 used by the later bands.
                wingBottomOffsetX = (_winPercent - 0.2f) * 10;
                _lanternBottomStream.Stop();
                _lanternMiddleStream.Stop();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else if (_winPercent <= 0.45f)
            {
                wingBottomOffsetX = 0.5f;
                _lanternBottomStream.Start();
                _lanternMiddleStream.Stop();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else if (_winPercent <= 0.5f)
            {
                wingBottomOffsetX = 0.5f;
                // The middle pair opens at 20 per unit of progress, going from 0 at 0.45 to 1.0 at
                // 0.5. Example: 0.47 gives 0.4.
                wingMiddleOffsetX = (_winPercent - 0.45f) * 20;
                _lanternBottomStream.Start();
                _lanternMiddleStream.Stop();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else if (_winPercent <= 0.7f)
            {
                wingBottomOffsetX = 0.5f;
                wingMiddleOffsetX = 1.0f;
                _lanternBottomStream.Start();
                _lanternMiddleStream.Start();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else if (_winPercent <= 0.75f)
            {
                wingBottomOffsetX = 0.5f;
                wingMiddleOffsetX = 1.0f;
                // The top pair opens at 30 per unit of progress, going from 0 at 0.7 to 1.5 at
                // 0.75. Example: 0.72 gives 0.6.
                wingTopOffsetX = (_winPercent - 0.7f) * 30;
                _lanternBottomStream.Start();
                _lanternMiddleStream.Start();
                _lanternTopStream.Stop();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else if (_winPercent < 1.0f)
            {
                wingBottomOffsetX = 0.5f;
                wingMiddleOffsetX = 1.0f;
                wingTopOffsetX = 1.5f;
                _lanternBottomStream.Start();
                _lanternMiddleStream.Start();
                _lanternTopStream.Start();
                _lanternStream.Stop();
                _lanternSmoke.Stop();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }
            else
            {
                wingBottomOffsetX = 0.5f;
                wingMiddleOffsetX = 1.0f;
                wingTopOffsetX = 1.5f;
                _lanternBottomStream.Start();
                _lanternMiddleStream.Start();
                _lanternTopStream.Start();
                _lanternStream.Start();
                _lanternSmoke.Start();
                _islandEmitter.Settings.ParticlesPerSecond = 10;
            }

            // The wings are re-placed every call from the closed positions. Left wings move toward
            // +X and right wings toward -X by the same offset, so each pair opens symmetrically
            // about the lantern axis at X -10.
            _lanternWingL1.Position = _islandPosition + new Vector3(-9.7f + wingBottomOffsetX, 5.25f, 10);
            _lanternWingL2.Position = _islandPosition + new Vector3(-9.7f + wingMiddleOffsetX, 7.95f, 10);
            _lanternWingL3.Position = _islandPosition + new Vector3(-9.7f + wingTopOffsetX, 10.65f, 10);
            _lanternWingR1.Position = _islandPosition + new Vector3(-10.3f - wingBottomOffsetX, 5.25f, 10);
            _lanternWingR2.Position = _islandPosition + new Vector3(-10.3f - wingMiddleOffsetX, 7.95f, 10);
            _lanternWingR3.Position = _islandPosition + new Vector3(-10.3f - wingTopOffsetX, 10.65f, 10);
            _lanternFill.Position = _islandPosition + new Vector3(-10, fillOffsetY, 11.5f);

            // A burst fires only on the frame in which progress crosses 0.25, 0.5, 0.75 or 1.0
            // upward. These are else-if tests, so a frame that jumps past two thresholds fires
            // only the lower one. Falling back below a threshold fires nothing.
            if (_lastWinPercent < 0.25f && _winPercent >= 0.25f)
            {
                _lanternBottomExplode.StartAllOnce();
                SoundManager.Instance.PlayTowerSmall();
            }
            else if (_lastWinPercent < 0.5f && _winPercent >= 0.5f)
            {
                _lanternMiddleExplode.StartAllOnce();
                SoundManager.Instance.PlayTowerSmall();
            }
            else if (_lastWinPercent < 0.75f && _winPercent >= 0.75f)
            {
                _lanternTopExplode.StartAllOnce();
                SoundManager.Instance.PlayTowerSmall();
            }
            else if (_lastWinPercent < 1.0f && _winPercent >= 1.0f)
            {
                _lanternExplode.StartAllOnce();
                SoundManager.Instance.PlayTowerLarge();
            }
        }

        /// <summary>
        /// Called every frame, even after the end, so the flare keeps flickering on a won level.
        /// </summary>
        private void UpdateFlare(GameTime gt)
        {
            _lanternTime += (float)gt.ElapsedGameTime.TotalSeconds;
            if (_winPercent >= 1.0f)
            {
                _lanternFlare.Visible = true;
            }
            else
            {
                _lanternFlare.Visible = false;
            }

            // Two waves of amplitude 0.05 each give an offset between -0.1 and 0.1. Example: at
            // time 0 the offset is 0.05, making the colour (1.05, 0.5, 0.4). The material is
            // fetched by name, so every entity using LanternFlare flickers together.
            float colorOffset = (float)Math.Sin(_lanternTime * 10) * 0.05f + (float)Math.Cos(_lanternTime * 12) * 0.05f;
            Material flareMaterial = AssetManager.Instance.GetMaterial("LanternFlare");
            flareMaterial.SetParameter("color", new Vector3(1.0f + colorOffset, 0.45f + colorOffset, 0.35f + colorOffset));
        }

        /// <summary>
        /// Keeps the ambient emitters at fixed offsets from the Blocks camera on every active
        /// frame.
        /// </summary>
        private void UpdateEmitters(GameTime gt)
        {
            _leafEmitter.CurrentPosition = CameraManager.Instance.GetCamera("Blocks").Position + LEAF_PARTICLE_OFFSET;
            _fireflyEmitter.CurrentPosition = CameraManager.Instance.GetCamera("Blocks").Position + FIREFLY_PARTICLE_OFFSET;
        }

        /// <summary>
        /// Stops both ambient emitters and also clears the particles already alive, so none remain
        /// on screen.
        /// </summary>
        public void TurnOffEnvironmentEmitters()
        {
            _leafEmitter.Stop();
            _leafEmitter.ResetAllParticles();
            _fireflyEmitter.Stop();
            _fireflyEmitter.ResetAllParticles();
        }

        /// <summary>
        /// Switches the island emitter to local emission at the origin. Its World matrix spins a
        /// quarter radian per second around Y and then moves to the island, so one full turn takes
        /// about 25 seconds.
        /// </summary>
        public void IslandEmitterUpdate(GameTime gt)
        {
            _islandEmitter.Settings.WorldRelative = false;
            _islandEmitter.CurrentPosition = Vector3.Zero;

            _islandEmitter.World = Matrix.CreateRotationY((float)gt.TotalGameTime.TotalSeconds / 4) * Matrix.CreateTranslation(_islandPosition);
        }

        /// <summary>
        /// Each block waits Delay seconds and then repeats a cycle of Time seconds. In the first
        /// half it moves from Position toward EndPosition, and in the second half it returns from
        /// EndPosition. Before the delay ends it is held at Position with zero velocity. The block
        /// arrays and the definition list share one index because LoadLevel builds them in the same
        /// order.
        /// </summary>
        public void UpdateMovableBlocks(GameTime gt)
        {
            if (_movableBlocks == null || _movableBlocks.Length == 0)
                return;

            float prevMovableBlockTime = _movableBlockTime;
            _movableBlockTime += (float)gt.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < _movableBlocks.Length; i++)
            {
                MovableBlockDefinition mbDef = _levelDefinition.MovableBlocks[i];
                if (_movableBlockTime > mbDef.Delay)
                {
                    float tempMBTime = _movableBlockTime - mbDef.Delay;
                    // The cycle phase of this frame and of the previous frame. Example: with Time
                    // 4 and Delay 1, level times of 3.2 and 2.9 give phases 2.2 and 1.9, with the
                    // half-point at 2.
                    tempMBTime %= mbDef.Time;

                    // Before the delay ends this phase is negative, which lets the `<= 0` test
                    // below catch the first active frame.
                    float tempPrevMBTime = prevMovableBlockTime - mbDef.Delay;
                    tempPrevMBTime %= mbDef.Time;

                    float halfMBTime = mbDef.Time / 2;
                    if (tempMBTime > halfMBTime)
                    {
                        // Cycles of 1 second or less are positioned directly every frame. Longer
                        // cycles are only snapped and given a new velocity when they enter a half,
                        // and physics moves them in between.
                        if (mbDef.Time <= 1.0f)
                        {
                            Vector3 position = _movableBlocks[i].Direction * -_movableBlocks[i].Speed * (tempMBTime - halfMBTime) + mbDef.EndPosition;
                            _movableBlocks[i].SetTransform(position, Matrix.Identity);
                        }
                        // On the first frame of the return half, the block snaps to the path point
                        // for that phase and its velocity is reversed. Example: phase 2.2 with
                        // half 2 places it 0.2 seconds of travel back from EndPosition.
                        if (tempPrevMBTime <= halfMBTime)
                        {
                            Vector3 position = _movableBlocks[i].Direction * -_movableBlocks[i].Speed * (tempMBTime - halfMBTime) + mbDef.EndPosition;
                            _movableBlocks[i].SetTransform(position, Matrix.Identity);
                            _movableBlocks[i].SetVelocity(_movableBlocks[i].Direction * -_movableBlocks[i].Speed);
                        }
                    }
                    else if (tempMBTime >= 0)
                    {
                        if (mbDef.Time <= 1.0f)
                        {
                            Vector3 position = _movableBlocks[i].Direction * _movableBlocks[i].Speed * tempMBTime + mbDef.Position;
                            _movableBlocks[i].SetTransform(position, Matrix.Identity);
                        }
                        // On entering the outbound half, either after a wrap or on the first frame
                        // past the delay, the block snaps onto the outbound path and its velocity
                        // is set forward.
                        if (tempPrevMBTime >= halfMBTime || tempPrevMBTime <= 0)
                        {
                            Vector3 position = _movableBlocks[i].Direction * _movableBlocks[i].Speed * tempMBTime + mbDef.Position;
                            _movableBlocks[i].SetTransform(position, Matrix.Identity);
                            _movableBlocks[i].SetVelocity(_movableBlocks[i].Direction * _movableBlocks[i].Speed);
                        }
                    }
                }
                else
                {
                    _movableBlocks[i].SetVelocity(Vector3.Zero);
                    _movableBlocks[i].SetTransform(mbDef.Position, Matrix.Identity);
                }
            }
        }

        /// <summary>
        /// Has no effect until a level is loaded. Otherwise it forwards to the platform together
        /// with the current level time.
        /// </summary>
        public void AdjustThrusters(ThrusterAdjust adjust)
        {
            if (!_levelLoaded)
                return;

            _platform.AdjustThrusters(adjust, _levelTime);
        }

        /// <summary>
        /// Skipped in FULL replay. For each side, mouse, trigger, shoulder and arrow key count as
        /// the same input, and InvertControls swaps which thruster a side drives. When one side is
        /// released while the other is still held, the held side is switched on instead of turning
        /// the released one off. Any press or release this frame resets the input-idle timer.
        /// </summary>
        public void ProcessInput(GameTime gt)
        {
            if (_replayMode == ReplayMode.FULL)
                return;

            bool inputDetected = false;

            if (InputManager.Instance.SinglePress(MouseButtons.LEFT)
                 || InputManager.Instance.SinglePress(Buttons.LeftTrigger)
                 || InputManager.Instance.SinglePress(Buttons.LeftShoulder)
                 || InputManager.Instance.SinglePress(Keys.Left))
            {
                AdjustThrusters(Blocks.InvertControls ? ThrusterAdjust.RIGHT_ON : ThrusterAdjust.LEFT_ON);
                inputDetected = true;
            }

            if (InputManager.Instance.SingleRelease(MouseButtons.LEFT)
                 || InputManager.Instance.SingleRelease(Buttons.LeftTrigger)
                 || InputManager.Instance.SingleRelease(Buttons.LeftShoulder)
                 || InputManager.Instance.SingleRelease(Keys.Left))
            {
                inputDetected = true;
                // The opposite side is treated as held if its key, trigger or mouse button is
                // down, or if the right shoulder is down on the gamepad state.
                if (InputManager.Instance.MultiDown(Keys.Right, Buttons.RightTrigger, MouseButtons.RIGHT) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.RightShoulder))
                {
                    AdjustThrusters(Blocks.InvertControls ? ThrusterAdjust.LEFT_ON : ThrusterAdjust.RIGHT_ON);
                }
                else if(Blocks.InvertControls)
                {
                    AdjustThrusters(ThrusterAdjust.RIGHT_OFF);
                }
                else
                {
                    AdjustThrusters(ThrusterAdjust.LEFT_OFF);
                }
            }

            if (InputManager.Instance.SinglePress(MouseButtons.RIGHT)
                || InputManager.Instance.SinglePress(Buttons.RightTrigger)
                || InputManager.Instance.SinglePress(Buttons.RightShoulder)
                 || InputManager.Instance.SinglePress(Keys.Right))
            {
                AdjustThrusters(Blocks.InvertControls ? ThrusterAdjust.LEFT_ON : ThrusterAdjust.RIGHT_ON);
                inputDetected = true;
            }

            if (InputManager.Instance.SingleRelease(MouseButtons.RIGHT)
                 || InputManager.Instance.SingleRelease(Buttons.RightTrigger)
                 || InputManager.Instance.SingleRelease(Buttons.RightShoulder)
                 || InputManager.Instance.SingleRelease(Keys.Right))
            {
                inputDetected = true;
                if (InputManager.Instance.MultiDown(Keys.Left, Buttons.LeftTrigger, MouseButtons.LEFT) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftShoulder))
                {
                    AdjustThrusters(Blocks.InvertControls ? ThrusterAdjust.RIGHT_ON : ThrusterAdjust.LEFT_ON);
                }
                else if (Blocks.InvertControls)
                {
                    AdjustThrusters(ThrusterAdjust.LEFT_OFF);
                }
                else
                {
                    AdjustThrusters(ThrusterAdjust.RIGHT_OFF);
                }
            }

            // Only presses and releases count. Holding a button steady for 30 seconds still adds
            // up to the input-idle fail.
            if (!inputDetected)
            {
                _inputIdleTime += (float)gt.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                _inputIdleTime = 0.0f;
            }
        }

        /// <summary>
        /// The shadow pass. Every entity is drawn with the Shadow material between the shadow
        /// manager's PreDraw and PostDraw calls. It runs before Draw.
        /// </summary>
        public void PreDraw()
        {
            ShadowManager.Instance.PreDraw();

            _entityManager.Draw(AssetManager.Instance.GetMaterial("Shadow"), true);

            ShadowManager.Instance.PostDraw();
        }

        /// <summary>
        /// The sky is re-centred on the camera first. The terrain is drawn with counter-clockwise
        /// faces culled, then the backdrop, then every managed entity.
        /// </summary>
        public void Draw()
        {
            UpdateSky();
            Blocks.Device.Clear(Color.Black);
            _terrain.SetEffectParameters();
            Blocks.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            _terrain.Draw();
            _terrain.Backdrop.SetEffectParameters();
            _terrain.Backdrop.Draw();
            _entityManager.Draw();
        }

        public void IncrementTutorial()
        {
            // Moving past the last tutorial makes CurrentTutorial null and TutorialFinished true.
            _currentTutorial++;
        }

        /// <summary>
        /// Hides both the real and the ghost pair. ShowPlayer shows all four, and ResetReplay then
        /// hides whichever pair the mode does not use.
        /// </summary>
        public void HidePlayer()
        {
            _crate.Visible = false;
            _platform.Visible = false;
            _ghostCrate.Visible = false;
            _platform.GhostPlatform.Visible = false;
        }

        public void ShowPlayer()
        {
            _crate.Visible = true;
            _platform.Visible = true;
            _ghostCrate.Visible = true;
            _platform.GhostPlatform.Visible = true;
        }

        /// <summary>
        /// Turns both thrusters off and then honours whatever is held when the countdown ends. The
        /// right side is checked first, so if both sides are held only the right-side thruster is
        /// switched on.
        /// </summary>
        public void PostCountdownThrusterCheck()
        {
            AdjustThrusters(ThrusterAdjust.BOTH_OFF);
            if (InputManager.Instance.MultiDown(Keys.Right, Buttons.RightTrigger, MouseButtons.RIGHT) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.RightShoulder))
            {
                AdjustThrusters(Blocks.InvertControls ? ThrusterAdjust.LEFT_ON : ThrusterAdjust.RIGHT_ON);
            }
            else if (InputManager.Instance.MultiDown(Keys.Left, Buttons.LeftTrigger, MouseButtons.LEFT) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftShoulder))
            {
                AdjustThrusters(Blocks.InvertControls ? ThrusterAdjust.RIGHT_ON : ThrusterAdjust.LEFT_ON);
            }
        }

        /// <summary>
        /// Has no effect once the level is won or already failed, so the failure sound plays at
        /// most once per attempt.
        /// </summary>
        public void FailLevel()
        {
            if (_fail || _win)
                return;

            _fail = true;

            SoundManager.Instance.PlayFailure();

            AdjustThrusters(ThrusterAdjust.BOTH_OFF);
        }

        /// <summary>
        /// Does nothing unless a level is loaded. The level mesh, blocks and batches leave the
        /// physics system and the entity manager before the batches are disposed. The island is
        /// then removed and the physics collision list cleared, and _levelLoaded drops so that
        /// AdjustThrusters and UpdateLantern go quiet.
        /// </summary>
        public void ClearLevel()
        {
            if (_levelDefinition == null || !_levelLoaded)
                return;
            
            _levelMesh.RemoveFromPhysicsSystem();
            _entityManager.RemoveEntity(_levelMesh);
            _levelMesh.Dispose();
            _levelMesh = null;

            if (_explosionBlocks != null)
            {
                for (int i = 0; i < _explosionBlocks.Length; i++)
                {
                    _explosionBlocks[i].RemoveFromPhysicsSystem();
                    // Explosion blocks also detach their particle emitters before their array
                    // slots are cleared.
                    _explosionBlocks[i].RemoveEmitters();
                    _explosionBlocks[i] = null;
                }

                _entityManager.RemoveEntity(_explosionBatch);
            }

            if (_movableBlocks != null)
            {
                for (int i = 0; i < _movableBlocks.Length; i++)
                {
                    _movableBlocks[i].RemoveFromPhysicsSystem();
                    _movableBlocks[i] = null;
                }

                _entityManager.RemoveEntity(_movingBatch);
            }
            if (_explosionBatch != null)
            {
                _explosionBatch.Dispose();
                _explosionBatch = null;
            }
            if (_movingBatch != null)
            {
                _movingBatch.Dispose();
                _movingBatch = null;
            }

            _explosionBlocks = null;
            _movableBlocks = null;

            RemoveIsland();

            // Cleared after every body of this level has been removed.
            BlocksPhysics.Instance.JigLibX.Collisions.Clear();

            _levelLoaded = false;
        }

        /// <summary>
        /// Puts the player and all per-attempt state back to the start, and can be called with or
        /// without a loaded level. ShowPlayer runs before ResetReplay so that ResetReplay can hide
        /// the pair the replay mode does not use. The emitter and lantern parts run only when a
        /// level is loaded.
        /// </summary>
        public void ResetLevel()
        {
            ShowPlayer();
            ResetReplay();
            GC.Collect();
            _platform.Reset();
            AdjustThrusters(ThrusterAdjust.BOTH_OFF);

            _platform.CheckThrusterSounds();
            // A zero-time platform update applies the reset and the thrusters-off state without
            // advancing anything.
            _platform.Update(_gtZero);
            // The camera follows the ghost crate in FULL replay and the platform otherwise.
            if (_replayMode == ReplayMode.FULL)
            {
                (CameraManager.Instance.GetCamera("Blocks") as BlocksCamera).SetFocus(_ghostCrate);
            }
            else
            {
                (CameraManager.Instance.GetCamera("Blocks") as BlocksCamera).SetFocus(_platform);
            }

            if (_levelDefinition == null)
            {
                // Without a definition, the default start puts the platform at height 14.1 and the
                // crate 5.4 above it at 19.5. The loaded case below uses the same 5.4 gap above
                // StartPosition.
                _platform.SetTransform(new Vector3(0, 14.1f, 0), Matrix.Identity);
                _crate.SetTransform(new Vector3(0, 19.5f, 0), Matrix.Identity);
                _ghostCrate.SetTransform(new Vector3(0, 19.5f, 0), Matrix.Identity);
                _platform.GhostPlatform.SetTransform(new Vector3(0, 14.1f, 0), Matrix.Identity);
            }
            else
            {
                _platform.SetTransform(_levelDefinition.StartPosition, Matrix.Identity);
                _crate.SetTransform(_levelDefinition.StartPosition + new Vector3(0, 5.4f, 0), Matrix.Identity);
                _ghostCrate.SetTransform(_levelDefinition.StartPosition + new Vector3(0, 5.4f, 0), Matrix.Identity);
                _platform.GhostPlatform.SetTransform(_levelDefinition.StartPosition, Matrix.Identity);
            }
            _movableBlockTime = 0;
            // With the clock at 0, a block whose Delay is not negative fails the `> Delay` test,
            // so it is put back at its start with zero velocity.
            UpdateMovableBlocks(_gtZero);

            _currentOnIslandTime = 0.0f;
            _lanternTime = 0.0f;
            _levelTime = 0.0f;
            _recordTime = 0.0f;
            _currentTutorial = 0;
            _win = false;
            _fail = false;
            _winPercent = 0.0f;
            _perfection = true;
            _newRecord = false;
            _levelsUnlocked = false;

            _replayThrusterIndex = 0;
            _replayCameraIndex = 0;
            _replayCrateSoundIndex = 0;
            _replayPlatformSoundIndex = 0;
            _replayExplosionIndex = 0;

            _oldPlatformVelocity = Vector3.Zero;
            _oldCratePosition = Vector3.Zero;

            _crateIdleTime = 0.0f;
            _inputIdleTime = 0.0f;

            if (_levelLoaded)
            {
                AdjustThrusters(ThrusterAdjust.BOTH_OFF);

                if (_explosionBlocks != null)
                {
                    for (int i = 0; i < _explosionBlocks.Length; i++)
                    {
                        _explosionBlocks[i].Reset();
                    }
                }

                _leafEmitter.Stop();
                _leafEmitter.ResetEmitter();
                _fireflyEmitter.Stop();
                _fireflyEmitter.ResetEmitter();

                // The ambient particles depend on the time of day. Day shows white leaves, Dusk
                // shows leaves tinted (0.7, 0.5, 0.5), and Night shows fireflies. Each colour set
                // fades its alpha to 0 at the end.
                if (Blocks.CurrentTimeOfDay == Blocks.TimeOfDay.Day)
                {
                    _leafEmitter.Start();
                    _leafEmitter.Settings.StartColor = new Vector4(1, 1, 1, 1);
                    _leafEmitter.Settings.MidColor = new Vector4(1, 1, 1, 1);
                    _leafEmitter.Settings.EndColor = new Vector4(1, 1, 1, 0);
                }
                else if (Blocks.CurrentTimeOfDay == Blocks.TimeOfDay.Dusk)
                {
                    _leafEmitter.Start();
                    _leafEmitter.Settings.StartColor = new Vector4(0.7f, 0.5f, 0.5f, 1);
                    _leafEmitter.Settings.MidColor = new Vector4(0.7f, 0.5f, 0.5f, 1);
                    _leafEmitter.Settings.EndColor = new Vector4(0.7f, 0.5f, 0.5f, 0);
                }
                else if (Blocks.CurrentTimeOfDay == Blocks.TimeOfDay.Night)
                {
                    _fireflyEmitter.Start();
                }
            }

            // Clears the recording buffers so that the new attempt records from time 0.
            UserData.Instance.ResetReplayData();

            if (_levelLoaded)
            {
                _lanternBottomExplode.ResetEmitter();
                _lanternBottomStream.ResetEmitter();
                _lanternExplode.ResetEmitter();
                _lanternFlare.Visible = false;
                _lanternMiddleExplode.ResetEmitter();
                _lanternMiddleStream.ResetEmitter();
                _lanternSmoke.ResetEmitter();
                _lanternStream.ResetEmitter();
                _lanternTopExplode.ResetEmitter();
                _lanternTopStream.ResetEmitter();

                // With _winPercent now 0, this closes the wings, stops the streams and sets the
                // island emitter back to 25 particles per second.
                UpdateLantern(_gtZero);
            }

            UpdateSkyMaterial();
        }

        public void UpdateSkyMaterial()
        {
            if (Blocks.CurrentTimeOfDay == Blocks.TimeOfDay.Day)
            {
                _sky.Material = AssetManager.Instance.GetMaterial("SkyDay");
            }
            else if (Blocks.CurrentTimeOfDay == Blocks.TimeOfDay.Dusk)
            {
                _sky.Material = AssetManager.Instance.GetMaterial("SkyDusk");
            }
            else if (Blocks.CurrentTimeOfDay == Blocks.TimeOfDay.Night)
            {
                _sky.Material = AssetManager.Instance.GetMaterial("SkyNight");
            }
        }

        /// <summary>
        /// FULL hides the real pair and gives the ghosts the real Crate and Platform materials,
        /// with shadows following the ghost crate. GHOST keeps the ghost materials, with shadows on
        /// the real platform. UpdateGhostBlock then sets ghost visibility for the mode.
        /// </summary>
        private void ResetReplay()
        {
            _replayTime = 0.0f;

            if (_replayMode == ReplayMode.GHOST)
            {
                ShadowManager.Instance.SetFollow(_platform, 500f);
                _ghostCrate.Material = AssetManager.Instance.GetMaterial("GhostCrate");
                _platform.GhostPlatform.Material = AssetManager.Instance.GetMaterial("GhostPlatform");
            }
            else if (_replayMode == ReplayMode.FULL)
            {
                _crate.Visible = false;
                _platform.Visible = false;
                ShadowManager.Instance.SetFollow(_ghostCrate, 500f);
                _ghostCrate.Material = AssetManager.Instance.GetMaterial("Crate");
                _platform.GhostPlatform.Material = AssetManager.Instance.GetMaterial("Platform");
            }
            else if (_replayMode == ReplayMode.NONE)
            {
                ShadowManager.Instance.SetFollow(_platform, 500f);
            }

            UpdateGhostBlock();
        }

        /// <summary>
        /// Clears any loaded level and then reads the best time and replay for this UID. It builds
        /// the block mesh, the perimeter, the explosion and moving blocks with their collision
        /// exclusions, and then the island. Finally it picks the time of day from the level's
        /// position in the list. ResetLevel must follow to place the player and reset timers.
        /// </summary>
        public void LoadLevel(LevelDefinition levelDef, ReplayMode newReplayMode)
        {
            if (_levelLoaded)
                ClearLevel();

            GC.Collect();

            _levelDefinition = levelDef;
            float time = UserData.Instance.GetTime(_levelDefinition.UID);
            // A stored time is used as the best time only when it is positive. Otherwise MaxValue
            // keeps FULL replay from ending on time.
            if (time > 0)
            {
                _bestTime = time;
            }
            else
            {
                _bestTime = Single.MaxValue;
            }
            SetReplayMode(newReplayMode);
            _replayLoaded = false;
            // A replay is loaded only for FULL or GHOST. If the load fails the mode becomes NONE,
            // so the replay code never reads an unloaded _replay.
            if (_replayMode == ReplayMode.FULL || _replayMode == ReplayMode.GHOST)
            {
                _replayLoaded = UserData.Instance.LoadReplay(levelDef.UID, out _replay);
                if (!_replayLoaded)
                {
                    SetReplayMode(ReplayMode.NONE);
                }
            }

            _levelMesh = new PhysicsMesh(AssetManager.Instance.GetMaterial("Block"), _levelPhysicsMaterial, true);

            Texture2D blockTexture = AssetManager.Instance.GetTexture("Block");
            TextureAtlasInfo blockInfo = ((TextureAtlasInfo)blockTexture.Tag);
            // Both random sources are seeded with the level UID, so a given level gets the same
            // texture variation on every load.
            Random rng = new Random((int)levelDef.UID);
            RandomDeck rngDeck = new RandomDeck(1, blockInfo.TextureCount - 1, (int)levelDef.UID);
            List<BlockDefinition> explosionBlocks = new List<BlockDefinition>();

            Model blockModel = null;

            foreach (BlockDefinition bDef in levelDef.Blocks)
            {
                int textureIndex = bDef.TextureID - 1;
                // Both TextureID and Rotation are 1-based in the definition.
                int rotationIndex = bDef.Rotation - 1;
                // A block whose TextureID is 1 has a 25% chance of a texture drawn from rngDeck,
                // which was built over indices 1 to TextureCount-1. Box blocks given such a
                // texture are also set to rotation index 0 or its Y-flipped twin 4 with even odds.
                if (textureIndex == 0 && rng.NextDouble() > 0.75)
                {
                    textureIndex = rngDeck.Next();
                    if (bDef.Type == 1)
                    {
                        if (rng.NextDouble() > 0.50)
                            rotationIndex = 0;
                        else
                            rotationIndex = 4;
                    }
                }

                Vector2 uvScale = blockInfo.GetUVScale();
                Vector2 uvOffset = blockInfo.GetUVOffset(textureIndex);

                // Type 1 is Box, 2 Wedge, 3 HalfWedge and 4 QuarterWedge. Type 5 is set aside as
                // an explosion block and not meshed. Any other value falls back to Box.
                switch (bDef.Type)
                {
                    case 1:
                        blockModel = AssetManager.Instance.GetModel("Box");
                        break;
                    case 2:
                        blockModel = AssetManager.Instance.GetModel("Wedge");
                        break;
                    case 3:
                        blockModel = AssetManager.Instance.GetModel("HalfWedge");
                        break;
                    case 4:
                        blockModel = AssetManager.Instance.GetModel("QuarterWedge");
                        break;
                    case 5:
                        blockModel = null;
                        explosionBlocks.Add(bDef);
                        break;
                    default:
                        blockModel = AssetManager.Instance.GetModel("Box");
                        break;
                }

                if (blockModel != null)
                    _levelMesh.AddModel(blockModel, bDef.Position, _blockRotations[rotationIndex], new Vector3(10), uvScale, uvOffset);
            }

            // The perimeter blocks are added to the same mesh before it is finalized.
            CreatePerimeterBlocks(AssetManager.Instance.GetModel("Box"), blockInfo.GetUVScale());

            _levelMesh.FinalizeMesh(Vector3.Zero);
            _entityManager.AddEntity(_levelMesh);
            // The level mesh ignores the terrain so that the two static bodies do not generate
            // contacts.
            _levelMesh.AddNonCollidable(_terrain);

            // Each explosion block keeps its list index as its ID, which is the index
            // UpdateReplayExplosions uses. Explosion blocks ignore the level mesh, the terrain and
            // each other, and the mesh ignores them in turn.
            int i, j;
            if (explosionBlocks.Count > 0)
            {
                _explosionBlocks = new ExplosionBlock[explosionBlocks.Count];
                _explosionBatch = new Batch(AssetManager.Instance.GetMaterial("ExplosionBatch"), AssetManager.Instance.GetMaterial("ShadowBatch"));
                i = 0;
                foreach (BlockDefinition bDef in explosionBlocks)
                {
                    _explosionBlocks[i] = new ExplosionBlock(i, bDef.Position, Matrix.Identity, new Vector3(10), _levelPhysicsMaterial);
                    _explosionBatch.AddEntity(_explosionBlocks[i]);
                    _explosionBlocks[i].AddNonCollidable(_levelMesh);
                    _explosionBlocks[i].AddNonCollidable(_terrain);
                    _levelMesh.AddNonCollidable(_explosionBlocks[i]);
                    i++;
                }
                for (i = 0; i < _explosionBlocks.Length; i++)
                {
                    for (j = 0; j < _explosionBlocks.Length; j++)
                    {
                        if (i != j)
                            _explosionBlocks[i].AddNonCollidable(_explosionBlocks[j]);
                    }
                }
                _explosionBatch.FinalizeBatch();
                _entityManager.AddEntity(_explosionBatch);
            }

            // Speed is the path length divided by half the cycle time, so each half-cycle covers
            // the full distance. Example: a 60-unit path with Time 4 moves at 30 units per second.
            if (_levelDefinition.MovableBlocks.Count > 0)
            {
                int textureIndex;
                Vector2 uvScale;
                Vector2 uvOffset;
                Vector3 movableBlockDir;
                float movableBlockSpeed;
                _movableBlocks = new MovableBlock[_levelDefinition.MovableBlocks.Count];
                _movingBatch = new Batch(AssetManager.Instance.GetMaterial("BlockBatch"), AssetManager.Instance.GetMaterial("ShadowBatch"));
                i = 0;
                foreach (MovableBlockDefinition movableBlockDef in _levelDefinition.MovableBlocks)
                {
                    textureIndex = movableBlockDef.TextureID - 1;
                    uvScale = blockInfo.GetUVScale();
                    uvOffset = blockInfo.GetUVOffset(textureIndex);
                    movableBlockDir = movableBlockDef.EndPosition - movableBlockDef.Position;
                    movableBlockSpeed = movableBlockDir.Length() / (movableBlockDef.Time / 2);
                    _movableBlocks[i] = new MovableBlock(movableBlockDef.Position, movableBlockDir, movableBlockSpeed, _levelPhysicsMaterial);
                    _movableBlocks[i].AddNonCollidable(_levelMesh);
                    _movableBlocks[i].SetUVOffsetAndScale(uvOffset, uvScale);
                    _movingBatch.AddEntity(_movableBlocks[i], uvOffset, uvScale);
                    _movableBlocks[i].AddNonCollidable(_levelMesh);
                    _movableBlocks[i].AddNonCollidable(_terrain);
                    _levelMesh.AddNonCollidable(_movableBlocks[i]);
                    i++;
                }
                _movingBatch.FinalizeBatch();
                _entityManager.AddEntity(_movingBatch);
                for (int k = 0; k < _movableBlocks.Length; k++)
                {
                    for (int l = 0; l < _movableBlocks.Length; l++)
                    {
                        if (k != l)
                            _movableBlocks[k].AddNonCollidable(_movableBlocks[l]);
                    }
                }
            }

            // Moving blocks and explosion blocks are excluded from colliding with each other in
            // both directions.
            if (_movableBlocks != null && _explosionBlocks != null)
            {
                for (int k = 0; k < _movableBlocks.Length; k++)
                {
                    for (int l = 0; l < _explosionBlocks.Length; l++)
                    {
                        _movableBlocks[k].AddNonCollidable(_explosionBlocks[l]);
                    }
                }
                for (int k = 0; k < _explosionBlocks.Length; k++)
                {
                    for (int l = 0; l < _movableBlocks.Length; l++)
                    {
                        _explosionBlocks[k].AddNonCollidable(_movableBlocks[l]);
                    }
                }
            }

            // The island is built at the level's EndPosition, and the Blocks camera is given that
            // position.
            CreateIsland(_levelDefinition.EndPosition);
            (CameraManager.Instance.GetCamera("Blocks") as BlocksCamera).SetIslandPosition(_islandPosition);

            _currentLevelIndex = AssetManager.Instance.GetLevelIndex(_levelDefinition);
            // Progress is measured from the level at index 5. Example: with 35 levels, index 15
            // gives 10/30 ≈ 0.3333, which is just over 0.333 and so gives Dusk. Indices 5 and
            // below give 0 or less and so give Day.
            float progress = (float)(_currentLevelIndex - 5) / (AssetManager.Instance.NumLevels - 5);

            ChangeTimeOfDay(progress);

            SoundManager.Instance.PlayTimeOfDayMusic();

            // The presence level is 1-based.
            Utilities.SetPresenceLevel(_currentLevelIndex + 1);

            _levelLoaded = true;
        }

        /// <summary>
        /// Changes the replay mode for the level already loaded, without rebuilding it. It follows
        /// the same fall-back to NONE when no replay can be loaded.
        /// </summary>
        public void LoadReplay(ReplayMode newReplayMode)
        {
            SetReplayMode(newReplayMode);
            _replayLoaded = false;
            if (_replayMode == ReplayMode.FULL || _replayMode == ReplayMode.GHOST)
            {
                _replayLoaded = UserData.Instance.LoadReplay(_levelDefinition.UID, out _replay);
                if (!_replayLoaded)
                {
                    SetReplayMode(ReplayMode.NONE);
                }
            }
        }

        /// <summary>
        /// Builds a wall of boxes every 15 units down the left side, across the top and down the
        /// right side of the level. The definition's bounds are first widened by half their size on
        /// each side, and X and Y extents are raised to at least 100. Example: bounds X 0..60 and Y
        /// 0..40 become extents 100 and 100, giving X -50..110 and a top of 90. With those rounded
        /// values the left column is at Y 90 down to 15, the top row at X -35..100, and the right
        /// column at X 115.
        /// </summary>
        private void CreatePerimeterBlocks(Model blockModel, Vector2 uvScale)
        {
            AABB aabb = _levelDefinition.AABB;
            Vector3 boundingMin = aabb.BoundingBox.Min;
            Vector3 boundingMax = aabb.BoundingBox.Max;
            Vector3 diffMinMax = Vector3.Subtract(boundingMax, boundingMin);
            if (diffMinMax.X < 100)
                diffMinMax.X = 100;
            if (diffMinMax.Y < 100)
                diffMinMax.Y = 100;
            boundingMin -= diffMinMax * 0.5f;
            boundingMax += diffMinMax * 0.5f;

            float xMin = Utilities.Round5(boundingMin.X);
            // The walls end above Y 0. The loops stop once Y is no longer above 0, so no block is
            // placed at ground level.
            float yMin = 0;
            float xMax = Utilities.Round5(boundingMax.X);
            float yMax = Utilities.Round5(boundingMax.Y);

            float outlineX = xMin;
            float outlineY = yMax;
            for (; outlineY > yMin; outlineY -= 15)
                AddBlockToLevelMesh(blockModel, outlineX, outlineY, uvScale);
            outlineY = yMax;
            outlineX += 15;
            for (; outlineX <= xMax; outlineX += 15)
                AddBlockToLevelMesh(blockModel, outlineX, outlineY, uvScale);
            outlineY = yMax;
            // The top-row loop leaves outlineX one step past xMax, so the right column stands just
            // outside the widened bounds.
            for (; outlineY > yMin; outlineY -= 15)
                AddBlockToLevelMesh(blockModel, outlineX, outlineY, uvScale);
        }

        /// <summary>
        /// The perimeter boxes lie on the play Z plane at block scale 10. They use the atlas scale
        /// with a zero offset, so they show the atlas tile at offset zero.
        /// </summary>
        private void AddBlockToLevelMesh(Model blockModel, float x, float y, Vector2 uvScale)
        {
            _levelMesh.AddModel(blockModel, new Vector3(x, y, Blocks.ZPlane), Matrix.Identity, new Vector3(10), uvScale, Vector2.Zero);
        }

        /// <summary>
        /// Has no effect on the last level. Otherwise it syncs the level-select menu to the next
        /// index and then loads and resets the next level in the current replay mode.
        /// </summary>
        public void NextLevel()
        {
            int currentLevelIndex = AssetManager.Instance.GetLevelIndex(_levelDefinition);
            int nextLevelIndex = currentLevelIndex + 1;
            LevelDefinition nextLevel = AssetManager.Instance.GetLevel(nextLevelIndex);
            if (nextLevel == null)
                return;

            LevelSelectState levelSelect = StateManager.Instance.GetState("LevelSelect") as LevelSelectState;
            levelSelect.LevelMenu.SelectedLevel = nextLevelIndex;

            LoadLevel(nextLevel, _replayMode);
            ResetLevel();
        }

        /// <summary>
        /// Progress up to 0.333 gives Day, up to 0.666 gives Dusk, and anything above gives Night.
        /// </summary>
        public void ChangeTimeOfDay(float timePercent)
        {
            if (timePercent <= 0.333f)
            {
                SetDay();
            }
            else if (timePercent <= 0.666f)
            {
                SetDusk();
            }
            else
            {
                SetNight();
            }
        }

        /// <summary>
        /// In GHOST mode the ghosts follow the Blocks.GhostBlock option. Because UpdateReplay calls
        /// this every frame, a change to that option takes effect immediately.
        /// </summary>
        public void UpdateGhostBlock()
        {
            if (_replayMode == ReplayMode.FULL)
            {
                _ghostCrate.Visible = true;
                _platform.GhostPlatform.Visible = true;
            }
            else if (_replayMode == ReplayMode.GHOST)
            {
                _ghostCrate.Visible = Blocks.GhostBlock;
                _platform.GhostPlatform.Visible = Blocks.GhostBlock;
            }
            else if (_replayMode == ReplayMode.NONE)
            {
                _ghostCrate.Visible = false;
                _platform.GhostPlatform.Visible = false;
            }
        }

        /// <summary>
        /// _platform is null while Initialize calls this for the first time, so the mode is only
        /// forwarded once the platform exists.
        /// </summary>
        public void SetReplayMode(ReplayMode newMode)
        {
            _replayMode = newMode;
            if(_platform != null)
                _platform.SetReplayMode(newMode);
        }

        /// <summary>
        /// Each time of day sets the global light, a shadow-receiving terrain material, a plain
        /// backdrop material and the matching sky.
        /// </summary>
        public void SetDay()
        {
            Blocks.CurrentTimeOfDay = Blocks.TimeOfDay.Day;
            Blocks.CurrentLight = Blocks.LightDay;
            _terrain.Material = AssetManager.Instance.GetMaterial("TerrainDayShadow");
            _terrain.Backdrop.Material = AssetManager.Instance.GetMaterial("TerrainDay");
            UpdateSkyMaterial();
        }

        public void SetDusk()
        {
            Blocks.CurrentTimeOfDay = Blocks.TimeOfDay.Dusk;
            Blocks.CurrentLight = Blocks.LightDusk;
            _terrain.Material = AssetManager.Instance.GetMaterial("TerrainDuskShadow");
            _terrain.Backdrop.Material = AssetManager.Instance.GetMaterial("TerrainDusk");
            UpdateSkyMaterial();
        }

        public void SetNight()
        {
            Blocks.CurrentTimeOfDay = Blocks.TimeOfDay.Night;
            Blocks.CurrentLight = Blocks.LightNight;
            _terrain.Material = AssetManager.Instance.GetMaterial("TerrainNightShadow");
            _terrain.Backdrop.Material = AssetManager.Instance.GetMaterial("TerrainNight");
            UpdateSkyMaterial();
        }

        /// <summary>
        /// Moves the ghosts by interpolating between the two recorded samples around _levelTime,
        /// and then plays back thruster, camera, sound and explosion events. Example: with an
        /// interval of 0.1 at time 0.25, samples 2 and 3 are blended at 0.5. Past the last sample
        /// both indices clamp to it, so the ghost holds its final pose.
        /// </summary>
        public void UpdateReplay(GameTime gt)
        {
            if (_replayMode == ReplayMode.NONE || _replay.TransformData.Count == 0)
                return;

            UpdateGhostBlock();

            float recordInterval = UserData.Instance.RecordTimeInterval;
            float exactIndex = _levelTime / recordInterval;
            float timeOffset = _levelTime % recordInterval;
            float interpolatePercent = timeOffset / recordInterval;
            int prevIndex = (int)exactIndex;
            // When the time lands exactly on a sample, the floor and ceiling are the same index
            // and the interpolation returns that sample.
            int nextIndex = (int)Math.Ceiling(exactIndex);

            prevIndex = prevIndex >= _replay.TransformData.Count ? _replay.TransformData.Count - 1 : prevIndex;
            nextIndex = nextIndex >= _replay.TransformData.Count ? _replay.TransformData.Count - 1 : nextIndex;

            UserData.ReplayTransformData prevData = _replay.TransformData[prevIndex];
            UserData.ReplayTransformData nextData = _replay.TransformData[nextIndex];

            // Angles are first moved into the range 0 to 2π. If two samples are then π or more
            // apart, the larger one is shifted down by 2π so the blend takes the shorter way
            // round. Example: 6.0 and 0.2 become about -0.283 and 0.2, and the halfway point is
            // about -0.04.
            if (prevData.PlatformRotation < 0)
                prevData.PlatformRotation += MathHelper.TwoPi;
            if (nextData.PlatformRotation < 0)
                nextData.PlatformRotation += MathHelper.TwoPi;
            if (prevData.CrateRotation < 0)
                prevData.CrateRotation += MathHelper.TwoPi;
            if (nextData.CrateRotation < 0)
                nextData.CrateRotation += MathHelper.TwoPi;

            if (prevData.PlatformRotation < nextData.PlatformRotation && nextData.PlatformRotation - prevData.PlatformRotation >= Math.PI)
            {
                nextData.PlatformRotation -= MathHelper.TwoPi;
            }
            else if (prevData.PlatformRotation > nextData.PlatformRotation && prevData.PlatformRotation - nextData.PlatformRotation >= Math.PI)
            {
                prevData.PlatformRotation -= MathHelper.TwoPi;
            }
            if (prevData.CrateRotation < nextData.CrateRotation && nextData.CrateRotation - prevData.CrateRotation >= Math.PI)
            {
                nextData.CrateRotation -= MathHelper.TwoPi;
            }
            else if (prevData.CrateRotation > nextData.CrateRotation && prevData.CrateRotation - nextData.CrateRotation >= Math.PI)
            {
                prevData.CrateRotation -= MathHelper.TwoPi;
            }

            float crateXPos = (nextData.CrateX - prevData.CrateX) * interpolatePercent + prevData.CrateX;
            float crateYPos = (nextData.CrateY - prevData.CrateY) * interpolatePercent + prevData.CrateY;
            float crateRotation = (nextData.CrateRotation - prevData.CrateRotation) * interpolatePercent + prevData.CrateRotation;
            float platformXPos = (nextData.PlatformX - prevData.PlatformX) * interpolatePercent + prevData.PlatformX;
            float platformYPos = (nextData.PlatformY - prevData.PlatformY) * interpolatePercent + prevData.PlatformY;
            float platformRotation = (nextData.PlatformRotation - prevData.PlatformRotation) * interpolatePercent + prevData.PlatformRotation;

            // The ghosts are placed on the play Z plane. The recorded angle is negated when
            // building the Z rotation.
            _ghostCrate.SetTransform(new Vector3(crateXPos, crateYPos, Blocks.ZPlane), Matrix.CreateRotationZ(-crateRotation));
            _platform.GhostPlatform.SetTransform(new Vector3(platformXPos, platformYPos, Blocks.ZPlane), Matrix.CreateRotationZ(-platformRotation));

            UpdateReplayThrusters();
            UpdateReplayCamera();
            UpdateReplaySounds();
            UpdateReplayExplosions();
        }

        /// <summary>
        /// Only FULL replay auto-exits. The timer counts from the end of the level, and after three
        /// seconds the game state moves the camera back to the level menu.
        /// </summary>
        private void UpdateReplayTimeout(GameTime gt)
        {
            if (_replayMode == ReplayMode.FULL)
            {
                _replayTime += (float)gt.ElapsedGameTime.TotalSeconds;
                if (_replayTime >= REPLAY_AUTO_EXIT_TIME)
                {
                    GameState gameState = StateManager.Instance.GetState("Game") as GameState;
                    gameState.CameraToLevelMenu();
                }
            }
        }

        /// <summary>
        /// Applies the current thruster entry on every frame. It moves to the next entry, at most
        /// one per frame, once _levelTime reaches that entry's time. Past the end of the list, both
        /// thrusters are held off.
        /// </summary>
        private void UpdateReplayThrusters()
        {
            if (_replayMode != ReplayMode.FULL)
                return;

            if (_replayThrusterIndex >= _replay.ThrusterData.Count)
            {
                AdjustThrusters(ThrusterAdjust.BOTH_OFF);
                return;
            }

            UserData.ReplayThrusterData thrusterData = _replay.ThrusterData[_replayThrusterIndex];

            if (thrusterData.State == UserData.ReplayThrusterState.LEFT)
            {
                AdjustThrusters(ThrusterAdjust.LEFT_ON);
            }
            else if (thrusterData.State == UserData.ReplayThrusterState.RIGHT)
            {
                AdjustThrusters(ThrusterAdjust.RIGHT_ON);
            }
            else if (thrusterData.State == UserData.ReplayThrusterState.NONE)
            {
                AdjustThrusters(ThrusterAdjust.BOTH_OFF);
            }

            int nextIndex = _replayThrusterIndex + 1;
            if (nextIndex < _replay.ThrusterData.Count && _levelTime >= _replay.ThrusterData[nextIndex].Time)
            {
                _replayThrusterIndex++;
            }
        }
        /// <summary>
        /// Fires each camera shake once its time is reached, at most one shake per frame.
        /// </summary>
        public void UpdateReplayCamera()
        {
            if (_replayMode != ReplayMode.FULL)
                return;

            if (_replayCameraIndex >= _replay.CameraData.Count)
                return;

            UserData.ReplayCameraData cameraData = _replay.CameraData[_replayCameraIndex];
            if (_levelTime >= cameraData.Time)
            {
                (CameraManager.Instance.GetCamera("Blocks") as BlocksCamera).Shake(cameraData.Intensity);
                _replayCameraIndex++;
            }
        }
        /// <summary>
        /// The crate and platform impact sounds are replayed from separate cursors, at most one of
        /// each per frame, using the recorded impact speed.
        /// </summary>
        public void UpdateReplaySounds()
        {
            if (_replayMode != ReplayMode.FULL)
                return;

            if (_replayCrateSoundIndex < _replay.CrateSoundData.Count)
            {
                UserData.ReplaySoundData soundData = _replay.CrateSoundData[_replayCrateSoundIndex];
                if (_levelTime >= soundData.Time)
                {
                    SoundManager.Instance.PlayRandomWood(soundData.Velocity);
                    _replayCrateSoundIndex++;
                }
            }

            if (_replayPlatformSoundIndex < _replay.PlatformSoundData.Count)
            {
                UserData.ReplaySoundData soundData = _replay.PlatformSoundData[_replayPlatformSoundIndex];
                if (_levelTime >= soundData.Time)
                {
                    SoundManager.Instance.PlayRandomPlatform(soundData.Velocity);
                    _replayPlatformSoundIndex++;
                }
            }
        }
        /// <summary>
        /// The recorded ID indexes _explosionBlocks directly, which matches because LoadLevel gives
        /// each explosion block its list index as its ID.
        /// </summary>
        public void UpdateReplayExplosions()
        {
            if (_replayMode != ReplayMode.FULL)
                return;

            if (_replayExplosionIndex >= _replay.ExplosionData.Count)
                return;

            UserData.ReplayExplosionData explosionData = _replay.ExplosionData[_replayExplosionIndex];

            if (_levelTime >= explosionData.Time)
            {
                _explosionBlocks[explosionData.ExplosionBlockID].Explode();
                _replayExplosionIndex++;
            }
        }

        public void SetTerrainMaterial(Material material)
        {
            _terrain.Material = material;
        }

        /// <summary>
        /// A block primed with a positive ExplodeTime explodes once total game time passes that
        /// time. The explosion is recorded for replay, primes nearby blocks, and pushes the
        /// platform and crate. The crate being in range fails the level.
        /// </summary>
        public void UpdateExplosionBlocks(GameTime gt)
        {
            if (_explosionBlocks != null)
            {
                for (int i = 0; i < _explosionBlocks.Length; i++)
                {
                    if (_explosionBlocks[i].Active && _explosionBlocks[i].ExplodeTime > 0)
                    {
                        if (_explosionBlocks[i].ExplodeTime < gt.TotalGameTime.TotalSeconds)
                        {
                            _explosionBlocks[i].Explode();

                            UserData.Instance.AddExplosionData(_explosionBlocks[i].ID, _levelTime);

                            CheckExplosionRange(_explosionBlocks[i], gt);

                            ExplosionForce(_platform, _explosionBlocks[i], true);
                            if (ExplosionForce(_crate, _explosionBlocks[i], false))
                            {
                                FailLevel();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inside the explosion radius the entity gets a push of EXPLOSION_FORCE away from the
        /// explosion centre, with Z cleared so the push stays in the play plane, and the gamepad
        /// rumbles. The return value reports whether the entity was in range.
        /// </summary>
        public bool ExplosionForce(PhysicsEntity entity, ExplosionBlock boom, bool rumble)
        {
            if (Vector3.DistanceSquared(entity.Position, boom.ActivePosition) < ExplosionBlock.EXPLOSION_RADIUS_SQUARED)
            {
                Vector3 explosionForce = entity.Position - boom.ActivePosition;
                explosionForce.Normalize();
                explosionForce *= ExplosionBlock.EXPLOSION_FORCE;
                explosionForce.Z = 0;

                entity.ApplyForce(explosionForce, ForceType.WORLD);

                InputManager.Instance.RumbleLowFreq(1.0f);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Chains an explosion by priming every other active, unprimed block within the radius,
        /// using the current total time. Blocks that are already primed keep their own timing.
        /// </summary>
        public void CheckExplosionRange(ExplosionBlock boom, GameTime gt)
        {
            float currTime = (float)gt.TotalGameTime.TotalSeconds;
            int chainCount = 0;

            if (_explosionBlocks != null)
            {
                for (int i = 0; i < _explosionBlocks.Length; i++)
                {
                    if (_explosionBlocks[i] != boom && _explosionBlocks[i].Active && _explosionBlocks[i].ExplodeTime <= 0)
                    {
                        if (Vector3.DistanceSquared(_explosionBlocks[i].ActivePosition, boom.ActivePosition) < ExplosionBlock.EXPLOSION_RADIUS_SQUARED)
                        {
                            _explosionBlocks[i].Prime(currTime, true);
                            chainCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped in FULL replay because the real bodies are not in play. Each skin is resolved to
        /// its PhysicsEntity through the owning body's ExternalData or, for skins without a body,
        /// through the skin's own ExternalData. Crate contacts with level geometry clear
        /// _perfection. Crate or platform contact with an active explosion block primes it. The
        /// crate reaching the terrain fails the level.
        /// </summary>
        public void CollisionCallback(ref CollisionSkin ownerSkin, ref CollisionSkin collideeSkin)
        {
            if (_replayMode == ReplayMode.FULL)
                return;

            // The conversion uses `as`, so a skin whose data is not a PhysicsEntity resolves to
            // null and matches none of the branches.
            PhysicsEntity collidee = (collideeSkin.Owner == null ? collideeSkin.ExternalData : collideeSkin.Owner.ExternalData) as PhysicsEntity;
            PhysicsEntity owner = (ownerSkin.Owner == null ? ownerSkin.ExternalData :  ownerSkin.Owner.ExternalData) as PhysicsEntity;

            if ((collidee == _levelMesh || collidee == _islandHullBottom) && owner == _crate)
            {
                _perfection = false;
            }
            else if (owner == _crate && collidee is ExplosionBlock)
            {
                _perfection = false;
                if ((collidee as ExplosionBlock).Active)
                    (collidee as ExplosionBlock).Prime((float)_prevGameTime.TotalGameTime.TotalSeconds, false);
            }
            else if (owner == _crate && collidee is MovableBlock)
            {
                _perfection = false;
            }
            else if (owner == _platform && collidee is ExplosionBlock)
            {
                if ((collidee as ExplosionBlock).Active)
                    (collidee as ExplosionBlock).Prime((float)_prevGameTime.TotalGameTime.TotalSeconds, false);
            }
            else if (collidee == _crate && ownerSkin == _terrain.CollisionSkin)
            {
                FailLevel();
            }

            // Impact sounds are played for crate-on-world and platform-on-world contacts, but not
            // for crate against platform. The sound is recorded for replay only when the sound
            // manager reports that it played, so a replay repeats only the sounds that were heard.
            if (owner == _crate && collidee != _platform)
            {
                float len = _crate.GetVelocity().Length();
                if (SoundManager.Instance.PlayRandomWood(len))
                {
                    UserData.Instance.AddCrateSoundData(len, _levelTime);
                }
            }
            else if (owner == _platform && collidee != _crate)
            {
                float len = _platform.GetVelocity().Length();
                if (SoundManager.Instance.PlayRandomPlatform(len))
                {
                    UserData.Instance.AddPlatformSoundData(len, _levelTime);
                }
            }
        }
    }
}
