using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;

namespace GalsaTor
{
	/// <summary>
	/// Saves and restores a form's placement under ids built from the form's type name. All
	/// instances of one form class share the same stored settings.
	/// </summary>
	public abstract class StickyWindow
	{
		public static void Store(Form form)
		{
			// Only the form's border style decides whether the size is saved. A fixed-border form
			// keeps its designed size.
			SaveLocation(form);
			if (IsSizable(form))
			{
				SaveSize(form);
			}
			SaveWindowState(form);
			// Walks the whole control tree, so every ListView and SplitContainer on the form is
			// covered.
			SaveControlStates(form, form);		// Store states of controls nested in form
		}

		public static void Restore(Form form)
		{
			// Location and size are applied before the visibility check, which tests the final
			// bounds. The window state is applied last, so the check works on the normal bounds
			// rather than a maximized window.
			LoadLocation(form);
			if (IsSizable(form))
			{
				LoadSize(form);
			}
			EnsureWindowVisible(form);
			LoadWindowState(form);
			LoadControlStates(form, form);		// Restore states of controls nested in form
		}
		public static void RestoreSize(Form form)
		{
			// Size is loaded here even for fixed-border forms, unlike in Restore.
			LoadSize(form);
			EnsureWindowVisible(form);
			LoadWindowState(form);
		}

		private static string MakeID(Form form)
		{
			return form.GetType().FullName;
		}
		private static string MakeID(Form form, ListView listView, ColumnHeader column)
		{
			// Columns are keyed by index, not by name. Reordering or inserting columns shifts
			// which stored width each column receives.
			return string.Format("{0}.{1}.Column_{2}", MakeID(form), listView.Name, column.Index);
		}
		private static string MakeID(Form form, SplitContainer splitter)
		{
			// The splitter's Name is the key, so two unnamed splitters, or two with the same name,
			// on one form share a stored distance.
			return string.Format("{0}.{1}", MakeID(form), splitter.Name);
		}

		private static void SaveLocation(Form form)
		{
			string id = MakeID(form);

			//What location we save depends on whether we are maximized or not
			Point point = NormalLocation(form);
			
			StickyPoint sp = new StickyPoint(id, point);
			sp.Value = point;

			//if there's an owner, save the relative position
			//This would be used in subsequent loads if there's an owner
			Form owner = form.Owner;
			if (owner != null)
			{
				var ownerLocation = NormalLocation(owner);

				// The offset from the owner is stored as well. For example, a form at (300,200)
				// with its owner at (100,50) stores (200,150).
				Point p2 = new Point(point.X - ownerLocation.X , point.Y - ownerLocation.Y);	
				// The "relative " prefix keeps the owner-relative point separate from the absolute
				// point stored under the same id.
				StickyPoint spRelative = new StickyPoint(@"relative " + id, p2);
				spRelative.Value = p2;
			}
		}

		private static void LoadLocation(Form form)
		{
			string id = MakeID(form);

			//if there's no owner, load the absolute position
			Form owner = form.Owner;
			if (owner == null)
			{
				StickyPoint sp = new StickyPoint(id, form.Location);
				form.Location = sp.Value;
				return;
			}
			
			//if there's an owner, load the relative position
			//This allows the settings to be generically applied to a form
			//that can appear in multiple places on the screen and positions
			//itself relative to its owner

			//first we calculate the current position relative to the owner as default
			//measured from the owner's restore bounds when it is not normal, as stored
			Point ownerLocation = NormalLocation(owner);
			Point location = form.Location - (Size)ownerLocation;
			StickyPoint spRelative = new StickyPoint(@"relative " + id, location);
			//Then we read the stored relative position and apply it to the owner position
			location = spRelative.Value;
			// The stored offset is added to the owner's current normal location. A form with an
			// owner therefore follows wherever the owner is now.
			form.Location = location + (Size)ownerLocation;
		}

		private static Point NormalLocation(Form form)
		{
			return (form.WindowState == FormWindowState.Normal)
					  ? form.Location
					  : form.RestoreBounds.Location;
		}

		private static void SaveSize(Form form)
		{
			string id = MakeID(form);

			//What size we save depends on whether we are maximized or not
			Size size = (form.WindowState == FormWindowState.Normal)
							? form.Size
							: form.RestoreBounds.Size;
			StickySize ss = new StickySize(id, size);
			ss.Value = size;
		}

		private static void LoadSize(Form form)
		{
			string id = MakeID(form);

			StickySize ss = new StickySize(id, form.Size);
			form.Size = ss.Value;
		}

		private static void SaveWindowState(Form form)
		{
			string id = MakeID(form);
			int state = (int) form.WindowState;

			// The window state is stored as an int in the integers subkey, so it does not collide
			// with the point and size stored under the same id.
			StickyInt si = new StickyInt(id, (int) form.WindowState);
			si.Value = state;
		}
		
		private static void LoadWindowState(Form form)
		{
			string id = MakeID(form);
			StickyInt si = new StickyInt(id, (int) form.WindowState);
			// An unknown int stored in the registry falls into the default branch and becomes
			// Normal.
			switch ((FormWindowState) si.Value)
			{
				case FormWindowState.Maximized:
					//If the form can no longer be maximized, we shouldn't allow this
					if (!form.MaximizeBox)
					{
						// Returning leaves the form in its current state instead of forcing
						// Normal.
						return;
					}
					form.WindowState = FormWindowState.Maximized;
					break;
				case FormWindowState.Minimized:
					//Never restore into a minimized state
					break;
				default:
					// Normal is set explicitly, so a form designed to start maximized still opens
					// normal when that was the last saved state.
					form.WindowState = FormWindowState.Normal;
					break;
			}
		}

		private static void SaveControlStates(Form form, Control parent)
		{
			if (parent is ListView)
			{
				StoreListViewState(form, parent as ListView);
			}
			if (parent is SplitContainer)
			{
				SaveSplitterState(form, parent as SplitContainer);
			}
			foreach (Control child in parent.Controls)
			{
				SaveControlStates(form, child);
			}
		}
		private static void LoadControlStates(Form form, Control parent)
		{
			if (parent is ListView)
			{
				LoadListViewState(form, parent as ListView);
			}
			if (parent is SplitContainer)
			{
				LoadSplitterState(form, parent as SplitContainer);
			}
			foreach (Control child in parent.Controls)
			{
				LoadControlStates(form, child);
			}
		}
		private static void StoreListViewState(Form form, ListView listView)
		{
			foreach (ColumnHeader column in listView.Columns)
			{
				string id = MakeID(form, listView, column);
				var width = new StickyInt(id, column.Width);
				width.Value = column.Width;
			}
		}
		private static void LoadListViewState(Form form, ListView listView)
		{
			foreach (ColumnHeader column in listView.Columns)
			{
				string id = MakeID(form, listView, column);
				var width = new StickyInt(id, column.Width);
				column.Width = width.Value;
			}

		}
		private static void SaveSplitterState(Form form, SplitContainer splitter)
		{
			string id = MakeID(form, splitter);
			var distance = new StickyInt(id, splitter.SplitterDistance);
			distance.Value = splitter.SplitterDistance;
		}
		private static void LoadSplitterState(Form form, SplitContainer splitter)
		{
			string id = MakeID(form, splitter);
			var distance = new StickyInt(id, splitter.SplitterDistance);
			splitter.SplitterDistance = distance.Value;
		}

		private static bool IsSizable(Form form)
		{
			switch (form.FormBorderStyle)
			{
				case FormBorderStyle.Sizable:
				case FormBorderStyle.SizableToolWindow:
					return true;
				default:
					return false;
			}
		}
		private static void EnsureWindowVisible(Form window)
		{
			Screen[] screens = Screen.AllScreens;
			foreach (Screen screen in screens)
			{
				if (WindowIsVisible(window, screen.WorkingArea))
				{
					return;
				}
			}

			//If we got here, then the window isn't visible on any screen.
			//Use the primary screen to center the window
			Rectangle primaryWorkingArea = Screen.PrimaryScreen.WorkingArea;
			// For a 1920x1040 work area at (0,0) and an 800x600 window: left = (1920-800)/2 = 560
			// and top = (1040-600)/2 = 220.
			int left = primaryWorkingArea.X + (primaryWorkingArea.Width - window.Width) / 2;
			int top = primaryWorkingArea.Y + (primaryWorkingArea.Height - window.Height) / 2;
			// Only the top is clamped, so the title bar stays reachable. For example, a 1200-high
			// window on a 1040-high work area at Y=0 gives top -80, which is clamped to 0. The
			// left edge is not clamped.
			top = Math.Max(primaryWorkingArea.Y, top);		// Ensure top hasn't overflowed due to window height and put it off the edge of the monitor

			window.Location = new Point(left, top);
		
		}

		/// <summary>
		/// Checks whether enough of the window lies within the given screen area
		/// </summary>
		private static bool WindowIsVisible(Form window, Rectangle screen)
		{
			// The window must overlap the screen by more than 10 pixels on each axis.
			const int MinVisibility = 10;

			// Ensure some horizontal visibility
			bool visibleX = ((window.Right - screen.Left > MinVisibility) && (screen.Right - window.Left > MinVisibility));
			
			// Ensure some vertical visibility
			int formTop = window.RectangleToScreen(window.ClientRectangle).Top;
			bool visibleY = ((screen.Bottom - window.Top > MinVisibility) && (formTop - screen.Top >MinVisibility));			
			
			return visibleX && visibleY;
		}
	}
}
