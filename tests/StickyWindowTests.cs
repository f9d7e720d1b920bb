/*
 * Tests StickyWindow storing a form's placement and layout, with StickyValue's root pointed at a
 * test key, and applying them to a new form. ListForm gives a known starting state (400 by 300,
 * manual start position, two columns and a splitter at 100), so every restored value can be told
 * apart from the default. Each test stores from one form, disposes it, and restores into a fresh
 * one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalsaTor;
using Microsoft.Win32;
using Xunit;

namespace GalsaTor.Tests
{
	public class StickyWindowTests : IDisposable
	{
		const string Top = @"Software\GalsaTor Tests";
		readonly string oldRoot = StickyValue.RegistryKeyPath;

		public class ListForm : Form
		{
			public ListView List = new ListView { Name = "list", View = View.Details };
			public SplitContainer Split = new SplitContainer { Name = "split", Dock = DockStyle.Fill };

			public ListForm()
			{
				// A manual start position keeps the form where Location puts it, instead of
				// letting Windows choose.
				StartPosition = FormStartPosition.Manual;
				Size = new Size(400, 300);
				List.Columns.Add("Name", 80);
				List.Columns.Add("Size", 60);
				Split.Panel1.Controls.Add(List);
				Controls.Add(Split);
				Split.SplitterDistance = 100;
			}
		}

		public StickyWindowTests()
		{
			StickyValue.RegistryKeyPath = Top + @"\Window";
		}

		public void Dispose()
		{
			StickyValue.RegistryKeyPath = oldRoot;
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
		}

		[Fact]
		public void RestoreBringsBackPlacementColumnsAndSplitter()
		{
			using (var form = new ListForm())
			{
				form.Location = new Point(120, 90);
				form.Size = new Size(420, 320);
				form.List.Columns[1].Width = 111;
				form.Split.SplitterDistance = 150;
				StickyWindow.Store(form);
			}
			using (var form = new ListForm())
			{
				StickyWindow.Restore(form);
				Assert.Equal(new Point(120, 90), form.Location);
				Assert.Equal(new Size(420, 320), form.Size);
				Assert.Equal(111, form.List.Columns[1].Width);
				Assert.Equal(150, form.Split.SplitterDistance);
			}
		}

		[Fact]
		public void ALocationOffEveryScreenIsCentredOnThePrimaryScreen()
		{
			using (var form = new ListForm())
			{
				// A location far off every screen forces Restore to move the window. The expected
				// top is clamped to the working area's top when the form is taller than that area.
				form.Location = new Point(-5000, -5000);
				StickyWindow.Store(form);
			}
			using (var form = new ListForm())
			{
				StickyWindow.Restore(form);
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				Assert.Equal(area.X + (area.Width - form.Width) / 2, form.Left);
				Assert.Equal(Math.Max(area.Y, area.Y + (area.Height - form.Height) / 2), form.Top);
			}
		}

		[Fact]
		public void RestoreKeepsAFixedFormsSizeButRestoreSizeAppliesIt()
		{
			using (var form = new ListForm())
			{
				form.Location = new Point(120, 90);
				form.Size = new Size(420, 320);
				StickyWindow.Store(form);
			}
			using (var form = new ListForm())
			{
				// A fixed border makes Restore keep the form's own 400 by 300 size, while
				// RestoreSize applies the stored 420 by 320 anyway.
				form.FormBorderStyle = FormBorderStyle.FixedSingle;
				StickyWindow.Restore(form);
				Assert.Equal(new Size(400, 300), form.Size);
				StickyWindow.RestoreSize(form);
				Assert.Equal(new Size(420, 320), form.Size);
			}
		}
	}
}
