/*
 * Tests RecorderService's Start, Pause, Continue and Stop transitions through the shared Instance
 * singleton and the FFmpegTool engine functions. Reset stops the engine, forces RecordState, and
 * can reinitialize the engine, so each phase begins from a known state. Because the singleton is
 * shared, its state carries over between tests and between phases unless reset. WaitForRecording
 * polls IsRecording, which changes some time after Start or Stop returns.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using WelneVel.App.Modules.Record;
using WelneVel.CommonUtils;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// RecorderService over the engine stand-in. RecorderService.Init reads the toolbar and App
    /// (WPF) and cannot run under Mono, so each test puts the engine and the service into the
    /// state Init leaves.
    /// </summary>
    public class RecorderServiceTests
    {
        private static RecorderService Service => RecorderService.Instance;

        private static void Reset(RecordState state, bool engineInitialized)
        {
            // Vike_Exit runs first, so any recording left running by an earlier phase ends before
            // the state is forced.
            FFmpegTool.Vike_Exit();
            Service.RecordState = state;
            if (engineInitialized)
            {
                // Record_init must return 0, so a failing engine stops the test here instead of in
                // a later call.
                Assert.Equal(0, FFmpegTool.Record_init(FFmpegTool.TEMPVIDEOPATH, 0, 0, 25, 1000000, 0, 0, 1280, 720, 1));
            }
        }

        private static async Task WaitForRecording(bool expected)
        {
            var watch = Stopwatch.StartNew();
            // The loop polls every 20 ms for up to 5000 ms, then asserts. A timeout therefore
            // shows up as a mismatch between the expected and actual values.
            while (Service.IsRecording != expected && watch.ElapsedMilliseconds < 5000)
            {
                await Task.Delay(20);
            }
            Assert.Equal(expected, Service.IsRecording);
        }

        [Fact]
        public async Task StartPauseContinueStop()
        {
            Reset(RecordState.Initialized, true);

            Assert.Equal(0, RecorderService.Start());
            Assert.Equal(RecordState.Recording, Service.RecordState);
            // The state and IsUIRecording change as soon as Start returns, but IsRecording lags
            // behind.
            Assert.True(Service.IsUIRecording);
            // The first start counts as recording only after a second, and Stop is refused until then.
            Assert.Equal(-1, RecorderService.Stop());
            await WaitForRecording(true);

            Assert.Equal(0, RecorderService.Pause());
            Assert.Equal(RecordState.Paused, Service.RecordState);
            // While paused, IsRecording stays true and the engine still reports that it is
            // running, so pausing does not stop the engine.
            Assert.True(Service.IsRecording);
            Assert.Equal(1, FFmpegTool.Record_checkIfRun());

            Assert.Equal(0, RecorderService.Continue());
            Assert.Equal(RecordState.Recording, Service.RecordState);

            Assert.Equal(0, RecorderService.Stop());
            Assert.Equal(RecordState.Stopped, Service.RecordState);
            // After Stop, IsRecording drops to false and the engine reports that it is not
            // running.
            await WaitForRecording(false);
            Assert.Equal(0, FFmpegTool.Record_checkIfRun());
        }

        [Fact]
        public void CallsOutOfOrderAreRefusedAndRepeatsAreNoOps()
        {
            // From Stopped with no engine, Start, Pause and Continue are refused with −1. Stop is
            // a repeat and returns 0.
            Reset(RecordState.Stopped, false);
            Assert.Equal(-1, RecorderService.Start());
            Assert.Equal(-1, RecorderService.Pause());
            Assert.Equal(-1, RecorderService.Continue());
            Assert.Equal(0, RecorderService.Stop());
            Assert.Equal(RecordState.Stopped, Service.RecordState);

            // From Initialized, Pause and Stop are refused and the state is left unchanged.
            Reset(RecordState.Initialized, true);
            Assert.Equal(-1, RecorderService.Pause());
            Assert.Equal(-1, RecorderService.Stop());
            Assert.Equal(RecordState.Initialized, Service.RecordState);

            // Repeating the call for the current state returns 0. That means Pause while Paused,
            // and both Start and Continue while Recording.
            Reset(RecordState.Paused, false);
            Assert.Equal(0, RecorderService.Pause());
            Reset(RecordState.Recording, false);
            Assert.Equal(0, RecorderService.Start());
            Assert.Equal(0, RecorderService.Continue());
            Assert.Equal(RecordState.Recording, Service.RecordState);
            // The test leaves the singleton Stopped, so it is not left Recording for other tests.
            Reset(RecordState.Stopped, false);
        }
    }
}
