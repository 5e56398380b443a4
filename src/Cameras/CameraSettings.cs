/*
 * Holds the projection parameters that a Camera reads once in its constructor. Defaults are clip
 * planes of 1 and 20000, a 45-degree field of view, and an aspect ratio chosen from
 * Blocks.IsWidescreen each time an instance is created.
 */
using System;

namespace Blocks.Cameras
{
    public class CameraSettings
    {
        public float NearClip               = 1;
        public float FarClip                = 20000;
        public float FieldOfView            = (float)Math.PI / 4f;
        public float AspectRatio            = Blocks.IsWidescreen ? 1.77f : 1.33f;
        public float OrthographicWidthHeight = 100;
        public ProjectionType ProjectionType;
        public bool AutoUpdate;

        public CameraSettings(float fieldOfView, float aspectRatio, float nearClip, float farClip, bool autoUpdate)
        {
            FieldOfView = fieldOfView;
            AspectRatio = aspectRatio;
            NearClip = nearClip;
            FarClip = farClip;
            AutoUpdate = autoUpdate;
        }

        /// <summary>
        /// Unlike the perspective constructor, this one sets ProjectionType itself, while
        /// FieldOfView and AspectRatio keep their defaults.
        /// </summary>
        public CameraSettings(float widthHeight, float nearClip, float farClip, bool autoUpdate)
        {
            OrthographicWidthHeight = widthHeight;
            NearClip = nearClip;
            FarClip = farClip;
            ProjectionType = ProjectionType.ORTHOGRAPHIC;
            AutoUpdate = autoUpdate;
        }
        
        public CameraSettings()
        { }
    }

    
}
