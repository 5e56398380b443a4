/*
 * A kinematic box using the Box model and Block material at a scale of 10 on each axis, carrying a
 * movement direction and speed. The constructor normalizes the direction, but the Direction setter
 * stores whatever vector it is given.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocksExternalLibrary;
using Blocks.Assets;
using Blocks.Physics;

namespace Blocks.Entities
{
    public class MovableBlock : PhysicsBox
    {
        #region Fields

        private Vector3 _direction;
        private  float _speed;

        #endregion

        #region Properties

        public Vector3 Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        #endregion

        public MovableBlock(Vector3 position, Vector3 direction, float speed, BlocksPhysicsMaterial physicsMaterial)
            : base(AssetManager.Instance.GetModel("Box"), AssetManager.Instance.GetMaterial("Block"), position, 
            Matrix.Identity, new Vector3(10.0f), physicsMaterial, 1.0f, PhysicsType.Kinematic, true)
        {
            _direction = direction;
            _speed = speed;
            // Normalizing leaves only the speed to set how far the block moves, not the length of
            // the given vector.
            _direction.Normalize();
        }
	}
}
