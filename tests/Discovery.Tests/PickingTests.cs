/*
 * Places two stone blocks in one chunk and casts rays at it with Chunk.Pick, checking which face
 * is hit and that a ray too short hits nothing. The hit point is read as the returned ray's
 * Position plus Direction.
 */
using Discovery;
using UnityEngine;
using Xunit;
using Ray = Microsoft.Xna.Framework.Ray;

public class PickingTests
{
    [Fact]
    public void RayPicksTheNearestBlockOfAChunkAndMissesBeyondItsLength()
    {
        GameHost host = new GameHost();
        host.Run("frames 30");
        Terrain terrain = Game1.Instance.Terrain;
        const int stone = 4;

        // Two blocks high above the intro world's ground, both in the chunk at the origin.
        terrain.SetTerrainType(new Vector3(5, 50, 5), stone, Vector3.zero, new Ray(), true);
        terrain.SetTerrainType(new Vector3(9, 50, 5), stone, Vector3.zero, new Ray(), true);
        Chunk chunk = terrain.GetChunkByPosition(new Vector3(8, 50, 8));

        Ray rs;
        // From x 0.5, the block at x 5 comes before the one at 9, so the hit is its face at x 5.0.
        Assert.True(chunk.Pick(new Ray(new Vector3(0.5f, 50.5f, 5.5f), Vector3.right * 12), out rs, false, false));
        Assert.Equal(new Vector3(5.0f, 50.5f, 5.5f), rs.Position + rs.Direction);

        Assert.True(chunk.Pick(new Ray(new Vector3(9.5f, 60.0f, 5.5f), Vector3.down * 12), out rs, false, false));
        // The block at y 50 has its top face at 51.
        Assert.Equal(new Vector3(9.5f, 51.0f, 5.5f), rs.Position + rs.Direction);

        // With length 4 the ray stops at x 4.5, short of the face at 5.
        Assert.False(chunk.Pick(new Ray(new Vector3(0.5f, 50.5f, 5.5f), Vector3.right * 4), out rs, false, false));
    }
}
