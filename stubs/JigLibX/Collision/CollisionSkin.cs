// Stand-in for JigLibX.Collision.CollisionSkin: primitives in a body's frame (or the world's, with no body), turned into Jitter2 shapes.
using System.Collections.Generic;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Collision
{
    /// <summary>Run for each skin of a pair in contact, the skin itself as owner; false drops the contact.</summary>
    public delegate bool CollisionCallbackFn(ref CollisionSkin owner, ref CollisionSkin collidee);

    public struct MaterialProperties
    {
        public float Elasticity;
        public float StaticRoughness;
        public float DynamicRoughness;

        public MaterialProperties(float elasticity, float staticRoughness, float dynamicRoughness)
        {
            Elasticity = elasticity;
            StaticRoughness = staticRoughness;
            DynamicRoughness = dynamicRoughness;
        }
    }

    public class CollisionSkin
    {
        private readonly List<Primitive> _primitives = new List<Primitive>();
        private readonly List<MaterialProperties> _materials = new List<MaterialProperties>();
        private readonly List<CollisionSkin> _nonCollidables = new List<CollisionSkin>();

        /// <summary>The Jitter2 body holding this skin's shapes: the owner's, or a static one for a body-less skin.</summary>
        internal RigidBody Rigid;

        public CollisionSkin(Body owner)
        {
            Owner = owner;
        }

        public Body Owner { get; internal set; }
        public object ExternalData { get; set; }
        public List<CollisionSkin> NonCollidables { get { return _nonCollidables; } }

        public event CollisionCallbackFn callbackFn;

        internal bool HasCallback { get { return callbackFn != null; } }

        public int AddPrimitive(Primitive prim, MaterialProperties matProps)
        {
            _primitives.Add(prim);
            _materials.Add(matProps);
            RebuildShapes();
            return _primitives.Count - 1;
        }

        public Primitive GetPrimitiveLocal(int prim) { return _primitives[prim]; }

        /// <summary>Moves every primitive by the transform, within the skin's frame.</summary>
        public void ApplyLocalTransform(JigLibX.Math.Transform transform)
        {
            foreach (Primitive p in _primitives)
                p.Transform = p.Transform * transform;
            RebuildShapes();
        }

        /// <summary>Spreads a solid mass over the boxes by volume; inertia about the skin origin and about the centre of mass.</summary>
        public void GetMassProperties(PrimitiveProperties primitiveProperties, out float mass, out Vector3 centerOfMass,
            out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            mass = primitiveProperties.MassOrDensity;
            float volume = 0f;
            foreach (Primitive p in _primitives)
                volume += p.Volume;

            centerOfMass = Vector3.Zero;
            JMatrix inertia = JMatrix.Zero;
            if (volume > 0f)
            {
                foreach (Primitive p in _primitives)
                {
                    Box box = p as Box;
                    if (box == null || box.Volume <= 0f)
                        continue;
                    float m = mass * box.Volume / volume;
                    Vector3 s = box.SideLengths, c = box.Centre;
                    centerOfMass += box.Volume / volume * c;
                    var local = new JMatrix(m / 12f * (s.Y * s.Y + s.Z * s.Z), 0, 0, 0, m / 12f * (s.X * s.X + s.Z * s.Z), 0, 0, 0, m / 12f * (s.X * s.X + s.Y * s.Y));
                    JMatrix r = JitterConvert.ToJ(box.Transform.Orientation);
                    inertia = JMatrix.Add(inertia, JMatrix.MultiplyTransposed(JMatrix.Multiply(r, local), r));
                    inertia = JMatrix.Add(inertia, Shift(JitterConvert.ToJ(c), m));
                }
            }
            JMatrix inertiaCoM = JMatrix.Add(inertia, Shift(JitterConvert.ToJ(centerOfMass), -mass));
            inertiaTensor = JitterConvert.ToXna(inertia);
            inertiaTensorCoM = JitterConvert.ToXna(inertiaCoM);
        }

        // Parallel-axis term m (|c|^2 E - c c^T).
        private static JMatrix Shift(JVector c, float m)
        {
            float d = c.X * c.X + c.Y * c.Y + c.Z * c.Z;
            return new JMatrix(m * (d - c.X * c.X), -m * c.X * c.Y, -m * c.X * c.Z,
                               -m * c.Y * c.X, m * (d - c.Y * c.Y), -m * c.Y * c.Z,
                               -m * c.Z * c.X, -m * c.Z * c.Y, m * (d - c.Z * c.Z));
        }

        /// <summary>Edges of the box primitives as a line list, in the skin's frame (debug drawing).</summary>
        public VertexPositionColor[] GetLocalSkinWireframe()
        {
            var lines = new List<VertexPositionColor>();
            foreach (Primitive p in _primitives)
            {
                if (!(p is Box))
                    continue;
                var c = new List<Vector3>(p.Corners());
                for (int i = 0; i < 8; i++)
                    for (int bit = 1; bit < 8; bit <<= 1)
                        if ((i & bit) == 0)
                        {
                            lines.Add(new VertexPositionColor(c[i], Color.White));
                            lines.Add(new VertexPositionColor(c[i | bit], Color.White));
                        }
            }
            return lines.ToArray();
        }

        /// <summary>Runs this skin's callbacks with itself as owner; false if any handler refuses the contact.</summary>
        internal bool RunCallbacks(CollisionSkin other)
        {
            if (callbackFn == null)
                return true;
            bool keep = true;
            foreach (CollisionCallbackFn fn in callbackFn.GetInvocationList())
            {
                CollisionSkin owner = this, collidee = other;
                keep &= fn(ref owner, ref collidee);
            }
            return keep;
        }

        internal MaterialProperties Material { get { return _materials.Count > 0 ? _materials[0] : new MaterialProperties(0.2f, 0.5f, 0.5f); } }

        /// <summary>Puts fresh Jitter2 shapes for every primitive on the attached body, if any.</summary>
        internal void RebuildShapes()
        {
            if (Rigid == null)
                return;
            if (Rigid.Shapes.Count > 0)
                Rigid.RemoveShapes(new List<RigidBodyShape>(Rigid.Shapes), MassInertiaUpdateMode.Preserve);
            var shapes = new List<RigidBodyShape>();
            foreach (Primitive p in _primitives)
                shapes.AddRange(p.CreateShapes());
            if (shapes.Count > 0)
                Rigid.AddShapes(shapes, MassInertiaUpdateMode.Preserve);
            MaterialProperties mat = Material;
            Rigid.Friction = System.MathF.Max(0f, mat.StaticRoughness);
            Rigid.Restitution = System.Math.Clamp(mat.Elasticity, 0f, 1f) * PhysicsSystem.RestitutionScale;
        }
    }
}
