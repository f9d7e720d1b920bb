using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace GalsaTor
{
	#region Class StickySize

	/// <summary>
	/// Class for making Form sizes sticky
	/// using the Registry to store Width and Height values.
	/// </summary>
	/// <seealso cref="StickyValue"/>
	public class StickySize : StickyValue
	{
		#region Class StickySize Members

		/// <summary>
		/// Registry location under which sticky Size values are stored.
		/// </summary>
		private static string sizeRegKeyPath { get { return Path.Combine(StickyValue.stickyRootRegKeyPath, "sizes"); } }	// Storage for Size values

		#region RegistryKeyPath Property

		/// <summary>
		/// Gets or sets the registry path for sticky Size values
		/// </summary>
		/// <value>Registry Key path for sticky Size values</value>
		/// <exception cref="InvalidOperationException">Attempt to set a new value</exception>
		/// <remarks>Use StickyValue.RegistryKeyPath to set the path.</remarks>
		/// <seealso cref="StickyValue"/>
		public static new string RegistryKeyPath
		{
			// Derived from the root each time it is read, like the other sticky kinds.
			// Setting it is rejected.
			get { return StickySize.sizeRegKeyPath; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#endregion // Class StickySize Members

		#region defaultValue

		private Size defaultValue;

		#endregion

		#region Constructor StickySize(string, Size)

		/// <summary>
		/// Initializes a new instance of StickySize given a string identifier and a default value.
		/// </summary>
		/// <param name="id">Name of the sticky value to be created or accessed</param>
		/// <param name="defaultValue">Value of the sticky value if it has never previously been stored.</param>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <seealso cref="StickyValue.StickyValue"/>
		public StickySize(string id, Size defaultValue) : base(id)
		{
			this.defaultValue = defaultValue;
		}

		#endregion

		#region Value Property

		/// <summary>
		/// Gets or sets the value of a StickySize, newly created or last value stored under the given id.
		/// </summary>
		/// <value>Size value, default value if never previously stored, under the RegistryKeyPath and under the value id name.</value>
		public Size Value
		{
			get
			{
				// Width and Height are read separately, and each falls back to its own default
				// when missing.
				return new Size(Width,Height);
			}
			set
			{
				// The two writes are independent, so a failure between them leaves a width and
				// height from different sizes.
				Width = value.Width;
				Height = value.Height;
			}
		}

		/// <summary>
		/// Gets or sets the Width in the sticky Size.
		/// </summary>
		private int Width
		{
			get
			{
				// Value names are the id with " Width" or " Height" added, for example "Main
				// Width", under the sizes subkey.
				return RegistryHelper.GetInt(registryName + " Width", sizeRegKeyPath, defaultValue.Width, Registry.CurrentUser, 2);
			}
			set
			{
				RegistryHelper.SetInt(value, registryName + " Width", sizeRegKeyPath, Registry.CurrentUser, 2);
			}
		}
		/// <summary>
		/// Gets or sets the Height in the sticky Size.
		/// </summary>
		private int Height
		{
			get
			{
				return RegistryHelper.GetInt(registryName + " Height", sizeRegKeyPath, defaultValue.Height, Registry.CurrentUser, 2);
			}
			set
			{
				RegistryHelper.SetInt(value, registryName + " Height", sizeRegKeyPath, Registry.CurrentUser, 2);
			}
		}

		#endregion
	}

	#endregion
}
