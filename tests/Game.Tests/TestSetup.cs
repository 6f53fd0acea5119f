using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine loop and the backend stand-in's store are shared by the whole process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSetup
{
	// PlayerPrefs and saved matches go to a temporary folder, not the user's.
	[ModuleInitializer]
	internal static void PointDataAtTemporaryFolder()
	{
		string path = Path.Combine(Path.GetTempPath(), "pex-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(path);
		Environment.SetEnvironmentVariable("PEX_DATA_PATH", path);
	}
}
