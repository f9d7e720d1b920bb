/*
 * Tests RegistryHelper's static readers and writers against a test key under both the current user
 * and the local machine roots, and deletes both trees in Dispose. Arguments come as value name,
 * key path, an optional default and an optional root key, and the tests expect the current user
 * when no root is given. The tests cover round trips of each value kind, defaults for missing or
 * wrong-kind values, lists of alternative names, deletion, existence checks, listing, copying, and
 * licence strings that consult both roots.
 */
using System;
using GalsaTor;
using Microsoft.Win32;
using Xunit;

namespace GalsaTor.Tests
{
	public class RegistryHelperTests : IDisposable
	{
		const string Top = @"Software\GalsaTor Tests";
		const string Root = Top + @"\Registry";

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
			// Some tests write under the local machine root, so its tree is removed too. The false
			// flag lets deletion of a missing tree pass without throwing.
			Registry.LocalMachine.DeleteSubKeyTree(Top, false);
		}

		[Fact]
		public void ValuesOfEachKindReadBackUnderTheDefaultRoot()
		{
			// The 251 milliseconds check that a DateTime round trip keeps sub-second precision.
			var when = new DateTime(2021, 3, 4, 5, 6, 7, 251);
			RegistryHelper.SetString("hello", "s", Root);
			RegistryHelper.SetInt(-42, "i", Root);
			RegistryHelper.SetBool(true, "b", Root);
			RegistryHelper.SetDateTime(when, "d", Root);
			RegistryHelper.SetBinary(new byte[] { 1, 2, 255 }, "x", Root);

			Assert.Equal("hello", RegistryHelper.GetString("s", Root, "none"));
			Assert.Equal(-42, RegistryHelper.GetInt("i", Root, 0));
			Assert.True(RegistryHelper.GetBool("b", Root, false));
			Assert.Equal(when, RegistryHelper.GetDateTime("d", Root, DateTime.MinValue));
			Assert.Equal(new byte[] { 1, 2, 255 }, RegistryHelper.GetBinary("x", Root, null));
			// GetValue returns the raw stored object, so it compares equal to the string written.
			Assert.Equal("hello", RegistryHelper.GetValue("s", Root));
		}

		[Fact]
		public void ValuesOfEachKindReadBackUnderAGivenRoot()
		{
			RegistryKey machine = Registry.LocalMachine;
			RegistryHelper.SetString("hello", "s", Root, machine);
			RegistryHelper.SetInt(7, "i", Root, machine);
			RegistryHelper.SetBool(true, "b", Root, machine);
			RegistryHelper.SetBinary(new byte[] { 9 }, "x", Root, machine);

			Assert.Equal("hello", RegistryHelper.GetString("s", Root, "none", machine));
			Assert.Equal(7, RegistryHelper.GetInt("i", Root, 0, machine));
			Assert.True(RegistryHelper.GetBool("b", Root, false, machine));
			Assert.Equal(new byte[] { 9 }, RegistryHelper.GetBinary("x", Root, null, machine));
			Assert.Equal(7, RegistryHelper.GetValue("i", Root, machine));
			// Without a root argument the lookup goes to the current user, where nothing was
			// written, so it gives null.
			Assert.Null(RegistryHelper.GetValue("i", Root));
		}

		[Fact]
		public void MissingValuesGiveTheDefault()
		{
			var fallback = new DateTime(2000, 1, 1);
			Assert.Equal("none", RegistryHelper.GetString("s", Root, "none"));
			Assert.Equal(5, RegistryHelper.GetInt("i", Root, 5));
			Assert.True(RegistryHelper.GetBool("b", Root, true));
			Assert.Equal(fallback, RegistryHelper.GetDateTime("d", Root, fallback));
			Assert.Null(RegistryHelper.GetBinary("x", Root, null));
		}

		[Fact]
		public void AListOfNamesWritesTheFirstAndReadsTheFirstThatHoldsAValue()
		{
			// Only old name holds a value at first, so reading through the list skips new name and
			// returns 1. Writing through the list then stores under new name and removes old name,
			// as the Exists check shows.
			string[] names = { "new name", "old name" };
			RegistryHelper.SetInt(1, "old name", Root);
			Assert.Equal(1, RegistryHelper.GetInt(names, Root, 0));

			RegistryHelper.SetInt(2, names, Root);
			Assert.Equal(2, RegistryHelper.GetInt("new name", Root, 0));
			Assert.False(RegistryHelper.Exists("old name", Root));

			RegistryHelper.SetString("text", names, Root, Registry.CurrentUser);
			Assert.Equal("text", RegistryHelper.GetString(names, Root, null));
		}

		[Fact]
		public void AValueOfAnotherKindReadsAsTheDefault()
		{
			RegistryHelper.SetInt(3, "i", Root);
			RegistryHelper.SetString("3", "s", Root);
			// A value of another kind reads as the default instead of being converted: the DWord 3
			// is not returned as a string, the string "3" is not returned as an int, and neither
			// comes back as binary.
			Assert.Equal("none", RegistryHelper.GetString("i", Root, "none"));
			Assert.Equal(-1, RegistryHelper.GetInt("s", Root, -1));
			Assert.Null(RegistryHelper.GetBinary("i", Root, null));
		}

		[Fact]
		public void BadArgumentsAreRefused()
		{
			// Null data is refused with ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => RegistryHelper.SetString(null, "s", Root));
			Assert.Throws<ArgumentNullException>(() => RegistryHelper.SetBinary(null, "x", Root));
			// An empty name list is refused alike by the setter, the getter and DeleteValue, with
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => RegistryHelper.SetInt(1, new string[0], Root));
			Assert.Throws<ArgumentException>(() => RegistryHelper.GetString(new string[0], Root, null));
			Assert.Throws<ArgumentException>(() => RegistryHelper.DeleteValue(new string[0], Root));
		}

		[Fact]
		public void DeleteValueRemovesTheValue()
		{
			RegistryHelper.SetString("gone soon", "s", Root);
			RegistryHelper.DeleteValue("s", Root);
			Assert.False(RegistryHelper.Exists("s", Root));
			Assert.Equal("none", RegistryHelper.GetString("s", Root, "none"));
		}

		[Fact]
		public void KeysAndValueNamesAreListed()
		{
			RegistryHelper.SetString("a", "first", Root + @"\one");
			RegistryHelper.SetInt(1, "second", Root + @"\one");
			RegistryHelper.SetBinary(new byte[] { 1 }, "third", Root + @"\two");

			// Names are sorted ordinally before comparing, so the test does not depend on the
			// order the helper lists them in.
			Assert.Equal(new[] { "one", "two" }, SortedCopy(RegistryHelper.GetSubKeys(Root)));
			Assert.Equal(new[] { "first", "second" }, SortedCopy(RegistryHelper.GetValueNames(Root + @"\one")));
			// A missing key gives empty arrays rather than null or an exception.
			Assert.Empty(RegistryHelper.GetSubKeys(Root + @"\Missing"));
			Assert.Empty(RegistryHelper.GetValueNames(Root + @"\Missing"));
			Assert.Equal(RegistryValueKind.String, RegistryHelper.GetValueKind(Root + @"\one", "first"));
			// SetInt is expected to store a DWord, SetString a String value and SetBinary a Binary
			// value.
			Assert.Equal(RegistryValueKind.DWord, RegistryHelper.GetValueKind(Root + @"\one", "second"));
			Assert.Equal(RegistryValueKind.Binary, RegistryHelper.GetValueKind(Root + @"\two", "third"));
		}

		[Fact]
		public void ExistsTellsValuesAndKeys()
		{
			RegistryHelper.SetString("a", "present", Root);
			Assert.True(RegistryHelper.Exists("present", Root));
			Assert.False(RegistryHelper.Exists("absent", Root));
			// With one argument Exists checks for the key; with two it checks for a value, and a
			// value under a missing key counts as absent.
			Assert.True(RegistryHelper.Exists(Root));
			Assert.False(RegistryHelper.Exists(Root + @"\Missing"));
			Assert.False(RegistryHelper.Exists("present", Root + @"\Missing"));
		}

		[Fact]
		public void DeleteSubKeyRemovesOnlyAKeyWithoutChildren()
		{
			RegistryHelper.SetString("a", "v", Root + @"\Parent\Child");
			// A key that still has a child is left in place, and false is returned.
			Assert.False(RegistryHelper.DeleteSubKey(Root + @"\Parent"));
			Assert.True(RegistryHelper.Exists(Root + @"\Parent\Child"));

			Assert.True(RegistryHelper.DeleteSubKey(Root + @"\Parent\Child"));
			Assert.False(RegistryHelper.Exists(Root + @"\Parent\Child"));
		}

		[Fact]
		public void CopyKeyCopiesValuesWithTheirKinds()
		{
			RegistryHelper.SetString("a", "s", Root + @"\From");
			RegistryHelper.SetInt(4, "i", Root + @"\From");
			// Copying keeps each value's kind, so the int arrives as a DWord.
			Assert.True(RegistryHelper.CopyKey(Root + @"\From", Root + @"\To", Registry.CurrentUser));

			Assert.Equal("a", RegistryHelper.GetString("s", Root + @"\To", null));
			Assert.Equal(RegistryValueKind.DWord, RegistryHelper.GetValueKind(Root + @"\To", "i"));
			Assert.Equal(4, RegistryHelper.GetInt("i", Root + @"\To", 0));

			// A missing source returns false and does not create the destination.
			Assert.False(RegistryHelper.CopyKey(Root + @"\Missing", Root + @"\Elsewhere", Registry.CurrentUser));
			Assert.False(RegistryHelper.Exists(Root + @"\Elsewhere"));
		}

		[Fact]
		public void LicenceStringsPreferTheCurrentUserOverTheMachine()
		{
			string path = Top + @"\Licence";
			// The first argument picks the root: true writes under the local machine and false
			// under the current user. This shows in which value is read once DeleteValue, on the
			// default current-user root, removes the user copy.
			Assert.True(RegistryHelper.SetLicenceStringOK(true, "machine key", "key", path));
			Assert.Equal("machine key", RegistryHelper.GetLicenceString("key", path));

			Assert.True(RegistryHelper.SetLicenceStringOK(false, "user key", "key", path));
			Assert.Equal("user key", RegistryHelper.GetLicenceString("key", path));

			RegistryHelper.DeleteValue("key", path);
			Assert.Equal("machine key", RegistryHelper.GetLicenceString("key", path));
		}

		static string[] SortedCopy(string[] names)
		{
			// Sorts a copy and leaves the argument untouched; the ordinal comparison keeps the
			// expected order independent of culture.
			var copy = (string[])names.Clone();
			Array.Sort(copy, StringComparer.Ordinal);
			return copy;
		}
	}
}
