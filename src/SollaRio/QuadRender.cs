/*
 * Keeps a quad as four white vertices and six indices forming two triangles; RenderFullScreenQuad
 * asks RenderQuad for the corners (-1, -1) and (1, 1).
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using UnityEngine;


namespace SollaRio
{
    sealed class QuadRender
    {
        internal VertexPositionColorTexture[] verts;
        short[] ib;

        public QuadRender()
        {
            // Positions start at the origin; only the colour and the texture coordinates, one per
            // corner, are fixed here.
            verts = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(new Vector3(0,0,0),
                    ColorExt.White, new Vector2(1,1)),
                new VertexPositionColorTexture(new Vector3(0,0,0),
                    ColorExt.White, new Vector2(0,1)),
                new VertexPositionColorTexture(new Vector3(0,0,0),
                    ColorExt.White, new Vector2(0,0)),
                new VertexPositionColorTexture(new Vector3(0,0,0),
                    ColorExt.White, new Vector2(1,0))
            };

            // The two triangles share the edge from vertex 0 to vertex 2.
            ib = new short[]
            {
                0, 1, 2,
                2, 3, 0
            };
        }

        public void RenderFullScreenQuad()
        {
            RenderQuad(Vector2.one * -1, Vector2.one);
        }

        public void RenderQuad(Vector2 v1, Vector2 v2)
        {
        }
    }
}
