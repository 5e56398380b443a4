#region Using Statments
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Math;
using JigLibX;

using Oops.Xna.Framework.Physics;

using Blocks;
using Blocks.Entities;
#endregion



namespace Blocks.Physics.Objects
{
    /// <summary>
    /// Stores a collection of vertices that can be then used as a collidable object.
    /// </summary>
    public class BlocksPhysicsMesh : BlocksPhysicsObject
    {
        #region Fields
        /// <summary>
        /// Set once FinalizeMesh has run; any later call returns without building or adding a
        /// second collidable.
        /// </summary>
        private bool _finalized;
        private BlocksPhysicsMaterial _material;
        /// <summary>
        /// Shared by every framework; the integers passed to AddIndices index into this list in the
        /// order vertices were added.
        /// </summary>
        private List<Vector3> _vertexList;

        // jiglib
        private TriangleMesh _triangleMesh;
        /// <summary>
        /// Triangles for JigLibX, one entry per AddIndices call.
        /// </summary>
        private List<TriangleVertexIndices> _indexList;

        // oop
        private List<int> _indices;

        // box2d
        private struct ShapeAndTransform
        {
            /// <summary>
            /// Box2D shape record; Shape is Custom only when CustomPositions is set.
            /// </summary>
            public BlocksPredefinedShape Shape;

            public Matrix Orientation;
            public Vector2 Position;
            public Vector2 Scale;

            public Vector2[] CustomPositions;

            public ShapeAndTransform(BlocksPredefinedShape shape, Vector2 position, Vector2 scale, Matrix orientation)
            {
                this.Shape = shape;
                this.Position = position;
                this.Scale = scale;
                this.Orientation = orientation;

                this.CustomPositions = null;
            }

            public ShapeAndTransform(Vector2[] customPositions, Vector2 position, Vector2 scale, Matrix orientation)
            {
                this.Shape = BlocksPredefinedShape.Custom;
                this.Position = position;
                this.Scale = scale;
                this.Orientation = orientation;

                this.CustomPositions = customPositions;
            }
        }
        private List<ShapeAndTransform> _shapes;
        #endregion



        #region Constructors
        /// <summary>
        /// Constructs a mesh whose collision information will be based on the given type.
        /// </summary>
        /// <param name="type">The type of physics the mesh should use.</param>
        /// <param name="material">The material to use for collisions with the mesh.</param>
        public BlocksPhysicsMesh(PhysicsType type, BlocksPhysicsMaterial material)
        {
            this._finalized = false;
            this._material = material;
            _vertexList = new List<Vector3>();

            // Only the storage for the active framework is created, so the framework must not
            // change between construction and FinalizeMesh or the other framework's lists are
            // null.
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                this._collisionSkin = new CollisionSkin(null);
                this._triangleMesh = new TriangleMesh();
                this._indexList = new List<TriangleVertexIndices>();
            }
            else if(BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                this._collisionGroup = new CollisionGroup();
                this._indices = new List<int>();
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.BOX2D)
            {
                // Box2D shapes are only collected here; FinalizeMesh builds nothing for this
                // framework.
                this._shapes = new List<ShapeAndTransform>();
            }
        }
        #endregion



        #region Methods
        /// <summary>
        /// Adds a vertex to this collidable mesh.
        /// </summary>
        /// <param name="vert">The vertex to add</param>
        public void AddVertex(Vector3 vert)
        {
            _vertexList.Add(vert);
        }

        /// <summary>
        /// Links together three vertices that were added with the AddVertex method.
        /// </summary>
        /// <param name="index0">The first vertex index to link.</param>
        /// <param name="index1">The second vertex index to link.</param>
        /// <param name="index2">The third vertex index to link.</param>
        public void AddIndices(int index0, int index1, int index2)
        {
            // Indices are dropped under Box2D, and no range check is made against the vertex list.
            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                TriangleVertexIndices tvi = new TriangleVertexIndices(index0, index1, index2);
                _indexList.Add(tvi);
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                // Oops takes a flat list, so every three entries form one triangle.
                _indices.Add(index0);
                _indices.Add(index1);
                _indices.Add(index2);
            }
        }

        /// <summary>
        /// Adds a geometric shape to this mesh
        /// </summary>
        /// <param name="shape">The type of shape (Usually a rectangle or circle).</param>
        /// <param name="position">The position offset to apply to the shape.</param>
        /// <param name="scale">The scale</param>
        /// <param name="orientation">The orientation (rotation) to apply to the shape.</param>
        public void AddPredefinedShape(BlocksPredefinedShape shape, Vector2 position, Vector2 scale, Matrix orientation)
        {
            // Ignored under JigLibX and Oops, which take vertices and indices instead.
            if (BlocksPhysics.Instance.PhysicsFramework != PhysicsFramework.BOX2D)
                return;

            _shapes.Add(new ShapeAndTransform(shape, position, scale, orientation));
        }

        public void AddCustomShape(Model model, Vector2 position, Vector2 scale, Matrix orientation)
        {
            if (BlocksPhysics.Instance.PhysicsFramework != PhysicsFramework.BOX2D)
                return;

            List<Vector2> customPositions = new List<Vector2>();
            // Each bone whose name contains "hull" adds one outline point from its translation,
            // with Z discarded; a model with no such bone adds a shape with an empty point array.
            foreach (ModelBone mb in model.Bones)
            {
                if (mb.Name.Contains("hull"))
                {
                    Vector3 v3 = mb.Transform.Translation;
                    customPositions.Add(new Vector2(v3.X, v3.Y));
                }
            }

            _shapes.Add(new ShapeAndTransform(customPositions.ToArray(), position, scale, orientation));
        }

        /// <summary>
        /// Generates the actual collidable object and requests to have it added to the physics world.
        /// </summary>
        /// <param name="finalOffset">An offset to apply to all the collidable meshes.</param>
        public void FinalizeMesh(Vector3 finalOffset)
        {
            // ensure function can only be run once.
            if (_finalized)
            {
                return;
            }


            if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.JIGLIBX)
            {
                // Vertices and triangles must all be added before this, since the mesh is built
                // from the lists as they stand now.
                _triangleMesh.CreateMesh(_vertexList, _indexList, 4, 1.0f);


                _collisionSkin.AddPrimitive(_triangleMesh,
                    new MaterialProperties(_material.Restitution,
                                           _material.StaticFriction,
                                           _material.DynamicFriction));

                // A zero offset skips the extra local transform.
                if (finalOffset != Vector3.Zero)
                {
                    _collisionSkin.ApplyLocalTransform(new Transform(finalOffset, Matrix.Identity));
                }
    
                BlocksPhysics.Instance.AddObject(this._collisionSkin);
            }
            else if (BlocksPhysics.Instance.PhysicsFramework == PhysicsFramework.OOPS)
            {
                ModelCollisionMeshProxy meshProxy = new ModelCollisionMeshProxy(_vertexList, _indices);
                _collisionShape = new CollisionMesh(meshProxy);
                
                _collisionGroup.CollisionShapes.Add(_collisionShape);

                // The offset is applied even when it is zero, unlike the JigLibX branch.
                _collisionGroup.UpdateTransform(ref finalOffset);


                BlocksPhysics.Instance.AddObject(this._collisionGroup);
            }

            // object finalized
            this._finalized = true;
        }
        #endregion
    }
}
