/*
 * Gives each test its own temporary folder, builds paths inside it through the indexer, and
 * deletes it with everything in it on Dispose. The module initializer registers the code page
 * encodings before any test runs.
 */
using System.Runtime.CompilerServices;
using System.Text;

namespace TelsaVio.Tests;

/// <summary>A temporary folder of the test's own, removed afterwards.</summary>
public sealed class TempConfig : IDisposable
{
    [ModuleInitializer]
    internal static void RegisterCodePages() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public string Dir { get; } = Directory.CreateTempSubdirectory("telsavio").FullName;

    public string this[string name] => Path.Combine(Dir, name);

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
