using System.Runtime.CompilerServices;
using DraleFen.JDescarga.Infrastructure.Contexts;
using Microsoft.EntityFrameworkCore;

namespace DraleFen.JLectorCfdi.Tests;

// The contexts keep their databases under MyDocuments: the tests give the process a temporary home,
// so no test ever touches the real user's documents.
internal static class TestEnvironment
{
	public static readonly string Home = Path.Combine(Path.GetTempPath(), "jcfdi-tests-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// Runs when the module loads, before any test code opens a context.
	/// </summary>
	[ModuleInitializer]
	internal static void UseTemporaryDocuments()
	{
		Directory.CreateDirectory(Path.Combine(Home, "Documents"));
		// On Unix, .NET takes MyDocuments from HOME; the XDG variable is cleared so a value from
		// the shell can't point elsewhere.
		Environment.SetEnvironmentVariable("HOME", Home);
		Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
	}

	/// <summary>
	/// Searches the whole temporary home; null when the file doesn't exist.
	/// </summary>
	public static string? FindDatabase(string filename)
		=> Directory.GetFiles(Home, filename, SearchOption.AllDirectories).FirstOrDefault();
}

// The contexts share one static database path: their tests run one at a time, after the
// program's startup migration (App.LoadInitialDatabaseConfiguration).
[CollectionDefinition("Databases")]
public class DatabaseCollection : ICollectionFixture<DatabaseCollection>
{
	public DatabaseCollection()
	{
		using JLectorCfdiContext context = new();
		// Migrated once, before the first test of the collection runs.
		context.Database.Migrate();
	}
}

internal static class TestData
{
	public static readonly string CfdiFolder = Path.Combine(AppContext.BaseDirectory, "Data", "Cfdi");

	public static string CfdiFile(string name) => Path.Combine(CfdiFolder, name);

	public static string NewFolder()
	{
		// A fresh folder under the temporary home for each call, so tests never share files.
		string folder = Path.Combine(TestEnvironment.Home, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>A new folder with copies of the given test CFDI.</summary>
	public static string FolderWith(params string[] names)
	{
		string folder = NewFolder();
		foreach (string name in names)
			File.Copy(CfdiFile(name), Path.Combine(folder, name));
		return folder;
	}
}

/// <summary>Records the reported values as they come (Progress&lt;T&gt; posts them later).</summary>
internal sealed class ProgressRecorder : IProgress<double>
{
	public List<double> Values { get; } = [];

	public void Report(double value)
	{
		// Parallel checks report from several threads at once.
		lock (Values)
			Values.Add(value);
	}
}
