using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Blocks.Assets
{
    /// <summary>
    /// Struct which tells us to load one of each given asset type.
    /// </summary>
    public struct AssetToLoad
    {
        /// <summary>
        /// Paths to the asset which has been loaded. Stored as a list for cycled textures.
        /// </summary>
        public List<string> Paths;

        /// <summary>
        /// Name of the asset as it should be referenced.
        /// </summary>
        public string Name;

        /// <summary>
        /// Type of asset to load.
        /// </summary>
        public AssetType Type;


        /// <summary>
        /// Constructor, requires all values to be initialized.
        /// </summary>
        /// <param name="path">Path to the asset.</param>
        /// <param name="name">Name of the asset for caching.</param>
        /// <param name="type">Asset Type to load.</param>
        public AssetToLoad(string path, string name, AssetType type)
        {
            // Paths is only created here, so a default struct has a null Paths and AddPath would
            // throw on it.
            Paths = new List<string>();
            Paths.Add(path);
            Name = name;
            Type = type;
        }

        /// <summary>
        /// Used to add more paths for multiple texture files (for cycling).
        /// </summary>
        /// <param name="path">Path to the asset. Not validated.</param>
        public void AddPath(string path)
        {
            // AssetToLoad is a struct, but Paths is a shared list, so paths added through a copy
            // also appear in the original.
            Paths.Add(path);
        }
    }
}
