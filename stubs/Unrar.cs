// Stand-in for the unrar.dll wrapper class Unrar, whose native library Mono can't load: it reads the
// .rar with the SharpCompress package, one entry a header.
using System;
using SharpCompress.Common;
using SharpCompress.Readers;

public class Unrar : IDisposable {
	public enum OpenMode {
		Extract,
	}

	IReader _reader;

	public string DestinationPath { get; set; }

	public void Open(string path, OpenMode mode) {
		_reader = ReaderFactory.Open(path, new ReaderOptions());
	}

	public bool ReadHeader() {
		return _reader.MoveToNextEntry();
	}

	public void Extract() {
		if (!_reader.Entry.IsDirectory)
			_reader.WriteEntryToDirectory(DestinationPath, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
	}

	public void Dispose() {
		if (_reader != null)
			_reader.Dispose();
	}
}
