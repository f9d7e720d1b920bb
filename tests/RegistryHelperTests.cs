using System;
using GalsaTor;
using Microsoft.Win32;
using Xunit;

namespace GalsaTor.Tests
{
	public class RegistryHelperTests : IDisposable
	{
		const string Root = @"Software\GalsaTor Tests\Registry";

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\GalsaTor Tests", false);
		}

		[Fact]
		public void StringReadsBack()
		{
			RegistryHelper.SetString("hello", "greeting", Root);
			Assert.Equal("hello", RegistryHelper.GetString("greeting", Root, "none"));
		}
	}
}
