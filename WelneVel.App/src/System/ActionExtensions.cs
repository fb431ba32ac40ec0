/*
 * Lets an Action be awaited directly: each await wraps the delegate in a new Task, starts it and
 * returns that task's awaiter. Awaiting the same Action twice therefore runs it twice.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace System
{
	public static class ActionExtensions
	{
		public static TaskAwaiter GetAwaiter( this Action action )
		{
			// 在线程池中开始执行，立即返回，不阻塞调用线程
			Task t = new Task( action );
			t.Start( );

			// 当完成时在同步上下文捕获线程
			return t.GetAwaiter( );
		}

		/// <summary>
		/// This overload takes a state argument, so it must be called explicitly rather than
		/// through await.
		/// </summary>
		public static TaskAwaiter GetAwaiter( this Action<object> action, object state )
		{
			// 在线程池中开始执行，立即返回，不阻塞调用线程
			Task t = new Task( action, state );
			t.Start( );

			// 当完成时在同步上下文捕获线程
			return t.GetAwaiter( );
		}
	}
}
