using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.PostProcessing
{
    /// <summary>
    /// Manages the pre and post render stuff for all our post
    /// processes.
    /// </summary>
    public class PostProcessManager
    {
        // Singleton
        private static readonly PostProcessManager instance = new PostProcessManager();
        // List of all the post processes
        private List<PostProcess> _ppList;

        // Our Resolved backbuffer
        private ResolveTexture2D _resolveRT;

        // Is pp stack complete? otherwise we use most recently added
        // _ppList item (ensuring its enabled =DD so it gets drawn)
        private bool _ready;

        /// <summary>
        /// The last enabled effect drawn this frame. Each effect reads from it, and its target is
        /// what finally reaches the screen.
        /// </summary>
        private PostProcess _mostRecentPP;

        public bool Ready
        {
            get { return _ready; }
            set { _ready = value; }
        }

        /// <summary>
        /// Get single instance of the class
        /// </summary>
        public static PostProcessManager Instance
        {
            get
            {
                return instance;
            }
        }

        private PostProcessManager() { }

        public void Initialize()
        {
            _ppList     = new List<PostProcess>();
            // The resolve texture is sized to the viewport at Initialize time, so the viewport
            // must already have its final size by then.
            _resolveRT  = new ResolveTexture2D(Blocks.Device, Blocks.Device.Viewport.Width, Blocks.Device.Viewport.Height, 1, SurfaceFormat.Color);
            _ready      = false;
        }

        public void PreDraw()
        {
            // We don't want to call this is our post process stuff is disabled
            if (!Blocks.PostProcessEnabled) { return; }

            // Scene rendering goes to the back buffer so it can be resolved in PostDraw.
            Blocks.Device.SetRenderTarget(0, (RenderTarget2D)null);
            Blocks.Device.Clear(Color.Black);
        }

        public void PostDraw()
        {
            // We don't want to call this is our post process stuff is disabled
            if (!Blocks.PostProcessEnabled) { return; }

            // Resolve the back buffer
            Blocks.Device.ResolveBackBuffer(_resolveRT);

            // Back to the back buffer....
            Blocks.Device.SetRenderTarget(0, (RenderTarget2D)null);
            // Resolving leaves the back buffer contents undefined, so it is cleared before the
            // final composite.
            Blocks.Device.Clear(Color.Black);


            // Cleared every frame, so when processing is skipped Draw falls back to the plain
            // resolved scene.
            _mostRecentPP = null;

            // Ready to start processing?
            if (_ready && _ppList.Count > 0)
            {
                // (If they're enabled)
                ApplyPostProcessing();
            }

            // Render Final results in Main Spritebatch... albeit a spritebatch with a diff blend state ofc
            Draw();
        }

        private void ApplyPostProcessing()
        {
            _mostRecentPP = null;
            // Effects render without depth, so the device depth buffer and depth tests are
            // detached for each pass and restored afterwards.
            DepthStencilBuffer depthBuffer = null;
            
            foreach (PostProcess pp in _ppList)
            {
                // Only draw if enabled!!
                if (pp.Enabled)
                {
                    Blocks.Device.RenderState.DepthBufferEnable = false;
                    Blocks.Device.RenderState.DepthBufferWriteEnable = false;
                    depthBuffer = Blocks.Device.DepthStencilBuffer;
                    Blocks.Device.DepthStencilBuffer = null;

                    Blocks.Device.SetRenderTarget(0, pp.RenderTarget);
                    Blocks.Device.Clear(Color.Black);

                    Texture2D texture;
                    if (_mostRecentPP == null)
                    {
                        texture = _resolveRT;
                    }
                    else
                    {
                        // Chains the effects: each enabled effect reads the output of the previous
                        // enabled effect, and the first one reads the resolved scene.
                        texture = _mostRecentPP.RenderTarget.GetTexture();
                    }

                    if(pp.RequiresOriginalRender)
                    {
                        // Effects such as a combine pass also get the unprocessed scene alongside
                        // the chained input.
                        pp.Draw(texture, _resolveRT); 
                    }
                    else
                    {
                        pp.Draw(texture);
                    }


                    // The target is unset before GetTexture is called on it later, which XNA 3.1
                    // requires before a render target's texture can be read.
                    Blocks.Device.SetRenderTarget(0, (RenderTarget2D)null);
                    Blocks.Device.DepthStencilBuffer = depthBuffer;
                    Blocks.Device.RenderState.DepthBufferEnable = true;
                    Blocks.Device.RenderState.DepthBufferWriteEnable = true;

                    _mostRecentPP = pp;
                }
            }
        }

        private void Draw()
        {
            // SpriteBlendMode.None copies the pixels opaquely. SaveState restores the render
            // states that were changed for the passes.
            Blocks.SpriteBatch.Begin( SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.SaveState );

             // Will simply draw the back buffer we're pushing back into that surface!
            if (!_ready || _ppList.Count == 0 || _mostRecentPP == null)
            {
                Blocks.SpriteBatch.Draw(_resolveRT, Blocks.ScreenRectangle, Color.White);
            }

            // Grab ourst most recently added PostProcess and draw it, do not need to worry about Enabled sincew e already check it in the ApplyPP funciotn
            else
            {
                // When all the effects are disabled, _mostRecentPP stays null and the branch above
                // shows the raw scene instead.
                Blocks.SpriteBatch.Draw(_mostRecentPP.RenderTarget.GetTexture(), Blocks.ScreenRectangle, Color.White);
            }

            Blocks.SpriteBatch.End();
        }

        public void AddPostProcess(PostProcess pp)
        {
            _ppList.Add(pp);
        }
    }
}
