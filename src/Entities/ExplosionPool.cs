/*
 * Holds a ten-slot ExplosionBlock array; as written, Get returns null and Release takes no action.
 */
using Microsoft.Xna.Framework;

using Blocks.Particles;


namespace Blocks.Entities
{
    public class ExplosionPool
    {
        private ExplosionBlock[] _blocks = new ExplosionBlock[10];

        public ExplosionPool()
        {
        }

        public ExplosionBlock Get()
        {
            return null;
        }

        public void Release()
        {
        }
    }
}
