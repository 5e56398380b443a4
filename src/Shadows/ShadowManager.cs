/*
 * A single shared instance owns a square render target and depth buffer for a shadow map.
 * Initialize must run before any pass: it creates a size × size single-channel float target and a
 * 24-bit depth buffer. PreDraw sends rendering to them and keeps the device's current depth
 * buffer. After the shadow geometry is drawn, PostDraw detaches the target and captures it as
 * Texture. It also puts the saved depth buffer back and turns alpha blending and alpha testing
 * off. SetFollow passes a follow target to the camera registered as "Shadow".
 */
using System;
using Blocks.Entities;
using Blocks.Cameras;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Shadows
{
    public class ShadowManager
    {
        #region Data Members

        private static readonly ShadowManager instance = new ShadowManager();

        private int _shadowMapSize;
        private Texture2D _shadowMapTexture;
        private RenderTarget2D _renderTarget;
        private DepthStencilBuffer _depth;
        /// <summary>
        /// Holds the depth buffer that was active before PreDraw, so PostDraw can put it back.
        /// Calls must pair PreDraw then PostDraw without nesting.
        /// </summary>
        private DepthStencilBuffer _oldDepth;

        #endregion Data Members

        #region Properties

        public Texture2D Texture { get { return _shadowMapTexture; } }
        public int ShadowMapSize { get { return _shadowMapSize; } }
        public static ShadowManager Instance { get { return instance; } }

        #endregion Properties

        #region Constructors

        private ShadowManager() { }

        #endregion Constructors

        #region Methods

        public void Initialize(int size)
        {
            _shadowMapSize = size;
            _renderTarget = new RenderTarget2D(Blocks.Device, size, size, 1, SurfaceFormat.Single);
            _depth = new DepthStencilBuffer(Blocks.Device, size, size, DepthFormat.Depth24);
        }

        public void PreDraw()
        {
            Blocks.Device.SetRenderTarget(0, _renderTarget);
            _oldDepth = Blocks.Device.DepthStencilBuffer;
            Blocks.Device.DepthStencilBuffer = _depth;
            // In the Single surface format only the red channel is kept, so each texel starts at 1
            // before the shadow pass writes.
            Blocks.Device.Clear(Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
        }

        public void PostDraw()
        {
            Blocks.Device.SetRenderTarget(0, null);
            // Texture stays null until the first PostDraw, and afterwards holds the most recent
            // pass.
            _shadowMapTexture = _renderTarget.GetTexture();
            Blocks.Device.DepthStencilBuffer = _oldDepth;
            Blocks.Device.RenderState.AlphaBlendEnable = false;
            Blocks.Device.RenderState.AlphaTestEnable = false;
        }

        #endregion Methods

        #region Accessor Methods

        public void SetFollow(Entity follow, float followDistance)
        {
            // The null check covers a missing camera; a camera of another type stored under
            // "Shadow" would make this cast throw.
            ShadowCamera cam = (ShadowCamera)CameraManager.Instance.GetCamera("Shadow");
            if (cam != null)
                cam.SetFollow(follow, followDistance);
        }

        #endregion Accessor
    }
}
