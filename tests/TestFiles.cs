using System;
using System.IO;

namespace etaxHelpUtility.Tests;

/// <summary>
/// Lays out the content files a test needs in a new temporary folder.
/// </summary>
internal static class TestFiles
{
	public static string NewFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "etaxHelpUtility.Tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static void Write(string path, string text)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, text);
	}
}
