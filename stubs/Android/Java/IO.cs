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

		public File(File parent, string child)
		{
			Path = System.IO.Path.Combine(parent.Path, child);
		}

		public File(string parent, string child)
		{
			Path = System.IO.Path.Combine(parent, child);
		}

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public string Name => System.IO.Path.GetFileName(Path);

		public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

		public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;

		public bool Delete()
		{
			if (System.IO.File.Exists(Path))
			{
				System.IO.File.Delete(Path);
				return true;
			}
			if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
			{
				Directory.Delete(Path);
				return true;
			}
			return false;
		}

		public override string ToString() => Path;
	}
}
