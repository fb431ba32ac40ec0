/*
 * Adds StartNew overloads to TaskFactory that take a typed Action<T> or Func<T, TResult> with a
 * state value of type T. Each such overload wraps the delegate in ActionWrapper or FuncWrapper,
 * whose Invoke takes the state as object and casts it back to T. The wrapped delegate is then
 * passed to the framework's object-state StartNew. Overloads that omit the token, creation options
 * or scheduler take them from the factory's own CancellationToken and CreationOptions.
 * HttpClientExtensions uses the Func form to run its deserializers.
 */
using System.Diagnostics;

namespace System.Threading.Tasks
{
    /// <summary>
    /// Task扩展
    /// https://stackoverflow.com/questions/15316328/simple-and-elegant-task-scheduler-for-net-4/20766419#20766419
    /// </summary>
    static class TaskFactoryExtensions
    {
        /// <summary>
        /// DebuggerStepThrough makes the debugger step over these forwarding methods, so stepping
        /// through a call does not stop inside them.
        /// </summary>
        [DebuggerStepThrough]
        public static Task StartNew(this TaskFactory factory, Action action, TaskScheduler scheduler)
        {
            // The caller chooses only the scheduler; the token and creation options come from the
            // factory.
            return factory.StartNew(action, factory.CancellationToken, factory.CreationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state)
        {
            // A new wrapper is created on each call. Its Invoke matches Action<object>, so the
            // call resolves to the framework's StartNew(Action<object>, object) rather than back
            // to an extension here.
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state, TaskScheduler scheduler)
        {
            // The caller's scheduler is combined with the factory's own token and creation
            // options.
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state, factory.CancellationToken, factory.CreationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state, TaskCreationOptions creationOptions)
        {
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state, creationOptions);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state, factory.CancellationToken, creationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state, CancellationToken cancellationToken)
        {
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state, cancellationToken);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state, CancellationToken cancellationToken, TaskScheduler scheduler)
        {
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state, cancellationToken, factory.CreationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task StartNew<T>(this TaskFactory factory, Action<T> action, T state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return factory.StartNew(new ActionWrapper<T>(action).Invoke, state, cancellationToken, creationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<TResult>(this TaskFactory factory, Func<TResult> function, TaskScheduler scheduler)
        {
            // A parameterless Func needs no wrapper. The explicit TResult keeps this call on the
            // framework overload that takes a token, options and a scheduler.
            return factory.StartNew<TResult>(function, factory.CancellationToken, factory.CreationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state)
        {
            // FuncWrapper's Invoke matches Func<object, TResult>, so the framework's object-state
            // overload is used and its Task<TResult> is returned as is.
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state, TaskScheduler scheduler)
        {
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state, factory.CancellationToken, factory.CreationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state, TaskCreationOptions creationOptions)
        {
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state, creationOptions);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state, factory.CancellationToken, creationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state, CancellationToken cancellationToken)
        {
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state, cancellationToken);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state, CancellationToken cancellationToken, TaskScheduler scheduler)
        {
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state, cancellationToken, factory.CreationOptions, scheduler);
        }

        [DebuggerStepThrough]
        public static Task<TResult> StartNew<T, TResult>(this TaskFactory factory, Func<T, TResult> function, T state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return factory.StartNew(new FuncWrapper<T, TResult>(function).Invoke, state, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// Holds the typed action so that the framework, which passes state as object, can call it.
        /// Each instance serves exactly one StartNew call.
        /// </summary>
        private sealed class ActionWrapper<T>
        {
            private readonly Action<T> action;

            internal ActionWrapper(Action<T> action)
            {
                this.action = action;
            }

            /// <summary>
            /// The cast throws InvalidCastException if the state is not a T, and a null state with
            /// a value-type T throws NullReferenceException. Neither can happen through the
            /// extension overloads, whose state parameter is typed T.
            /// </summary>
            internal void Invoke(object obj)
            {
                action((T)obj);
            }
        }

        /// <summary>
        /// The Func counterpart of ActionWrapper; the value the wrapped function returns becomes
        /// the result of the started Task&lt;TResult&gt;.
        /// </summary>
        private sealed class FuncWrapper<T, TResult>
        {
            private readonly Func<T, TResult> function;

            internal FuncWrapper(Func<T, TResult> function)
            {
                this.function = function;
            }

            /// <summary>
            /// Casts the state exactly as ActionWrapper.Invoke does before calling the function.
            /// </summary>
            internal TResult Invoke(object arg)
            {
                return function((T)arg);
            }
        }
    }
}
