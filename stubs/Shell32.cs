// Stand-in for the Windows Shell's COM library (Shell32), which Mono lacks: a .zip opened as a folder
// and its items copied out, done with System.IO.Compression.
using System.IO.Compression;

namespace Shell32 {
	public class ShellClass {
		public Folder NameSpace(object dir) {
			return new Folder((string) dir);
		}
	}

	public class Folder {
		readonly string _path;

		public Folder(string path) {
			_path = path;
		}

		public FolderItems Items() {
			return new FolderItems(_path);
		}

		public void CopyHere(object items, object options) {
			ZipFile.ExtractToDirectory(((FolderItems) items).Path, _path);
		}
	}

	public class FolderItems {
		public readonly string Path;

		public FolderItems(string path) {
			Path = path;
		}
	}
}
