// Stand-in for the Android host (Mono.Android): Java.IO.File over the host's file system.
using System.IO;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname)
		{
			Path = pathname;
		}

		public string Path { get; }

		/// <summary>
		/// GetFullPath also drops ".." segments, which Java's getAbsolutePath keeps.
		/// </summary>
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public override string ToString() => Path;
	}
}
