/*
 * Keeps a flat list of entities and updates them in list order. It draws them in up to four passes
 * grouped by material alpha type: opaque, alpha-tested, alpha-blended and additive, with the
 * additive pass left out on shadow passes. Device state is switched only when the alpha type
 * changes, and depth read and write come from each non-opaque entity's material. Each Draw ends by
 * restoring the blend factors and depth flags. The manager can also find the physics entity that
 * owns a given collision skin, looking one level into batches.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Blocks.Assets;
using JigLibX.Physics;
using JigLibX.Collision;
using JigLibX.Geometry;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Math;

namespace Blocks.Entities
{
    public class EntityManager
    {
        /// <summary>
        /// Insertion order is both the update order and the draw order within each alpha pass.
        /// Entities with a null Material are kept in the list but never drawn.
        /// </summary>
        private List<Entity> _entityList;

        public EntityManager()
        {
            Initialize();
        }

        /////////////////////////////////////////////////////////////////////
        //
        // PRIVATE METHODS
        //
        /////////////////////////////////////////////////////////////////////

        private void Initialize()
        {
            _entityList = new List<Entity>();
        }

        /////////////////////////////////////////////////////////////////////
        //
        // PUBLIC METHODS
        //
        /////////////////////////////////////////////////////////////////////

        public void Update(GameTime gt)
        {
            // The list is walked with foreach, so an entity's Update must not add or remove
            // entities here, or List throws InvalidOperationException.
            foreach (Entity currEntity in _entityList)
            {
                currEntity.Update(gt);
            }
        }

        public void Draw()
        {
            Draw(null, false);
        }

        public void Draw(Material mat)
        {
            Draw(mat, false);
        }

        public void Draw(bool shadowCast)
        {
            Draw(null, shadowCast);
        }

        public void Draw(Material mat, bool shadowCast)
        {
            // Every call starts from a known state: no blending, no alpha test and
            // counter-clockwise faces culled. The opaque pass relies on this state.
            Blocks.Device.RenderState.AlphaBlendEnable = false;
            Blocks.Device.RenderState.AlphaTestEnable = false;
            Blocks.Device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            // Tracks which alpha setup is on the device, so each pass sets its states once, at its
            // first matching entity, rather than for every entity. A pass with no matching entity
            // changes nothing.
            AlphaType currAlphaType = AlphaType.NONE;

            // DRAW NON-ALPHA OBJECTS FIRST...
            for (int i = 0; i < _entityList.Count; i++)
            {
                // The opaque pass does not set depth state. It relies on both depth flags being
                // true, which is how the end of this method leaves them.
                if (_entityList[i].Material != null && _entityList[i].Material.Alpha == AlphaType.NONE)
                {
                    _entityList[i].SetEffectParameters(mat, shadowCast);
                    _entityList[i].Draw(mat, shadowCast);
                }
            }

            // ...THEN DO ALPHA TEST ONES...
            for (int i = 0; i < _entityList.Count; i++)
            {
                if (_entityList[i].Material != null && _entityList[i].Material.Alpha == AlphaType.ALPHA_TEST)
                {
                    if (currAlphaType != AlphaType.ALPHA_TEST)
                    {
                        Blocks.Device.RenderState.AlphaTestEnable = true;
                        Blocks.Device.RenderState.AlphaFunction = CompareFunction.Greater;
                        // Only pixels whose alpha is above 192 out of 255 (about 75 percent) are
                        // drawn. The rest are discarded without writing colour or depth.
                        Blocks.Device.RenderState.ReferenceAlpha = 192;
                        currAlphaType = AlphaType.ALPHA_TEST;
                    }
                    Blocks.Device.RenderState.DepthBufferWriteEnable = _entityList[i].Material.DepthWrite;
                    Blocks.Device.RenderState.DepthBufferEnable = _entityList[i].Material.DepthRead;
                    _entityList[i].SetEffectParameters(mat, shadowCast);
                    _entityList[i].Draw(mat, shadowCast);
                }
            }

            // ...THEN DO ALPHA BLEND ONES...
            for (int i = 0; i < _entityList.Count; i++)
            {
                if (_entityList[i].Material != null    
                    && _entityList[i].Material.Alpha == AlphaType.ALPHA_BLEND )
                {
                    if (currAlphaType != AlphaType.ALPHA_BLEND)
                    {
                        Blocks.Device.RenderState.AlphaBlendEnable = true;
                        // Blend factors are not set here, so this pass uses whatever the device
                        // holds. After any earlier call of this method those are SourceAlpha and
                        // InverseSourceAlpha.
                        Blocks.Device.RenderState.AlphaTestEnable = false;
                        currAlphaType = AlphaType.ALPHA_BLEND;
                    }
                    Blocks.Device.RenderState.DepthBufferWriteEnable = _entityList[i].Material.DepthWrite;
                    Blocks.Device.RenderState.DepthBufferEnable = _entityList[i].Material.DepthRead;
                    _entityList[i].SetEffectParameters(mat, shadowCast);
                    _entityList[i].Draw(mat, shadowCast);
                }
            }

            // ...THEN DO ADDITIVE BLEND ONES...
            if (!shadowCast)
            {
                for (int i = 0; i < _entityList.Count; i++)
                {
                    if (_entityList[i].Material != null && _entityList[i].Material.Alpha == AlphaType.ADDITIVE)
                    {
                        if (currAlphaType != AlphaType.ADDITIVE)
                        {
                            Blocks.Device.RenderState.AlphaBlendEnable = true;
                            Blocks.Device.RenderState.AlphaTestEnable = false;
                            // The result is source times source alpha plus destination, so this
                            // pass can only brighten. For example, red at alpha 0.5 over a red
                            // channel of 0.2 gives 0.7.
                            Blocks.Device.RenderState.SourceBlend = Blend.SourceAlpha;
                            Blocks.Device.RenderState.DestinationBlend = Blend.One;
                            currAlphaType = AlphaType.ADDITIVE;
                        }
                        Blocks.Device.RenderState.DepthBufferWriteEnable = _entityList[i].Material.DepthWrite;
                        Blocks.Device.RenderState.DepthBufferEnable = _entityList[i].Material.DepthRead;
                        _entityList[i].SetEffectParameters(mat, shadowCast);
                        _entityList[i].Draw(mat, shadowCast);
                    }
                }
            }

            // RESET THINGS.
            Blocks.Device.RenderState.SourceBlend = Blend.SourceAlpha;
            Blocks.Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            Blocks.Device.RenderState.DepthBufferWriteEnable = true;
            Blocks.Device.RenderState.DepthBufferEnable = true;
        }

        public void AddEntity(Entity entity)
        {
            _entityList.Add(entity);
        }

        public void RemoveEntity(Entity entity)
        {
            // List.Remove drops only the first occurrence, so an entity added twice remains in the
            // list once.
            _entityList.Remove(entity);
        }



        /// <summary>
        /// Returns a PhysicsEntity containing the given CollisionSkin. Returns null if no skin in the EntityManager matches.
        /// </summary>
        public PhysicsEntity GetPhysicsEntityFromSkin(CollisionSkin skin)
        {
            // Returns the first match in list order. A Batch is searched one level deep through
            // its Entities and is not compared itself.
            foreach (Entity e in _entityList)
            {
                if (e is Batch)
                {
                    foreach (Entity f in (e as Batch).Entities)
                    {
                        PhysicsEntity pe = GetPhysicsEntityHelper(f, skin);
                        if (pe != null)
                            return pe;
                    }
                }
                else
                {
                    PhysicsEntity pe = GetPhysicsEntityHelper(e, skin);
                    if (pe != null)
                        return pe;
                }
            }
            return null;
        }

        private PhysicsEntity GetPhysicsEntityHelper(Entity entity, CollisionSkin skin)
        {
            if (entity is PhysicsEntity)
            {
                // Skins are compared by reference.
                if ((entity as PhysicsEntity).CollisionSkin == skin)
                    return entity as PhysicsEntity;
            }
            else if (entity is PhysicsTerrain)
            {
                if ((entity as PhysicsTerrain).CollisionSkin == skin)
                    return entity as PhysicsEntity;
            }
            return null;
        }
    }
}
