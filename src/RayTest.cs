/*
 * Tests ray picking between the object's first two child transforms, in the editor too. When a
 * BlockTest holds a block, the ray is picked against that block in block-local space. When that
 * misses and Game1 has a Terrain, the ray is picked against the terrain in world space.
 * OnDrawGizmos draws the result or the unhit ray, and the endpoints.
 */
using Discovery;
using SollaRio;

using UnityEngine;

[ExecuteInEditMode]
public class RayTest : MonoBehaviour
{
    Transform start;
    Transform end;

    public bool ignoreNonWalkable = true;
    public bool returnSubBlockPosition = true;
    public bool drawStartEnd = true;

    Microsoft.Xna.Framework.Ray testray;
    Microsoft.Xna.Framework.Ray testrayresult;
    bool hit;

    public BlockTest blockTest;

    // Use this for initialization
    void Start()
    {
        if (start == null)
        {
            start = transform.GetChild(0);
        }

        if (end == null)
        {
            end = transform.GetChild(1);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (start == null)
        {
            start = transform.GetChild(0);
        }

        if (end == null)
        {
            end = transform.GetChild(1);
        }

        if(blockTest && blockTest.testBlock != null)
        {
            // The start is made relative to the block's position. The direction is the
            // unnormalised vector from start to end.
            testray = new Microsoft.Xna.Framework.Ray(start.position - blockTest.transform.position, 
                (end.position - start.position));
            hit = blockTest.testBlock.Pick(testray, out testrayresult, 100, 0, ignoreNonWalkable);
            
            // Ray and result are shifted back into world space for the gizmos.
            testray.Position += blockTest.transform.position;
            testrayresult.Position += blockTest.transform.position;
        }
        // A block hit wins over the terrain. Without a game or terrain, the block result, or the
        // previous state, is kept.
        if (Game1.Instance == null || Game1.Instance.Terrain == null || blockTest && blockTest.testBlock != null && hit)
            return;

		testray = new Microsoft.Xna.Framework.Ray(start.position, 
			(end.position - start.position));
        hit = Game1.Instance.Terrain.Pick(testray, out testrayresult, ignoreNonWalkable, returnSubBlockPosition);
	}

    void OnDrawGizmos()
    {
        if (hit) 
        {
            Gizmos.color = Color.red;
            // On a hit, the result's direction is drawn in red with a yellow sphere at its tip.
            // Otherwise the whole test ray is drawn in green.
            Gizmos.DrawLine(testrayresult.Position, testrayresult.Position + testrayresult.Direction);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(testrayresult.Position + testrayresult.Direction, 0.05f);
        }
        else
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(testray.Position, testray.Position + testray.Direction);
        }

        if (drawStartEnd)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(start.position, 0.1f);
            Gizmos.DrawSphere(end.position, 0.1f);
        }
    }

}
