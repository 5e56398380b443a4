/*
 * Holds one shared list of particle emitters, advances each one per frame and draws them in two
 * passes over the graphics device. Initialize must run before Update, AddEmitter or RemoveEmitter,
 * because it creates the list and the vertex declaration that they and Draw rely on. Draw first
 * renders every emitter without additive blending under standard alpha blending. It then switches
 * the destination blend to One for the additive emitters, and finally restores the device states
 * for the rest of the scene.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Particles
{
  class ParticleManager
  {
    private VertexDeclaration _vd;
    private List<Emitter> _emitters;

    private static readonly ParticleManager myParticleManager;

    //This makes the Singleton thread-safe
    static ParticleManager(){
      myParticleManager = new ParticleManager();
    }
 
    private ParticleManager() { }
 
    public static ParticleManager Instance
    {
      get { return myParticleManager; }
    }

    public void Initialize()
    {
      // The declaration is built from VertexParticle's element layout, so the device reads
      // particle vertices at matching offsets.
      _vd = new VertexDeclaration(Blocks.Device, VertexParticle.VertexElements);
      _emitters = new List<Emitter>();
   
      // Caps the size of point sprites at 256.
      Blocks.Device.RenderState.PointSizeMax = 256;
    }

    public void Update(GameTime gt)
    {
      for (int i = 0; i < _emitters.Count; i++)
      {
        _emitters[i].Update(gt);
      }
    }

    public void Draw()
    {
      // Draw returns quietly if Initialize has not run yet.
      if (_emitters == null)
      {
        return;
      }

      Blocks.Device.VertexDeclaration = _vd;

      SetParticleRenderStates();

      for (int i = 0; i < _emitters.Count; i++)
      {
        if (!_emitters[i].Settings.AdditiveBlending)
        {
          _emitters[i].Draw();
        }
      }
      
      SetAdditiveStates();

      for (int i = 0; i < _emitters.Count; i++)
      {
        if (_emitters[i].Settings.AdditiveBlending)
        {
          _emitters[i].Draw();
        }
      }
      
      ResetRenderStates();
    }

    public void SetParticleRenderStates()
    {
      Blocks.Device.RenderState.PointSpriteEnable = true;
      Blocks.Device.RenderState.AlphaTestEnable = false;
      Blocks.Device.RenderState.AlphaBlendEnable = true;
      Blocks.Device.RenderState.SourceBlend = Blend.SourceAlpha;
      Blocks.Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
      Blocks.Device.RenderState.DepthBufferEnable = true;
      // Particles are depth-tested against the scene but write no depth, so overlapping sprites do
      // not cut each other out through the depth buffer.
      Blocks.Device.RenderState.DepthBufferWriteEnable = false;
    }

    public void SetAdditiveStates()
    {
      Blocks.Device.RenderState.DestinationBlend = Blend.One;
    }

    public void ResetRenderStates()
    {
      Blocks.Device.RenderState.PointSpriteEnable = false;
      Blocks.Device.RenderState.AlphaBlendEnable = true;
      Blocks.Device.RenderState.SourceBlend = Blend.SourceAlpha;
      Blocks.Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
      Blocks.Device.RenderState.DepthBufferEnable = true;
      Blocks.Device.RenderState.DepthBufferWriteEnable = true;
    }

    public void AddEmitter(Emitter emitter)
    {
      _emitters.Add(emitter);
    }

    public void RemoveEmitter(Emitter emitter)
    {
      _emitters.Remove(emitter);
    }
  }
}
