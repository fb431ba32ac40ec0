using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace System
{
    /// <summary>Object的扩展</summary>
    [EditorBrowsable ( EditorBrowsableState.Advanced )]
    public static class ObjectExtensions
    {
        /// <summary>将对象深度复制。完全一致的对象副本。</summary>
		/// <typeparam name="T">对象类型</typeparam>
		/// <param name="graph">对象</param>
		/// <returns>目标对象的深层副本</returns>
        public static T DeepClone<T> ( this T graph )
        {
            // The copy is a binary round trip, so T and every object it reaches must be
            // serializable, or Serialize throws.
            using ( MemoryStream memStream = new MemoryStream () ) {
                BinaryFormatter binaryFormatter = new BinaryFormatter ();
                binaryFormatter.Serialize ( memStream, graph );
                // The stream must be rewound, because Deserialize would otherwise start reading at
                // the end.
                memStream.Seek ( 0, SeekOrigin.Begin );
                return ( T ) binaryFormatter.Deserialize ( memStream );
            }
        }

		#region Kotlin Standard Expansion

		/// <summary>
		/// Calls the specified block with `this` value as its argument and returns its
		/// result.
		/// </summary>
		public static R Let<T, R> ( this T it, Func<T,R> block ) => block ( it );

		/// <summary>
		/// Accepts the specified block with `this` value as its argument and returns `this`
		/// value.
		/// </summary>
		public static T Also<T> ( this T it, Action<T> block )
		{
			// The block runs before the return, so later calls in a chain see its changes.
			block ( it );
			return it;
		}

		/// <summary>
		/// Returns `this` value if it satisfies the given predicate or null, if it doesn't.
		/// </summary>
		public static T TakeIf<T> ( this T it, Predicate<T> predicate )
			where T : class
		{
			// For a null receiver the predicate is called with null and must handle it.
			if ( predicate ( it ) )
			{
				return it;
			}
			return null;
		}

		/// <summary>
		/// Returns null if `this` value satisfies the given predicate or this value, if it
		/// doesn't.
		/// </summary>
		public static T TakeUnless<T> ( this T it, Predicate<T> predicate )
			where T : class
		{
			// This is the inverse of TakeIf: the value is kept only when the predicate returns
			// false.
			if ( !predicate ( it ) )
			{
				return it;
			}
			return null;
		}

		#endregion
	}
}
