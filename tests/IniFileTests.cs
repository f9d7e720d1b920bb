/*
 * Tests IniFile against a real file in a fresh temporary folder for each test: the constructor
 * creates the folder and Dispose deletes it with everything in it, so tests never see each other's
 * files. The tests cover values by section and key through both the instance and the static
 * path-taking methods, defaults for missing data, removal, long values, failing writes and
 * relative path conversion.
 */
using System;
using System.ComponentModel;
using System.IO;
using GalsaTor;
using Xunit;

namespace GalsaTor.Tests
{
	public class IniFileTests : IDisposable
	{
		/// <summary>
		/// A new Guid per instance gives each test its own folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "GalsaTor Tests " + Guid.NewGuid());
		readonly string path;
		readonly IniFile ini;

		public IniFileTests()
		{
			Directory.CreateDirectory(folder);
			path = Path.Combine(folder, "settings.ini");
			ini = new IniFile(path);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		[Fact]
		public void ValuesWrittenReadBackBySectionAndKey()
		{
			ini.SetValue("Window", "Width", "640");
			ini.SetValue("Window", "Height", " 480 ");
			ini.SetValue("Recent", "File1", "a.txt");

			Assert.Equal("640", ini.GetValue("Window", "Width", "0"));
			// Section and key lookup is expected to ignore case, and the stored value comes back
			// without its surrounding spaces.
			Assert.Equal("480", IniFile.GetValue(path, "window", "HEIGHT", "0"));
			// Section names and keys come back in the order they were first written.
			Assert.Equal(new[] { "Window", "Recent" }, ini.GetSectionNames());
			Assert.Equal(new[] { "Width", "Height" }, IniFile.GetKeys(path, "Window"));
			var recent = ini.GetSection("Recent");
			Assert.Single(recent);
			Assert.Equal("a.txt", recent["File1"]);
			// A missing section gives an empty list, not an error.
			Assert.Empty(IniFile.GetKeys(path, "Missing"));
		}

		[Fact]
		public void MissingKeysAndFilesGiveTheDefault()
		{
			ini.SetValue("Window", "Width", "640");
			Assert.Equal("none", ini.GetValue("Window", "Depth", "none"));
			Assert.Equal("none", ini.GetValue("Missing", "Width", "none"));
			// A file that does not exist also yields the default.
			Assert.Equal("none", IniFile.GetValue(Path.Combine(folder, "missing.ini"), "Window", "Width", "none"));
		}

		[Fact]
		public void ClearValueAndDeleteSectionRemoveWhatTheyName()
		{
			ini.SetValue("Window", "Width", "640");
			ini.SetValue("Window", "Height", "480");
			ini.SetValue("Recent", "File1", "a.txt");

			// Removing one key leaves its sibling, and deleting a section leaves the other
			// sections and their values.
			ini.ClearValue("Window", "Width");
			Assert.Equal(new[] { "Height" }, IniFile.GetKeys(path, "Window"));
			ini.DeleteSection("Window");
			Assert.Equal(new[] { "Recent" }, ini.GetSectionNames());
			Assert.Equal("a.txt", ini.GetValue("Recent", "File1", ""));
		}

		[Fact]
		public void LongValuesComeBackWhole()
		{
			// 703 characters with a distinct tail, so truncation anywhere in the value would be
			// caught.
			string value = new string('x', 700) + "end";
			ini.SetValue("Long", "Value", value);
			Assert.Equal(value, ini.GetValue("Long", "Value", ""));
		}

		[Fact]
		public void BadWritesThrow()
		{
			// A key with a leading space is refused with ArgumentException, and a folder that does
			// not exist makes the write fail with Win32Exception.
			Assert.Throws<ArgumentException>(() => ini.SetValue("Window", " Width", "640"));
			var lost = new IniFile(Path.Combine(folder, "no such folder", "settings.ini"));
			Assert.Throws<Win32Exception>(() => lost.SetValue("Window", "Width", "640"));
		}

		[Fact]
		public void PathsUnderTheIniFolderAreRelative()
		{
			string file = Path.Combine(folder, "data", "x.txt");
			string relative = ini.GetRelativePath(file);
			// A file under the ini file's folder comes back prefixed with .\ and maps back to the
			// same full path, while a file in the parent temp folder is returned unchanged.
			Assert.StartsWith(".\\", relative);
			Assert.Equal(file, ini.GetFullPath(relative));
			Assert.Equal(Path.GetTempPath() + "y.txt", ini.GetRelativePath(Path.GetTempPath() + "y.txt"));
		}
	}
}
