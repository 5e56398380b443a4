/*
 * Keeps one shared registry of named cameras, and tracks which of them is current. Initialize must
 * run before any other call, because it creates the dictionary. Update advances the current camera
 * and any camera whose settings ask for auto-update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Blocks.Cameras
{
    public class CameraManager
    {
        private static readonly CameraManager instance = new CameraManager();

        private Dictionary<string,Camera> _cameras;
        private Camera _currentCamera;
        
        // Read only properties
        public Camera CurrentCamera { get { return _currentCamera; } }
        public static CameraManager Instance { get { return instance; } }
        
        private CameraManager()
        {

        }

        // Must be called before use
        public void Initialize()
        {
            _cameras = new Dictionary<string, Camera>();
            _currentCamera = null;
        }

        public void Update(GameTime gt)
        {
            foreach (Camera cam in _cameras.Values)
            {
                // The current camera updates even when AutoUpdate is false, so only non-current
                // cameras depend on that flag.
                if (cam.CameraSettings.AutoUpdate || (cam == _currentCamera))
                {
                    cam.Update(gt);
                }
            }
        }

        public void UpdateCamera(string camera, GameTime gt)
        {
            if (_cameras.ContainsKey(camera))
            {
                _cameras[camera].Update(gt);
            }
        }
        
        public void AddCamera(string name, Camera newCamera)
        {
            newCamera.Name = name;
            // Dictionary.Add throws on a duplicate name, and the camera's Name has already been
            // overwritten by then.
            _cameras.Add(name, newCamera);

            if (_currentCamera == null)
            {
                // The first camera added becomes current until SetCurrentCamera picks another.
                _currentCamera = newCamera;
            }
        }

        public void SetCurrentCamera(string name)
        {
            // An unknown name leaves the current camera unchanged.
            if (_cameras.ContainsKey(name))
            {
                _currentCamera = _cameras[name];
            }
        }

        public Camera GetCamera(string name)
        {
            if (_cameras.ContainsKey(name))
            {
                return _cameras[name];
            }

            return null;
        }
    }
}
