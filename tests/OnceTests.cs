/*
 * Tests OncePerInstall and OncePerDay against real values under the current user's registry and
 * removes the whole test key tree in Dispose. A Recorder subclass logs each from -> to version
 * pair passed to UpdateInstall and can refuse or throw. The tests use it to see when the base
 * class decides that a first run or a new install needs handling, and that a failure leaves the
 * run pending. The OncePerDay tests point its static root at a test key and restore the old root
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using GalsaTor;
using Microsoft.Win32;
using Xunit;

namespace GalsaTor.Tests
{
	public class OncePerInstallTests : IDisposable
	{
		const string Top = @"Software\GalsaTor Tests";
		const string Path = Top + @"\Install";
		static readonly Version One = new Version(1, 0, 0, 0);

		class Recorder : OncePerInstall
		{
			public List<string> Calls = new List<string>();
			public bool Answer = true;
			public bool Fail;

			/// <summary>
			/// Every Recorder uses the same key path, so separate instances share stored first-run
			/// state the way separate program runs would.
			/// </summary>
			public Recorder(Version version) : base(Path, version) { }

			protected override bool UpdateInstall(IWin32Window dialogOwner, Version fromVersion, Version toVersion)
			{
				Calls.Add(fromVersion + " -> " + toVersion);
				if (Fail)
					throw new InvalidOperationException("install failed");
				return Answer;
			}
		}

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
		}

		static List<string> Check(Version version)
		{
			var recorder = new Recorder(version);
			recorder.CheckForFirstRun(null);
			return recorder.Calls;
		}

		[Fact]
		public void TheFirstRunOfEachVersionIsRecordedOnce()
		{
			// With nothing stored, the from version reads as 0.0.0.0. After a successful update
			// the version and a first-run time are stored, and the same version is not handled
			// again.
			Assert.Equal(new[] { "0.0.0.0 -> 1.0.0.0" }, Check(One));
			Assert.Equal("1.0.0.0", RegistryHelper.GetString("First run version", Path, null));
			Assert.NotNull(RegistryHelper.GetString("First run when", Path, null));
			Assert.Empty(Check(One));

			Assert.Equal(new[] { "1.0.0.0 -> 2.0.0.0" }, Check(new Version(2, 0, 0, 0)));
			Assert.Empty(Check(new Version(2, 0, 0, 0)));
		}

		[Fact]
		public void AnInstallAfterTheFirstRunIsHandledOnce()
		{
			Check(One);
			RegistryHelper.SetString(new DateTime(2020, 1, 1).ToString("o"), "First run when", Path);
			RegistryHelper.SetString(new DateTime(2021, 1, 1).ToString("o"), "Installed when", Path);
			Assert.Equal(new[] { "1.0.0.0 -> 1.0.0.0" }, Check(One));
			Assert.Empty(Check(One));
		}

		[Fact]
		public void AFailedInstallIsTriedAgain()
		{
			var refused = new Recorder(One) { Answer = false };
			refused.CheckForFirstRun(null);
			var thrown = new Recorder(One) { Fail = true };
			thrown.CheckForFirstRun(null);
			Assert.Equal(new[] { "0.0.0.0 -> 1.0.0.0" }, thrown.Calls);
			Assert.Equal(new[] { "0.0.0.0 -> 1.0.0.0" }, Check(One));
			Assert.Empty(Check(One));
		}

		[Fact]
		public void AnOldFormatFirstRunDateIsReadUnderAnyCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// en-GB puts the day first, so the month-first text stored under the older name
			// FirstRunWhen parses only if it is read independently of the current culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			try
			{
				RegistryHelper.SetString("12/25/2010 10:00:00", "FirstRunWhen", Path);
				RegistryHelper.SetString("1.0.0.0", "First run version", Path);
				RegistryHelper.SetString(new DateTime(2011, 6, 1).ToString("o"), "Installed when", Path);
				Assert.Equal(new[] { "1.0.0.0 -> 1.0.0.0" }, Check(One));
			}
			finally
			{
				// Restores the thread culture even when an assertion fails, so later tests on this
				// thread keep their culture.
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}

	public class OncePerDayTests : IDisposable
	{
		const string Top = @"Software\GalsaTor Tests";
		readonly string oldRoot = OncePerDay.RegistryKeyPath;

		public OncePerDayTests()
		{
			OncePerDay.RegistryKeyPath = Top + @"\Days";
		}

		public void Dispose()
		{
			OncePerDay.RegistryKeyPath = oldRoot;
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
		}

		[Fact]
		public void DoneHoldsForADay()
		{
			var daily = new OncePerDay("daily");
			Assert.False(daily.Done);
			daily.Done = true;
			Assert.True(new OncePerDay("daily").Done);
			daily.Done = false;
			Assert.False(daily.Done);

			// A stored time 25 hours old reads as not done.
			RegistryHelper.SetDateTime(DateTime.Now.AddHours(-25), "daily", OncePerDay.RegistryKeyPath);
			Assert.False(daily.Done);
		}

		[Fact]
		public void NullOrBlankIdsAreRefused()
		{
			Assert.Throws<ArgumentNullException>(() => new OncePerDay(null));
			// A whitespace-only id is refused with ArgumentException, a null one with
			// ArgumentNullException.
			Assert.Throws<ArgumentException>(() => new OncePerDay(" "));
		}
	}
}
