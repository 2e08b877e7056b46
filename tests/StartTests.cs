using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace etaxHelpUtility.Tests;

/// <summary>
/// Starts the built etaxHelpUtility.exe under Mono, as the README does, in a working folder of
/// the test's own; the shipped config points at folders relative to it.
/// </summary>
public class StartTests
{
	// The test runs from tests/bin/<configuration>/net48; the program is built into bin/<configuration>/net48.
	public static readonly string ExePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
		"../../../../bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48", "etaxHelpUtility.exe"));

	public static Process Start(string workDir, string args)
	{
		ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + ExePath + "\" " + args);
		info.WorkingDirectory = workDir;
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		return Process.Start(info);
	}

	public static string RunBuild(string workDir)
	{
		Process build = Start(workDir, "build");
		string output = build.StandardOutput.ReadToEnd() + build.StandardError.ReadToEnd();
		build.WaitForExit();
		Assert.True(build.ExitCode == 0, output);
		return output;
	}

	[Fact]
	public void BuildModeWithoutHelpFolderSaysSo()
	{
		Assert.Equal("Invalid clientSourcePath!", RunBuild(TestFiles.NewFolder()).Trim());
	}

	[Fact]
	public void WindowModeStartsAndStaysOpen()
	{
		Process window = Start(TestFiles.NewFolder(), "");
		bool exited = window.WaitForExit(5000);
		if (!exited)
		{
			window.Kill();
		}
		Assert.False(exited, exited ? window.StandardError.ReadToEnd() : "");
	}
}
