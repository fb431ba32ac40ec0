// Stand-in for the crash and usage telemetry service, which is not available here: events and
// exceptions go to the log only.
using System;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.CommonUtils
{
    public static class AppCenter
    {
        public static void Register(string appId)
        {
            Log.Info($"AppCenter.Register({appId}): telemetry goes to the log");
        }

        public static void TrackEvent(string eventName)
        {
            Log.Info("AppCenter.TrackEvent: " + eventName);
        }

        public static void TrackException(Exception exception, string message = null)
        {
            Log.Error("AppCenter.TrackException: " + message, exception);
        }
    }
}
