// Stand-in for XNA Framework types that the port still names but no longer uses: the old draw
// hooks' parameter types, a sampler-state field type, a vertex struct and a sound field type.
using UnityEngine;

namespace Microsoft.Xna.Framework
{
    public class SamplerState
    {
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public class AlphaTestEffect
    {
    }

    public class GraphicsDevice
    {
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public class SoundEffect
    {
    }
}
