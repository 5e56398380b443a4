/*
 * Collects wireframe debug geometry over a frame into one shared vertex list. It draws the whole
 * list as a single line strip through a vertex-coloured BasicEffect using the current camera's
 * view and projection, then empties it. Separate shapes are joined into that strip by transparent
 * black bridge vertices, and alpha blending hides the joining segments. Initialize must run before
 * any shape is added, because it creates the effect, declaration and list; it also turns drawing
 * off, so Enabled has to be set afterwards. Shapes added while disabled are still collected, then
 * discarded by the next Draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Blocks.Utils
{
    public class PhysicsDebug
    {
        private static readonly PhysicsDebug instance = new PhysicsDebug();

        private BasicEffect _effect;
        private VertexDeclaration _vd;
        private List<VertexPositionColor> _vertices;
        private bool _enabled;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public static PhysicsDebug Instance
        {
            get { return PhysicsDebug.instance; }
        }
        private PhysicsDebug()
        {

        }

        public void Initialize()
        {
            _enabled = false;
            // Colour comes from each vertex, and with World at identity the vertices are drawn in
            // the coordinates they were given.
            _effect = new BasicEffect(Blocks.Device, null);
            _effect.AmbientLightColor = Vector3.One;
            _effect.VertexColorEnabled = true;
            _effect.World = Matrix.Identity;

            _vd = new VertexDeclaration(Blocks.Device, VertexPositionColor.VertexElements);

            _vertices = new List<VertexPositionColor>();
        }

        public void Draw()
        {
            // Nothing is drawn when the list is empty or disabled, and oversized batches are
            // skipped; the list is cleared either way.
            if (_vertices.Count == 0 || _vertices.Count >= 32767 || !_enabled)
            {
                _vertices.Clear();
                return;
            }

            Blocks.Device.VertexDeclaration = _vd;
            // Blending by source alpha makes the transparent black bridge vertices, and the
            // segments between them, invisible.
            Blocks.Device.RenderState.AlphaBlendEnable = true;
            Blocks.Device.RenderState.SourceBlend = Blend.SourceAlpha;
            Blocks.Device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            _effect.View = Cameras.CameraManager.Instance.CurrentCamera.View;
            _effect.Projection = Cameras.CameraManager.Instance.CurrentCamera.Projection;

            _effect.Begin();

            _effect.CurrentTechnique.Passes[0].Begin();
            
            // A line strip of N vertices draws N - 1 connected segments, so 30 collected vertices
            // give 29 lines.
            Blocks.Device.DrawUserPrimitives<VertexPositionColor>(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineStrip,
                _vertices.ToArray(), 0, _vertices.Count - 1);

            _effect.CurrentTechnique.Passes[0].End();

            _effect.End();

            _vertices.Clear();
        }

        public void DrawDebugShape(VertexPositionColor[] verts)
        {
            // When shapes are already queued, two transparent vertices are added: one at the last
            // queued position and one at this shape's first position. The jump between shapes then
            // runs between two fully transparent vertices, and the segments on either side of it
            // have zero length. A non-empty list requires verts to hold at least one element.
            if (_vertices.Count > 0)
            {
                Vector3 lastPos = _vertices[_vertices.Count - 1].Position;
                _vertices.Add(new VertexPositionColor(lastPos, Color.TransparentBlack));
                _vertices.Add(new VertexPositionColor(verts[0].Position, Color.TransparentBlack));
            }
            foreach (VertexPositionColor v in verts)
            {
                _vertices.Add(v);
            }
        }

        /// <summary>
        /// Expects at least eight corners: corners 0 to 3 and 4 to 7 form two loops, and each
        /// corner i joins corner i + 4. Every box edge is written as a vertex pair, and repeating
        /// each end point makes the strip's link between pairs zero-length. The 30 vertices thus
        /// trace all 12 edges, with edge 4-7 drawn twice.
        /// </summary>
        public void DrawDebugShape(Vector3[] corners, Color color)
        {
            VertexPositionColor[] border = new VertexPositionColor[30];
            border[0] = new VertexPositionColor(corners[0], color);
            border[1] = new VertexPositionColor(corners[1], color);
            border[2] = new VertexPositionColor(corners[1], color);
            border[3] = new VertexPositionColor(corners[2], color);
            border[4] = new VertexPositionColor(corners[2], color);
            border[5] = new VertexPositionColor(corners[3], color);
            border[6] = new VertexPositionColor(corners[3], color);
            border[7] = new VertexPositionColor(corners[0], color);
            border[8] = new VertexPositionColor(corners[0], color);
            border[9] = new VertexPositionColor(corners[4], color);
            border[10] = new VertexPositionColor(corners[4], color);
            border[11] = new VertexPositionColor(corners[5], color);
            border[12] = new VertexPositionColor(corners[5], color);
            border[13] = new VertexPositionColor(corners[6], color);
            border[14] = new VertexPositionColor(corners[6], color);
            border[15] = new VertexPositionColor(corners[7], color);
            border[16] = new VertexPositionColor(corners[7], color);
            border[17] = new VertexPositionColor(corners[4], color);
            border[18] = new VertexPositionColor(corners[4], color);
            border[19] = new VertexPositionColor(corners[7], color);
            border[20] = new VertexPositionColor(corners[7], color);
            border[21] = new VertexPositionColor(corners[3], color);
            border[22] = new VertexPositionColor(corners[3], color);
            border[23] = new VertexPositionColor(corners[2], color);
            border[24] = new VertexPositionColor(corners[2], color);
            border[25] = new VertexPositionColor(corners[6], color);
            border[26] = new VertexPositionColor(corners[6], color);
            border[27] = new VertexPositionColor(corners[5], color);
            border[28] = new VertexPositionColor(corners[5], color);
            border[29] = new VertexPositionColor(corners[1], color);
            DrawDebugShape(border);
        }

        /// <summary>
        /// Same bridging as the colour-vertex overload, but only each input vertex's position is
        /// kept, and every vertex takes the given colour.
        /// </summary>
        public void DrawDebugShape(VertexPositionNormalTexture[] verts, Color color)
        {
            if (_vertices.Count > 0)
            {
                Vector3 lastPos = _vertices[_vertices.Count - 1].Position;
                _vertices.Add(new VertexPositionColor(lastPos, Color.TransparentBlack));
                _vertices.Add(new VertexPositionColor(verts[0].Position, Color.TransparentBlack));
            }
            foreach (VertexPositionNormalTexture v in verts)
            {
                _vertices.Add(new VertexPositionColor(v.Position, color));
            }
        }

    }
}
