using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BlocksExternalLibrary.Level;

using Blocks.Assets;
using Blocks.Cameras;
using Blocks.Utils;
using Blocks.Input;
using Blocks.Entities;
using Blocks.Levels;
using Blocks.Sound;
using Blocks.GUI.Text;
using Blocks.Utils.Tweening;

namespace Blocks.GUI
{
    /// <summary>
    /// The main level select screen ;)
    /// </summary>
    internal class LevelMenu
    {
        #region Structs

        /// <summary>
        /// Container for all info for a menu block - the block itself & its associated number & medal
        /// </summary>
        private struct MenuBlock
        {
            #region Public Members

            public Entity Block;
            public Entity NumberPanel;
            public Entity MedalPanel;

            public Vector3 BlockStartingPosition;
            public Vector3 NumberStartingPosition;
            public Vector3 MedalStartingPosition;

            public TweenFloat ScaleTween;
            public TweenFloat FadeTween;

            #endregion // Public Members

            #region Constructor

            public MenuBlock(Entity block, Vector3 startingPos, Vector3 numPanelPos, Vector3 medalPos)
            {
                Block = block;
                BlockStartingPosition = startingPos;
                NumberPanel = new Entity(AssetManager.Instance.GetModel("Plane"), AssetManager.Instance.GetMaterial("MenuPanel"));
                MedalPanel = new Entity(AssetManager.Instance.GetModel("Plane"), AssetManager.Instance.GetMaterial("Bronze"));
                NumberStartingPosition = numPanelPos;
                MedalStartingPosition = medalPos;

                ScaleTween = new TweenFloat(LevelMenu.BLOCK_UNSELECTED_SCALE, LevelMenu.BLOCK_SELECTED_SCALE, 0.15f, 0f, false,
                    TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);
                FadeTween = new TweenFloat(1f, 0f, 0.15f, 0f, false, TweenType.LINEAR, EaseType.NONE);
                TweenManager.Instance.AddTween(ScaleTween);
                TweenManager.Instance.AddTween(FadeTween);
            }

            #endregion // Constructor
        }

        #endregion

        #region Constants

        /// <summary>
        /// Tilts the whole grid slightly about Y. Every block, number and medal offset is rotated
        /// by this matrix so they stay flush with the blocks' faces.
        /// </summary>
        public readonly Matrix BLOCK_ORIENTATION = Matrix.CreateRotationY(-0.2f);

        /// <summary>
        /// Scale for medals in the menu
        /// </summary>
        public const float MEDAL_SCALE = 0.45f;

        /// <summary>
        /// Scale for perfection progress diamonds in the menu
        /// </summary>
        public const float PERFECTION_SCALE = 0.45f;

        /// <summary>
        /// Amount of time that a button must be held before it starts moving on its own
        /// </summary>
        public const float BUTTON_HOLD_TIME = 0.2f;

        /// <summary>
        /// Scale of the selected level
        /// </summary>
        public const float BLOCK_SELECTED_SCALE = 1.35f;

        /// <summary>
        /// Scale of the unselected levels in the menu
        /// </summary>
        public const float BLOCK_UNSELECTED_SCALE = 1.1f;

        /// <summary>
        /// Difference between the unselected and selected level scale
        /// </summary>
        public const float BLOCK_SCALE_DIFF = 0.25f;

        /// <summary>
        /// Vertical spacing between the blocks on the menu
        /// </summary>
        public const float BLOCK_VERTICAL_SPACING = 1.5f;

        /// <summary>
        /// Horizontal spacing between the blocks on the menu
        /// </summary>
        public const float BLOCK_HORIZONTAL_SPACING = 1.5f;

        #endregion // Constants
        
        #region Private members

        private EntityManager _entityManager;

        // 2D array of all of the menu blocks: their block, associated number & medal entities, their starting positions, and tweens
        private MenuBlock[,] _menuBlocks;
        // Batch for blocks (level model)
        private Batch _blockBatch1;
        private Batch _blockBatch2;
        // Batches for level numbers/badges
        private Batch _numberBatch1;
        private Batch _numberBatch2;

        // Tween that moves the menu up/down when an arrow key is pressed
        private TweenFloat _menuScrollTween;

        // Entity for information about the level
        private Entity _levelInfo;

        // Number of levels
        private int _numLevels;

        // Level numbers stored as strings
        private string[] _levelNumbers;

        // In-memory object for the level info - provided by the asset manager when LoadLevelMinInfo is called
        private LevelDefinition _levelInfoLD;

        // String builder used to draw the level time - indexed by the selected level
        private StringBuilder _noRecordString;
        private StringBuilder _bestTimeString;
        private StringBuilder _goldTimeString;
        private StringBuilder _silverTimeString;

        // Materials for the badges & perfection levels
        private Material _goldMaterial;
        private Material _silverMaterial;
        private Material _bronzeMaterial;
        private Material _goldPerfectionMaterial;
        private Material _silverPerfectionMaterial;
        private Material _bronzePerfectionMaterial;

        // Levels for the fonts used in the UI
        private SpriteFont _smallFont;
        private SpriteFont _extraSmallFont;
        private SpriteFont _mediumFont;

        // Vertical offset of the level numbers, medals, and blocks on the screen. Modified when tween for scrolling the menu updates
        private Vector3 _scrollOffset;

        // Indicating whether or not the menu is currently scrolling, Use for screen fade
        private bool _scrolling;

        // Indicates which row/column in the grid of blocks the currently selected block is (upper left is 0,0), as well as the starting point of the menu scroll
        // _selectedRow * 5 + _selectedCol = the level number of the selected level
        private int _selectedRow;
        private int _selectedCol;
        // Top row shown on screen
        private int _currentScroll;
        // To keep track of how many times the player has held an arrow key, thus indicating when we should begin to move the selected level more rapidly
        private float _holdTime;
        // Total # of rows
        private int _totalRows;
        // Maximum # of rows we can scroll through - equivalent to _totalRows - 5
        private int _maxScroll;

        // Rectangle for where the screenshot should be shown
        Rectangle _screenshotRectangle;
        // Rectangle for where the screenshot frame should be shown
        Rectangle _screenshotFrameRectangle;
        // Rectangle for the icon indicating a replay is available
        Rectangle _replayAvailableRectangle;

        // Offset for the 2d elements on the menu panels so that they're positioned correctly on screen
        Vector3 _panelOffset;

        #endregion // Private Members

        #region Public Properties

        /// <summary>
        /// Current scroll for the level menu
        /// </summary>
        public int CurrentScroll
        {
            get { return _currentScroll; }
        }

        /// <summary>
        /// Maximum scroll for the level menu
        /// </summary>
        public int MaxScroll
        {
            get { return _maxScroll; }
        }

        /// <summary>
        /// Index of the currently selected level in the level menu
        /// </summary>
        public int SelectedLevel
        {
            // Inverse of the setter: row 2, column 2 gives level 12. The result is only a real
            // level if the selected cell was filled in Initialize.
            get { return (_selectedRow * 5) + _selectedCol; }
            set
            {
                // scrolling of the menu is handled via tweens; preserve old scroll value to support scrolling
                int oldRow = _selectedRow;
                int oldCol = _selectedCol;

                // set the new scroll
                _selectedRow = (int)Math.Floor((float)value / 5);
                // Splits a flat level index into grid coordinates, five per row: level 12 gives
                // row 2, column 2. A negative value gives a negative row, and UpdateScrolling
                // would then index the grid out of range.
                _selectedCol = (value - _selectedRow * 5) % 5;

                // startup screen fade out as well
                UpdateScrolling(oldRow, oldCol);
                UpdateBlocks();
            }
        }
        #endregion // Public Properties

        #region Constructor

        /// <summary>
        /// Constructor - initializes members to default values
        /// </summary>
        public LevelMenu()
        {
            _levelInfoLD = null;

            _entityManager = new EntityManager();

            // set up all of the tweens
            _menuScrollTween = new TweenFloat(0f, 0f, 0.15f, 0f, false, TweenType.SINUSOIDAL, EaseType.EASE_IN_OUT);

            TweenManager.Instance.AddTween(_menuScrollTween);

            _scrolling = false;
            _currentScroll = 0;
            _maxScroll = 0;
            _scrollOffset = Vector3.Zero;

            // retrieve materials from the asset manager
            _goldMaterial = AssetManager.Instance.GetMaterial("Gold");
            _silverMaterial = AssetManager.Instance.GetMaterial("Silver");
            _bronzeMaterial = AssetManager.Instance.GetMaterial("Bronze");
            _goldPerfectionMaterial = AssetManager.Instance.GetMaterial("GoldPerfection");
            _silverPerfectionMaterial = AssetManager.Instance.GetMaterial("SilverPerfection");
            _bronzePerfectionMaterial = AssetManager.Instance.GetMaterial("BronzePerfection");

            _selectedRow = 0;
            _selectedCol = 0;
            _totalRows = 0;

            _holdTime = 0f;

            _screenshotRectangle = new Rectangle(33, 181, 635, 412);
            _screenshotFrameRectangle = new Rectangle(0, 150, 700, 475);

            // Pushes the number and medal panels 0.05 units out along the rotated Z axis, so they
            // are not coplanar with the block faces behind them.
            _panelOffset = Vector3.Transform(new Vector3(0f, 0f, 0.05f), BLOCK_ORIENTATION);

            // initialize strings used to draw level times
            _noRecordString = new StringBuilder("No Record Set");
            _bestTimeString = new StringBuilder("Best Time: 00:00:00");
            _goldTimeString = new StringBuilder("Gold Time: 00:00:00");
            _silverTimeString = new StringBuilder("Silver Time: 00:00:00");
        }
        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Initializes the level select screen. Called from the level select state once all levels have been loaded
        /// </summary>
        public void Initialize()
        {
            _numLevels = AssetManager.Instance.NumLevels;
            // store all of the level numbers in an array
            _levelNumbers = new string[_numLevels];
            for (int i = 0; i < _levelNumbers.Length; i++)
                _levelNumbers[i] = (i + 1).ToString();

            // initialize level titles
            for (int i = 0; i < _numLevels; i++)
                AssetManager.Instance.LevelsInOrder[i].TitleWithNumber = (i + 1).ToString() + ": " + AssetManager.Instance.LevelsInOrder[i].Title;

            // if there are no levels, just exit - no point of displaying them
            if (_numLevels == 0)
                return;

            // determine the total rows (5 blocks per row) - the # of the farthest down row + 1
            _totalRows = (int)Math.Ceiling((float)_numLevels / 5);

            // initialize all of the ui panels
            _menuBlocks = new MenuBlock[_totalRows, 5];
            // Only five rows are on screen at once, so the top row can move down at most
            // _totalRows - 5 rows. With 4 rows this is 0 and the menu never scrolls.
            _maxScroll = Math.Max(_totalRows - 5, 0);

            Model BlockModel = AssetManager.Instance.GetModel("Box");
            Material BlockMaterial = AssetManager.Instance.GetMaterial("MenuBlock");

            // calculate u,v coords for the block
            Texture2D BlockTexture = AssetManager.Instance.GetTexture("Block");
            TextureAtlasInfo tai = (TextureAtlasInfo)BlockTexture.Tag;

            Vector2 blockUVScale = tai.GetUVScale();
            Vector2 blockUVOffset = Vector2.Zero;

            // retrieve the menu camera so we know where to place all of the blocks & panels
            MenuCamera menuCamera = (MenuCamera)CameraManager.Instance.GetCamera("Menu");

            // load replay available texture
            Texture2D replayAvailableTexture = AssetManager.Instance.GetTexture("ReplayAvailable");

            // set the rectangle for the replay available texture
            _replayAvailableRectangle = new Rectangle(30, 90, replayAvailableTexture.Width,
                replayAvailableTexture.Height);

            // initialize batches - the second batch takes whatever doesn't fit into the first
            _blockBatch1 = new Batch(AssetManager.Instance.GetMaterial("MenuBlock"), null);
            _blockBatch2 = new Batch(AssetManager.Instance.GetMaterial("MenuBlock"), null);
            _numberBatch1 = new Batch(AssetManager.Instance.GetMaterial("MenuPanel"), null, false);
            _numberBatch2 = new Batch(AssetManager.Instance.GetMaterial("MenuPanel"), null, false);

            int row = 0;
            int col = 0;
            int levelNum = 0;

            for (int i = 0; i < _numLevels; i++)
            {
                // create a new entity to represent this block
                Entity BlockEntity = new Entity(BlockModel, BlockMaterial);
                BlockEntity.SetUVOffsetAndScale(blockUVOffset, blockUVScale);

                // set up block's entity
                Vector3 blockStartingPos = menuCamera.StartingPosition + Vector3.Transform(
                        new Vector3(col * BLOCK_HORIZONTAL_SPACING, -(row * BLOCK_VERTICAL_SPACING), -15f), BLOCK_ORIENTATION)
                        + new Vector3(-2.75f, 3f, 0f);
                BlockEntity.SetTransform(blockStartingPos, BLOCK_ORIENTATION);

                // set up number panel's position, and calculate number panel & medal panel entity transform
                Vector3 numberStartingPos = blockStartingPos + Vector3.Transform(new Vector3(0.0f, 0.0f, 0.6f), BLOCK_ORIENTATION);
                Vector3 medalStartingPos = blockStartingPos + Vector3.Transform(new Vector3(-MEDAL_SCALE, MEDAL_SCALE,
                    0.6f + 0.05f), BLOCK_ORIENTATION);

                // initialize the menu block
                MenuBlock _block = new MenuBlock(BlockEntity, blockStartingPos, numberStartingPos, medalStartingPos);
                _block.Block.SetScale(new Vector3(BLOCK_UNSELECTED_SCALE));
                _block.NumberPanel.SetTransform(numberStartingPos, BLOCK_ORIENTATION);
                _block.NumberPanel.SetScale(new Vector3(BLOCK_UNSELECTED_SCALE));
                _block.MedalPanel.SetTransform(medalStartingPos, BLOCK_ORIENTATION);
                _block.MedalPanel.SetScale(new Vector3(MEDAL_SCALE * BLOCK_UNSELECTED_SCALE));

                // calculate UV coord offset and scale for level (and medal) numbers based on the location of the block in the grid
                Vector2 numberUVOffset = new Vector2((float)col / 5, (float)row / 20);
                Vector2 numberUVScale = new Vector2(1f / 5, 1f / 20);

                // set up the block's number's UV offset/scale
                _block.NumberPanel.SetUVOffsetAndScale(numberUVOffset, numberUVScale);

                // add the new entity to its batch
                if (!_numberBatch1.AddEntity(_block.NumberPanel, numberUVOffset, numberUVScale) )
                    _numberBatch2.AddEntity(_block.NumberPanel, numberUVOffset, numberUVScale);

                // hide the blocks below the first 5 rows by finishing their fade out tween
                if (row >= 5)
                    _block.FadeTween.Finish();
                
                // add the new entity to its batch
                if(!_blockBatch1.AddEntity(_block.Block, blockUVOffset, blockUVScale) )
                    _blockBatch2.AddEntity(_block.Block, blockUVOffset, blockUVScale);

                // add level info to the main array
                _menuBlocks[row, col] = _block;

                // increment counters
                levelNum++;
                col++;
                // Moves to the next row after five columns, keeping the grid row-major so that
                // level i sits at [i / 5, i % 5].
                if (col >= _menuBlocks.GetLength(1))
                {
                    col = 0;
                    row++;
                }
            }

            // optimize
            _blockBatch1.FinalizeBatch();
            _blockBatch2.FinalizeBatch();
            _numberBatch1.FinalizeBatch();
            _numberBatch2.FinalizeBatch();

            // add batches to the entity manager
            _entityManager.AddEntity(_blockBatch1);
            _entityManager.AddEntity(_blockBatch2);
            _entityManager.AddEntity(_numberBatch1);
            _entityManager.AddEntity(_numberBatch2);

            // now that we're not adding badges to batch - add badge entities to the entity manager
            for (int i = 0; i < _numLevels; i++)
            {
                Entity MedalEntity = _menuBlocks[i / 5, i % 5].MedalPanel;
                _entityManager.AddEntity(MedalEntity);
            }

            // complete the tween that makes the top corner block scale to a larger size. This makes sure it looks right when the level select first opens
            _menuBlocks[0, 0].ScaleTween.Finish();

            // initialize the level info entity
            _levelInfo = new Entity(AssetManager.Instance.GetModel("Plane"), AssetManager.Instance.GetMaterial("LevelInfo"));
            _entityManager.AddEntity(_levelInfo);

            // set up level info's transform
            Matrix rotation = Matrix.CreateRotationY(0.2f);
            Vector3 topLeft = menuCamera.StartingPosition;
            topLeft.X -= 2.75f;
            topLeft.Z -= 15f;

            _levelInfo.SetScale(new Vector3(10, 10, 1));
            _levelInfo.SetTransform(topLeft, rotation);

            // retrieve fonts
            _smallFont = AssetManager.Instance.GetFont("BlocksSmall");
            _extraSmallFont = AssetManager.Instance.GetFont("BlocksExtraSmall");
            _mediumFont = AssetManager.Instance.GetFont("BlocksMedium");
        }

        /// <summary>
        /// Updates the level select screen. Called from the LevelSelect state
        /// </summary>
        /// <param name="gt"></param>
        public void Update(GameTime gt)
        {
            // check whether or not the tween has ended
            // If this is the case, the menu is no longer scrolling - important for screen fade
            if (_menuScrollTween.State == TweenState.ENDED)
                _scrolling = false;

            // incremnet the hold time
            _holdTime += (float)gt.ElapsedGameTime.TotalSeconds;

            // store previous position
            int oldRow = _selectedRow;
            int oldCol = _selectedCol;

            // process input
            ProcessInput();

            UpdateScrolling(oldRow, oldCol);

            // update the level blocks & menu panels based on the scroll tween
            UpdateBlocks();
        }

        /// <summary>
        /// Takes care of all of the block updates relating to a block having just been selected/unselected
        /// </summary>
        /// <param name="oldRow"></param>
        /// <param name="oldCol"></param>
        void UpdateScrolling(int oldRow, int oldCol)
        {
            // only rescale the blocks if the selection has changed
            if (oldRow != _selectedRow || oldCol != _selectedCol)
            {
                // make sure old block goes back to the unselected scale
                _menuBlocks[oldRow, oldCol].ScaleTween.StartValue = _menuBlocks[oldRow, oldCol].Block.Scale.X;
                _menuBlocks[oldRow, oldCol].ScaleTween.EndValue = LevelMenu.BLOCK_UNSELECTED_SCALE;
                _menuBlocks[oldRow, oldCol].ScaleTween.Start();

                // make new block scale to larger value
                _menuBlocks[_selectedRow, _selectedCol].ScaleTween.StartValue = _menuBlocks[_selectedRow, _selectedCol].Block.Scale.X;
                _menuBlocks[_selectedRow, _selectedCol].ScaleTween.EndValue = LevelMenu.BLOCK_SELECTED_SCALE;
                _menuBlocks[_selectedRow, _selectedCol].ScaleTween.Start();
            }

            // move the menu blocks based on the last selected block to calculate the current scroll
            if (_selectedRow >= _currentScroll + 5)
            {
                // move container up a single row
                _currentScroll++;

                _scrolling = true;

                _menuScrollTween.StartValue = _menuScrollTween.Value;
                // The target offset is one row's spacing for each scrolled row. At scroll 3 this
                // is 1.5 * 3 = 4.5 units up.
                _menuScrollTween.EndValue = LevelMenu.BLOCK_VERTICAL_SPACING * _currentScroll;
                _menuScrollTween.Start();

                // fade old row out
                FadeRowOut(_currentScroll - 1);
                // fade new row in
                FadeRowIn(_currentScroll + 4);
            }
            else if (_selectedRow < _currentScroll)
            {
                // move container down a single row
                _currentScroll--;

                _scrolling = true;

                _menuScrollTween.StartValue = _menuScrollTween.Value;
                _menuScrollTween.EndValue = LevelMenu.BLOCK_VERTICAL_SPACING * _currentScroll;
                _menuScrollTween.Start();

                // fade new row in
                FadeRowIn(_currentScroll);
                // fade old row out
                FadeRowOut(_currentScroll + 5);
            }

            // update the y coordinate of the scroll offset based on the scroll tween's current position
            _scrollOffset.Y = _menuScrollTween.Value;
        }

        /// <summary>
        /// Updates all of the block's positions/scale/alpha values
        /// </summary>
        void UpdateBlocks()
        {
            // apply the scroll tween to the moving block panels (slight adjustment to account for scale)
            // Also update the scale on all of the block panels since they're tweened now
            Vector3 adjustment = Vector3.Zero;
            float scaleOffset = 1.0f;
            for (int i = 0; i < _menuBlocks.GetLength(0); i++)
            {
                for (int j = 0; j < _menuBlocks.GetLength(1); j++)
                {
                    // Cells in the last row past the final level hold a default struct whose
                    // entities are null, so they are skipped.
                    if (_menuBlocks[i, j].Block != null)
                    {
                        // set scales
                        _menuBlocks[i, j].Block.SetScale(new Vector3(_menuBlocks[i, j].ScaleTween.Value));
                        _menuBlocks[i, j].NumberPanel.SetScale(new Vector3(_menuBlocks[i, j].ScaleTween.Value));
                        _menuBlocks[i, j].MedalPanel.SetScale(new Vector3(_menuBlocks[i, j].ScaleTween.Value * MEDAL_SCALE));

                        // update block position
                        _menuBlocks[i, j].Block.Position = _menuBlocks[i, j].BlockStartingPosition + _scrollOffset;

                        // update block number & medal panel position based on scale tween's current value
                        scaleOffset = (_menuBlocks[i, j].ScaleTween.Value - LevelMenu.BLOCK_UNSELECTED_SCALE) / LevelMenu.BLOCK_UNSELECTED_SCALE;
                        // move the position of the block number & medal panel accordingly, as well as offset their position based on the orientation
                        adjustment = Vector3.Transform((new Vector3(0.0f, 0.0f, 0.3f) * scaleOffset), BLOCK_ORIENTATION);
                        _menuBlocks[i, j].NumberPanel.Position = _menuBlocks[i, j].NumberStartingPosition + _scrollOffset + adjustment + _panelOffset;
                        _menuBlocks[i, j].MedalPanel.Position = _menuBlocks[i, j].MedalStartingPosition + _scrollOffset + adjustment + _panelOffset +
                            Vector3.Transform(new Vector3(-MEDAL_SCALE, MEDAL_SCALE, 0) * scaleOffset, BLOCK_ORIENTATION);

                        // update block, number, and medal fade
                        _menuBlocks[i, j].Block.SetAlpha(_menuBlocks[i, j].FadeTween.Value);
                        _menuBlocks[i, j].NumberPanel.SetAlpha(_menuBlocks[i, j].FadeTween.Value);
                        _menuBlocks[i, j].MedalPanel.SetAlpha(_menuBlocks[i, j].FadeTween.Value);
                    }
                }
            }
        }

        /// <summary>
        /// processes user input
        /// </summary>
        void ProcessInput()
        {
            // do nothing if we're scrolling
            if (_scrolling)
                return;
            
            // check up key
            if (InputManager.Instance.SinglePress(Keys.Up) ||
                (InputManager.Instance.SinglePress(Buttons.LeftThumbstickUp) &&
                Math.Abs(Vector3.Dot(new Vector3(InputManager.Instance.GetThumbstickValue(true), 0f), Vector3.UnitY)) > 0.2f) ||
                InputManager.Instance.SinglePress(Buttons.DPadUp) ||
                (_holdTime >= LevelMenu.BUTTON_HOLD_TIME && (InputManager.Instance.KeyboardState.IsKeyDown(Keys.Up) ||
                InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftThumbstickUp) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.DPadUp))))
            {
                if (_selectedRow > 0)
                {
                    _selectedRow--;

                    SoundManager.Instance.PlayRandomSelect();
                }
                    
                // The hold timer is reset even when the move is blocked at the top row, so holding
                // at an edge does not build up an immediate repeat.
                _holdTime = 0f;
            }

            // check down key
            if (InputManager.Instance.SinglePress(Keys.Down) ||
                (InputManager.Instance.SinglePress(Buttons.LeftThumbstickDown) &&
                Math.Abs(Vector3.Dot(new Vector3(InputManager.Instance.GetThumbstickValue(true), 0f), -Vector3.UnitY)) > 0.2f) ||
                InputManager.Instance.SinglePress(Buttons.DPadDown) ||
                (_holdTime >= LevelMenu.BUTTON_HOLD_TIME && (InputManager.Instance.KeyboardState.IsKeyDown(Keys.Down) ||
                InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftThumbstickDown) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.DPadDown))))
            {
                // check whether we're above the second to last row
                if (_selectedRow < _totalRows - 2 ||
                    // or, above the last row and the # of levels is a multiple of 5
                    // (meaning we'll be moving down to a full last row)
                    (_selectedRow < _totalRows - 1 && _numLevels % 5 == 0) ||
                    // or, above the last row, and the current selected column exists in the last row
                    (_selectedRow < _totalRows - 1 && _selectedCol < (_numLevels % 5)))
                {
                    _selectedRow++;

                    SoundManager.Instance.PlayRandomSelect();
                }

                _holdTime = 0f;
            }

            // check left key
            if (InputManager.Instance.SinglePress(Keys.Left) ||
                (InputManager.Instance.SinglePress(Buttons.LeftThumbstickLeft) &&
                Math.Abs(Vector3.Dot(new Vector3(InputManager.Instance.GetThumbstickValue(true), 0f), -Vector3.UnitX)) > 0.2f) ||
                InputManager.Instance.SinglePress(Buttons.DPadLeft) ||
                (_holdTime >= LevelMenu.BUTTON_HOLD_TIME && (InputManager.Instance.KeyboardState.IsKeyDown(Keys.Left) ||
                InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftThumbstickLeft) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.DPadLeft))))
            {
                // Left wraps within the row. On a partial last row it wraps to the last filled
                // column: with 12 levels it goes to column 1. When _numLevels % 5 is 0, the
                // subtraction gives -1, so it falls back to column 4.
                _selectedCol--;

                // if we're not in the last row
                if (_selectedRow < _totalRows - 1)
                {
                    // wrap around to the last block in the row
                    if (_selectedCol < 0)
                        _selectedCol = 4;
                }
                // if we're in the last row, wrap around to the farthest block to the right
                else
                {
                    // calculate the maximum column # in the last row
                    if (_selectedCol < 0)
                    {
                        _selectedCol = (_numLevels % 5) - 1;

                        if (_selectedCol < 0)
                            _selectedCol = 4;
                    }
                }

                _holdTime = 0f;

                SoundManager.Instance.PlayRandomSelect();
            }

            // check right key
            if (InputManager.Instance.SinglePress(Keys.Right) ||
                (InputManager.Instance.SinglePress(Buttons.LeftThumbstickRight) &&
                Math.Abs(Vector3.Dot(new Vector3(InputManager.Instance.GetThumbstickValue(true), 0f), Vector3.UnitX)) > 0.2f) ||
                InputManager.Instance.SinglePress(Buttons.DPadRight) ||
                (_holdTime >= LevelMenu.BUTTON_HOLD_TIME && (InputManager.Instance.KeyboardState.IsKeyDown(Keys.Right) ||
                InputManager.Instance.GamePadState.IsButtonDown(Buttons.LeftThumbstickRight) || InputManager.Instance.GamePadState.IsButtonDown(Buttons.DPadRight))))
            {
                _selectedCol++;
                
                // if we're not in the last row
                if (_selectedRow < _totalRows - 1)
                {
                    // wrap around to the first block in the row
                    if (_selectedCol >= 5)
                        _selectedCol = 0;
                }
                // if we're in the last row, wrap around to the first block in the row
                else
                {
                    // if the # of levels is a multiple of 5, the last row is full, so wrap past column 4;
                    // otherwise _numLevels % 5 - 1 is the last column of the row
                    if (_numLevels % 5 == 0)
                    {
                        if (_selectedCol > 4)
                            _selectedCol = 0;
                    }
                    else
                    {
                        // On a partial last row, moving right past the last filled column wraps to
                        // column 0, so the selection never lands on an empty cell.
                        if (_selectedCol > (_numLevels % 5) - 1)
                            _selectedCol = 0;
                    }
                }

                _holdTime = 0f;

                SoundManager.Instance.PlayRandomSelect();
            }
        }

        /// <summary>
        /// Draws
        /// </summary>
        public void Draw()
        {
            // just used for drawing the blocks/numbers/medals in the grid
            _entityManager.Draw();
        }

        /// <summary>
        /// Draws the "Level Info" portion of the menu - screenshot, title, level time
        /// </summary>
        public void DrawLevelInfo()
        {
            // check for invalid number
            if (SelectedLevel == -1 || SelectedLevel >= _numLevels)
                return;

            // load in-memory object because we want to guarantee that the values are up-to-date
            _levelInfoLD = null;
            AssetManager.Instance.GetLevel(SelectedLevel, out _levelInfoLD);

            // make sure it's not null
            if (_levelInfoLD == null)
                return;

            // retrieve perfection/time information
            bool perfection = UserData.Instance.GetPerfection(_levelInfoLD.UID);
            float time = UserData.Instance.GetTime(_levelInfoLD.UID);

            Blocks.SpriteBatch.Draw(AssetManager.Instance.GetTexture("Frame"), _screenshotFrameRectangle, Color.White);
            // Falls back to a placeholder image when the level has no screenshot of its own.
            Blocks.SpriteBatch.Draw(_levelInfoLD.Screenshot == null ? AssetManager.Instance.GetTexture("SampleSS") : _levelInfoLD.Screenshot,
                _screenshotRectangle, Color.White);

            // cover the screenshot if the level is still locked
            if (!UserData.Instance.IsLevelUnlocked(SelectedLevel))
                Blocks.SpriteBatch.Draw(AssetManager.Instance.GetTexture("Locked"), _screenshotRectangle, Color.White);

            Vector2 scale = Vector2.One;
            Vector2 titleDim = _mediumFont.MeasureString(_levelInfoLD.TitleWithNumber);

            // if title is too long, scale it to fit within the level info panel
            if (titleDim.X >= 900)
            {
                float newScale = 850f / titleDim.X;
                scale.X = newScale;
                scale.Y = newScale;
            }

            // draw level title
            TextRenderer.Instance.DrawWithStroke(_levelInfoLD.TitleWithNumber, new Vector2(20, 20), _mediumFont, Color.White, 5f, Color.Black, scale);

            // if the player has completed the level and achieved a medal, draw the badge underneath the level title
            if (time > 0f)
            {
                Texture2D badge;

                // determine which badge to draw,
                // and whether we should draw the perfect icon
                if (time <= _levelInfoLD.GoldTime)
                    badge = AssetManager.Instance.GetTexture(perfection ? "GoldPerfection" : "Gold");
                else if (time <= _levelInfoLD.SilverTime)
                    badge = AssetManager.Instance.GetTexture(perfection ? "SilverPerfection" : "Silver");
                else
                    badge = AssetManager.Instance.GetTexture(perfection ? "BronzePerfection" : "Bronze");

                Blocks.SpriteBatch.Draw(badge, new Vector2(0, 625), Color.White);
            }

            // update the times in string form
            _bestTimeString = Utilities.SecondsToString(_bestTimeString, time);
            _goldTimeString = Utilities.SecondsToString(_goldTimeString, _levelInfoLD.GoldTime);
            _silverTimeString = Utilities.SecondsToString(_silverTimeString, _levelInfoLD.SilverTime);

            // draw the gold, silver, and best times of the currently selected level
            if (time <= 0f)
                TextRenderer.Instance.DrawWithStroke(_noRecordString, new Vector2(60, 670), _smallFont, Color.White, 5f, Color.Black);
            else
                TextRenderer.Instance.DrawWithStroke(_bestTimeString, new Vector2(60, 670), _smallFont, Color.White, 5f, Color.Black);

            TextRenderer.Instance.DrawWithStroke(_goldTimeString, new Vector2(130, 770), _extraSmallFont, Color.White, 5f, Color.Black);
            TextRenderer.Instance.DrawWithStroke(_silverTimeString, new Vector2(130, 850), _extraSmallFont, Color.White, 5f, Color.Black);
        }

        /// <summary>
        /// Draws all of the level numbers; separated from the other draw method so we can draw at two separate times, so the numbers are above all of the medals
        /// </summary>
        public void DrawLevelNumbers()
        {
            int UnlockedRows = UserData.Instance.UnlockedRows;
            int row = 0, col = 0;
            float width, height;
            Vector2 stringDimensions = Vector2.Zero;

            for (int i = 0; i < _numLevels; i++)
            {
                // calculate placement
                row = i / 5;
                col = i % 5;

                // calculate string dimensions - center level name on the block
                stringDimensions = _smallFont.MeasureString(_levelNumbers[i]);
                width = stringDimensions.X;
                height = stringDimensions.Y;

                stringDimensions.X = (100 - width) / 2;
                stringDimensions.Y = (100 - height) / 2;

                TextRenderer.Instance.DrawWithStroke(_levelNumbers[i], new Vector2((col * 100) + stringDimensions.X, (row * 100) + stringDimensions.Y),
                    _smallFont, row < UnlockedRows ? Color.White : Color.Gray, 3f, Color.Black);
            }
        }

        /// <summary>
        /// Updates the badges in the level select screen - based off of the player's progress so far in gameplay
        /// </summary>
        public void UpdateBadges()
        {
            int levelNum = 0;
            MenuBlock block;
            float time;
            bool perfection;

            // just run down the array in order
            foreach (MenuBlock blockItr in _menuBlocks)
            {
                // MenuBlock is a struct, so this is a copy. Changes still reach the scene because
                // MedalPanel is a reference to the same entity.
                block = blockItr;

                // if all of the levels have been accounted for, stop processing
                if (levelNum >= _numLevels)
                    return;

                // retrieve the player's time and perfection setting for this level
                time = UserData.Instance.GetTime(AssetManager.Instance.LevelsInOrder[levelNum].UID);
                perfection = UserData.Instance.GetPerfection(AssetManager.Instance.LevelsInOrder[levelNum].UID);

                block.MedalPanel.Visible = false;

                // if the player hasn't beaten the level, don't display any medals
                if (time < 0)
                    block.MedalPanel.Visible = false;
                // gold medal
                else if (time <= AssetManager.Instance.LevelsInOrder[levelNum].GoldTime)
                {
                    block.MedalPanel.Material = perfection ? _goldPerfectionMaterial : _goldMaterial;
                    block.MedalPanel.Visible = true;
                }
                // silver medal
                else if (time <= AssetManager.Instance.LevelsInOrder[levelNum].SilverTime)
                {
                    block.MedalPanel.Material = perfection ? _silverPerfectionMaterial : _silverMaterial;
                    block.MedalPanel.Visible = true;
                }
                // bronze medal
                else
                {
                    block.MedalPanel.Material = perfection ? _bronzePerfectionMaterial : _bronzeMaterial;
                    block.MedalPanel.Visible = true;
                }

                levelNum++;
            }
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Starts fading a row of menu blocks's in tween
        /// </summary>
        /// <param name="row"></param>
        void FadeRowIn(int row)
        {
            // make sure this is a valid row
            if (row < 0 || row >= _menuBlocks.GetLength(0))
                return;

            // fade the row in
            for (int i = 0; i < _menuBlocks.GetLength(1); i++)
            {
                // Empty cells in the last row have no tweens, so they are skipped.
                if (_menuBlocks[row, i].FadeTween != null)
                {
                    // Each fade starts from the current alpha, so a reversal partway through
                    // continues without a jump.
                    _menuBlocks[row, i].FadeTween.StartValue = _menuBlocks[row, i].FadeTween.Value;
                    _menuBlocks[row, i].FadeTween.EndValue = 1.0f;
                    _menuBlocks[row, i].FadeTween.Start();
                }
            }
        }

        /// <summary>
        /// Starts fading out a row of menu blocks
        /// </summary>
        /// <param name="row"></param>
        void FadeRowOut(int row)
        {
            // make sure this is a valid row
            if (row < 0 || row >= _menuBlocks.GetLength(0))
                return;

            // fade the row out
            for (int i = 0; i < _menuBlocks.GetLength(1); i++)
            {
                if (_menuBlocks[row, i].FadeTween != null)
                {
                    _menuBlocks[row, i].FadeTween.StartValue = _menuBlocks[row, i].FadeTween.Value;
                    _menuBlocks[row, i].FadeTween.EndValue = 0.0f;
                    _menuBlocks[row, i].FadeTween.Start();
                }
            }
        }
        #endregion // Private Methods
    }
}
