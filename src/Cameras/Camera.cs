/*
 * Defines the shared state of a camera: a view and a projection matrix built once in the
 * constructor from a starting position and a CameraSettings, plus a position that can be moved
 * afterwards. The constructor picks a perspective or an orthographic projection from the settings.
 * It aims the first view at the origin, or along +Z when the camera starts at the origin.
 * Subclasses supply Update and may override View and Position.
 */
using Microsoft.Xna.Framework;

namespace Blocks.Cameras
{
    public abstract class Camera
    {
        protected Matrix _view;
        protected Matrix _projection;
        protected Vector3 _startingPosition;
        protected Vector3 _position;
        protected CameraSettings _camSettings;
        protected string _name;

        /// <summary>
        /// Called by the owner once per frame. The base class writes _view only in its constructor,
        /// so any later change to the view has to come from a subclass.
        /// </summary>
        public abstract void Update(GameTime gt);

        /////////////////////////////////////////////////////////////////////
        //
        // ACCESSORS
        //
        /////////////////////////////////////////////////////////////////////

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public virtual Matrix View
        {
            get { return _view; }
        }

        public Matrix Projection
        {
            get { return _projection; }
        }

        public Vector3 StartingPosition
        {
            get { return _startingPosition; }
            set { _startingPosition = value; }
        }

        public virtual Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        public CameraSettings CameraSettings
        {
            get { return _camSettings; }
            set { _camSettings = value; }
        }

        /////////////////////////////////////////////////////////////////////
        //
        // CONSTRUCTOR
        //
        /////////////////////////////////////////////////////////////////////

        public Camera(Vector3 startingPosition) : this(startingPosition, new CameraSettings())
        {
            
        }

        public Camera(Vector3 startingPosition, CameraSettings camSettings)
        {
            _startingPosition = startingPosition;
            _position = startingPosition;
            _camSettings = camSettings;
            if (camSettings.ProjectionType == ProjectionType.PERSPECTIVE)
            {
                _projection = Matrix.CreatePerspectiveFieldOfView(_camSettings.FieldOfView, _camSettings.AspectRatio,
                                                                  _camSettings.NearClip,
                                                                  _camSettings.FarClip);
            }
            else if (camSettings.ProjectionType == ProjectionType.ORTHOGRAPHIC)
            {
                // The same value is used for width and height, so the orthographic volume is
                // square. With the default of 100 it spans 100 units across each screen axis.
                _projection = Matrix.CreateOrthographic(camSettings.OrthographicWidthHeight,
                                                                  camSettings.OrthographicWidthHeight,
                                                                  camSettings.NearClip,
                                                                  camSettings.FarClip);
            }
            // CreateLookAt needs an eye and a target that differ, so a camera at the origin looks
            // one unit along +Z instead. For example, a start of (0, 10, -50) looks at (0, 0, 0),
            // and a start of (0, 0, 0) looks at (0, 0, 1).
            if (_startingPosition == Vector3.Zero)
            {
                _view = Matrix.CreateLookAt(_startingPosition, Vector3.UnitZ, Vector3.Up);
            }
            else
            {
                _view = Matrix.CreateLookAt(_startingPosition, Vector3.Zero, Vector3.Up);
            }
        }

        /////////////////////////////////////////////////////////////////////
        //
        // PUBLIC METHODS
        //
        /////////////////////////////////////////////////////////////////////

        public void MoveCameraXYZ(Vector3 offset)
        {
            // Changes only _position. _view and _startingPosition stay as they are, so what is
            // seen changes only where a subclass rebuilds the view from Position.
            _position += offset;
        }

    }
}
