using System.IO;
using System.Runtime.CompilerServices;

namespace XbrlConverter.Tests
{
    /// <summary>Finds the files under tests/data, wherever the tests are built.</summary>
    public static class TestData
    {
        public static string Root { get; } = Locate();

        public static string Path(params string[] parts) => System.IO.Path.Combine(Root, System.IO.Path.Combine(parts));

        private static string Locate([CallerFilePath] string source = "") =>
            System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(source), "..", "data"));
    }
}
