using System.IO;
using ZALRAZO.Core.Utils.IO;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	public class PathExTests
	{
		[Fact]
		public void ShrinkPathKeepsHeadAndFileName()
		{
			// With a limit of 12, "/home" (5) plus "…" (1) plus "/a.txt" (6) makes exactly 12
			// characters.
			Assert.Equal("/home…/a.txt", PathEx.ShrinkPath("/home/user/docs/a.txt", 12));
			// With 5 the result is cut on both sides and marked with "…".
			Assert.Equal("…a.t…", PathEx.ShrinkPath("/home/user/docs/a.txt", 5));
			// A limit of 2 is too small for anything, so the result is empty.
			Assert.Equal("", PathEx.ShrinkPath("/home/user/docs/a.txt", 2));
			// A path that fits the limit is returned unchanged.
			Assert.Equal("/a/a.txt", PathEx.ShrinkPath("/a/a.txt", 20));
		}

		[Fact]
		public void SeparatorRules()
		{
			// The trailing space is trimmed before the separator is added.
			Assert.Equal("a/b/", PathEx.EnsureTrailingSeparator("a/b "));
			Assert.Equal("c", PathEx.MakeRelative("/r/x", "/r/x/c"));
			// A path outside the base is returned as it was.
			Assert.Equal("/other/c", PathEx.MakeRelative("/r/x", "/other/c"));
			Assert.Equal("\"rel path\"", PathEx.Shellify("rel path"));
		}

		[Fact]
		public void ContainsFileMatchesNameIgnoringCase()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			try
			{
				File.WriteAllText(Path.Combine(dir, "sub", "Tool.EXE"), "");
				Assert.True(PathEx.ContainsFile(out string found, dir, "tool.exe", "*.*"));
				Assert.Equal(Path.Combine(dir, "sub", "Tool.EXE"), found);
				Assert.False(PathEx.ContainsFile(out found, dir, "other.exe", "*.*"));
				// When nothing is found, the out value is an empty string, not null.
				Assert.Equal(string.Empty, found);
				Assert.Equal(".exe", PathEx.GetExtension(Path.Combine(dir, "sub", "Tool.EXE")));
				// A file that does not exist gives an empty extension even though its name has
				// one.
				Assert.Equal("", PathEx.GetExtension(Path.Combine(dir, "missing.txt")));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
