using System.Threading;

using Microsoft.Xna.Framework;
using Oops.Xna.Framework.Physics.CollisionSystems;
using JigLibX.Physics;
using JigLibX.Collision;

using Blocks.Physics.Constraints;
using Blocks.Physics.Callbacks;

namespace Blocks.Physics
{
  /// <summary>
  /// Friction and bounce values of a physics surface.
  /// </summary>
  public struct BlocksPhysicsMaterial
  {
    public float StaticFriction;
    public float DynamicFriction;
    public float Restitution;

    public BlocksPhysicsMaterial(float staticFriction, float dynamicFriction, float restitution)
    {
      StaticFriction = staticFriction;
      DynamicFriction = dynamicFriction;
      Restitution = restitution;
    }
  }

  ///<summary>
  ///This class abstracts away the particulars of JigLibX and Oops with conversion parameters
  ///</summary>
  public class BlocksPhysics
  {
    //Oops gives different results, so we need this hack
    public const float OOPS_FORCE_RATIO = 0.45f;
    //Additional heavier acceleration
    public const float OOPS_GRAVITY_RATIO = 1.0f;

    private const int FORCE_POOL_SIZE = 10;

    #region Instance Variables
    private bool _disposing, _initialized;

    private PhysicsFramework _framework;
    private string _frameworkName;
    private PhysicsSystem _jigLibX;
    private Oops.Xna.Framework.Physics.PhysicsComponent _oops;
    private bool _paused;

    private bool _jigIsThreaded;
    private Thread _jigThread;
    private float _jigTimeStep;

    private OopsCollisionCallback _oopsCallback;

    private Vector3 _gravity;          //This holds the current gravity
    #endregion

    #region Getters
    public PhysicsSystem JigLibX { get { return _jigLibX; } }
    public PhysicsFramework PhysicsFramework { get { return _framework; } }
    public string PhysicsFrameworkName { get { return _frameworkName; } }
    public OopsCollisionCallback OopsCallback { get { return _oopsCallback; } }
    public Vector3 Gravity { get { return _gravity; } }
    public bool Initialized { get { return _initialized; } }
    #endregion

    #region Setters
    public bool Paused { get { return _paused; } set { _paused = value; } }
    #endregion

    #region Singleton Pattern
    private static readonly BlocksPhysics instance = new BlocksPhysics();

    private BlocksPhysics() { }

    public static BlocksPhysics Instance { get { return instance; } }
    #endregion

    /// <summary>
    /// Input: PhysicsFramework enum and (x,y,z) gravity
    /// one of the initializers must be run before we actually start doing Physics things
    /// </summary>
    public void Initialize(PhysicsFramework framework, Vector3 gravity)
    {
      // Cleared first so Update and PreUpdate skip while the engines are being rebuilt.
      _initialized = false;
      _framework = framework;
      _gravity = gravity;
      _disposing = false;
      _paused = false;

      //Check against the flags and initialize the proper systems
      if (_framework == PhysicsFramework.JIGLIBX)
      {
        _jigLibX = new PhysicsSystem();
        _jigLibX.Gravity = gravity;
        _jigLibX.CollisionSystem = new CollisionSystemSAP();
        _jigLibX.SolverType = PhysicsSystem.Solver.Normal;
        _jigLibX.CollisionSystem.UseSweepTests = true;
        // High iteration counts trade speed for steadier stacks and less sinking between
        // contacting bodies.
        _jigLibX.NumCollisionIterations = 15;
        _jigLibX.NumContactIterations = 15;
        _jigLibX.NumPenetrationRelaxtionTimesteps = 20;

        _frameworkName = "JigLibX";
      }
      else if (_framework == PhysicsFramework.OOPS)
      {
        _oopsCallback = new OopsCollisionCallback();
        _oops = new Oops.Xna.Framework.Physics.PhysicsComponent(Blocks.BlocksGame, new SweepAndPruneCollisionSystem(), _oopsCallback);
        _oops.Initialize();
        _oops.ContactIterationCount = 4;
        _oops.CollisionIterationCount = 1;
        _oops.CollisionTolerance = 0.04f;

        _frameworkName = "Oops";

        // Oops bodies take gravity as acceleration when added, so the scaled value only reaches
        // bodies added after this call.
        _gravity *= OOPS_GRAVITY_RATIO;
      }

      _initialized = true;
    }

    /// <summary>
    /// Use the correct update function for the given framework this class was initialized with
    /// </summary>
    public void Update(GameTime gt)
    {
      if (!_initialized)
        return;

      //Check against the flags and update the proper systems
      if (_framework == PhysicsFramework.JIGLIBX)
      {
        if (!_jigIsThreaded && !_paused)
        {
          // 10,000,000 ticks are one second, e.g. a 166,667 tick frame gives about 0.0167 s.
          _jigTimeStep = gt.ElapsedGameTime.Ticks / 10000000.0f;
          _jigLibX.Integrate(_jigTimeStep);
        }
        else
        {
          return;
        }
      }
      else if (_framework == PhysicsFramework.OOPS)
      {
        if (!_paused)
        {
          // Begins an Oops step; PreUpdate ends it, so PreUpdate must follow each Update.
          _oops.BeginUpdate(gt);
        }
      }
    }

    /// <summary>
    /// This is really only used for OOPS, not JigLibX.
    /// </summary>
    public void PreUpdate()
    {
      if (!_initialized)
        return;

      //Check against the flags and update the proper systems
      // Paused frames begin no step in Update, so there is none to end.
      if (_framework == PhysicsFramework.OOPS && !_paused)
      {
        _oops.EndUpdate();
      }
    }

    /// <summary>
    /// Used to add our custom constraints to the physics system, used for things such as our Z-Constraint.
    /// </summary>
    /// <param name="zConst"></param>
    public void AddConstraint(ZConstraint_Oops zConst)
    {
      if (_framework == PhysicsFramework.OOPS)
      {
        _oops.Constraints.Add(zConst);
      }
    }

    public void AddObject(Oops.Xna.Framework.Physics.CollisionGroup collisionGroup)
    {
      if (_framework == PhysicsFramework.OOPS)
      {
        _oops.CollisionSystem.CollisionGroups.Add(collisionGroup);
      }
    }

    public void AddObject(Oops.Xna.Framework.Physics.RigidBody rigidBody)
    {
      if (_framework == PhysicsFramework.OOPS)
      {
        rigidBody.Acceleration = _gravity;
        _oops.RigidBodies.Add(rigidBody);
      }
    }

    public void AddObject(CollisionSkin collisionSkin)
    {
      if (_framework == PhysicsFramework.JIGLIBX)
      {
        // Checked first so adding the same skin twice leaves a single entry.
        if (!_jigLibX.CollisionSystem.CollisionSkins.Contains(collisionSkin))
        {
          _jigLibX.CollisionSystem.AddCollisionSkin(collisionSkin);
        }
      }
    }

    public void AddObject(Body body)
    {
      if (_framework == PhysicsFramework.JIGLIBX)
      {
        // The body is added only when neither it nor its skin is registered yet.
        if (!_jigLibX.CollisionSystem.CollisionSkins.Contains(body.CollisionSkin) && !_jigLibX.Bodies.Contains(body))
        {
          _jigLibX.CollisionSystem.AddCollisionSkin(body.CollisionSkin);
          _jigLibX.AddBody(body);
        }
      }
    }

    public void RemoveObject(CollisionSkin skin)
    {
      if (_framework == PhysicsFramework.JIGLIBX)
      {
        _jigLibX.CollisionSystem.RemoveCollisionSkin(skin);
      }
    }

    public void RemoveObject(Body body)
    {
      if (_framework == PhysicsFramework.JIGLIBX)
      {
        // Skin and body are removed together so a collision skin does not remain after its body is
        // gone.
        _jigLibX.CollisionSystem.RemoveCollisionSkin(body.CollisionSkin);
        _jigLibX.RemoveBody(body);
      }
    }

    public void Dispose()
    {
      _disposing = true;

      //Check against the flags and destroy the proper systems
      if (_framework == PhysicsFramework.OOPS)
      {
        _oops.Dispose();
      }
    }

    public void SetCollisionCallbackOops(Oops.Xna.Framework.Physics.CollisionShape shape, CollisionCallbackDelegate callback)
    {
      if (_framework == PhysicsFramework.OOPS)
      {
        _oopsCallback.AddCallback(shape, callback);
      }
    }
  }
}
