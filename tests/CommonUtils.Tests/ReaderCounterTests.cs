/*
 * Checks that a ReaderCounter with a unique name returns 0 from Decrement after an Increment and
 * ResetIfNeed(null), and 1 from the next Increment.
 */
using System;
using IntelligentDesktop.Ipc.MemoryFileImpl;
using Xunit;

namespace CommonUtils.Tests
{
    public class ReaderCounterTests
    {
        [Fact]
        public void A_reader_finishing_after_a_forced_reset_leaves_the_count_at_zero()
        {
            var counter = new ReaderCounter("test-" + Guid.NewGuid().ToString("N"));
            counter.Increment();
            counter.ResetIfNeed(null);

            Assert.Equal(0, counter.Decrement());
            Assert.Equal(1, counter.Increment());
        }
    }
}
