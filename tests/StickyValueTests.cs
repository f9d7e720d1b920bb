/*
 * Tests the Sticky value classes, each of which keeps a typed value under an id in the current
 * user's registry and falls back to a default for ids never stored. The constructor points the
 * shared static StickyValue.RegistryKeyPath at a test key, and Dispose restores it and removes the
 * stored values. Writing through one object and reading through a fresh one with the same id shows
 * that a value is found by id and root, not held in the object.
 */
using System;
using System.Drawing;
using System.IO;
using GalsaTor;
using Microsoft.Win32;
using Xunit;

namespace GalsaTor.Tests
{
	public class StickyValueTests : IDisposable
	{
		const string Top = @"Software\GalsaTor Tests";
		/// <summary>
		/// Captured before the constructor changes it, because the path is static and shared with
		/// the other test classes.
		/// </summary>
		readonly string oldRoot = StickyValue.RegistryKeyPath;

		public StickyValueTests()
		{
			StickyValue.RegistryKeyPath = Top + @"\Sticky";
		}

		public void Dispose()
		{
			StickyValue.RegistryKeyPath = oldRoot;
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
		}

		[Fact]
		public void EachKindReadsBackThroughANewObject()
		{
			new StickyBool("b", false).Value = true;
			new StickyInt("i", 0).Value = 42;
			new StickyString("s", null).Value = "text";
			new StickyPoint("p", Point.Empty).Value = new Point(3, -4);
			new StickySize("z", Size.Empty).Value = new Size(640, 480);

			Assert.True(new StickyBool("b", false).Value);
			Assert.Equal(42, new StickyInt("i", 0).Value);
			Assert.Equal("text", new StickyString("s", null).Value);
			Assert.Equal(new Point(3, -4), new StickyPoint("p", Point.Empty).Value);
			Assert.Equal(new Size(640, 480), new StickySize("z", Size.Empty).Value);
		}

		[Fact]
		public void NeverStoredIdsGiveTheirDefaults()
		{
			Assert.True(new StickyBool("b", true).Value);
			Assert.Equal(7, new StickyInt("i", 7).Value);
			Assert.Equal("dflt", new StickyString("s", "dflt").Value);
			Assert.Equal(new Point(1, 2), new StickyPoint("p", new Point(1, 2)).Value);
			Assert.Equal(new Size(3, 4), new StickySize("z", new Size(3, 4)).Value);
		}

		[Fact]
		public void ClearBringsTheDefaultBack()
		{
			var s = new StickyString("s", "dflt");
			s.Value = "stored";
			s.Clear();
			Assert.Equal("dflt", s.Value);
		}

		[Fact]
		public void StickyPathStoresTheFolderOfAFile()
		{
			// The trailing separator is trimmed because the stored folder is compared without one.
			string folder = Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar);
			var path = new StickyPath("folder", Environment.SpecialFolder.Personal);
			// Given a path to a file that does not exist, the stored value becomes its folder;
			// given a folder, the folder is kept as it is.
			path.Value = Path.Combine(folder, "no such file.txt");
			Assert.Equal(folder, new StickyPath("folder", Environment.SpecialFolder.Personal).Value);
			path.Value = folder;
			Assert.Equal(folder, path.Value);
		}

		[Fact]
		public void AChangedRootMovesObjectsAlreadyCreated()
		{
			var b = new StickyBool("b", false);
			var i = new StickyInt("i", 0);
			// Changing the static root after creation redirects objects that already exist, so
			// these writes land under Moved. Switching back makes both objects read their
			// defaults.
			StickyValue.RegistryKeyPath = Top + @"\Moved";
			b.Value = true;
			i.Value = 5;

			Assert.StartsWith(Top + @"\Moved", StickyBool.RegistryKeyPath);
			Assert.Equal(5, RegistryHelper.GetInt("i", StickyInt.RegistryKeyPath, 0));
			StickyValue.RegistryKeyPath = Top + @"\Sticky";
			Assert.False(b.Value);
			Assert.Equal(0, i.Value);
		}

		[Fact]
		public void NullOrBlankIdsAreRefused()
		{
			Assert.Throws<ArgumentNullException>(() => new StickyInt(null, 0));
			// Whitespace-only ids are refused just as null ones are.
			Assert.Throws<ArgumentException>(() => new StickyString("  ", null));
		}
	}
}
