using System.Collections.Generic;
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
        open.Add(new KeyValuePair<float, string>(0.5f, "replaced"));

        // A node found again on a cheaper path is taken out under its old key.
        Assert.True(open.Remove(new KeyValuePair<float, string>(0.5f, "replaced")));
        Assert.False(open.Remove(new KeyValuePair<float, string>(0.5f, "replaced")));

        Assert.Equal(4, open.Count);
        Assert.Equal("near", open.DequeueValue());
        Assert.Equal("first middle", open.DequeueValue());
        Assert.Equal("second middle", open.DequeueValue());
        Assert.Equal("far", open.DequeueValue());
        Assert.Equal(0, open.Count);
    }
}
