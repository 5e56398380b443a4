// The game's level description types, read from Content/Levels/<name>.xml with XmlSerializer.
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BlocksExternalLibrary.Level
{
    /// <summary>
    /// XmlSerializer fills each public field that lacks XmlIgnore from the level XML. Blocks,
    /// MovableBlocks and AABB start as empty objects, so a file that leaves out their elements
    /// still gives non-null values.
    /// </summary>
    public class LevelDefinition
    {
        public float UID;
        public string Title;
        public float GoldTime;
        public float SilverTime;
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public List<BlockDefinition> Blocks = new List<BlockDefinition>();
        public List<MovableBlockDefinition> MovableBlocks = new List<MovableBlockDefinition>();
        public AABB AABB = new AABB();

        /// <summary>
        /// XmlSerializer skips the XmlIgnore fields when reading and when writing, so none of them
        /// comes from the file. After a load they hold their defaults until the game sets them.
        /// </summary>
        [XmlIgnore] public int Index;
        [XmlIgnore] public string TitleWithNumber;
        [XmlIgnore] public Texture2D Screenshot;
        [XmlIgnore] public bool ReplayExists;
        [XmlIgnore] public List<Texture2D> Tutorials = new List<Texture2D>();
    }

    public class BlockDefinition
    {
        public Vector3 Position;
        public int Type;
        public int Rotation;
        public int TextureID;
    }

    public class MovableBlockDefinition
    {
        public Vector3 Position;
        public Vector3 EndPosition;
        public float Time;
        public float Delay;
        public int TextureID;
    }

    public class AABB
    {
        public BoundingBox BoundingBox;
    }
}
