using System.Collections.Generic;
using System.Linq;

namespace FireFormCode
{
	/// <summary>
	/// Cuts lists of form items into smaller lists.
	/// </summary>
	public static class SplitItemsByFormtype
	{
		/// <summary>
		/// The list cut, in order, into lists of at most chunkSize items.
		/// </summary>
		public static List<List<T>> ChunkBy<T>(List<T> source, int chunkSize)
		{
			return source.Chunk(chunkSize).Select(chunk => chunk.ToList()).ToList();
		}
	}
}
