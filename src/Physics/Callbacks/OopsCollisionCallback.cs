using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Oops.Xna.Framework.Physics;
using Oops.Xna.Framework.Graphics;


namespace Blocks.Physics.Callbacks
{
    /// <summary>
    /// Collision Callback required by Oops.  This class acts as a proxy to handle 
    /// collosion callbacks passed in as a delegate.
    /// </summary>
    public class OopsCollisionCallback : ICollisionCallback
    {
        // List to store object pairs to call the callback delegate
        private List<CollisionShape> _colliderList;
        // List to store unique delegates, indices stored in collision shape
        private List<CollisionCallbackDelegate> _callbackList;

        public OopsCollisionCallback()
        {
            _colliderList = new List<CollisionShape>();
            _callbackList = new List<CollisionCallbackDelegate>();
        }

        /// <summary>
        /// Shapes that share a delegate share one slot, so every delegate appears once in
        /// _callbackList.
        /// </summary>
        public void AddCallback(CollisionShape shape, CollisionCallbackDelegate callback)
        {
            //Find the index of the callback delegate
            int index = _callbackList.IndexOf(callback);

            //If no such delegate exists, add it to the callback list
            if (index == -1)
            {
                _callbackList.Add(callback);
                // A new delegate's index is the last slot; indices stay valid because delegates
                // are never removed.
                index = _callbackList.Count - 1;
            }

            //Store index in the shape's tag
            shape.Tag = index;

            //Add shape to collider list
            _colliderList.Add(shape);
        }

        /// <summary>
        /// Oops method to check if a callback should occur.  
        /// </summary>
        public bool OnCollided(CollisionShape shape0, CollisionShape shape1, ref Vector3 normal, IList<CollisionPoint> points)
        {
            // Returning true lets Oops go on resolving the contact; every path currently returns
            // true.
            if (_colliderList.Count == 0)
                return true;

            return true;
        }
    }
}
