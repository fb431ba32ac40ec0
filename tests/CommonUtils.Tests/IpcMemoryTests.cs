/*
 * Tests IpcMemory's command messages. Bytes given to FireEvent must reach the handler registered
 * with On under the same name, also when only IpcMemory holds a lambda handler, and too large a
 * message must throw. Each wait races the handler's TaskCompletionSource against a 10-second
 * delay, so a lost message fails the test instead of hanging it.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using IntelligentDesktop.Ipc;
using Xunit;

namespace CommonUtils.Tests
{
    public class IpcMemoryTests
    {
        [Fact]
        public async Task FireEvent_ReachesHandlerRegisteredWithOn()
        {
            var received = new TaskCompletionSource<byte[]>();
            Action<byte[]> handler = bytes => received.TrySetResult(bytes);
            IpcMemory.On("test-roundtrip", handler);

            Assert.True(IpcMemory.FireEvent("test-roundtrip", Encoding.UTF8.GetBytes("登录")));

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal("登录", Encoding.UTF8.GetString(await received.Task));
            // Keeps the handler reachable to the end, so this test does not depend on how
            // IpcMemory holds it.
            GC.KeepAlive(handler);
        }

        [Fact]
        public async Task FireEvent_ReachesAClosureHandlerAfterAGarbageCollection()
        {
            var received = new TaskCompletionSource<byte[]>();
            Subscribe("test-closure", received);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            Assert.True(IpcMemory.FireEvent("test-closure", Encoding.UTF8.GetBytes("退出")));

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(TimeSpan.FromSeconds(10))));
        }

        private static void Subscribe(string command, TaskCompletionSource<byte[]> received)
        {
            IpcMemory.On(command, bytes => received.TrySetResult(bytes));
        }

        [Fact]
        public void FireEvent_RefusesMessageOverOneMegabyte()
        {
            // The payload alone is 8 bytes under 1 MiB and is still refused.
            Assert.Throws<Exception>(() => IpcMemory.FireEvent("test-big", new byte[1024 * 1024 - 8]));
        }
    }
}
