/*
 * Tests two containers on their own, with no game running: a priority queue of float keys and
 * string values, and BinaryArray, a table that is built once and then searched for a key's floor.
 */
using System.Collections.Generic;
using SollaRio.Container;
using PriorityQueue = Discovery.AI.PriorityQueue<float, string>;
using Xunit;

public class SearchTests
{
    [Fact]
    public void PriorityQueueHandsOutLowestKeyFirstAndEqualKeysInArrivalOrder()
    {
        PriorityQueue open = new PriorityQueue();
        open.Add(new KeyValuePair<float, string>(3.0f, "far"));
        open.Add(new KeyValuePair<float, string>(1.0f, "near"));
        open.Add(new KeyValuePair<float, string>(2.0f, "first middle"));
        open.Add(new KeyValuePair<float, string>(2.0f, "second middle"));
        // This pair has the lowest key, so it would come out first if the removal below failed.
        open.Add(new KeyValuePair<float, string>(0.5f, "replaced"));

        // A node found again on a cheaper path is taken out under its old key.
        Assert.True(open.Remove(new KeyValuePair<float, string>(0.5f, "replaced")));
        // After one removal the pair is gone, so the second removal finds nothing.
        Assert.False(open.Remove(new KeyValuePair<float, string>(0.5f, "replaced")));

        // Five entries were added and one removed, which leaves four.
        Assert.Equal(4, open.Count);
        Assert.Equal("near", open.DequeueValue());
        Assert.Equal("first middle", open.DequeueValue());
        // Both middle entries have key 2.0, so arrival order decides which comes out first.
        Assert.Equal("second middle", open.DequeueValue());
        Assert.Equal("far", open.DequeueValue());
        Assert.Equal(0, open.Count);
    }

    [Fact]
    public void BinaryArraySearchGivesTheValueOfTheFloorKeyUpToTheLargest()
    {
        BinaryArray<float, string> table = new BinaryArray<float, string>();
        table.Add(30, "thirty");
        table.Add(10, "ten");
        table.Add(20, "twenty");
        // The keys were added out of order, and Build runs before any Search.
        table.Build();

        Assert.Equal("ten", table.Search(10));
        // 25 falls between 20 and 30, so the floor key 20 gives its value.
        Assert.Equal("twenty", table.Search(25));
        Assert.Equal("thirty", table.Search(30));
    }
}
