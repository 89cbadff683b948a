// Stand-in for Android's Java binding (Mono.Android): java.io.File over System.IO paths.
using System.IO;

namespace Java.IO
{
    /// <summary>
    /// A file or folder path.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }

        /// <summary>The child below the parent, as Java joins them (a leading "/" of the child included).</summary>
        public File(string parent, string child) { Path = parent == null ? child : System.IO.Path.Combine(parent, child.TrimStart('/')); }

        public File(File parent, string child) : this(parent?.Path, child) { }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public File ParentFile => new File(System.IO.Path.GetDirectoryName(AbsolutePath));

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public bool IsDirectory => Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Directory.Exists(Path))
            {
                return false;
            }
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            return false;
        }

        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;

        public override string ToString() => Path;
    }
}
