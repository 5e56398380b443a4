using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Blocks.Utils.Tweening
{
    /// <summary>
    /// Manages tweens in the system, updates them all
    /// </summary>
    public class TweenManager
    {
        private static readonly TweenManager instance = new TweenManager();

        /// <summary>
        /// All tweens which are (potentially) active!
        /// </summary>
        List<Tween> _tweens;

        /// <summary>
        /// Singleton
        /// </summary>
        public static TweenManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Ensure no new instances
        /// </summary>
        private TweenManager()
        {
        }

        public void Initialize()
        {
            // Create our list!
            _tweens = new List<Tween>();
        }

        public void Update(GameTime gt)
        {
            // Loopty loo
            int c = _tweens.Count;

            // The count is captured up front, so tweens added during this update wait until the
            // next frame. The bounds check below skips slots lost to removal, but removing an
            // earlier tween shifts later ones, so one may be skipped this frame.
            for (int i = 0; i < c; i++)
            {
                // Just in case its removed for some reason whilst in looptyloop
                if ( i < _tweens.Count )
                {
                    _tweens[i].Update( gt );
                }
            }
        }

        /// <summary>
        /// Adds tweens to our list, every tween in it gets updated each frame
        /// until it is removed again.
        /// 
        /// usage: 
        /// You create a Tween instance, that will calcualte the relevant values you need
        /// at a specific time
        /// 
        /// Then you pass it into this class, it will then update it
        /// 
        /// to remove easy as anything, just TweenManager.Instance.RemoveTween(tween);
        /// </summary>
        /// <param name="tween"></param>
        public void AddTween(Tween tween)
        {
            // Duplicates are not checked, so a tween added twice is updated twice per frame.
            _tweens.Add(tween);
        }

        /// <summary>
        /// Removes it from list
        /// </summary>
        /// <param name="tween"></param>
        public void RemoveTween(Tween tween)
        {
            // Removes only the first occurrence. Nothing happens if the tween is not in the list.
            _tweens.Remove(tween);
        }
    }
}
