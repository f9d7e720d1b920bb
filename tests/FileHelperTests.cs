/*
 * Tests the static FileHelper and the disposable TempFileHelper with xUnit against the real file
 * system. Each FileHelperTests instance makes its own folder under the temp path in its
 * constructor and removes it in Dispose, so tests never share files. The checks cover unique names
 * with a " (n)" counter, replacing bad characters, relative paths, deleting files by pattern,
 * reading attributes and where the data folder lies. The TempFileHelper tests check that each
 * helper owns a separate folder, counts its files and clears everything on disposal.
 */
using System;
using System.IO;
using GalsaTor;
using Xunit;

namespace GalsaTor.Tests
{
	public class FileHelperTests : IDisposable
	{
		/// <summary>
		/// The Guid makes the folder name unique, and xUnit builds a new instance for each test, so
		/// every test gets a fresh, empty folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "galsator tests " + Guid.NewGuid());

		public FileHelperTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			// Attributes are reset first because a read-only file, such as the one
			// HasAttributesSeesAReadOnlyFile leaves behind, can make the recursive delete fail.
			foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
				File.SetAttributes(file, FileAttributes.Normal);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void UniqueFilePathsCountUpAndLeaveAnEmptyFile()
		{
			string first = FileHelper.CreateUniqueFilePath(Path.Combine(folder, "Doc.txt"));
			// The first call left an empty Doc.txt on disk, so this two-argument call finds the
			// name taken and counts up to "Doc (1).txt".
			string second = FileHelper.CreateUniqueFilePath(folder, "Doc.txt");
			Assert.Equal(Path.Combine(folder, "Doc.txt"), first);
			Assert.Equal(Path.Combine(folder, "Doc (1).txt"), second);
			Assert.Equal(0, new FileInfo(first).Length);
			Assert.Equal(0, new FileInfo(second).Length);
		}

		[Fact]
		public void UniqueFilePathsRefuseNullOrBlankArguments()
		{
			Assert.Throws<ArgumentNullException>(() => FileHelper.CreateUniqueFilePath(null));
			// A blank string gets a different exception type than null, so both cases are checked
			// for every argument.
			Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.CreateUniqueFilePath(" "));
			Assert.Throws<ArgumentNullException>(() => FileHelper.CreateUniqueFilePath(null, "Doc.txt"));
			Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.CreateUniqueFilePath(" ", "Doc.txt"));
			Assert.Throws<ArgumentNullException>(() => FileHelper.CreateUniqueFilePath(folder, null));
			Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.CreateUniqueFilePath(folder, " "));
		}

		[Fact]
		public void UniqueFoldersCountUpAndAreCreated()
		{
			string first = FileHelper.CreateUniqueFolderPath(Path.Combine(folder, "Data"));
			string second = FileHelper.CreateUniqueFolderPath(Path.Combine(folder, "Data"));
			Assert.Equal(Path.Combine(folder, "Data"), first);
			Assert.Equal(Path.Combine(folder, "Data (1)"), second);
			Assert.True(Directory.Exists(first));
			Assert.True(Directory.Exists(second));
			Assert.Throws<ArgumentOutOfRangeException>(() => FileHelper.CreateUniqueFolderPath(" "));
		}

		[Fact]
		public void InvalidCharactersBecomeUnderscores()
		{
			char sep = Path.DirectorySeparatorChar;
			char bad = Path.GetInvalidFileNameChars()[0];
			// The directory separator counts as invalid in a single file name, so both it and the
			// bad character become underscores.
			Assert.Equal("a_b_c", FileHelper.GetValidFileName("a" + sep + "b" + bad + "c"));
			// GetValidPath keeps the separator and replaces only the bad character inside the name
			// part.
			Assert.Equal("dir" + sep + "na_me", FileHelper.GetValidPath("dir" + sep + "na" + bad + "me"));
		}

		[Fact]
		public void RelativePathsWalkUpToTheCommonFolder()
		{
			string sep = Path.DirectorySeparatorChar.ToString();
			string file = Path.Combine(folder, "b", "f.txt");
			Assert.Equal("b" + sep + "f.txt", FileHelper.GetRelativePath(file, folder));
			// From folder/c the path climbs one level to the shared folder and then goes down into
			// b.
			Assert.Equal("..\\b" + sep + "f.txt", FileHelper.GetRelativePath(file, Path.Combine(folder, "c")));
			// A first argument that ends in a separator is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => FileHelper.GetRelativePath(folder + sep, folder));
		}

		[Fact]
		public void DeleteFilesTakesSubFoldersOnlyWhenAsked()
		{
			Directory.CreateDirectory(Path.Combine(folder, "sub"));
			foreach (string name in new[] { "a.log", "b.txt", Path.Combine("sub", "c.log") })
				File.WriteAllText(Path.Combine(folder, name), name);

			// With subfolders off, only a.log at the top level is removed, which the next two
			// asserts confirm.
			Assert.True(FileHelper.DeleteFiles(folder, "*.log", false));
			Assert.Equal(new[] { Path.Combine(folder, "b.txt") }, Directory.GetFiles(folder));
			Assert.True(File.Exists(Path.Combine(folder, "sub", "c.log")));
			Assert.True(FileHelper.DeleteFiles(folder, "*.log", true));
			Assert.False(File.Exists(Path.Combine(folder, "sub", "c.log")));
			// A folder that does not exist still counts as success, not an error.
			Assert.True(FileHelper.DeleteFiles(Path.Combine(folder, "missing"), "*", true));

			Assert.True(FileHelper.DeleteFile(Path.Combine(folder, "b.txt")));
			Assert.False(File.Exists(Path.Combine(folder, "b.txt")));
		}

		[Fact]
		public void HasAttributesSeesAReadOnlyFile()
		{
			string file = Path.Combine(folder, "locked.txt");
			File.WriteAllText(file, "x");
			Assert.False(FileHelper.HasAttributes(file, FileAttributes.ReadOnly));
			File.SetAttributes(file, FileAttributes.ReadOnly);
			Assert.True(FileHelper.HasAttributes(file, FileAttributes.ReadOnly));
			// A file that does not exist reports false rather than throwing.
			Assert.False(FileHelper.HasAttributes(Path.Combine(folder, "missing.txt"), FileAttributes.ReadOnly));
		}

		[Fact]
		public void TheDataFolderIsNamedAfterTheLibrarysFolder()
		{
			// The expected path ends with the name of the folder that holds the library's
			// assembly, placed under a fixed parent folder name.
			string library = Path.GetFileName(Path.GetDirectoryName(typeof(FileHelper).Assembly.Location));
			string tail = Path.Combine("Lorrovik", library);
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), tail),
				FileHelper.GetDataFolder(true));
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), tail),
				FileHelper.GetDataFolder(false));
		}
	}

	public class TempFileHelperTests
	{
		[Fact]
		public void TempFilesLiveInAFolderThatDisposeRemoves()
		{
			string folder;
			var temp = new TempFileHelper("GalsaTor Tests");
			using (temp)
			{
				folder = temp.FolderPath;
				// Every helper's folder sits directly under one fixed folder in the temp path.
				Assert.Equal(Path.Combine(Path.GetTempPath(), "EVBEDEX"), Path.GetDirectoryName(folder));
				string first = temp.CreateFile("a.txt");
				// Asking again for the same name gives a new path, so both files count toward
				// FileCount.
				string second = temp.CreateFile("a.txt");
				Assert.NotEqual(first, second);
				Assert.Equal(folder, Path.GetDirectoryName(second));
				Assert.Equal(2, temp.FileCount);
				Assert.True(temp.DeleteFile(first));
				Assert.Equal(1, temp.FileCount);
			}
			Assert.False(Directory.Exists(folder));
			// Disposing also clears the file count.
			Assert.Equal(0, temp.FileCount);
		}

		[Fact]
		public void EachHelperGetsItsOwnFolder()
		{
			using (var one = new TempFileHelper("GalsaTor Tests"))
			using (var two = new TempFileHelper("GalsaTor Tests"))
			{
				Assert.NotEqual(one.FolderPath, two.FolderPath);
				string file = two.CreateFile("b.txt");
				// The static delete helpers take any path, including one that belongs to a helper
				// instance.
				Assert.True(TempFileHelper.DeleteTempFile(file));
				Assert.False(File.Exists(file));
				Assert.True(TempFileHelper.DeleteTempFolder(two.FolderPath));
				Assert.False(Directory.Exists(two.FolderPath));
			}
		}

		[Fact]
		public void BadNamesAndUseAfterDisposeAreRefused()
		{
			Assert.Throws<ArgumentOutOfRangeException>(() => new TempFileHelper(" "));
			var temp = new TempFileHelper("GalsaTor Tests");
			temp.Dispose();
			// A disposed helper refuses new files with InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => temp.CreateFile("a.txt"));
		}
	}
}
