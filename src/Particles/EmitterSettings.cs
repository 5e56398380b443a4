using System;
using Microsoft.Xna.Framework;

namespace Blocks.Particles
{
	/// <summary>
	/// Generic emitter settings for each emitter type.
	/// </summary>
	public class EmitterSettings
	{
        // general stuff here
		/// <summary>
		/// The MaxParticles value controlls how many particles will exist at a time. 
		/// Larger values may allow more complex particle effects, but will impact framerate. 
		/// </summary>
		public int MaxParticles                     = 160;

		/// <summary>
		/// The Lifetime specifies how long each particle will exists. 
		/// Heigher lifetimes also allow for more complex effects but also impact framerate.
		/// </summary>
		public TimeSpan Lifetime                    = TimeSpan.FromSeconds( 4 );

		/// <summary>
		/// The ParticlesPerSecond value how quickly particles are created. 
		/// Because we are trying to reach a stable number of particles alive at a time, 
		/// this value can really only be considered relative to the Lifetime. 
		/// For Lifetimes between 1 and 10 seconds Im not sure there is a useful range past 
		/// 100 particles per second.
		/// </summary>
		public int ParticlesPerSecond               = 40;    	

		/// <summary>
		/// Do Matrix Calcu for World?
		/// </summary>
		public bool WorldRelative                   = false;




        // BOX Settings //
		/// <summary>
		/// Setting the MinVelocity/MaxVelocity specifies the range of velocities which will be supplied to each particle. 
		/// Velocities are specified in units per second, so a velocity of 10 would cause a particle 
		/// to travel off the screen in one second. 
        /// 
        /// For BoxType emitally
		/// </summary>
		public float MinVelocityX                   = -5;
		/// <summary>
		/// Each axis is drawn from its Min..Max pair. Note that Y has its own defaults of 0 to 5
		/// further down, unlike X and Z.
		/// </summary>
		public float MaxVelocityX                   = 5;
        public float MaxVelocityY                   = 5;
        public float MinVelocityZ                   = -5;
        public float MaxVelocityZ                   = 5;
        public float MinVelocityY                   = 0;

		/// <summary>
		/// If the StartingVelocity property has any value other than Vector3.Zero, 
		/// then instead of using the MaxVelocity and MinVelocity we will choose a velocity from a sphere of 
		/// possible velocities which is confined by the MaxVelocity and MinVelocity. 
		/// This means that the StartVelocity lets us controll the direction of particles.
		/// </summary>
		public Vector3 StartingVelocity            = Vector3.Zero;

		/// <summary>
		/// The EndingVelocityScale value is how much of the starting velocity each particle 
		/// will have at the end of theor lifetimes.
		/// </summary>
		public float EndingVelocityScale            = 1;

		/// <summary>
		/// The Gravity vector will be used to apply a constant acceleration to each particle. 
		/// This can be used to get more interesting arc-like effects from particles with high 
		/// MinRotationSpeed and MaxRotationSpeed settings.
		/// </summary>
		public Vector3 Gravity                      = new Vector3( 0, 15, 0 );

		/// <summary>
		/// For each particle, we will pick a random color from the sphere defined by ColorRangeStart 
		/// and ColorRangeEnd, which is then used to interpolate StartColor, MidColor, and EndColor.
		/// </summary>
		public Vector3 ColorRangeStart              = new Vector3(1, 1, 1);
		/// <summary>
		/// Both ends of the colour range are white, so by default every particle uses the
		/// Start/Mid/End colours unchanged.
		/// </summary>
		public Vector3 ColorRangeEnd                = new Vector3(1, 1, 1);

		public Vector4 StartColor                   = new Vector4(0, 0, 1, 1);
		public Vector4 MidColor                     = new Vector4(1, 1, 0, 1);
		/// <summary>
		/// Alpha is 0 at the end, so particles fade out just as they expire.
		/// </summary>
		public Vector4 EndColor                     = new Vector4(1, 0, 0, 0);


		/// <summary>
		/// The StartSize, MidSize, and EndSize properies determine the size of each particle, in pixels, at 
		/// the stat, middle, and end of its lifetime. Particles scale between these values using linear interpolation
		/// </summary>
		public float StartSize                      = 0;
		/// <summary>
		/// Size rises from 0 to 50 and back to 0, so particles grow and then shrink away.
		/// </summary>
		public float MidSize                        = 50;
		public float EndSize                        = 0;





        // DISCRETE SETTINGS //
		/// <summary>
		/// Box min max?
		/// </summary>
        public bool DiscreteMinMaxX                 = false;
        /// <summary>
        /// Per-axis switches that go with the matching Discrete*Range values below.
        /// </summary>
        public bool DiscreteMinMaxY                 = false;
        public bool DiscreteMinMaxZ                 = false;

        /// <summary>
        /// These ranges are all 0 by default.
        /// </summary>
        public float DiscreteXRange                 = 0.0f;
        public float DiscreteYRange                 = 0.0f;
        public float DiscreteZRange                 = 0.0f;




        // HOW DO WE RENDER THINGS? IN WHAT WAY? THE HOW ARE YOU :D
		/// <summary>
		/// Type of emittie
		/// </summary>
        public EmitterType Type                     = EmitterType.BOX;
		/// <summary>
		/// AABB size for emittie
		/// </summary>
        public Vector3 BoxSize                      = new Vector3(100, 1, 100);

		/// <summary>
		/// Position of the emittie relative to world position
		/// </summary>
        public Vector3 StartPosition                = new Vector3(0, 0, 100);

        /// <summary>
        /// Together with Start and End these give three points along a particle's life. This base
        /// class only stores them.
        /// </summary>
        public Vector3 MidPosition                  = new Vector3(100, 0, 0);

        public Vector3 EndPosition                  = new Vector3(0, 100, 0);

		/// <summary>
		/// This property is measured in radians per second
		/// The MinRotationSpeed and MaxRotationSpeed properties determine the range of allowed rotations. 
		/// Each each is given a rotation speed taken from within this range. 
		/// </summary>
		public float MinRotationSpeed               = -1;
		public float MaxRotationSpeed               = 1;

		/// <summary>
		/// MinAgeScale and MaxAgeScale both take a value between 0 and 1, 
		/// where 0 means the particle will not last at all and 1 means the life of the particle is unaffected. 
		/// Out of this range we will select a value to scale the age of any individual particle, 
		/// allowing a variable lifetime on a per particle basis.
		/// </summary>
		public float MinAgeScale                    = 1.0f;
		/// <summary>
		/// MaxAgeScale is 1.25, which is above the 0..1 range described in the summary, so some
		/// particles may live longer than Lifetime.
		/// </summary>
		public float MaxAgeScale                    = 1.25f;

		/// <summary>
		/// The particle system supports 2 blending modes, additive blending and alpha blending. 
		/// Additive blending tends to be useful for fire and explosion effects, whereas alpha 
		/// blending is best for effects such as smoke. 
		/// </summary>
		public bool AdditiveBlending                = true;
	}





    /// <summary>
    /// Basic smoke trail effect.
    /// </summary>

    class SmokeTrailSettings : EmitterSettings
    {
        /// <summary>
        /// Short-lived, alpha-blended puffs from one point with no gravity. EndingVelocityScale is
        /// 0, so they slow down to rest.
        /// </summary>
        public SmokeTrailSettings()
        {
            MaxParticles            = 100;
            Lifetime                = TimeSpan.FromSeconds(1);
            // 100 per second times a 1 second life gives roughly 100 alive at once, which matches
            // MaxParticles.
            ParticlesPerSecond      = 100;
            MinVelocityX            = -5;
            MaxVelocityX            = 5;
            MinVelocityY            = -5f;
            MaxVelocityY            = 5f;
            MinVelocityZ            = -5f;
            MaxVelocityZ            = 5f;

            StartingVelocity        = Vector3.Zero;
            // Zero means each particle has lost all of its starting speed by the end of its life.
            EndingVelocityScale     = 0;
            Gravity                 = Vector3.Zero;
            StartColor              = new Vector4(1, 0.75f, 0.75f, 1);
            MidColor                = new Vector4(1, 1, 1, 1);
            EndColor                = new Vector4(1, 1, 1, 0);
            StartSize               = 5;
            MidSize                 = 10;
            EndSize                 = 10;

            Type                    = EmitterType.POINT;

            MinRotationSpeed        = 0;
            MaxRotationSpeed        = 1;
            MinAgeScale             = 1;
            MaxAgeScale             = 1;
            AdditiveBlending        = false;
        }
    }


    /// <summary>
    /// Thin blue additive stream from one point that fades in and shrinks out over about 2 seconds.
    /// </summary>
    class LanternWingStreamSettings : EmitterSettings
    {
        public LanternWingStreamSettings()
        {
            MaxParticles            = 100;
            Lifetime                = TimeSpan.FromSeconds(2);
            // 50 per second times 2 seconds gives roughly 100 alive, which matches MaxParticles
            // even before the age scale stretches some lives.
            ParticlesPerSecond      = 50;
            MinVelocityX            = -5;
            MaxVelocityX            = 5;
            MinVelocityY            = 0.1f;
            // Min and Max are swapped here, so the range for Y and Z runs from 0.1 down to -0.1.
            MaxVelocityY            = -0.1f;
            MinVelocityZ            = 0.1f;
            MaxVelocityZ            = -0.1f;

            StartingVelocity        = Vector3.Zero;
            EndingVelocityScale     = 1;
            Gravity                 = Vector3.Zero;
            // Alpha starts at 0, so particles fade in instead of popping into view.
            StartColor              = new Vector4(0.1f, 0.1f, 1, 0);
            MidColor                = new Vector4(0.5f, 0.5f, 1, 1);
            EndColor                = new Vector4(0.1f, 0.1f, 1, 1);
            StartSize               = 3;
            MidSize                 = 3;
            EndSize                 = 0;

            Type                    = EmitterType.POINT;

            MinRotationSpeed        = 0;
            MaxRotationSpeed        = 0;
            MinAgeScale             = 1;
            MaxAgeScale             = 1.25f;
            AdditiveBlending        = true;
        }
    }
}
