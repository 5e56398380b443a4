// Stand-in for Oops collision shapes and groups; the game never selects Oops (LoadState picks JIGLIBX), so these only hold what they are given.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Oops.Xna.Framework.Physics
{
    /// <summary>
    /// Shapes and groups only store what they are given; CollisionGroup never sets AABB.
    /// </summary>
    public abstract class CollisionShape
    {
        public float StaticFriction { get; set; }
        public float DynamicFriction { get; set; }
        public float Restitution { get; set; }
        public object Tag { get; set; }
    }

    public class CollisionBox : CollisionShape
    {
        public Vector3 Extents { get; set; }
        public Vector3 OffsetPosition { get; set; }
        public Matrix OffsetOrientation { get; set; } = Matrix.Identity;

        /// <summary>The 8 corners around the offset position (for debug drawing).</summary>
        public Vector3[] Corners
        {
            get
            {
                var corners = new Vector3[8];
                Vector3 e = Extents;
                for (int i = 0; i < 8; i++)
                    corners[i] = OffsetPosition + new Vector3((i & 1) == 0 ? -e.X : e.X, (i & 2) == 0 ? -e.Y : e.Y, (i & 4) == 0 ? -e.Z : e.Z);
                return corners;
            }
        }
    }

    public class CollisionMesh : CollisionShape
    {
        public CollisionMesh(ModelCollisionMeshProxy proxy) { Proxy = proxy; }

        public ModelCollisionMeshProxy Proxy { get; private set; }
    }

    public class ModelCollisionMeshProxy
    {
        public ModelCollisionMeshProxy(Model model) { Model = model; }

        public ModelCollisionMeshProxy(List<Vector3> vertices, List<int> indices)
        {
            Vertices = vertices;
            Indices = indices;
        }

        public Model Model { get; private set; }
        public List<Vector3> Vertices { get; private set; }
        public List<int> Indices { get; private set; }
    }

    public class CollisionGroup
    {
        private readonly List<CollisionShape> _shapes = new List<CollisionShape>();

        public List<CollisionShape> CollisionShapes { get { return _shapes; } }
        public Vector3 Position { get; private set; }
        public Matrix Orientation { get; private set; } = Matrix.Identity;
        public BoundingBox AABB { get; private set; }

        public void UpdateTransform(ref Vector3 position, ref Matrix orientation)
        {
            Position = position;
            Orientation = orientation;
        }

        public void UpdateTransform(ref Vector3 position)
        {
            Position = position;
        }
    }
}
