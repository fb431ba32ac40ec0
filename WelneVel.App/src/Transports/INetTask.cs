using System;

namespace WelneVel.Transports
{
    /// <summary>
    /// Life of a network task: Waiting until started, Downloading while bytes arrive, then one of
    /// the three end states.
    /// </summary>
    public enum TaskState
    {
        Waiting,
        Downloading,
        Completed,
        Failed,
        Canceled
    }

    /// <summary>
    /// A network task whose progress, state and end are reported through events. Events are raised
    /// on the synchronization context that called Start, when there is one.
    /// </summary>
    public interface INetTask
    {
        TaskState State { get; }

        /// <summary>Percent done, 0 to 100.</summary>
        double Progress { get; }

        object Tag { get; }

        object TaskInfo { get; }

        event Action<INetTask, TaskState> StateChanged;

        event Action<INetTask, double> ProgressChanged;

        /// <summary>Raised once the task ends Completed or Failed.</summary>
        event Action<INetTask> Completed;

        event Action<INetTask> Canceled;

        void Start();

        void Cancel();
    }
}
