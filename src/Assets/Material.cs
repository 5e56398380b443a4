/*
 * Describes a renderable surface: a shader effect, an optional technique, texture bindings, typed
 * named values and a set of switches. The switches decide which standard values
 * SetEffectParameters writes into the effect before a draw. Assign Effect before calling
 * SetEffectParameters, because every write goes through _effect. Update advances a private clock,
 * but only once an animation texture has been added or Time is on. That clock feeds animated
 * textures and the "time" parameter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Blocks;
using Blocks.Cameras;
using Blocks.Physics;
using Blocks.Shadows;

namespace Blocks.Assets
{
	public class Material
	{
		// Name of this material, usually the XML path
		private string _name;

		// Name of the effect
		private Effect _effect;
		/// <summary>
		/// Only stored and exposed through EffectName; the effect object itself arrives through the
		/// Effect setter.
		/// </summary>
		private string _effectName;
		/// <summary>
		/// An empty string means "keep whatever technique the effect already has"; the constructor
		/// starts it empty.
		/// </summary>
		private string _techniqueName;

		/// <summary>
		/// Seconds summed by Update. It only grows while _animated or _time is set, and it never
		/// resets in this class.
		/// </summary>
		private float _currentTime;

		// Flags
		private bool _animated;

		// Parameters
		private bool _castShadows;
		/// <summary>
		/// Each switch from here through _time, except the depth pair, makes SetEffectParameters
		/// write one parameter with a fixed name. DepthRead and DepthWrite are not read anywhere in
		/// this class.
		/// </summary>
		private bool _worldInverseTranspose;
		private bool _eyePosition;
		private bool _lightPosition;
		private bool _light2Position;
		private bool _lightColor;
		private bool _useShadowCamera;
		private bool _shadowViewProjection;
		private bool _shadowMapTexture;
		private bool _receiveShadows;
		private bool _depthRead;
		private bool _depthWrite;
		private bool _useDiffuseAlpha;
		private bool _time;

		// Miscellaneous properties
		private CullMode _cullMode;
		private AlphaType _alphaType;

		// Other effect parameters floats
		private Dictionary<string, float> _effectParametersFloat;
		/// <summary>
		/// Keyed by the effect's parameter name, one dictionary per value type. The same name may
		/// therefore appear once in each dictionary.
		/// </summary>
		private Dictionary<string, Vector2> _effectParametersVector2;
		private Dictionary<string, Vector3> _effectParametersVector3;
		private Dictionary<string, Vector4> _effectParametersVector4;
		private Dictionary<string, Matrix> _effectParametersMatrix;

		// Textures
		private List<MaterialTexture> _textures;

		// Accessors
		public string Name {
			get { return _name; }
		}
		public string EffectName {
			get { return _effectName; }
		}
		public string TechniqueName {
			get { return _techniqueName; }
			// The technique is switched only when an effect is already present. If the name is set
			// first, the Effect setter applies it on assignment.
			set
			{	
				_techniqueName = value;
				if (_effect != null && _techniqueName != "")
					_effect.CurrentTechnique = _effect.Techniques[_techniqueName];
			}
		}

		public Effect Effect 
		{
			get { return _effect; }
			// Disposes the previous clone and clones the new effect onto Blocks.Device. This
			// material therefore owns its own parameter state, and its writes do not touch other
			// users of the source effect.
			set 
			{
				if (_effect != null)
					_effect.Dispose();
				_effect = value.Clone(Blocks.Device);
				// A fresh clone carries its own current technique, so the stored name is reapplied
				// here.
				if (_techniqueName != "")
				{
					_effect.CurrentTechnique = _effect.Techniques[_techniqueName];
				}
			}
		}
		public List<MaterialTexture> Textures { 
			get { return _textures; } 
		}

		public bool CastShadows
		{ get { return _castShadows; } set { _castShadows = value; } }

		public bool WorldInverseTranspose
		{ get { return _worldInverseTranspose; } set { _worldInverseTranspose = value; } }

		public bool EyePosition
		{ get { return _eyePosition; } set { _eyePosition = value; } }

		public bool LightPosition
		{ get { return _lightPosition; } set { _lightPosition = value; } }

		public bool Light2Position
		{ get { return _light2Position; } set { _light2Position = value; } }

		public bool LightColor
		{ get { return _lightColor; } set { _lightColor = value; } }

		public bool UseShadowCamera
		{ get { return _useShadowCamera; } set { _useShadowCamera = value; } }
		
		public bool ShadowViewProjection
		{ get { return _shadowViewProjection; } set { _shadowViewProjection = value; } }

		public bool ShadowMapTexture
		{ get { return _shadowMapTexture; } set { _shadowMapTexture = value; } }

		public bool ReceiveShadows
		{ get { return _receiveShadows; } set { _receiveShadows = value; } }

		public bool DepthRead
		{ get { return _depthRead; } set { _depthRead = value; } }

		public bool DepthWrite
		{ get { return _depthWrite; } set { _depthWrite = value; } }

		public bool UseDiffuseAlpha
		{ get { return _useDiffuseAlpha; } set { _useDiffuseAlpha = value; } }

		public bool Time
		{ get { return _time; } set { _time = value; } }

		public AlphaType Alpha
		{ get { return _alphaType; } set { _alphaType = value; } }
		public CullMode CullMode
		{ get { return _cullMode; } set { _cullMode = value; } }

		/// <summary>
		/// Defaults: casts shadows, depth read and write on, counter-clockwise culling, no alpha.
		/// Every other switch is off, and _useDiffuseAlpha falls to the bool default of false.
		/// </summary>
		public Material(string name, string effectName)
		{
			_name = name;
			_effectName = effectName;
			_techniqueName = "";

			_textures = new List<MaterialTexture>();
			_effectParametersFloat = new Dictionary<string, float>();
			_effectParametersVector2 = new Dictionary<string, Vector2>();
			_effectParametersVector3 = new Dictionary<string, Vector3>();
			_effectParametersVector4 = new Dictionary<string, Vector4>();
			_effectParametersMatrix = new Dictionary<string, Matrix>();

			// Default parameters
			_time = false;
			_castShadows = true;
			_worldInverseTranspose = false;
			_eyePosition = false;
			_lightPosition = false;
			_light2Position = false;
			_lightColor = false;
			_useShadowCamera = false;
			_shadowViewProjection = false;
			_shadowMapTexture = false;
			_receiveShadows = false;
			_depthWrite = true;
			_depthRead = true;
			_alphaType = AlphaType.NONE;
			_cullMode = CullMode.CullCounterClockwiseFace;

			_animated = false;
			_currentTime = 0;
		}

		/// <summary>
		/// The clock advances by the frame's elapsed seconds. At 60 frames per second each call
		/// adds about 0.0167, so after 120 calls the clock is about 2.0.
		/// </summary>
		public void Update(GameTime gt)
		{
			// Update parameters if needed
			if (!_animated && !_time)
				return;

			_currentTime += (float)gt.ElapsedGameTime.TotalSeconds;
			// Only animated textures receive the clock. With Time alone, the value only reaches
			// the "time" parameter.
			if (_animated)
			{
				for (int i = 0; i < _textures.Count; i++)
				{
					_textures[i].SetCurrentTime(_currentTime);
				}
			}
		}

		/// <summary>
		/// Adding one TEXTURE_ANIMATION texture turns on _animated for the rest of the material's
		/// life. Nothing here turns it off.
		/// </summary>
		public void AddTextureParameter(string textureAssetName, string effectAttributeName, MaterialTextureType textureType)
		{
			if (textureType == MaterialTextureType.TEXTURE_ANIMATION)
				_animated = true;
			MaterialTexture mt = new MaterialTexture(textureAssetName, effectAttributeName, textureType);
			_textures.Add(mt);
		}

		/// <summary>
		/// Every texture with a matching asset name is updated, not just the first. A name that
		/// matches nothing changes nothing.
		/// </summary>
		public void SetAnimatedTextureTime(string textureName, float time)
		{
			for (int i = 0; i < _textures.Count; i++)
			{
				if (_textures[i].AssetName == textureName)
					_textures[i].SetAnimationTime(time);
			}
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if this name is already in the float dictionary.
		/// Use SetParameter to change an existing value.
		/// </summary>
		public void AddParameter(string effectAttributeName, float value) {
			_effectParametersFloat.Add(effectAttributeName, value); }

		public void AddParameter(string effectAttributeName, Vector2 value) {
			_effectParametersVector2.Add(effectAttributeName, value); }

		public void AddParameter(string effectAttributeName, Vector3 value) {
			_effectParametersVector3.Add(effectAttributeName, value); }

		public void AddParameter(string effectAttributeName, Vector4 value) {
			_effectParametersVector4.Add(effectAttributeName, value); }

		public void AddParameter(string effectAttributeName, Matrix value) {
			_effectParametersMatrix.Add(effectAttributeName, value); }

		/// <summary>
		/// Only names already registered through AddParameter are updated. An unknown name is
		/// ignored rather than added.
		/// </summary>
		public void SetParameter(string effectAttributeName, float value) {
			if (_effectParametersFloat.ContainsKey(effectAttributeName))
				_effectParametersFloat[effectAttributeName] = value; }

		public void SetParameter(string effectAttributeName, Vector2 value) {
			if (_effectParametersVector2.ContainsKey(effectAttributeName))
				_effectParametersVector2[effectAttributeName] = value; }

		public void SetParameter(string effectAttributeName, Vector3 value) {
			if (_effectParametersVector3.ContainsKey(effectAttributeName))
				_effectParametersVector3[effectAttributeName] = value; }

		public void SetParameter(string effectAttributeName, Vector4 value) {
			if (_effectParametersVector4.ContainsKey(effectAttributeName))
				_effectParametersVector4[effectAttributeName] = value; }

		public void SetParameter(string effectAttributeName, Matrix value) {
			if (_effectParametersMatrix.ContainsKey(effectAttributeName))
				_effectParametersMatrix[effectAttributeName] = value; }

		/// <summary>
		/// Requires an assigned Effect, and every parameter name used below must exist in it. World
		/// is always written. View and Projection come from the "Shadow" camera when
		/// UseShadowCamera is set, otherwise from the current camera.
		/// </summary>
		public void SetEffectParameters(Matrix world)
		{
			_effect.Parameters["World"].SetValue(world);
			if (_useShadowCamera)
			{
				Camera shadowCamera = CameraManager.Instance.GetCamera("Shadow");
				_effect.Parameters["View"].SetValue(shadowCamera.View);
				_effect.Parameters["Projection"].SetValue(shadowCamera.Projection);
			} else
			{
				_effect.Parameters["View"].SetValue(CameraManager.Instance.CurrentCamera.View);
				_effect.Parameters["Projection"].SetValue(CameraManager.Instance.CurrentCamera.Projection);
			}

			// Various standard parameters
			foreach(MaterialTexture mt in _textures) {
				// Each texture is bound under its own attribute name, in list order. If two
				// entries share a name, the later one wins.
				_effect.Parameters[mt.EffectAttributeName].SetValue(mt.Texture);
			}
			if (_time)
				_effect.Parameters["time"].SetValue(_currentTime);
			if (_eyePosition)
				_effect.Parameters["eyePosition"].SetValue(CameraManager.Instance.CurrentCamera.Position);
			// A constant vector, not taken from any scene light.
			if (_lightPosition)
				_effect.Parameters["lightPosition"].SetValue(new Vector4(1f, 1f, 1f, 0));
			if (_light2Position)
				_effect.Parameters["lightPosition2"].SetValue(new Vector4(-1f, 0f, 0.2f, 0f));
			
			if (_lightColor)
				_effect.Parameters["color"].SetValue(Blocks.CurrentLight);
			// The inverse transpose keeps normals perpendicular under non-uniform scale. With a
			// world scale of (2,1,1), it scales a normal's X by 0.5 instead of 2.
			if (_worldInverseTranspose)
				_effect.Parameters["WorldInvTrans"].SetValue(Matrix.Transpose(Matrix.Invert(world)));
			// Only true is ever written. With the switch off, the parameter keeps whatever value
			// the effect already holds.
			if (_useDiffuseAlpha)
				_effect.Parameters["useDiffuseAlpha"].SetValue(true);
			if (_receiveShadows)
				_effect.Parameters["shadows"].SetValue(true);

			if (_shadowMapTexture)
				_effect.Parameters["ShadowTexture"].SetValue(ShadowManager.Instance.Texture);

			// These matrices are written in addition to View and Projection, so an effect can have
			// both the eye view and the shadow view.
			if (_shadowViewProjection)
			{
				Camera shadowCamera = CameraManager.Instance.GetCamera("Shadow");
				_effect.Parameters["ShadowView"].SetValue(shadowCamera.View);
				_effect.Parameters["ShadowProjection"].SetValue(shadowCamera.Projection);
			}

			// Other parameters
			if (_effectParametersFloat.Count > 0)
				foreach (string key in _effectParametersFloat.Keys)
					_effect.Parameters[key].SetValue(_effectParametersFloat[key]);
			// All five dictionaries are written after the standard parameters. A key that repeats
			// a standard name, such as "time", therefore overrides the value written above.
			if (_effectParametersVector2.Count > 0)
				foreach (string key in _effectParametersVector2.Keys)
					_effect.Parameters[key].SetValue(_effectParametersVector2[key]);
			if (_effectParametersVector3.Count > 0)
				foreach (string key in _effectParametersVector3.Keys)
					_effect.Parameters[key].SetValue(_effectParametersVector3[key]);
			if (_effectParametersVector4.Count > 0)
				foreach (string key in _effectParametersVector4.Keys)
					_effect.Parameters[key].SetValue(_effectParametersVector4[key]);
			if (_effectParametersMatrix.Count > 0)
				foreach (string key in _effectParametersMatrix.Keys)
					_effect.Parameters[key].SetValue(_effectParametersMatrix[key]);
		}
	}
}
