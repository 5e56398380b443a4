// Stand-in for JigLibX.Geometry primitives (Primitive, AABox, Box, TriangleMesh, TriangleVertexIndices, PrimitiveProperties), turned into Jitter2 shapes.
using System.Collections.Generic;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using JigLibX.Utils;
using Microsoft.Xna.Framework;
using JTriangleMesh = Jitter2.Collision.Shapes.TriangleMesh;

namespace JigLibX.Geometry
{
    public abstract class Primitive
    {
        /// <summary>Pose of the primitive in its skin's (body's) frame.</summary>
        public JigLibX.Math.Transform Transform = new JigLibX.Math.Transform(Vector3.Zero, Matrix.Identity);

        public abstract AABox GetBoundingBox();

        internal abstract float Volume { get; }

        /// <summary>Jitter2 shapes for this primitive in its skin's frame.</summary>
        internal abstract IEnumerable<RigidBodyShape> CreateShapes();

        internal abstract IEnumerable<Vector3> Corners();

        protected AABox BoundsOf(IEnumerable<Vector3> points)
        {
            var box = new AABox { MinPos = new Vector3(float.MaxValue), MaxPos = new Vector3(float.MinValue) };
            foreach (Vector3 p in points)
            {
                box.MinPos = Vector3.Min(box.MinPos, p);
                box.MaxPos = Vector3.Max(box.MaxPos, p);
            }
            return box;
        }
    }

    public class AABox
    {
        public Vector3 MinPos;
        public Vector3 MaxPos;
    }

    /// <summary>A box given by a corner, an orientation and its side lengths.</summary>
    public class Box : Primitive
    {
        public Vector3 SideLengths;

        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths)
        {
            Transform = new JigLibX.Math.Transform(pos, orient);
            SideLengths = sideLengths;
        }

        internal Vector3 Centre { get { return Transform.Position + JitterConvert.Rotate(0.5f * SideLengths, Transform.Orientation); } }

        internal override float Volume { get { return SideLengths.X * SideLengths.Y * SideLengths.Z; } }

        internal override IEnumerable<RigidBodyShape> CreateShapes()
        {
            var box = new BoxShape(System.MathF.Max(SideLengths.X, 1e-3f), System.MathF.Max(SideLengths.Y, 1e-3f), System.MathF.Max(SideLengths.Z, 1e-3f));
            yield return new TransformedShape(box, JitterConvert.ToJ(Centre), JitterConvert.ToJ(Transform.Orientation));
        }

        internal override IEnumerable<Vector3> Corners()
        {
            for (int i = 0; i < 8; i++)
            {
                var local = new Vector3((i & 1) * SideLengths.X, ((i >> 1) & 1) * SideLengths.Y, ((i >> 2) & 1) * SideLengths.Z);
                yield return Transform.Position + JitterConvert.Rotate(local, Transform.Orientation);
            }
        }

        public override AABox GetBoundingBox() { return BoundsOf(Corners()); }
    }

    public struct TriangleVertexIndices
    {
        public int I0, I1, I2;

        public TriangleVertexIndices(int i0, int i1, int i2)
        {
            I0 = i0; I1 = i1; I2 = i2;
        }
    }

    /// <summary>A static triangle mesh; the cell arguments of CreateMesh are held but unused (Jitter2 keeps its own tree).</summary>
    public class TriangleMesh : Primitive
    {
        internal Vector3[] Vertices = new Vector3[0];
        internal int[] Indices = new int[0];

        public void CreateMesh(List<Vector3> vertices, List<TriangleVertexIndices> triangleVertexIndices, int maxTrianglesPerCell, float minCellSize)
        {
            Vertices = vertices.ToArray();
            Indices = new int[triangleVertexIndices.Count * 3];
            for (int i = 0; i < triangleVertexIndices.Count; i++)
            {
                Indices[3 * i] = triangleVertexIndices[i].I0;
                Indices[3 * i + 1] = triangleVertexIndices[i].I1;
                Indices[3 * i + 2] = triangleVertexIndices[i].I2;
            }
        }

        internal override float Volume { get { return 0f; } }

        internal override IEnumerable<Vector3> Corners()
        {
            foreach (Vector3 v in Vertices)
                yield return Transform.Position + JitterConvert.Rotate(v, Transform.Orientation);
        }

        internal override IEnumerable<RigidBodyShape> CreateShapes()
        {
            if (Indices.Length == 0)
                return new RigidBodyShape[0];
            var points = new List<JVector>(Vertices.Length);
            foreach (Vector3 v in Corners())
                points.Add(JitterConvert.ToJ(v));
            var mesh = new JTriangleMesh(points.ToArray(), Indices, true);
            return TriangleShape.CreateAllShapes(mesh);
        }

        public override AABox GetBoundingBox() { return BoundsOf(Corners()); }
    }

    /// <summary>How GetMassProperties spreads a mass over a skin: solid, by volume.</summary>
    public struct PrimitiveProperties
    {
        /// <summary>
        /// JigLibX also offers a Shell distribution and a Density mass type. This stub has only
        /// Solid and Mass, and GetMassProperties always reads MassOrDensity as a total mass.
        /// </summary>
        public enum MassDistributionEnum { Solid }
        public enum MassTypeEnum { Mass }

        public MassDistributionEnum MassDistribution;
        public MassTypeEnum MassType;
        public float MassOrDensity;

        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity)
        {
            MassDistribution = massDistribution;
            MassType = massType;
            MassOrDensity = massOrDensity;
        }
    }
}
