/*
 * Each test drives the shared physics singleton. The constructor re-initialises it with JigLibX
 * and a gravity of 30 downward. Helpers build a flat floor mesh and 7.5-unit crates, step the
 * world in 60 Hz frames, and sync an entity's transforms before reading its position. Each test
 * creates bodies, runs a number of simulated seconds, and then asserts positions, orientation,
 * velocity or recorded collision pairs.
 */
using System;
using System.Collections.Generic;
using Blocks.Entities;
using Blocks.Physics;
using Blocks.Physics.Objects;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using Xunit;

namespace Blocks.Tests
{
    // BlocksPhysics is a singleton: every test that uses it belongs to this collection.
    [Collection("BlocksPhysics")]
    public class PhysicsTests
    {
        static readonly BlocksPhysicsMaterial Level = new BlocksPhysicsMaterial(0.75f, 0.75f, 0.5f);
        static readonly BlocksPhysicsMaterial CrateMat = new BlocksPhysicsMaterial(2.5f, 0.5f, 2.5f);

        public PhysicsTests()
        {
            // xUnit builds a fresh class instance per test, so this call runs before every test.
            BlocksPhysics.Instance.Initialize(PhysicsFramework.JIGLIBX, new Vector3(0, -30, 0));
        }

        static void Run(float seconds, Action eachFrame = null)
        {
            // The step count is truncated: Run(0.5f) is 30 steps and Run(2.5f) is 150. eachFrame
            // runs before each step, so a force is reapplied every frame.
            for (int i = 0; i < (int)(seconds * 60); i++)
            {
                eachFrame?.Invoke();
                // 166667 ticks is about 16.67 ms, one 60 Hz frame. Total game time stays zero.
                BlocksPhysics.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(166667)));
            }
        }

        /// <summary>
        /// Two triangles form a 100 by 100 square at y = 0. Both are indexed with the same winding,
        /// and FinalizeMesh is called only after all vertices and indices are added.
        /// </summary>
        static BlocksPhysicsMesh Floor()
        {
            var mesh = new BlocksPhysicsMesh(PhysicsType.Static, Level);
            mesh.AddVertex(new Vector3(-50, 0, -50));
            mesh.AddVertex(new Vector3(50, 0, -50));
            mesh.AddVertex(new Vector3(50, 0, 50));
            mesh.AddVertex(new Vector3(-50, 0, 50));
            mesh.AddIndices(0, 2, 1);
            mesh.AddIndices(0, 3, 2);
            mesh.FinalizeMesh(Vector3.Zero);
            return mesh;
        }

        static PhysicsBox Crate(Vector3 position, PhysicsType type = PhysicsType.Dynamic)
        {
            // Static crates get mass 0 and dynamic ones mass 5. The final flag is true for every
            // non-static crate.
            return new PhysicsBox(null, null, position, Matrix.Identity, new Vector3(7.5f), CrateMat,
                                  type == PhysicsType.Static ? 0f : 5f, type, type != PhysicsType.Static);
        }

        static Vector3 At(PhysicsEntity e)
        {
            // Transforms are synced first so Position reflects the last step.
            e.UpdateDrawableTransforms();
            return e.Position;
        }

        [Fact]
        public void CrateFallsOntoStaticMeshAndComesToRest()
        {
            Floor();
            PhysicsBox crate = Crate(new Vector3(0, 20, 0));
            Run(0.5f);
            // After 30 steps the crate, which starts at 20, has fallen but not yet landed.
            Assert.InRange(At(crate).Y, 10f, 18f);
            Run(2.5f);
            // The crate's half-size is 3.75, so resting on the floor at y = 0 puts its centre near
            // 3.75.
            Assert.InRange(At(crate).Y, 3.6f, 3.9f);
            Assert.True(crate.GetVelocity().Length() < 0.05f);
        }

        [Fact]
        public void ThrustOnOneSideOfThePlatformLiftsAndTurnsIt()
        {
            var platform = new PhysicsCompound(null, null, Vector3.One, PhysicsType.Dynamic, true);
            // A 10-wide slab sits between two upright side boxes at x = ±6.1.
            platform.AddBox(new Vector3(0f, 0.9f, 0f), Matrix.Identity, new Vector3(10f, 1.8f, 10f), Level);
            platform.AddBox(new Vector3(-6.1f, 0.75f, 0f), Matrix.Identity, new Vector3(2f, 3.75f, 10f), Level);
            platform.AddBox(new Vector3(6.1f, 0.75f, 0f), Matrix.Identity, new Vector3(2f, 3.75f, 10f), Level);
            platform.Finalize(7.5f, new Vector3(0f, 14.5f, 0f), Matrix.Identity);

            // An 800 upward push at 0.88 left of centre, in local space, both lifts the platform
            // and creates a torque about its forward axis.
            Run(0.5f, () => platform.ApplyForceAt(Vector3.Up * 800f, Vector3.Left * 0.88f, ForceType.LOCAL));

            // The platform is finalised at y = 14.5, so it must have risen more than 1.5.
            Assert.True(At(platform).Y > 16f);
            // The left side rises, so the platform's up axis leans to the right.
            Assert.True(platform.Orientation.Up.X > 0.1f);
        }

        [Fact]
        public void ZConstraintKeepsMotionInItsPlane()
        {
            PhysicsBox crate = Crate(new Vector3(0, 20, 5900));
            // The force has a large Z part and is applied off-centre, yet Z must stay at 5900 and
            // Backward must stay along +Z, meaning there is no tilt out of the plane.
            Run(1f, () => crate.ApplyForceAt(new Vector3(50, 100, 400), new Vector3(0, 3, 3), ForceType.WORLD));

            Vector3 p = At(crate);
            Assert.True(p.X > 1f);
            Assert.Equal(5900f, p.Z, 2);
            Assert.Equal(1f, crate.Orientation.Backward.Z, 3);
        }

        [Fact]
        public void SettingThePositionKeepsTheBodysRotation()
        {
            // Built turned by 0.3, then its body turned by 0.5.
            PhysicsBox block = new PhysicsBox(null, null, new Vector3(0, 20, 0), Matrix.CreateRotationZ(0.3f), new Vector3(7.5f), Level, 0f, PhysicsType.Static, false);
            // The body rotation composes with the built rotation: 0.3 + 0.5 gives 0.8 about Z.
            block.SetTransform(new Vector3(0, 20, 0), Matrix.CreateRotationZ(0.5f));
            Assert.Equal(Matrix.CreateRotationZ(0.8f).Up.X, block.Orientation.Up.X, 3);
            // Moving the position must leave that combined 0.8 rotation in place.
            block.Position = new Vector3(10, 20, 0);
            Assert.Equal(10f, At(block).X, 3);
            Assert.Equal(Matrix.CreateRotationZ(0.8f).Up.X, block.Orientation.Up.X, 3);
        }

        [Fact]
        public void CollisionCallbackReportsOwnerAndCollidee()
        {
            BlocksPhysicsMesh floor = Floor();
            PhysicsBox crate = Crate(new Vector3(0, 20, 0));
            var seen = new List<(CollisionSkin, CollisionSkin)>();
            floor.SetCollisionCallback((ref CollisionSkin owner, ref CollisionSkin collidee) => seen.Add((owner, collidee)));

            // The crate's bottom starts at 16.25, so after 30 steps it has not reached the floor
            // and nothing is recorded.
            Run(0.5f);
            Assert.Empty(seen);
            Run(1f);
            Assert.NotEmpty(seen);
            // Every pair arrives with the floor's skin as owner and the crate's skin as collidee.
            Assert.All(seen, s => Assert.Equal((floor.CollisionSkin, crate.CollisionSkin), s));
        }

        [Fact]
        public void NonCollidablePairPassesThrough()
        {
            PhysicsBox block = Crate(new Vector3(0, 0, 0), PhysicsType.Static);
            PhysicsBox onTop = Crate(new Vector3(0, 10, 0));
            PhysicsBox through = Crate(new Vector3(20, 10, 0));
            PhysicsBox block2 = Crate(new Vector3(20, 0, 0), PhysicsType.Static);
            // Only the second column is marked non-collidable, so the two columns can be compared
            // side by side.
            through.AddNonCollidable(block2);

            Run(1.5f);

            // A static block's top is at 3.75, so a crate resting on it centres near 3.75 + 3.75 =
            // 7.5.
            Assert.InRange(At(onTop).Y, 7.3f, 7.7f);
            // There is no floor, so the crate that passes through block2 keeps falling below -10.
            Assert.True(At(through).Y < -10f);
        }
    }
}
