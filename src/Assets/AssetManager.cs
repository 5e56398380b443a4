using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using BlocksExternalLibrary.Level;
using Blocks.PostProcessing;

namespace Blocks.Assets
{
    /// <summary>
    /// The Asset Manager should be used when retrieving game Models/Fonts/Textures etc.
    /// </summary>
    public class AssetManager
    {
        #region Loading

        /// <summary>
        /// The list of assets to be loaded.
        /// </summary>
        public List<AssetToLoad> AssetsToLoad
        {
            get { return _assetsToLoad; }
        }

        /// <summary>
        /// The percentage of the Asset Manager that has been loaded.(use this for progress bar etc)
        /// </summary>
        public float LoadPercent { get { return _loadPercent; } }

        #endregion

        #region Getters

        /// <summary>
        /// The number of levels.
        /// </summary>
        public int NumLevels { get { return _levelsInOrder.Count; } }

        /// <summary>
        /// Get the list of levels, stored in order.
        /// </summary>
        public List<LevelDefinition> LevelsInOrder { get { return _levelsInOrder; } }

        #endregion

        #region Dictionaries

        #region Basic Assets
        //Dictionaries of all the assets for easy access.
        private Dictionary<string, Model> _models;
        private Dictionary<string, Effect> _effects;
        private Dictionary<string, SpriteFont> _fonts;
        private Dictionary<string, Material> _materials;

        #region 2d

        private Dictionary<string, Texture2D> _textures;
        #endregion

        #region Audio

        private Dictionary<string, SoundEffect> _sounds;
        private Dictionary<string, Song> _songs;
        #endregion

        #region Levels

        private Dictionary<string, LevelDefinition> _levels;

        #endregion

        #endregion


        #region Advanced Assets

        private Dictionary<string, Texture2D[]> _textureAnims;
        private Dictionary<string, TextureCube> _textureCubes;
        private Dictionary<string, RenderTarget2D> _textureRTs;
        private Dictionary<string, PostProcess> _postProcesses;

        #endregion


        #region Miscellaneous

        // Hold a dictionary of the level tutorial textures to load
        private Dictionary<int, List<string>> _levelTutorials;

        #endregion
        #endregion


        // Hold the level manifest path to load if one was included in the AssetPipeline
        private string _levelManifestPath;

        // Hold a list of the level definitions, in order, so games can choose the next level easily
        private List<LevelDefinition> _levelsInOrder;

        // Hold data for all assets to load
        private List<AssetToLoad> _assetsToLoad;

        // Whether we have completed loading or not
        private bool _loadingComplete;

        // Percentage of loading that has been done
        private float _loadPercent;

        // Whether the level manifest has been loaded yet
        private bool _levelManifestLoaded;

        // The paths to all levels in the level manifest
        private string[] _levelFilePaths;

        // The number of levels loaded so far
        private int _levelLoadedCount;

        // The number of assets loaded so far
        private int _assetLoadedCount;

        // Create a static instance of the asset manager for use in the game if necessary
        
        private static readonly AssetManager instance = new AssetManager();
        public static AssetManager Instance
        {
            get
            {
                return instance;
            }
        }

        private AssetManager()
        {
        }


        /// <summary>
        /// Initialize everything - call this when your game starts!
        /// </summary>
        public void Initialize()
        {
            // Resets all state and replaces every dictionary, so calling Initialize again drops
            // all loaded assets. It must run before any Add or Load.
            _loadingComplete = false;
            _loadPercent = 0.0f;
            _levelManifestLoaded = false;
            _levelLoadedCount = 0;
            // An empty array, so with no manifest the level loop has nothing to load.
            _levelFilePaths = new string[0]; // Just so we don't try to load null, dummy array
            _assetLoadedCount = 0;
            _levelManifestPath = "";

            // Populate material and texture dictionaries
            #region Init Dictionaries
            _effects = new Dictionary<string, Effect>();
            _models = new Dictionary<string, Model>();
            _textures = new Dictionary<string, Texture2D>();
            _sounds = new Dictionary<string, SoundEffect>();
            _songs = new Dictionary<string, Song>();
            _fonts = new Dictionary<string, SpriteFont>();
            _levels = new Dictionary<string, LevelDefinition>();
            _materials = new Dictionary<string, Material>();

            _textureAnims = new Dictionary<string, Texture2D[]>();
            _textureCubes = new Dictionary<string, TextureCube>();
            _textureRTs = new Dictionary<string, RenderTarget2D>();
            _postProcesses = new Dictionary<string, PostProcess>();
            _levelsInOrder = new List<LevelDefinition>();
            _levelTutorials = new Dictionary<int, List<string>>();

            _assetsToLoad = new List<AssetToLoad>();
            #endregion
        }

        /// <summary>
        /// Updates additional animated textures.
        /// If you are animating your own textures you should replace this.
        /// </summary>
        /// <remarks>
        /// Textures wait until loading is complete before updating - this stops loading screens etc. taking up bandwidth uploading. 
        /// </remarks>
        public void Update(GameTime gt)
        {
            // Do not execute until loading is complete!
            if (!Blocks.LoadComplete)
            {
                // Animated materials do not advance until the whole game reports loading complete.
                return;
            }

            // Update all materials / animated textures within materials
            foreach (Material mat in _materials.Values)
            {
                mat.Update(gt);
            }
        }

        #region Add

        /// <summary>
        /// Add a model to the asset manager.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="name">The Name.</param>
        public void AddModel(Model model, string name)
        {
            // The Add methods throw on a duplicate name, and the Get methods return null for an
            // unknown name.
            _models.Add(name, model);
        }

        /// <summary>
        /// Add a material to the asset manager
        /// </summary>
        /// <param name="material">The material</param>
        /// <param name="name">The assigned name of the material</param>
        public void AddMaterial(Material material, string name)
        {
            _materials.Add(name, material);
        }

        /// <summary>
        /// Add a texture.
        /// </summary>
        public void AddTexture(Texture2D texture, string name)
        {
            _textures.Add(name, texture);
        }

        /// <summary>
        /// Add a animated texture.
        /// </summary>
        public void AddTextureAnimation(Texture2D[] textures, string name)
       {
            _textureAnims.Add(name, textures);
        }

        /// <summary>
        /// Add a texture cube.
        /// </summary>
        public void AddTextureCube(TextureCube texture, string name)
        {
            _textureCubes.Add(name, texture);
        }

        /// <summary>
        /// Add a render target.
        /// </summary>
        public void AddRenderTarget(RenderTarget2D rt, string name)
        {
            _textureRTs.Add(name, rt);
        }

        /// <summary>
        /// Add a sound effect.
        /// </summary>
        public void AddSound(SoundEffect sound, string name)
        {
            _sounds.Add(name, sound);
        }

        /// <summary>
        /// Add a song.
        /// </summary>
        public void AddSong(Song song, string name)
        {
            _songs.Add(name, song);
        }

        /// <summary>
        /// Add a font.
        /// </summary>
        public void AddFont(SpriteFont font, string name)
        {
            _fonts.Add(name, font);
        }

        /// <summary>
        /// Add a level definition.
        /// </summary>
        public void AddLevel(LevelDefinition level, string name)
        {
            _levels.Add(name, level);

            // Index is 1-based, while GetLevel(int) and GetLevelIndex use 0-based positions in the
            // same list.
            level.Index = _levelsInOrder.Count + 1;
            _levelsInOrder.Add(level);          // Add the level to the ordered by index list
        }

        /// <summary>
        /// Add an effect.
        /// </summary>
        public void AddEffect(Effect effect, string name)
        {
            _effects.Add(name, effect);
        }
        #endregion

        #region Get
        /// <summary>
        /// Gets the model that was assigned the given name.
        /// </summary>
        /// <param name="name">The name of the model, as assigned in the content pipeline.</param>
        /// <returns></returns>
        public Model GetModel(string name)
        {
            if (_models.ContainsKey(name))
            {
                return _models[name];
            }

            return null;
        }

        /// <summary>
        /// Gets a texture.
        /// </summary>
        public Texture2D GetTexture(string name)
        {
            if (_textures.ContainsKey(name))
            {
                return _textures[name];
            }

            return null;
        }

        /// <summary>
        /// Gets texture cube.
        /// </summary>
        public TextureCube GetTextureCube(string name)
        {
            if (_textureCubes.ContainsKey(name))
            {
                return _textureCubes[name];
            }

            return null;
        }

        /// <summary>
        /// Gets texture animation.
        /// </summary>
        public Texture[] GetTextureAnimation(string name)
        {
            if (_textureAnims.ContainsKey(name))
            {
                return _textureAnims[name];
            }

            return null;
        }

        /// <summary>
        /// Gets render target.
        /// </summary>
        public RenderTarget2D GetRenderTarget(string name)
        {
            if (_textureRTs.ContainsKey(name))
            {
                return _textureRTs[name];
            }

            return null;
        }

        /// <summary>
        /// Gets texture of render target.
        /// </summary>
        public Texture GetRenderTargetTexture(string name)
        {
            if (_textureRTs.ContainsKey(name))
            {
                // Returns whatever was last resolved into the render target, so read it after the
                // target has been drawn.
                return _textureRTs[name].GetTexture();
            }

            return null;
        }

        /// <summary>
        /// Gets a sound effect.
        /// </summary>
        public SoundEffect GetSound(string name)
        {
            if (_sounds.ContainsKey(name))
            {
                return _sounds[name];
            }

            return null;
        }

        /// <summary>
        /// Gets a song.
        /// </summary>
        public Song GetSong(string name)
        {
            if (_songs.ContainsKey(name))
            {
                return _songs[name];
            }

            return null;
        }

        /// <summary>
        /// Gets a font.
        /// </summary>
        public SpriteFont GetFont(string name)
        {
            if (_fonts.ContainsKey(name))
            {
                return _fonts[name];
            }

            return null;
        }

        /// <summary>
        /// Get a level definition.
        /// </summary>
        public LevelDefinition GetLevel(string name)
        {
            if (_levels.ContainsKey(name))
            {
                return _levels[name];
            }

            return null;
        }

        /// <summary>
        /// Get a level definition.
        /// </summary>
        public LevelDefinition GetLevelById(int levelID)
        {
            // Linear search by UID. If UIDs repeat, the first level found in dictionary order
            // wins.
            foreach (LevelDefinition ld in _levels.Values)
            {
                if (ld.UID == levelID)
                {
                    return ld;
                }
            }
            return null;
        }

        /// <summary>
        /// Get a level definition.
        /// </summary>
        public LevelDefinition GetLevel(int index)
        {
            // Empty?
            if (_levelsInOrder.Count == 0)
            {
                return null;
            }

            // Before zero?
            if (index < 0)
            {
                return null;
            }

            // After end?
            if (index >= _levelsInOrder.Count)
            {
                return null;
            }

            // Return next level
            return _levelsInOrder[index];
        }

        /// <summary>
        /// Get a level definition
        /// </summary>
        public void GetLevel(int index, out LevelDefinition levelDef)
        {
            levelDef = null;

            // Empty?
            if (_levelsInOrder.Count == 0)
            {
                return;
            }

            // Before zero?
            if (index < 0)
            {
                return;
            }

            // After end?
            if (index >= _levelsInOrder.Count)
            {
                return;
            }

            // Return next level
            levelDef = _levelsInOrder[index];

        }

        /// <summary>
        /// Get the level index for a specified level definition.
        /// </summary>
        public int GetLevelIndex(LevelDefinition level)
        {
            for (int i = 0; i < _levelsInOrder.Count;i++)
            {
                // Matches by UID rather than by reference. A null level throws here.
                if (_levelsInOrder[i].UID == level.UID)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets an Effect.
        /// </summary>
        public Effect GetEffect(string name)
        {
            if (_effects.ContainsKey(name))
            {
                return _effects[name];
            }

            return null;
        }

        /// <summary>
        /// Get a material.
        /// </summary>
        public Material GetMaterial(string name)
        {
            if (_materials.ContainsKey(name))
            {
                return _materials[name];
            }

            return null;
        }

        /// <summary>
        /// Get a postprocess.
        /// </summary>
        public PostProcess GetPostProcess(string name)
        {
            if (_postProcesses.ContainsKey(name))
            {
                return _postProcesses[name];
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Swaps the specified texture for a different one.
        /// </summary>
        /// <param name="textureName"></param>
        /// <param name="newTexture"></param>
        public void SwapTexture(string textureName, Texture2D newTexture)
        {
            // Unknown names are ignored, so this can only replace a texture, never add one.
            // Materials already linked keep the old texture.
            if (_textures.ContainsKey(textureName))
            {
                _textures[textureName] = newTexture;
            }
        }


        /// <summary>
        /// The following methods are for use in the content pipeline
        /// </summary>
        #region Asset pipeline methods

        /// <summary>
        /// Add an asset to load during LoadContent.
        /// </summary>
        /// <param name="path">Path to the asset (from Content folder)</param>
        /// <param name="name">The name you'd like to reference the asset</param>
        /// <param name="type">Asset type (uses AssetType constants)</param>
        public void AddAssetToLoad(string path, string name, AssetType type)
        {
            // If we are adding a level manifest, make sure we've got it set properly
            if (type == AssetType.LEVEL_MANIFEST)
            {
                // Only one manifest is kept; a later manifest path replaces the earlier one. It
                // must be set before the first Load call, because the manifest is read only once.
                _levelManifestPath = path;

                return;
            }

            // See if we've already got this asset in the bundle
            int index = -1;
            for (int i = 0; i < _assetsToLoad.Count; i++)
            {
                // Found the asset in the list of assets already
                if (_assetsToLoad[i].Name == name && _assetsToLoad[i].Type == type)
                {
                    index = i;
                    break;
                }
            }

            // Add it to the existing asset - an asset can be more than the sum of its part!
            if (index > -1)
            {
                _assetsToLoad[index].AddPath(path);
            }
            else // Did not find existing asset, add new one
            {
                AssetToLoad theAsset = new AssetToLoad(path, name, type);
                _assetsToLoad.Add(theAsset);
            }
        }

        /// <summary>
        /// Add a tutorial image to a given level
        /// </summary>
        /// <param name="levelIndex">The level to add to</param>
        /// <param name="textureName">The name of the texture being added</param>
        public void AddTutorialToLevel(int levelIndex, string textureName)
        {
            // Indicates we haven't performed this for the given leevel, so instantiate a list
            if (!_levelTutorials.ContainsKey(levelIndex))
            {
                _levelTutorials[levelIndex] = new List<string>();
            }

            // We now have a list created, so add this texture to the list for that level
            _levelTutorials[levelIndex].Add(textureName);
        }


        /// <summary>
        /// Add a material to the dictionary of resources (will be populated later)
        /// </summary>
        /// <param name="material">The material to store</param>
        public void AddMaterialToPopulate(Material material)
        {
            // Keyed by the material's own Name. A duplicate name throws.
            _materials.Add(material.Name, material);
        }

        /// <summary>
        /// Add a post process to the dictionary of resources (will be populated later)
        /// </summary>
        /// <param name="pp">The post process to store</param>
        public void AddPostProcessToPopulate(PostProcess pp)
        {
            _postProcesses.Add(pp.Name, pp);
        }

        /// <summary>
        /// Clears the assets to load - call this after Load has returned true!
        /// </summary>
        public void ClearAssetsToLoad()
        {
            if (_assetsToLoad == null)
            {
                return;
            }

            _assetsToLoad.Clear();
            // Nulled, not just emptied. Any later call to AddAssetToLoad, AssetsToLoad, or a Load
            // that has not yet completed will then meet a null list.
            _assetsToLoad = null;
        }

        /// <summary>
        /// Changed to non-static so we can load our assets in LoadContent.
        /// </summary>
        /// <remarks>
        /// Note that we load our assets like this - i.e. we load a little bit in each cycle - so that we can render a loading screen with a status bar etc.
        ///
        /// In this way we don't get long freezes, the user doesn't stare at a blank screen thinking the game has crashed!
        /// </remarks>
        public bool Load()
        {
            // Return true if we've already completed the loading process
            if (_loadingComplete)
            {
                return true;
            }

            // First, we need to load our level manifest
            if (!_levelManifestLoaded)
            {
                // We only need to load the manifest if there is a manifest to load in the first place
                if (_levelManifestPath.Length > 0)
                {
                    // The manifest is a single string with one level path per line. Blank lines
                    // are skipped when the levels are loaded.
                    string allLevelPaths = Blocks.ContentManager.Load<string>(_levelManifestPath);
                    _levelFilePaths = allLevelPaths.Split('\n');
                }

                // Flag as loaded now
                _levelManifestLoaded = true;

                // Return false since loading isn't complete yet
                return false;
            }

            // We know the manifest is loaded - are we in between loading levels?
            if (_levelLoadedCount < _levelFilePaths.Length)
            {
                // Get the next level's path
                string nextLevelPath = _levelFilePaths[_levelLoadedCount];

                // Make sure there's an asset to load - if not, just increment count and return early
                if (nextLevelPath.Length > 0)
                {
                    // Trim off the file extension
                    int indexOfPeriod = nextLevelPath.IndexOf(".");
                    // Cuts at the first period, not the last, so a name like "a.b.xnb" becomes
                    // "a".
                    if (indexOfPeriod > 0)
                    {
                        nextLevelPath = nextLevelPath.Substring(0, indexOfPeriod);
                    }

                    // Load the level based on the path
                    if (nextLevelPath.Length > 0)
                    {
                        // Levels are looked up under the "Levels/" folder. LoadSingleLevel relies
                        // on this single slash to find the screenshot.
                        LoadSingleLevel("Levels/" + nextLevelPath);
                    }    
                }
                
                _levelLoadedCount++;

                return false;
            }

            // Are we loading the additional assets?
            if (_assetLoadedCount < _assetsToLoad.Count)
            {
                // Load the next asset
                AssetToLoad nextAsset = _assetsToLoad[_assetLoadedCount];

                // Determine the type of asset and load appropriately
                switch (nextAsset.Type)
                {
                    case AssetType.TEXTURE_ANIMATED:
                        AddTextureAnimation(LoadTextureAnimation(nextAsset.Paths), nextAsset.Name);
                        break;
                    case AssetType.TEXTURE_ATLAS:
                        AddTexture(LoadTextureAtlas(nextAsset.Paths), nextAsset.Name);
                        break;
                    case AssetType.TEXTURE_CUBE:
                        AddTextureCube(LoadTextureCube(nextAsset.Paths), nextAsset.Name);
                        break;
                    case AssetType.TEXTURE:
                        // Plain asset types use only their first path. Any extra paths merged into
                        // them by AddAssetToLoad are ignored.
                        AddTexture(Blocks.ContentManager.Load<Texture2D>(nextAsset.Paths[0]), nextAsset.Name);
                        break;
                    case AssetType.EFFECT:
                        AddEffect(Blocks.ContentManager.Load<Effect>(nextAsset.Paths[0]), nextAsset.Name);
                        break;
                    case AssetType.MODEL:
                        AddModel(Blocks.ContentManager.Load<Model>(nextAsset.Paths[0]), nextAsset.Name);
                        break;
                    case AssetType.FONT:
                        AddFont(Blocks.ContentManager.Load<SpriteFont>(nextAsset.Paths[0]), nextAsset.Name);
                        break;
                    case AssetType.SOUND:
                        AddSound(Blocks.ContentManager.Load<SoundEffect>(nextAsset.Paths[0]), nextAsset.Name);
                        break;
                    case AssetType.SONG:
                        AddSong(Blocks.ContentManager.Load<Song>(nextAsset.Paths[0]), nextAsset.Name);
                        break;
                }

                // Increment count and update load percent
                _assetLoadedCount++;
                // Percent counts only the extra assets. It stays 0 while the manifest and levels
                // load, then reaches 1 on the last asset.
                _loadPercent = (float)_assetLoadedCount / _assetsToLoad.Count;
                return false;
            }

            // OK, we have it all - populate the materials (they'll have no effects / textures, just the names of the assets they use
            foreach (Material m in _materials.Values)
            {
                // Linking runs once, after every asset is in its dictionary. Missing names give
                // null effects or textures rather than errors.
                m.Effect = GetEffect(m.EffectName);
                
                for( int i = 0; i < m.Textures.Count; i++ )
                {
                    // Get all textures, populating as necessary
                    MaterialTexture tex = m.Textures[i];

                    if (tex.TextureType == MaterialTextureType.TEXTURE)
                    {
                        tex.SetTexture(GetTexture(tex.AssetName));
                    }
                    else if (tex.TextureType == MaterialTextureType.TEXTURE_CUBE)
                    {
                        tex.SetTexture(GetTextureCube(tex.AssetName));
                    }
                    else if (tex.TextureType == MaterialTextureType.TEXTURE_ANIMATION)
                    {
                        tex.SetTextureArray(GetTextureAnimation(tex.AssetName));
                    }
                    else if (tex.TextureType == MaterialTextureType.TEXTURE_RENDER_TARGET)
                    {
                        tex.SetRenderTarget(GetRenderTarget(tex.AssetName));
                    }

                    // Written back because MaterialTexture may be a value type, so changes to the
                    // local copy would otherwise be lost.
                    m.Textures[i] = tex;
                }

                // Render batching requires this to be set manually
                m.TechniqueName = m.TechniqueName;
            }

            // Populate the post processes
            foreach (PostProcess pp in _postProcesses.Values)
            {
                pp.Initialize(GetEffect(pp.EffectName));
                // Post processes whose effect did not resolve are never registered with the
                // manager.
                if (pp.Effect != null)
                {
                    PostProcessManager.Instance.AddPostProcess(pp);
                }
            }

            // Load the tutorials for the levels
            foreach (int levelIndex in _levelTutorials.Keys)
            {
                foreach (string textureName in _levelTutorials[levelIndex])
                {
                    // Tutorial keys are 0-based positions in the level order. A key with no
                    // matching level throws here, and missing textures are added as null.
                    _levelsInOrder[levelIndex].Tutorials.Add(GetTexture(textureName));
                }
            }

            // Set Post Process manager as ready
            PostProcessManager.Instance.Ready = true;

            // Loading complete
            _loadPercent = 1.0f;
            _loadingComplete = true;

            // Return true since we've completed the loading
            return true;
        }

        /// <summary>
        /// Load a single level.
        /// </summary>
        private void LoadSingleLevel(string levelPath)
        {
            LevelDefinition level = Blocks.ContentManager.Load<LevelDefinition>(levelPath);

            // Add Screenshot
            string[] levelPathSplit = levelPath.Split('/');

            // Only a path with exactly one slash gets a screenshot, read from Levels\Screenshots.
            // A missing .xnb file just means there is no screenshot.
            if (levelPathSplit.Length == 2)
            {
                string screenshotPath = levelPathSplit[0] + "\\Screenshots\\" + levelPathSplit[1];

                if (System.IO.File.Exists(Blocks.ContentManager.RootDirectory + "\\" + screenshotPath + ".xnb"))
                {
                    level.Screenshot = Blocks.ContentManager.Load<Texture2D>(screenshotPath);
                }
            }
            // Levels are stored under their Title. A duplicate title throws from Dictionary.Add.
            AddLevel(level, level.Title);
        }

        /// <summary>
        /// Load a cube map from six textures.
        /// </summary>
        /// <param name="paths"></param>
        /// <returns></returns>
        /// <remarks>
        /// Note that we use some hard-coded indices as xna sets them up this way.
        /// </remarks>
        private TextureCube LoadTextureCube(List<string> paths)
        {
            // Needs at least six paths. Any paths after the sixth are ignored.
            Texture2D[] textures = new Texture2D[6];

            // Load each cubemap texture
            for (int i = 0; i < 6; i++)
            {
                textures[i] = Blocks.ContentManager.Load<Texture2D>(paths[i]);
            }

            // Create the cube
            TextureCube cube = new TextureCube(Blocks.Device, textures[0].Width, 1, TextureUsage.None, textures[0].Format);

            // Set the cube data
            Color[] pixels = new Color[textures[0].Width * textures[0].Height];

            // The order of the six paths is fixed: +Z, -Z, -X, +X, +Y, -Y. One pixel buffer is
            // reused for each face in turn.
            textures[0].GetData<Color>(pixels);
            cube.SetData<Color>(CubeMapFace.PositiveZ, pixels);
            textures[1].GetData<Color>(pixels);
            cube.SetData<Color>(CubeMapFace.NegativeZ, pixels);
            textures[2].GetData<Color>(pixels);
            cube.SetData<Color>(CubeMapFace.NegativeX, pixels);
            textures[3].GetData<Color>(pixels);
            cube.SetData<Color>(CubeMapFace.PositiveX, pixels);
            textures[4].GetData<Color>(pixels);
            cube.SetData<Color>(CubeMapFace.PositiveY, pixels);
            textures[5].GetData<Color>(pixels);
            cube.SetData<Color>(CubeMapFace.NegativeY, pixels);

            // Clear the data
            pixels = null;

            return cube;
        }

        /// <summary>
        /// Load animated textures.
        /// </summary>
        private Texture2D[] LoadTextureAnimation(List<string> paths)
        {
            Texture2D[] textures = new Texture2D[paths.Count];

            // Load each texture that will be in the animation loop
            for (int i = 0; i < paths.Count; i++)
            {
                textures[i] = Blocks.ContentManager.Load<Texture2D>(paths[i]);
            }
            return textures;
        }

        /// <summary>
        /// Creates a texture atlas based on paths given.
        /// </summary>
        /// <param name="paths">Paths relative to XNA project Content folder</param>
        /// <returns>A texture atlas object.</returns>
        private Texture2D LoadTextureAtlas(List<string> paths)
        {
            int numRows = 1;
            int widths = 1;

            // Find out how many individual textures we have to make the atlas
            Texture2D[] textures = new Texture2D[paths.Count];
            for (int i = 0; i < paths.Count; i++)
            {
                textures[i] = Blocks.ContentManager.Load<Texture2D>(paths[i]);
            }

            // Work out number of texture atlases required in both directions
            int totalWidth = textures.Length * textures[0].Width;

            // Do we exceed 16777216 bytes (4096 various power of 2 size sides)?
            if (totalWidth > 16777216)
            {
                throw new Exception("Error creating Texture Atlas - Total size is too big!");
            }

            // Use 1 dimensionally padded atlat first
            if (totalWidth <= 4096)
            {
                widths = textures.Length;
                numRows = 1;
            }
            // Use 2 dimensionally padded atlas second
            else if (totalWidth <= 8192) // 2 squared textures size limit
            {
                // Once the strip exceeds 4096 pixels, wrap into rows of as many textures as fit in
                // 4096. For example 256-wide textures give 16 per row, and 20 textures need two
                // rows.
                widths = 4096 / textures[0].Width;
                numRows = 2;
            }
            // Use three or more rows last
            else
            {
                // As many rows as the textures need, so every texture gets a slot.
                widths = 4096 / textures[0].Width;
                numRows = (textures.Length + widths - 1) / widths;
            }

            // Calculate max width and height from atlas
            int maxWidth = textures[0].Width * widths;
            int maxHeight = textures[0].Height * numRows;

            // Make a global texture that is the right size to hold all textures side by side
            Color[] atlas = new Color[maxWidth * maxHeight];

            // Atlas fill is row-major: textures fill a row of 'widths' slots left to right, then
            // move down one row. Every slot assumes the first texture's width and height, so all
            // textures in an atlas must share its size.
            int textureNum = 0;
            // Loop through textures and add
            for (int a = 0; a < numRows; a++)
            {
                for (int w = 0; w < widths; w++)
                {
                    if (textureNum < textures.Length)
                    {
                        AddTextureToAtlas(ref textures[textureNum], w * textures[textureNum].Width, a * textures[textureNum].Height, ref atlas, maxWidth, maxHeight);
                        textureNum++;
                    }
                }
            }

            // Make an atlas of all textures side by side
            Texture2D textureAtlas = new Texture2D(Blocks.Device, textures[0].Width * widths, textures[0].Height * numRows,
                                                    1, TextureUsage.AutoGenerateMipMap, SurfaceFormat.Color);

            // Fill with data
            textureAtlas.SetData<Color>(atlas);

            // Set metadata
            TextureAtlasInfo info = new TextureAtlasInfo(numRows, widths, textures.Length);

            // Shaders read this info to turn a texture number into an offset. It must match the
            // row and column layout written above.
            textureAtlas.Tag = info;            // Info on number of horizontal/vertical textures (used as data for shaders to determine offsets)

            return textureAtlas;
        }

        /// <summary>
        /// Helper method - adds a texture into a resizable atlas.
        /// </summary>
        private void AddTextureToAtlas(ref Texture2D textureToAdd, int xPos, int yPos, ref Color[] atlas, int atlasWidth, int atlasHeight)
        {
            Color[] oldData = new Color[textureToAdd.Width * textureToAdd.Height];

            textureToAdd.GetData<Color>(oldData);

            for (int i = 0; i < textureToAdd.Width; i++)
            {
                for (int k = 0; k < textureToAdd.Height; k++)
                {
                    // Both indices are row-major. For example pixel (i=3, k=2) of a 64-wide
                    // texture placed at x=128 in a 256-wide atlas goes from source index 131 to
                    // atlas index 2*256+131 = 643.
                    int oldIndex = k * textureToAdd.Width + i;
                    int index = (yPos + k) * atlasWidth + (xPos + i);

                    // Pixels that would land past the end of the atlas array are dropped, not
                    // written.
                    if (index < atlas.Length)
                    {
                        atlas[index] = oldData[oldIndex];
                    }
                }
            }
        }

        #endregion
    }
}
