/*
 * Maps a cell index in a rows-by-columns texture atlas to the UV offset and scale of that cell,
 * counting cells row by row from the top-left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Blocks.Assets
{
    public struct TextureAtlasInfo
    {
        public int Rows;
        public int Columns;
        public int TextureCount;

        public TextureAtlasInfo(int rows, int cols, int count)
        {
            Rows = rows;
            Columns = cols;
            TextureCount = count;
            
        }

        public Vector2 GetUVOffset(int index)
        {
            Vector2 ret = Vector2.Zero;
            // With 4 columns and 2 rows, index 5 gives X 0.25 and Y 0.5.
            ret.X = (float)(index % Columns) / Columns;
            ret.Y = (float)(index / Columns) / Rows;

            return ret;
        }

        public Vector2 GetUVScale()
        {
            Vector2 ret = Vector2.One;
            ret.X = ret.X / Columns;
            ret.Y = ret.Y / Rows;

            return ret;
        }
    }
}
