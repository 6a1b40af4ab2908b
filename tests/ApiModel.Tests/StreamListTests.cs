using System.Collections.Concurrent;
using VelraVel;
using Xunit;

namespace ApiModel.Tests
{
    // The player's list of active streams: a stream that ends is taken out, the others keep their order.
    public class StreamListTests
    {
        [Fact]
        public void RemoveTakesOutOneItemAndKeepsTheRestInOrder()
        {
            var streams = new BlockingCollection<int> { 1, 2, 3, 4, 5, 6, 7, 8 };

            Assert.True(streams.Remove(5));
            Assert.Equal(new[] { 1, 2, 3, 4, 6, 7, 8 }, streams.ToArray());

            Assert.False(streams.Remove(9));
            Assert.Equal(new[] { 1, 2, 3, 4, 6, 7, 8 }, streams.ToArray());
        }
    }
}
