// Stand-in for Microsoft.Xna.Framework.Graphics.Effect and BasicEffect (XNA 3.1): accepts every parameter and technique name, keeps values, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        EffectTechnique current;

        public Effect(GraphicsDevice device, string name)
        {
            GraphicsDevice = device; Name = name;
        }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
        public EffectTechnique CurrentTechnique
        {
            get => current ??= Techniques.Count > 0 ? Techniques[0] : Techniques["Default"];
            set => current = value;
        }

        /// <summary>
        /// Begin, End and CommitChanges do nothing here, whereas XNA applies the current technique
        /// and its parameter values to the device.
        /// </summary>
        public void Begin() { }
        public void Begin(SaveStateMode saveStateMode) { }
        public void End() { }
        public void CommitChanges() { }

        public Effect Clone(GraphicsDevice device)
        {
            var e = new Effect(device, Name);
            foreach (EffectParameter p in Parameters) e.Parameters[p.Name].Value = p.Value;
            foreach (EffectTechnique t in Techniques) _ = e.Techniques[t.Name];
            if (current != null) e.CurrentTechnique = e.Techniques[current.Name];
            return e;
        }
    }

    public class BasicEffect : Effect
    {
        /// <summary>
        /// The pool is ignored here, and these properties are plain values that are not tied to
        /// Parameters, unlike XNA's BasicEffect, which writes them into its effect parameters.
        /// </summary>
        public BasicEffect(GraphicsDevice device, EffectPool pool) : base(device, "BasicEffect") { }
        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 DiffuseColor { get; set; } = Vector3.One;
        public float Alpha { get; set; } = 1;
        public bool VertexColorEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public Texture2D Texture { get; set; }
    }

    public class EffectParameter
    {
        /// <summary>Element count of an array parameter that was never set (an odd sample count, as blur shaders use).</summary>
        public const int DefaultArrayLength = 5;

        internal EffectParameter(string name) { Name = name; }
        public string Name { get; private set; }
        internal object Value { get; set; }

        public EffectParameterCollection Elements
        {
            get
            {
                int n = Value is Array a ? a.Length : DefaultArrayLength;
                var c = new EffectParameterCollection();
                for (int i = 0; i < n; i++) c.Add(new EffectParameter(Name + "[" + i + "]") { Value = (Value as Array)?.GetValue(i) });
                return c;
            }
        }

        public void SetValue(bool value) => Value = value;
        public void SetValue(int value) => Value = value;
        public void SetValue(float value) => Value = value;
        public void SetValue(float[] value) => Value = value?.Clone();
        public void SetValue(Vector2 value) => Value = value;
        public void SetValue(Vector2[] value) => Value = value?.Clone();
        public void SetValue(Vector3 value) => Value = value;
        public void SetValue(Vector3[] value) => Value = value?.Clone();
        public void SetValue(Vector4 value) => Value = value;
        public void SetValue(Vector4[] value) => Value = value?.Clone();
        public void SetValue(Matrix value) => Value = value;
        public void SetValue(Matrix[] value) => Value = value?.Clone();
        public void SetValue(Quaternion value) => Value = value;
        public void SetValue(Texture value) => Value = value;
        public void SetValue(string value) => Value = value;

        T Get<T>() => Value is T t ? t : default;
        public bool GetValueBoolean() => Get<bool>();
        public int GetValueInt32() => Get<int>();
        public float GetValueSingle() => Get<float>();
        public float[] GetValueSingleArray(int count) => Get<float[]>()?.Take(count).ToArray();
        public Vector2 GetValueVector2() => Get<Vector2>();
        public Vector2[] GetValueVector2Array(int count) => Get<Vector2[]>()?.Take(count).ToArray();
        public Vector3 GetValueVector3() => Get<Vector3>();
        public Vector4 GetValueVector4() => Get<Vector4>();
        public Matrix GetValueMatrix() => Get<Matrix>();
        public Matrix[] GetValueMatrixArray(int count) => Get<Matrix[]>()?.Take(count).ToArray();
        public Texture2D GetValueTexture2D() => Get<Texture2D>();
        public TextureCube GetValueTextureCube() => Get<TextureCube>();
        public string GetValueString() => Get<string>();
    }

    public class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        readonly List<EffectParameter> list = new List<EffectParameter>();
        internal void Add(EffectParameter p) => list.Add(p);
        public int Count => list.Count;
        public EffectParameter this[int index] => list[index];
        /// <summary>Every name is accepted: a parameter is made the first time it is asked for.</summary>
        public EffectParameter this[string name]
        {
            get
            {
                // Unlike XNA, which returns null for a name the effect does not declare.
                var p = list.Find(x => x.Name == name);
                if (p == null) list.Add(p = new EffectParameter(name));
                return p;
            }
        }
        public IEnumerator<EffectParameter> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name) { Name = name; }
        public string Name { get; private set; }
        public EffectPassCollection Passes { get; } = new EffectPassCollection();
        /// <summary>
        /// Always true here, whereas XNA checks the technique against the device.
        /// </summary>
        public bool Validate() => true;
    }

    public class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        readonly List<EffectTechnique> list = new List<EffectTechnique>();
        public int Count => list.Count;
        public EffectTechnique this[int index] => list[index];
        /// <summary>Every name is accepted: a technique is made the first time it is asked for.</summary>
        public EffectTechnique this[string name]
        {
            get
            {
                // As with parameters, XNA returns null here for a name the effect does not
                // declare.
                var t = list.Find(x => x.Name == name);
                if (t == null) list.Add(t = new EffectTechnique(name));
                return t;
            }
        }
        public IEnumerator<EffectTechnique> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class EffectPass
    {
        internal EffectPass(string name) { Name = name; }
        public string Name { get; private set; }
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        readonly List<EffectPass> list = new List<EffectPass> { new EffectPass("P0") };
        public int Count => list.Count;
        /// <summary>
        /// An index past the end adds passes named P1, P2 and so on up to it, so any index
        /// succeeds, whereas XNA's collection holds only the passes the technique declares.
        /// </summary>
        public EffectPass this[int index]
        {
            get
            {
                while (list.Count <= index) list.Add(new EffectPass("P" + list.Count));
                return list[index];
            }
        }
        public IEnumerator<EffectPass> GetEnumerator() => list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
