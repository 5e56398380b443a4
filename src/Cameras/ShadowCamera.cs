#region Using Statments
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

using Blocks;
using Blocks.Entities;
using Blocks.Shadows;
#endregion



namespace Blocks.Cameras
{
    /// <summary>
    /// A simple follow camera. Can follow an optionally set entity, which will force
    /// an update on the camera when the Update method is run. However if no following
    /// entity has been set then you must maintain the view matrix manually.
    /// 
    /// Note: Legacy
    /// </summary>
    public class ShadowCamera : Camera
    {
        #region Fields
        //entity to follow behind
        private Entity _follow;
        /// <summary>
        /// Applied on X, Y and Z alike, so the camera sits along the (1,1,1) diagonal; e.g. 500
        /// puts it 500 units off on each axis.
        /// </summary>
        private float _followDistance;
        /// <summary>
        /// Moves both eye and target, shifting the view sideways without changing its direction.
        /// </summary>
        private Vector3 _followOffset;

        /// <summary>
        /// World size of one shadow map texel, scaled by a quarter.
        /// </summary>
        private float _shadowPixelWorldSize;
        #endregion



        #region Constructors
        /// <summary>
        /// The base constructor will need the camera settings
        /// </summary>
        /// <param name="camSettings">CameraSettings: Camera settings</param>
        public ShadowCamera(CameraSettings camSettings)
            : base(Vector3.Zero, camSettings)
        {
            this._follow = null;   
            this._followDistance = 500.0f;
            this._followOffset = new Vector3(50.0f, 0.0f, -50.0f);

            // A map size of zero or less falls back to 1024 texels so the division always has a
            // positive divisor.
            if (ShadowManager.Instance.ShadowMapSize > 0)
            {
                this._shadowPixelWorldSize = camSettings.OrthographicWidthHeight / ShadowManager.Instance.ShadowMapSize;
            }
            else
            {
                this._shadowPixelWorldSize = camSettings.OrthographicWidthHeight / 1024.0f;
            }

            this._shadowPixelWorldSize *= 0.25f;
        }
        #endregion



        #region Methods
        /// <summary>
        /// Follows a particular entity. The distance between the entity and the camera 
        /// will remain constant.
        /// </summary>
        /// <param name="gt">GameTime</param>
        public override void Update(GameTime gt)
        {
            //if we have an entity to follow, update the view matrix
            if (_follow != null)
            {
                // Without a followed entity the view matrix is left untouched and must be set by
                // the caller.
                UpdateViewMatrix();
            }
        }

        /// <summary>
        /// Extremely basic follow position code, just to prove following works
        /// </summary>
        private void UpdateViewMatrix()
        {
            Vector3 followPos = Vector3.Zero;
            // Truncating to whole units keeps the view from moving on sub-unit motion; casting to
            // int rounds toward zero, not down.
            followPos.X = (int)_follow.Position.X;
            followPos.Y = (int)_follow.Position.Y;
            followPos.Z = (int)_follow.Position.Z;
            Vector3 cameraPosition = followPos + (Vector3.One * _followDistance);
            // The up vector is not perpendicular to the (-1,-1,-1) view direction, so CreateLookAt
            // uses only its perpendicular part.
            this._view = Matrix.CreateLookAt(cameraPosition + this._followOffset, followPos + this._followOffset, new Vector3(1.0f, 0.0f, 0.35f));
        }

        /// <summary>
        /// Sets the entity to follow, that is to maintain a constant distance to,
        /// and the distance to maintain.
        /// </summary>
        /// <param name="follow">Entity</param>
        /// <param name="followDistance">float: Distance to follow entity</param>
        public void SetFollow(Entity follow, float followDistance)
        {
            // Passing null stops following and leaves the last view in place.
            this._follow = follow;
            this._followDistance = followDistance;
        }
        #endregion
    }
}
