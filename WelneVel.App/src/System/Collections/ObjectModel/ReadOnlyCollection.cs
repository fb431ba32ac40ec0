/*
 * Each call returns a new empty read-only collection that wraps a zero-length array.
 */
namespace System.Collections.ObjectModel
{
	public static class ReadOnlyCollection
	{
		public static ReadOnlyCollection<T> Empty<T> ()
		{
			return new ReadOnlyCollection<T> ( new T[0] );
		}
	}
}
