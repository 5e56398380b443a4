// Stand-in for Microsoft.Xna.Framework.Content.ContentManager (XNA 3.1): reads text, OBJ models and XML from Content/; art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Load reads plain files under the program's folder instead of XNA's compiled .xnb assets:
    /// .txt for strings, Wavefront OBJ for models and XmlSerializer on .xml for other types, while
    /// textures, fonts, effects, sounds and songs are placeholders built from the name alone.
    /// </summary>
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception inner) : base(message, inner) { }
    }

    public class ContentManager : IDisposable
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider; RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        /// <summary>Relative to the program's folder (AppContext.BaseDirectory) unless absolute.</summary>
        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            // The cache key joins type and name, so one name loaded as two types gives two
            // objects; XNA keys its cache by name alone.
            string key = typeof(T).FullName + "|" + assetName;
            if (loaded.TryGetValue(key, out object o)) return (T)o;
            T asset = (T)Read(typeof(T), assetName);
            loaded[key] = asset;
            return asset;
        }

        object Read(Type type, string name)
        {
            if (type == typeof(Texture2D)) return new Texture2D(null, Texture2D.PlaceholderSize, Texture2D.PlaceholderSize) { Name = name };
            if (type == typeof(SpriteFont)) return new SpriteFont(name);
            if (type == typeof(Effect)) return new Effect(null, name);
            if (type == typeof(SoundEffect)) return new SoundEffect(name);
            if (type == typeof(Song)) return new Song(name);
            if (type == typeof(string)) return File.ReadAllText(FilePath(name, ".txt"));
            if (type == typeof(Model)) return ObjModelReader.Read(File.ReadAllLines(FilePath(name, ".obj")), name);
            string path = FilePath(name, ".xml");
            try
            {
                using (var stream = File.OpenRead(path)) return new XmlSerializer(type).Deserialize(stream);
            }
            catch (InvalidOperationException e) { throw new ContentLoadException("Error loading \"" + name + "\": " + e.Message, e); }
        }

        string FilePath(string name, string extension)
        {
            string rel = Path.Combine(RootDirectory ?? "", name).Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            string path = Path.Combine(AppContext.BaseDirectory, rel) + extension;
            if (!File.Exists(path)) throw new ContentLoadException("Error loading \"" + name + "\". File not found.");
            return path;
        }

        /// <summary>
        /// Only forgets cached assets; XNA's Unload also disposes every loaded asset that is
        /// IDisposable.
        /// </summary>
        public virtual void Unload() => loaded.Clear();
        public void Dispose() => Unload();
    }

    /// <summary>Wavefront OBJ to Model: each `o` starts a mesh; the object named "Tag" becomes the Model.Tag model.</summary>
    internal static class ObjModelReader
    {
        public static Model Read(string[] lines, string assetName)
        {
            var v = new List<Vector3>(); var vt = new List<Vector2>(); var vn = new List<Vector3>();
            var objects = new List<(string Name, List<int[]> Corners)>();
            List<int[]> faces = null;
            foreach (string raw in lines)
            {
                string[] p = raw.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                switch (p[0])
                {
                    case "v": v.Add(new Vector3(F(p[1]), F(p[2]), F(p[3]))); break;
                    case "vt": vt.Add(new Vector2(F(p[1]), p.Length > 2 ? F(p[2]) : 0)); break;
                    case "vn": vn.Add(new Vector3(F(p[1]), F(p[2]), F(p[3]))); break;
                    case "o": objects.Add((p.Length > 1 ? p[1] : "", faces = new List<int[]>())); break;
                    case "f":
                        if (faces == null) objects.Add((assetName, faces = new List<int[]>()));
                        var corners = new int[p.Length - 1][];
                        for (int i = 1; i < p.Length; i++)
                        {
                            string[] ix = p[i].Split('/');
                            corners[i - 1] = new[] { Index(ix, 0, v.Count), Index(ix, 1, vt.Count), Index(ix, 2, vn.Count) };
                        }
                        // Faces with more than three corners become a fan sharing the first
                        // corner: a quad 1 2 3 4 becomes triangles 1 2 3 and 1 3 4.
                        for (int i = 2; i < corners.Length; i++) { faces.Add(corners[0]); faces.Add(corners[i - 1]); faces.Add(corners[i]); }
                        break;
                }
            }
            Model tag = null;
            var meshes = new List<(string, List<int[]>)>();
            foreach (var o in objects)
                if (o.Name == "Tag") tag = Build(new[] { o }, v, vt, vn); else meshes.Add(o);
            Model model = Build(meshes, v, vt, vn);
            model.Tag = tag;
            return model;
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static int Index(string[] ix, int k, int count)
        {
            if (ix.Length <= k || ix[k].Length == 0) return -1;
            int i = int.Parse(ix[k], CultureInfo.InvariantCulture);
            // OBJ indices are 1-based and negative ones count back from the end: with 10 vertices,
            // 3 gives 2 and -1 gives 9; a missing part gives -1.
            return i < 0 ? count + i : i - 1;
        }

        static Model Build(IEnumerable<(string Name, List<int[]> Corners)> objects, List<Vector3> v, List<Vector2> vt, List<Vector3> vn)
        {
            var root = new ModelBone(0, "Root", null, Matrix.Identity);
            var meshes = new List<ModelMesh>();
            foreach (var (name, corners) in objects)
            {
                var verts = new List<ModelVertex>();
                var lookup = new Dictionary<(int, int, int), int>();
                var indices = new short[corners.Count];
                for (int t = 0; t < corners.Count; t += 3)
                {
                    Vector3 p0 = v[corners[t][0]], p1 = v[corners[t + 1][0]], p2 = v[corners[t + 2][0]];
                    Vector3 faceNormal = Vector3.Normalize(Vector3.Cross(p1 - p0, p2 - p0));
                    for (int c = 0; c < 3; c++)
                    {
                        int[] k = corners[t + c];
                        if (!lookup.TryGetValue((k[0], k[1], k[2]), out int idx))
                        {
                            idx = verts.Count;
                            lookup[(k[0], k[1], k[2])] = idx;
                            verts.Add(new ModelVertex
                            {
                                Position = v[k[0]],
                                TextureCoordinate = k[1] >= 0 ? vt[k[1]] : Vector2.Zero,
                                Normal = k[2] >= 0 ? vn[k[2]] : faceNormal,
                            });
                        }
                        indices[t + c] = (short)idx;
                    }
                }
                AddTangents(verts, indices);
                var vb = new VertexBuffer(null, ModelVertex.SizeInBytes * verts.Count, BufferUsage.None);
                vb.SetData(verts.ToArray());
                var ib = new IndexBuffer(null, typeof(short), indices.Length, BufferUsage.None);
                ib.SetData(indices);
                var part = new ModelMeshPart(verts.Count, indices.Length / 3, new VertexDeclaration(null, ModelVertex.VertexElements), ModelVertex.SizeInBytes);
                meshes.Add(new ModelMesh(name, root, vb, ib, Sphere(verts), new[] { part }));
            }
            return new Model(new[] { root }, meshes);
        }

        static void AddTangents(List<ModelVertex> verts, short[] indices)
        {
            var tan = new Vector3[verts.Count];
            for (int t = 0; t < indices.Length; t += 3)
            {
                ModelVertex a = verts[indices[t]], b = verts[indices[t + 1]], c = verts[indices[t + 2]];
                Vector3 e1 = b.Position - a.Position, e2 = c.Position - a.Position;
                Vector2 d1 = b.TextureCoordinate - a.TextureCoordinate, d2 = c.TextureCoordinate - a.TextureCoordinate;
                float det = d1.X * d2.Y - d2.X * d1.Y;
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 tangent = (e1 * d2.Y - e2 * d1.Y) / det;
                for (int k = 0; k < 3; k++) tan[indices[t + k]] += tangent;
            }
            for (int i = 0; i < verts.Count; i++)
            {
                ModelVertex m = verts[i];
                Vector3 n = m.Normal, tg = tan[i] - n * Vector3.Dot(n, tan[i]);
                if (tg.LengthSquared() < 1e-12f) tg = Vector3.Cross(n, Math.Abs(n.Y) < 0.9f ? Vector3.Up : Vector3.Right);
                m.Tangent = Vector3.Normalize(tg);
                m.Binormal = Vector3.Cross(n, m.Tangent);
                verts[i] = m;
            }
        }

        static BoundingSphere Sphere(List<ModelVertex> verts)
        {
            if (verts.Count == 0) return new BoundingSphere();
            Vector3 min = verts[0].Position, max = min;
            foreach (var m in verts) { min = Vector3.Min(min, m.Position); max = Vector3.Max(max, m.Position); }
            Vector3 center = (min + max) / 2;
            float r = 0;
            foreach (var m in verts) r = Math.Max(r, Vector3.Distance(center, m.Position));
            return new BoundingSphere(center, r);
        }
    }
}
