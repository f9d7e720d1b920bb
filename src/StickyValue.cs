using System;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace GalsaTor
{
	#region Class StickyValue

	/// <summary>
	/// Base class for classes used to store persistent
	/// values in the registry.  To create a new sticky value object,
	/// simply instantiate one of the derived classes, using
	/// a unique identifying string as the first parameter.
	/// In order to retrieve and modify the current value, use
	/// the Value property that is specific to each derived type.
	/// <p>
	/// Optional support methods are provided for storing and retrieving
	/// Forms (windows).  Objects of all Types can easily have
	/// their current values saved to the system Registry
	/// and restored at a later time, thereby keeping
	/// their current state across program invocations.
	/// </p>
	/// <p>
	/// Each concrete implementation has a static Property called RegistryKeyPath
	/// which defines the registry path under which the specific subcategory
	/// of sticky values is stored.  This Property can be modified as needed
	/// without the need to recreate any StickyValue objects already created.
	/// However, it is probably best to finalize the registry key paths
	/// and deploy an uninstaller along with any new releases of your software
	/// to ensure that the proper registry keys are removed when your software
	/// is uninstalled.
	/// </p>
	/// </summary>
	public abstract class StickyValue
	{
		#region Class StickyValue Members

		#region RegistryKeyPath Property

		/// <summary>
		/// Root for every sticky subkey. The derived classes combine their own static paths from
		/// it each time they are used.
		/// </summary>
		protected static string stickyRootRegKeyPath = @"Software\Example Vendor\Sticky Values";

		/// <summary>
		/// Gets or sets the base path for sticky value
		/// subkeys in the Registry.  Note that this value
		/// is the same for all instances of all derived classes,
		/// affecting all StickyValue patterns, not just a
		/// particular type.  Thus, any change to this value will
		/// cause the program to ignore registry information stored
		/// under the the previous key path.
		/// </summary>
		/// <value>Registry Key path for sticky values</value>
		/// <remarks>StickyValue objects can be declared before
		/// the value of RegistryKeyPath is set, however, they
		/// can only be used if the RegistryKeyPath is set
		/// correctly at the desired time.</remarks>
		public static string RegistryKeyPath
		{
			get { return stickyRootRegKeyPath; }
			set { stickyRootRegKeyPath = value; }
		}

		#endregion

		#endregion // Class StickyValue Members

		#region registryName

		protected string registryName;

		#endregion

		#region Constructor StickyValue(string)

		/// <summary>
		/// Initializes a new instance of the StickyValue class
		/// with the string id as the name of the sticky value
		/// to be stored or retrieved.
		/// </summary>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <remarks>
		/// <p>
		/// The id specified for the new object must be a unique name
		/// for the new object.  Storage of sticky values is implemented
		/// in the registry so that all sticky values will persist across
		/// sessions; therefore, two instances of the subclasses of this class
		/// must not use the same id value unless they are to refer to the same
		/// sticky value.
		/// </p>
		/// <p>
		/// In objects that specify a default value, the value of the Value property
		/// will be that default value as long as no value has been stored
		/// under the given id.
		/// </p>
		/// </remarks>
		protected StickyValue(string id)
		{
			// The null check has to come before Trim, which would otherwise throw a
			// NullReferenceException instead of the documented ArgumentNullException.
			if (id == null)
			{
				throw new ArgumentNullException("id", "Cannot create a sticky value with null ID");
			}
			else
			{
				// Trimming means " width " and "width" name the same registry value.
				id = id.Trim();
			}

			// Checked after trimming, so an id of only whitespace is rejected as empty.
			if (id.Length == 0)
			{
				throw new ArgumentException("Cannot use empty string as a sticky value ID", "id");
			}

			// The registry value name is fixed here once. Later changes to the id string cannot
			// affect it.
			this.registryName = RegistryHelper.MakeValidName(id);
		}

		#endregion
	}

	#endregion

	#region Class StickyBool

	/// <summary>
	/// Class for making Bool values sticky.  That is the values persist
	/// using Windows Registry.
	/// </summary>
	/// <seealso cref="StickyValue"/>
	public class StickyBool: StickyValue
	{
		#region Class StickyBool Members

		/// <summary>
		/// Path.Combine is used only to join with a backslash. For example, the default root gives
		/// "Software\Example Vendor\Sticky Values\booleans". The value is computed from the root
		/// each time it is read.
		/// </summary>
		protected static string boolRegKeyPath { get { return Path.Combine(StickyValue.stickyRootRegKeyPath, "booleans"); } }	// Storage for bool values

		#region RegistryKeyPath Property

		/// <summary>
		/// Gets or sets the registry path for sticky bool values
		/// </summary>
		/// <value>Registry Key path for sticky bool values</value>
		/// <exception cref="InvalidOperationException">Attempt to set a new value</exception>
		/// <remarks>Use StickyValue.RegistryKeyPath to set the path.</remarks>
		/// <seealso cref="StickyValue.RegistryKeyPath"/>
		public static new string RegistryKeyPath
		{
			get { return StickyBool.boolRegKeyPath; }
			// Setting is rejected because the subkey is derived from the shared root. Only
			// StickyValue.RegistryKeyPath may be assigned.
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#endregion // Class StickyBool Members

		#region defaultValue

		private bool defaultValue;

		#endregion

		#region Constructor StickyBool(string, bool)

		/// <summary>
		/// Initializes a new instance of StickyBool given a string identifier and a default value.
		/// </summary>
		/// <param name="id">Name of the sticky value to be created or accessed</param>
		/// <param name="defaultValue">Value of the sticky value if it has never previously been stored.</param>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <seealso cref="StickyValue.StickyValue"/>
		public StickyBool(string id, bool defaultValue) : base(id)
		{
			this.defaultValue = defaultValue;
		}

		#endregion

		#region Value Property

		/// <summary>
		/// Gets or sets the value of a StickyBool newly created or last value stored under the given id.
		/// </summary>
		/// <value>bool value, default value if never previously stored, under the RegistryKeyPath and under the value id name.</value>
		public bool Value
		{
			// Reads straight from HKEY_CURRENT_USER on every access. Nothing is cached, so another
			// instance with the same id sees the change at once.
			get
			{
				return RegistryHelper.GetBool(registryName, boolRegKeyPath, defaultValue, Registry.CurrentUser, 1);
			}

			set
			{
				RegistryHelper.SetBool(value, registryName, boolRegKeyPath, Registry.CurrentUser, 1);
			}
		}

		#endregion
	}

	#endregion

	#region Class StickyInt

	/// <summary>
	/// Class for making Int values sticky.  That is the values persist
	/// using Windows Registry.
	/// </summary>
	/// <seealso cref="StickyValue"/>
	public class StickyInt: StickyValue
	{
		#region Class StickyInt Members

		/// <summary>
		/// Bool, int, string and the other kinds use separate subkeys. The same id can therefore
		/// hold one value of each kind without collision.
		/// </summary>
		protected static string intRegKeyPath { get { return Path.Combine(StickyValue.stickyRootRegKeyPath, "integers"); } }	// Storage for int values

		#region RegistryKeyPath Property

		/// <summary>
		/// Gets or sets the registry path for sticky int values
		/// </summary>
		/// <value>Registry Key path for sticky int values</value>
		/// <exception cref="InvalidOperationException">Attempt to set a new value</exception>
		/// <remarks>Use StickyValue.RegistryKeyPath to set the path.</remarks>
		/// <seealso cref="StickyValue.RegistryKeyPath"/>
		public static new string RegistryKeyPath
		{
			get { return StickyInt.intRegKeyPath; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#endregion // Class StickyInt Members

		#region defaultValue

		private int defaultValue;

		#endregion

		#region Constructor StickyInt(string, int)

		/// <summary>
		/// Initializes a new instance of StickyInt given a string identifier and a default value.
		/// </summary>
		/// <param name="id">Name of the sticky value to be created or accessed</param>
		/// <param name="defaultValue">Value of the sticky value if it has never previously been stored.</param>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <seealso cref="StickyValue.StickyValue"/>
		public StickyInt(string id, int defaultValue) : base(id)
		{
			this.defaultValue = defaultValue;
		}

		#endregion

		#region Value Property

		/// <summary>
		/// Gets or sets the value of a StickyInt, newly created or last value stored under the given id.
		/// </summary>
		/// <value>int value, default value if never previously stored, under the RegistryKeyPath and under the value id name.</value>
		public int Value
		{
			get
			{
				// The default is returned whenever nothing has yet been stored under this name.
				return RegistryHelper.GetInt(registryName, intRegKeyPath, defaultValue, Registry.CurrentUser, 1);
			}

			set
			{
				RegistryHelper.SetInt(value, registryName, intRegKeyPath, Registry.CurrentUser, 1);
			}
		}

		#endregion
	}

	#endregion

	#region StickyString

	/// <summary>
	/// Class for making string values sticky.  That is the values persist
	/// using Windows Registry.
	/// </summary>
	/// <seealso cref="StickyValue"/>
	public class StickyString : StickyValue
	{
		#region Class StickyString Members

		/// <summary>
		/// StickyPath also stores under this subkey. A StickyPath and a StickyString with the same
		/// id read and write the same value.
		/// </summary>
		protected static string stringRegKeyPath { get { return Path.Combine(StickyValue.stickyRootRegKeyPath, "strings"); } }	// Storage for string values

		#region RegistryKeyPath Property

		/// <summary>
		/// Gets or sets the registry path for sticky string values
		/// </summary>
		/// <value>Registry Key path for sticky string values</value>
		/// <exception cref="InvalidOperationException">Attempt to set a new value</exception>
		/// <remarks>Use StickyValue.RegistryKeyPath to set the path.</remarks>
		/// <seealso cref="StickyValue.RegistryKeyPath"/>
		public static new string RegistryKeyPath
		{
			get { return StickyString.stringRegKeyPath; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#endregion // Class StickyString Members
		
		#region defaultValue

		/// <summary>
		/// Stores the provided default value for the sticky string.
		/// </summary>
		protected string defaultValue;

		#endregion

		#region Constructor StickyString(string, string)

		/// <summary>
		/// Initializes a new instance of StickyString given a string identifier and a default value.
		/// </summary>
		/// <param name="id">Name of the sticky value to be created or accessed</param>
		/// <param name="defaultValue">Value of the sticky value if it has never previously been stored.</param>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <seealso cref="StickyValue.StickyValue"/>
		public StickyString(string id, string defaultValue) : base(id)
		{
			this.defaultValue = defaultValue;
		}

		#endregion

		#region Value Property

		/// <summary>
		/// Gets or sets the value of a StickyString, newly created or last value stored under the given id.
		/// </summary>
		/// <value>string value, default value if never previously stored, under the RegistryKeyPath and under the value id name.</value>
		public virtual string Value
		{
			get
			{
				// defaultValue may be null, because the constructor does not check it.
				return RegistryHelper.GetString(registryName, stringRegKeyPath, defaultValue, Registry.CurrentUser, 1);
			}

			set
			{
				RegistryHelper.SetString(value, registryName, stringRegKeyPath, Registry.CurrentUser, 1);
			}
		}

		/// <summary>
		/// Empties the sticky value.
		/// </summary>
		public void Clear()
		{
			// Deleting the value, rather than writing an empty string, makes the next read return
			// defaultValue again.
			RegistryHelper.DeleteValueOK(Registry.CurrentUser, registryName, stringRegKeyPath, 1);
		}

		#endregion
	}

		#endregion

	#region StickyPath

	/// <summary>
	/// Class for making path strings sticky.
	/// </summary>
	/// <seealso cref="StickyString"/>
	public class StickyPath : StickyString
	{
		#region RegistryKeyPath Property

		/// <summary>
		/// Gets or sets the registry path for sticky path values
		/// </summary>
		/// <value>Registry Key path for sticky path values</value>
		/// <exception cref="System.InvalidOperationException">Attempt to set a new value</exception>
		/// <remarks>Use StickyValue.RegistryKeyPath to set the path.</remarks>
		/// <seealso cref="StickyValue.RegistryKeyPath"/>
		public static new string RegistryKeyPath
		{
			// This returns the string subkey, not a separate one, so paths share their namespace
			// with StickyString.
			get { return StickyString.stringRegKeyPath; }
			set { throw new System.InvalidOperationException(); }
		}

		#endregion

		#region Constructors StickyPath(id,folder,subfolder), StickyPath(id,folder), StickyPath(id,other)

		/// <summary>
		/// Initializes a new instance of the StickyPath class.
		/// </summary>
		/// <param name="id">Name of the sticky value to be created or accessed</param>
		/// <param name="specialFolder">Folder under which the Path will exist</param>
		/// <param name="subFolderPath">Optional path below the special folder</param>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <seealso cref="StickyValue.StickyValue"/>
		public StickyPath(string id, Environment.SpecialFolder specialFolder, string subFolderPath) : base(id, GetFolderPath(specialFolder, subFolderPath) )
		{}

		/// <summary>
		/// A null subfolder makes the default the special folder itself.
		/// </summary>
		public StickyPath(string id, Environment.SpecialFolder specialFolder) : this(id, specialFolder, null)
		{}
		/// <summary>
		/// Initializes a new instance of the StickyPath class using the
		/// current value of the provided StickyPath as the default value.
		/// </summary>
		public StickyPath(string id, StickyPath original) : base( id, original.Value )
		{}

		#endregion

		#region Value Property

		/// <summary>
		/// Gets or sets the value of a StickyPath, newly created or last value stored under the given id.
		/// When a file path is set, its folder is stored.
		/// </summary>
		/// <value>Path value, default value if never previously stored, under the RegistryKeyPath and under the value id name.</value>
		public override string Value
		{
			get
			{
				return base.Value;
			}

			set
			{
				// An existing directory is stored as given. Anything else is treated as a file
				// path, and its parent folder is stored instead. For example, "C:\Docs\a.txt"
				// stores "C:\Docs". A directory that does not exist yet is reduced to its parent
				// as well.
				if (Directory.Exists(value))
				{
					base.Value = value;
				}
				else
				{
					base.Value =System.IO.Path.GetDirectoryName(value);
				}
			}
		}

		#endregion

		#region Private Methods

		private static string GetFolderPath(Environment.SpecialFolder rootFolder, string subPath)
		{
			string rootPath = Environment.GetFolderPath(rootFolder);
			// With no sub path, the bare special-folder path is the default.
			if(subPath == null)
				return rootPath;
			else
				return System.IO.Path.Combine(rootPath, subPath);
		}
		#endregion
	}

		#endregion

	#region Class StickyPoint

	/// <summary>
	/// Class for making Form locations sticky
	/// using the Registry to store X and Y values.
	/// </summary>
	/// <seealso cref="StickyValue"/>
	public class StickyPoint : StickyValue
	{
		#region Class StickyPoint Members

		/// <summary>
		/// Registry location under which sticky Point values are stored.
		/// </summary>
		private static string pointRegKeyPath { get { return Path.Combine(StickyValue.stickyRootRegKeyPath, "points"); } }	// Storage for Point values

		#region RegistryKeyPath Property

		/// <summary>
		/// Gets or sets the registry path for sticky Point values
		/// </summary>
		/// <value>Registry Key path for sticky Point values</value>
		/// <exception cref="InvalidOperationException">Attempt to set a new value</exception>
		/// <remarks>Use StickyValue.RegistryKeyPath to set the path.</remarks>
		/// <seealso cref="StickyValue.RegistryKeyPath"/>
		public static new string RegistryKeyPath
		{
			get { return StickyPoint.pointRegKeyPath; }
			set { throw new InvalidOperationException(); }
		}

		#endregion

		#endregion // Class StickyPoint Members

		#region defaultValue

		private Point defaultValue;

		#endregion

		#region Constructor StickyPoint(string, Point)

		/// <summary>
		/// Initializes a new instance of StickyPoint given a string identifier and a default value.
		/// </summary>
		/// <param name="id">Name of the sticky value to be created or accessed</param>
		/// <param name="defaultValue">Value of the sticky value if it has never previously been stored.</param>
		/// <exception cref="ArgumentNullException">id is null</exception>
		/// <exception cref="ArgumentException">id is one or more empty strings</exception>
		/// <seealso cref="StickyValue.StickyValue"/>
		public StickyPoint(string id, Point defaultValue) : base(id)
		{
			this.defaultValue = defaultValue;
		}

		#endregion

		#region Value Property

		/// <summary>
		/// Gets or sets the value of a StickyPoint, newly created or last value stored under the given id.
		/// </summary>
		/// <value>Point value, default value if never previously stored, under the RegistryKeyPath and under the value id name.</value>
		public Point Value
		{
			get
			{
				// Each property read makes two separate registry reads.
				return new Point(X,Y);
			}
			set
			{
				// X and Y are written as two registry values, so the pair is not updated
				// atomically. If the second write fails, the stored point is left mixed.
				X = value.X;
				Y = value.Y;
			}
		}

		/// <summary>
		/// Gets or sets the X value in the sticky Point.
		/// </summary>
		private int X
		{	
			get
			{
				// Value names get a suffix of " X" or " Y" on the id. For example, id "Main" is
				// stored as "Main X" and "Main Y" under the points subkey.
				return RegistryHelper.GetInt(registryName + " X" , pointRegKeyPath, defaultValue.X, Registry.CurrentUser, 2);
			}
			set
			{
				RegistryHelper.SetInt(value, registryName + " X", pointRegKeyPath, Registry.CurrentUser, 2);
			}
		}
		/// <summary>
		/// Gets or sets the Y value in the sticky Point.
		/// </summary>
		private int Y
		{	
			get
			{
				return RegistryHelper.GetInt(registryName + " Y" , pointRegKeyPath, defaultValue.Y, Registry.CurrentUser, 2);
			}
			set
			{
				RegistryHelper.SetInt(value, registryName + " Y", pointRegKeyPath, Registry.CurrentUser, 2);
			}
		}

		#endregion
	}

	#endregion
}
