/*
 * Lazily yields a reader's lines until ReadLine returns null, without rewinding, so a second
 * enumeration continues from the current position.
 */
using System.Collections.Generic;
using System.IO;

namespace MelveRen
{
	public static class LinqToTextReader
	{
		public static IEnumerable<string> AsEnumerable(this TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				yield return line;
			}
		}
	}
}
