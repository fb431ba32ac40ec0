/*
 * Exercises GlobalEvent's named subscriptions through its static On, Un and FireEvent calls,
 * recording each call into a list whose contents and order the tests assert. Each test uses its
 * own event name, because GlobalEvent is reached statically and so is shared by all tests, while
 * xUnit gives each test a fresh _calls.
 */
using System.Collections.Generic;
using WelneVel.CommonUtils;
using Xunit;

namespace CommonUtils.Tests
{
    public class GlobalEventTests
    {
        private readonly List<string> _calls = new List<string>();

        private void OnNoArgs() => _calls.Add("none");

        private void OnTwo(string text, int number) => _calls.Add(text + number);

        [Fact]
        public void FireEvent_CallsSubscribersUntilUn()
        {
            var suffix = "!";
            GlobalEvent.On("test-un", OnNoArgs);
            GlobalEvent.On("test-un", () => _calls.Add("closure" + suffix));
            GlobalEvent.FireEvent("test-un");
            // The expected list has one entry per handler. So after Un with this object, the
            // second FireEvent must call neither the method handler nor the closure.
            GlobalEvent.Un("test-un", this);
            GlobalEvent.FireEvent("test-un");

            Assert.Equal(new[] { "none", "closure!" }, _calls);
        }

        [Fact]
        public void FireEvent_PassesArgumentsOnlyToHandlersOfThatArity()
        {
            GlobalEvent.On<string, int>("test-args", OnTwo);
            GlobalEvent.On("test-args", OnNoArgs);
            GlobalEvent.On<string, int>("test-args", OnTwo);

            // Only the two-argument handler runs, and only once, although it was registered twice.
            // The result is the single entry "页3".
            GlobalEvent.FireEvent("test-args", "页", 3);

            Assert.Equal(new[] { "页3" }, _calls);
        }

        [Fact]
        public void FireEvent_KeepsClosureHandlersAlive()
        {
            var calls = new List<bool>();
            Subscribe(calls);
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            GlobalEvent.FireEvent(nameof(GlobalEvent.设置播放器状态) + "-test", true);

            Assert.Equal(new[] { true }, calls);
        }

        private static void Subscribe(List<bool> calls)
        {
            GlobalEvent.On<bool>(nameof(GlobalEvent.设置播放器状态) + "-test", isPlay => calls.Add(isPlay));
        }
    }
}
