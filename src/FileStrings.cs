using System;
using System.ComponentModel ;
using System.IO;
using System.Text;
using System.Windows.Forms ;
using System.Runtime.InteropServices;
using System.Collections.Generic ;
using System.Text.RegularExpressions ;
using Microsoft.Win32 ;

namespace GalsaTor
{
	/// <summary>
	/// Reads an INI file as a list of key-value pairs. Writes or deletes key-value pairs to an INI file.
	/// </summary>
	/// <remarks>V 0.0.0.1 created for use in LorroVik applications.</remarks>
	public class IniFile
	{
		/// <summary>
		/// The full path to the INI file.
		/// </summary>
		private string filePath ;
		/// <summary>
		/// Demand creates a two-dimensional dictionary with key = section and value = a dictionary of key-value pairs
		/// </summary>
		/// <param name="filePath">The full path to the INI file to read. See remarks.</param>
		public IniFile(string filePath)
		{
			// The profile API looks in the Windows folder when it is given a bare file name. The
			// path is therefore always expanded to a full path first.
			this.filePath = Path.GetFullPath(filePath);
		}
		// IniFile...
		//
		#region -- Win32 API Wrapper Functions
		//
		[DllImport("kernel32", CharSet=CharSet.Unicode, SetLastError=true)]
		static extern int GetPrivateProfileString(string sectionName, string key, string defaultValue, 
			char[] buffer, int bufferSize, string filePath);
	
		[DllImport("kernel32", CharSet=CharSet.Unicode, SetLastError=true)]
		static extern int WritePrivateProfileString(string sectionName, string key, string value, string filePath);
		//
		#endregion
		/// <summary>
		/// Gets the section names from an INI file.
		/// </summary>
		/// <returns>An array of section names.</returns>
		/// <remarks>
		/// This method could be implemented as an overload of GetSectionNames(filePath) that passes
		/// this.FilePath as the filePath.
		/// </remarks>
		public static string[] GetSectionNames(string filePath)
		{
			// A null section and key return all section names. The list ends in two nulls, hence
			// termNullCount 2.
			return ReadIni(filePath, null, null, "", 2) ;
		}
		//
		/// <summary>
		/// Gets the key names from a INI file, for a specified section.
		/// </summary>
		/// <param name="sectionName">The section of the key or value to be returned.</param>
		/// <returns>An array of key names found in the specified section.</returns>
		/// <remarks>
		/// This method could be implemented as an overload of GetKeys(sectionName) that passes
		/// this.FilePath as the filePath.
		/// </remarks>
		public static string[] GetKeys(string filePath, string sectionName)
		{
			if (sectionName == null)
				throw new ArgumentNullException("sectionName", "Please provide the name of the INI file [section] to read.") ;
			string[] keys = ReadIni(filePath, sectionName, null, "", 2) ;
			// A lone empty string is how a missing or empty section comes back, so it becomes an
			// empty array.
			if (keys.Length == 1 && keys[0].Length == 0)
				return new string[0] ;
			return keys ;
		}
		//
		/// <summary>
		/// Gets a string from an INI file.
		/// </summary>
		/// <param name="sectionName">The section of the key or value to be returned.</param>
		/// <param name="key">The key corresponding to the desired value.</param>
		/// <param name="defaultValue">The value to be returned if the section or key do not exist.</param>
		/// <returns>The matching value as a string, or the default value.</returns>
		/// <remarks>
		/// This method could be implemented as an overload of GetValue(filePath, sectionName, key, defaultValue).
		/// </remarks>
		public static string GetValue(string filePath, string sectionName, string key, string defaultValue)
		{
			if (sectionName == null)
				throw new ArgumentNullException("sectionName", "Please provide the name of the INI file [section] to read.") ;
			if (key == null)
				throw new ArgumentNullException("key", "Please provide the INI file key= value to read.") ;
			// A single value ends in one null, so termNullCount is 1.
			string[] results = ReadIni(filePath, sectionName, key, defaultValue, 1);
			switch(results.Length)
			{
			// No strings means nothing was read, and empty is returned rather than the default.
			case 0 :
				return string.Empty ;
			case 1 :
				return results[0] ;
			default :
				throw new Exception(string.Format("Failed to read INI value, found {0} strings when expecting one.", results.Length)) ;
			}
		}
		//
		/// <summary>
		/// Sets the key-value pair for the specified section.
		/// </summary>
		/// <param name="sectionName">The section for which the value is to be set.</param>
		/// <param name="key">The name of the key to be set.</param>
		/// <param name="value">The string value to be set.</param>
		/// <remarks>
		/// This method could be implemented as an overload of SetValue(filePath, sectionName, key, value).
		/// </remarks>
		public static void SetValue(string filePath, string sectionName, string key, string value)
		{
			if (key == null)
				throw new ArgumentNullException("key", "Please provide the INI file key= value to write.") ;
			// Keys with surrounding whitespace are refused when written.
			if (key.Trim() != key)
				throw new ArgumentException("Cannot write an INI file value with a key having leading or trailing whitespace.") ;
			if (value == null)
				throw new ArgumentNullException("value", "Please provide a string value to write to the INI file.") ;
			WriteIni(filePath, sectionName, key, value) ;
		}
		//
		/// <summary>
		/// Deletes a section from an INI file.
		/// </summary>
		/// <param name="sectionName">The name of the section to be deleted.</param>
		/// <remarks>
		/// This method could be implemented as an overload of DeleteSection(sectionName) that passes
		/// this.FilePath as the filePath.
		/// </remarks>
		public static void DeleteSection(string filePath, string sectionName)
		{
			// A null key makes WritePrivateProfileString delete the whole section.
			WriteIni(filePath, sectionName, null, "");
		}
		//
		/// <summary>
		/// Deletes a key from an INI file, except that v1 (at least) does not delete the key.
		/// </summary>
		/// <param name="sectionName">The section of the key or value to be deleted.</param>
		/// <param name="key">The key to be deleted.</param>
		/// <remarks>
		/// This method could be implemented as an overload of DeleteKey(sectionName, key) that passes
		/// this.FilePath as the filePath.
		/// </remarks>
		public static void DeleteKey(string filePath, string sectionName, string key)
		{
			if (key == null)
				throw new ArgumentNullException("key", "Please provide the INI file key= value to write.") ;
			// A null value makes WritePrivateProfileString delete just this key.
			WriteIni(filePath, sectionName, key, null) ;
		}
		//
		/// <summary>
		/// Gets the section names from an INI file.
		/// </summary>
		/// <returns>An array of section names.</returns>
		public string[] GetSectionNames()
		{
			return GetSectionNames(filePath) ;
		}
		//
		/// <summary>
		/// Gets the specified section's key-value pairs from an INI file.
		/// </summary>
		/// <returns>A dictionary of key names and string values.</returns>
		public Dictionary<string, string> GetSection(string sectionName)
		{
			string[] keys = GetKeys(filePath, sectionName) ;
			Dictionary<string, string> pairs = new Dictionary<string, string>(keys.Length) ;
			foreach (string key in keys)
			{
				// Empty entries from the list are skipped so that no empty key is added.
				if (key.Length == 0)
					continue ;
				// The key was just listed from the file, so this default is not expected to be
				// returned.
				string val = GetValue(filePath, sectionName, key, "Error - default value never used") ;
				pairs.Add(key, val) ;
			}
			return pairs ;
		}
		//
		/// <summary>
		/// Gets a string corresponding to the key from the specified section.
		/// </summary>
		/// <param name="sectionName">The section to be examined.</param>
		/// <param name="key">The key to be matched within the section.</param>
		/// <param name="defaultValue">A default value to be used if there is no matching key or value.</param>
		/// <returns>The matching value as a string, or the default value.</returns>
		public string GetValue(string sectionName, string key, string defaultValue)
		{
			return GetValue(filePath, sectionName, key, defaultValue) ;
		}
		//
		/// <summary>
		/// Sets the key-value pair for the specified section.
		/// </summary>
		/// <param name="sectionName">The section for which the value is to be set.</param>
		/// <param name="key">The name of the key to be set.</param>
		/// <param name="value">The string value to be set.</param>
		public void SetValue(string sectionName, string key, string value)
		{
			SetValue(filePath, sectionName, key, value);
		}
		//
		/// <summary>
		/// Clears the value from the section's key-value pair.
		/// </summary>
		/// <param name="sectionName">The section to contain the value.</param>
		/// <param name="key">The name of the key to be cleared.</param>
		public void ClearValue(string sectionName, string key)
		{
			DeleteKey(filePath, sectionName, key);
		}	
		//
		/// <summary>
		/// Deletes a section from an INI file.
		/// </summary>
		/// <param name="sectionName">The name of the section to be deleted.</param>
		public void DeleteSection(string sectionName)
		{
			DeleteSection(filePath, sectionName) ;
		}
		//
		/// <summary>
		/// Returns a file path relative to the INI file folder path, when that is the applicable folder path for the file path.
		/// </summary>
		/// <param name="filePath">A fully qualified file path for which a relative path is required.</param>
		/// <returns>The relative file path, or the full file path.</returns>
		/// <remarks>
		/// The rooted part of the relative path is replaced by ".\", representing the INI file's
		/// folder path.
		/// </remarks>
		public string GetRelativePath(string filePath)
		{
			// A trailing separator is appended so a sibling folder that shares a prefix, such as
			// "C:\App2", does not match "C:\App".
			string relativePath = Path.GetDirectoryName(this.filePath) + Path.DirectorySeparatorChar ;
			string fullFilePath = Path.GetFullPath(filePath) ;
			if (fullFilePath.ToLower().StartsWith(relativePath.ToLower()))
			{
				// For example, with the INI file at "C:\App\s.ini", "C:\App\data\x.txt" becomes
				// ".\data\x.txt".
				return ".\\" + fullFilePath.Substring(relativePath.Length) ;
			}
			else
			{
				return fullFilePath ;
			}
		}
		//
		/// <summary>
		/// Returns a file path expanded with reference to the INI file folder path, when the version ".\..." is supplied.
		/// </summary>
		/// <param name="filePath">A fully qualified file path for which a relative path is required.</param>
		/// <returns>The full file path.</returns>
		public string GetFullPath(string filePath)
		{
			if (! filePath.StartsWith(".\\"))
				return Path.GetFullPath(filePath) ;
			string iniFolderPath = Path.GetDirectoryName(this.filePath) ;
			// Combine keeps the ".\" part, and GetFullPath then collapses it into the INI folder.
			filePath = Path.Combine(iniFolderPath, filePath) ;
			return Path.GetFullPath(filePath) ;
		}
		//
		/// <summary>
		/// Gets the section names or the section keys or a key value from an INI file.
		/// </summary>
		/// <param name="filePath">The path to the INI file to be read.</param>
		/// <param name="sectionName">The section of the key or value to be read, or else null pointer to read the section names only.</param>
		/// <param name="key">The key corresponding to the desired value, or else null pointer to read the section keys only.</param>
		/// <param name="defaultValue">A default value if neither value is read, and also returned in the last (termNullCount) entries as described.</param>
		/// <param name="termNullCount">One, to read key values, or two to read the section keys or section names.</param>
		/// <remarks>
		///  At one time the size of the buffer was determined with GetPrivateProfileSectionNames, but the algorithm
		///  can't be easily extrapolated to handle single key values.
		///  Besides, "Values larger than 32,767 bytes may cause the system to stop responding or to become unstable." so
		///  we ignore values larger than 1 MB, except to read the entire section worth.
		///  http://support.microsoft.com/kb/2006065
		/// Treating all public, private and protected members of System.Environment as both supported and
		/// dependable, the following undocumented limitations and bugs have been found to exist once v1 is released...
		/// <list type="bullet">
		///  <item>
		///  If a section has no keys, a zero-length string is returned in the output array and the defaultValue
		///  is ignored.
		///  </item>
		///  <item>
		///  An output array consisting only of a zero-length string indicates that the file is empty.
		///  </item>
		///  <item>
		///  If the file is empty, a zero-length string is returned in the output array and the defaultValue
		///  is ignored.
		///  </item>
		///  <item>
		///  The API is not well suited to supplying a default value for section keys, since then there is no way
		///  to obtain no keys from a non-existing section.
		///  </item>
		/// </list>
		///  Parameters are not as documented in:
		///  http://msdn.microsoft.com/library/en-us/Win32sdk/hh/Win32sdk/system/ApiRef/KernelFunc/GetPrivateProf_28b8.htm
		/// </remarks>
		/// <returns>A list of strings, one key per string; the default value if nothing else is read.</returns>
		private static string[] ReadIni(string filePath, string sectionName, string key, string defaultValue, int termNullCount)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath", "Please provide the path of an INI file to read.") ;
			}
			if(defaultValue == null)
			{
				throw new ArgumentNullException("defaultValue", "The default value for an INI string can be blank, but not null.") ;
			}
			//
			//  We're not going to check that that defaultValue is longer than termNullCount, let just trust
			//  to the caller to use this routine correctly and in a machine independent way.
			//
			//  Because we avoid using Invariant and Current Culture, and instead use the language-independent English compare "OIC",
			//  we should be OK here, but just in case we trim the incoming values -- that makes sure that none of the trimmed
			//  strings need culture-dependent comparisons.
			//
			defaultValue = defaultValue.Trim() ;
			// Adding one and one, since both sides get a NULL plus one for the targeted NULL(s).
			int bufferSize = termNullCount + 261 ;
			char[] buffer = new char[bufferSize];
			//
			//  However, for reading only, we can substitute a default value into the buffer although we assume
			//  the defaultValue in the buffer will be distinguishable from any real string value in the entry also,
			//  otherwise it would be impossible to determine whether the section or key value exists or not.
			int result = GetPrivateProfileString(sectionName, key, defaultValue, buffer, bufferSize, filePath);
			int winError = Marshal.GetLastWin32Error();
			// A full buffer is reported as size-1 for a single value and size-2 for a list. That
			// return means the data may be cut off, so the buffer is doubled and read again until
			// it fits.
			while (result == bufferSize-termNullCount)
			{
				//  Use a very large buffer resize step to reduce the number of re-sizes to a typical minimum of one.
				bufferSize *= 2 ;
				buffer = new char[bufferSize] ;
				result = GetPrivateProfileString(sectionName, key, defaultValue, buffer, bufferSize, filePath);
				winError = Marshal.GetLastWin32Error();
			}
			// Apparently, Win32 error reporting is not synchronized with the return value... so just ignore
			// the win32 error when the API returns data anyway... Win32Exception does not provide any way
			// to override the defaultValue when the file does not exist. Therefore we need to check the win32
			// error here.
			if (winError == 2)
				return new string[] { defaultValue } ;
			// The returned count excludes the terminating nulls, so they are added back for
			// MakeStrings to see.
			return MakeStrings(buffer, result+termNullCount);
		}
		//
		/// <summary>
		/// Interprets a trailing-null character-array to create a string list of one string per element, ignoring the trailing empty string.
		/// </summary>
		/// <param name="buffer">A character array containing null-terminated strings, possibly ending with an empty string, otherwise ending with two nulls.</param>
		/// <param name="charCount">The number of significant characters in the array, including either one or two trailing null characters.</param>
		/// <returns>A string list containing all of the null-separated elements in the array</returns>
		/// <remarks>
		///  One public or private member of GetPrivateProfile() returns an empty list followed only by a null when no other strings are returned.
		///  Unfortunately GetPrivateProfile() does not provide a delegate function that sizes the buffer appropriately, but only reports when the
		///  buffer was too small; the caller has to allocate a buffer that covers any possible case.
		/// </remarks>
		private static string [] MakeStrings(char[] buffer, int charCount)
		{
			List<string> strings = new List<string>();
			int startIndex = 0 ;
			//  Break out of this loop only when one or two consecutive null characters are found.
			for (int endIndex = 0; endIndex < charCount; ++endIndex)
			{
				if (buffer[endIndex] == 0)
				{
					// A null right after a previous terminator is the second null of a list's end,
					// so parsing stops there.
					if (endIndex == startIndex)
					{
						// A single directly preceding empty string can be the buffer from GetPrivateProfileString() when nothing else is found.
						return strings.ToArray() ;
					}
					string result = new string(buffer, startIndex, endIndex-startIndex) ;
					strings.Add(result) ;
					// to continue, reset the startIndex
					startIndex = endIndex+1 ;
				}
			}
			// A single value ends with one null. It is added in the loop, and parsing ends when
			// the count is reached.
			return strings.ToArray() ;
		}
		//
		/// <summary>
		/// Writes the INI file [sectionName] section key=value with the specified strings --
		/// or deletes an [sectionName] section key [= ......] pair, or the [sectionName] section.
		/// </summary>
		/// <param name="filePath">A fully qualified path to the INI file to be adjusted.</param>
		/// <param name="sectionName">The name of the [section] within the INI file.</param>
		/// <param name="key">The desired key to be associated with a value, within the specified section.</param>
		/// <param name="value">The string to be written to the key.</param>
		/// <remarks>
		///  MSDN states that file operations may throw System.IO.IOException or System.Security.SecurityException;
		///  This code doesn't catch either unless those exceptions result from a Win32 Exception, so those
		///  probably result from a non-Win32 API call, in which case runtime termination due to the 
		///  unhandled exception is probably appropriate.
		///  Due to caching of data in the kernel implementation, data written by one process can sometimes
		///  not be immediately read by another process. 
		///  File paths that include directories that don't exist are never valid; they cannot be created.
		/// </remarks>
		private static void WriteIni(string filePath, string sectionName, string key, string value)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath", "Please provide the path of an INI file to write.") ;
			if (sectionName == null)
				throw new ArgumentNullException("sectionName", "Please provide the name of the INI file [section] to write.") ;
			// A zero return means the write failed. The last Win32 error must be read before any
			// other API call.
			if (WritePrivateProfileString(sectionName, key, value, filePath) == 0)
			{
				int error = Marshal.GetLastWin32Error();
				//  Use Win32Exception to get a usable error message.
				Win32Exception win32Exception = new Win32Exception(error);
				string message = string.Format("Failed to write \"[{0}]{1}={2}\" in \"{3}\"{4}{4}{5}",
					sectionName, key, value, filePath, Environment.NewLine, win32Exception.Message);
				// The message includes the section, key, value, file and system text so the
				// failing write can be identified.
				throw new Win32Exception(error, message);
			}
		}
	}
	
	/// <summary>
	/// Supports once-per-install or once-per-update activities.
	/// </summary>
	public abstract class OncePerInstall
	{
		/// <summary>
		/// The registry sub-key path below the current user's key.
		/// </summary>
		private string subKeyPath ;
		/// <summary>
		/// The current application version.
		/// </summary>
		private Version currentVersion ;
		/// <summary>
		/// Performs a differential install from one version to another.
		/// </summary>
		/// <param name="dialogOwner">To allow a message box or dialog to be modal relative to the user's screen context.</param>
		/// <param name="fromVersion">The version of the assembly that was most recently executed before this run.</param>
		/// <param name="toVersion">The version of the assembly being installed.</param>
		/// <returns>True if the install ran ok.</returns>
		protected abstract bool UpdateInstall(IWin32Window dialogOwner, Version fromVersion, Version toVersion) ;
		/// <summary>
		/// Adds checking for the first run of a given install or upgrade of an application.
		/// </summary>
		/// <param name="subKeyPath">A registry key sub-path to which the first run should be attributed.</param>
		/// <param name="currentVersion">The current application version.</param>
		/// <remarks>
		/// This class is useful for starting versions of your application that require the user's input
		/// to select choices which, once selected, should theoretically persist through future versions.
		/// To use this class, do the following...
		/// 1) In a Release build in a class library that will be part of the release, create a
		/// derived class like...
		/// public class OncePerInstallSample : OncePerInstall
		/// {
		///		protected override bool UpdateInstall(IWin32Window dialogOwner, Version fromVersion, Version toVersion)
		///		{
		///			//  This function is called only on an install (new, upgrade or downgrade).
		///		}
		/// }
		/// 2) Modify the build release to include the new assembly from (1)
		/// 3) Add a reference to the assembly from (1) to the application.
		/// 4) At program start, before using any application data, check the install state...
		///		OncePerInstallSample upgrade = new OncePerInstallSample("Lorrovik Systems\\MyApplication", Version) ;
		///		upgrade.CheckForFirstRun(dialogOwner) ;
		/// </remarks>
		public OncePerInstall(string subKeyPath, Version currentVersion)
		{
			if (currentVersion == null)
				throw new ArgumentNullException("currentVersion", "Please provide the application's current version.") ;
			// The sub-key is stored as given and is read under the current user's registry hive.
			this.subKeyPath = subKeyPath ;
			this.currentVersion = currentVersion ;
		}
		/// <summary>
		/// Checks the install date versus the first run date; if the first run has not been done, calls the required differential install overload.
		/// </summary>
		/// <param name="dialogOwner">The owner of any dialog windows displayed to the user.</param>
		/// <remarks>
		/// This class' abstract method is called whenever it is determined that the current assembly
		/// is the first valid assembly to be executed after an install or update, as determined by 
		/// comparing the last installed date registry value to the last date and version used. Storing
		/// both date and version is necessary because when a repair/modify install is run starting from
		/// a earlier version, the Windows installer engine may not have updated the install date.
		/// To avoid missed first-run events, be sure to always call (and if necessary, to update) this
		/// method at the earliest possible point in your application.
		/// </remarks>
		public void CheckForFirstRun(IWin32Window dialogOwner)
		{
			int libCallDepth = 1 ;
			DateTime firstRunWhen, installedWhen ;
			// The date comparison is used only when both dates can be read. Otherwise the stored
			// version decides.
			if (GetFirstRunWhenOK(out firstRunWhen, libCallDepth) &&
				GetInstalledWhenOK(out installedWhen, libCallDepth))
			{
				CheckForFirstRun(dialogOwner, installedWhen, firstRunWhen, libCallDepth) ;
			}
			else
			{
				Version firstRunVersion = null ;
				// No stored version either means this user has never completed a run, so the
				// new-install step runs.
				if (GetFirstRunVersionOK(ref firstRunVersion, libCallDepth))
				{
					CheckForFirstRun(dialogOwner, firstRunVersion, libCallDepth) ;
				}
				else
				{
					// Here we are setting the first run when/version to record a new install.
					PerformNewInstallActivities(dialogOwner, currentVersion, libCallDepth) ;
				}
			}
		}
		// OncePerInstall...
		//
		/// <summary>
		/// Performs a new install, doesn't support throwing exceptions.
		/// </summary>
		/// <param name="dialogOwner">To allow a message box or dialog to be modal relative to the user's screen context.</param>
		/// <param name="toVersion">The version of the assembly being installed.</param>
		/// <returns>True if the install ran ok.</returns>
		protected virtual bool NewInstall(IWin32Window dialogOwner, Version toVersion)
		{
			return UpdateInstall(dialogOwner, new Version(0,0,0,0), toVersion) ;
		}
		//
		/// <summary>
		/// Performs a differential install, after the install is known to have occurred after the very first run
		///  of an application, version or subversion.
		/// </summary>
		/// <param name="dialogOwner">To allow a message box or dialog to be modal relative to the user's screen context.</param>
		/// <param name="installedWhen">The date of the install.</param>
		/// <param name="firstRunWhen">The date of the first run.</param>
		/// <remarks>
		/// This version checks the first run when against the install when so that if the upgrade or
		/// downgrade is repaired with a fresh install version, the Windows installer engine won't have
		/// updated the install when or the first run values, so this version can check appropriate the 
		/// prior version against the assembly version for that type of situation.
		/// </remarks>
		private void CheckForFirstRun(IWin32Window dialogOwner, DateTime installedWhen, DateTime firstRunWhen, int libCallDepth)
		{
			// An install no later than the recorded first run has already been handled.
			if (installedWhen <= firstRunWhen)
				return ;
			Version fromVersion = new Version(0,0,0,0) ;
			// Because this overload can only be called if there was a first-run version, this won't
			// return false, etc.
			GetFirstRunVersionOK(ref fromVersion, libCallDepth) ;
			PerformUpdateInstallActivities(dialogOwner, fromVersion, currentVersion, libCallDepth) ;
		}
		//
		/// <summary>
		/// Performs a differential install, when the version of the first run differs from the current version.
		/// </summary>
		/// <param name="dialogOwner">To allow a message box or dialog to be modal relative to the user's screen context.</param>
		/// <param name="firstRunVersion">The version of the assembly that was most recently executed before this run.</param>
		private void CheckForFirstRun(IWin32Window dialogOwner, Version firstRunVersion, int libCallDepth)
		{
			// Equal versions mean this version already completed its first run.
			if (firstRunVersion == currentVersion)
				return ;
			PerformUpdateInstallActivities(dialogOwner, firstRunVersion, currentVersion, libCallDepth) ;
		}
		//
		/// <summary>
		/// Performs a new install, doesn't support throwing exceptions.
		/// </summary>
		/// <param name="dialogOwner">To allow a message box or dialog to be modal relative to the user's screen context.</param>
		/// <param name="toVersion">The version of the assembly being installed.</param>
		private void PerformNewInstallActivities(IWin32Window dialogOwner, Version toVersion, int libCallDepth)
		{
			++libCallDepth ;
			try
			{
				//  Some applications need the UI to complete for a choice between differential install results;
				//  since this can't be modal, the this operation must report false until the first run object is destroyed.
				bool installed = NewInstall(dialogOwner, toVersion) ;
				// The first run is recorded only when the install step returns true. A false
				// result or an exception makes it run again at the next start.
				if (installed)
					MarkFirstRunCompleted(toVersion, libCallDepth) ;
			}
			catch (Exception)
			{
				//  This exception probably prevents the derived class from running to completion; to allow the application
				// to start, we'll just ignore this error here; who knows, maybe it will succeed on a later attempt anyway.
				return ;
			}
		}
		//
		/// <summary>
		/// Performs a differential install, doesn't support throwing exceptions.
		/// </summary>
		/// <param name="dialogOwner">To allow a message box or dialog to be modal relative to the user's screen context.</param>
		/// <param name="fromVersion">The version of the assembly that was most recently executed before this run.</param>
		/// <param name="toVersion">The version of the assembly being installed.</param>
		private void PerformUpdateInstallActivities(IWin32Window dialogOwner, Version fromVersion, Version toVersion, int libCallDepth)
		{
			++libCallDepth ;
			try
			{
				//  Some applications need the UI to complete for a choice between differential install results;
				//  since this can't be modal, the this operation must report false until the first run object is destroyed.
				bool installed = UpdateInstall(dialogOwner, fromVersion, toVersion) ;
				if (installed)
					MarkFirstRunCompleted(toVersion, libCallDepth) ;
			}
			catch (Exception)
			{
				//  This exception probably prevents the derived class from running to completion; to allow the application
				// to start, we'll just ignore this error here; who knows, maybe it will succeed on a later attempt anyway.
				return ;
			}
		}
		//
		/// <summary>
		/// Saves data that may cause an install to be called just once.
		/// </summary>
		/// <param name="currentVersion">The version to be recorded for first-run comparison purposes.</param>
		/// <remarks>
		/// As long as install when is a later date than the first run date and version, the first run code will
		/// not detect an install of an updated or new assembly version.
		/// </remarks>
		private void MarkFirstRunCompleted(Version currentVersion, int libCallDepth)
		{
			++libCallDepth ;
			// The date is written before the version. Both writes ignore their own failures.
			SetFirstRunWhen(DateTime.Now, libCallDepth) ;
			SetFirstRunVersion(currentVersion, libCallDepth) ;
		}
		//
		//
		/// <summary>
		/// Gets the date of the first run, as an invariantly stored op:DateTime value, in OPC Schema "o" (XSD) format, using the current culture's number and date formats.
		/// </summary>
		/// <param name="when">OUT the date at which the currently installed assembly version was first run.</param>
		/// <returns>True if the lookup succeeded, otherwise false.</returns>
		private bool GetFirstRunWhenOK(out DateTime when, int libCallDepth)
		{
			++libCallDepth ;
			when = DateTime.MinValue ;
			// The stored text is parsed as a date first. The regex format is tried only when that
			// fails.
			if (GetWhenOK(firstRunWhenValueNames, ref when, libCallDepth))
				return true ;
			return GetOldFormatWhenOK(firstRunWhenValueNames, ref when, libCallDepth) ;
		}
		//
		/// <summary>
		/// Gets the version of the first run.
		/// </summary>
		/// <param name="version">REF the version of the first assembly binary to be run.</param>
		/// <returns>True if the lookup succeeded, otherwise false.</returns>
		private bool GetFirstRunVersionOK(ref Version version, int libCallDepth)
		{
			++libCallDepth ;
			return GetVersionOK(firstRunVersionValueNames, ref version, libCallDepth) ;
		}
		//
		/// <summary>
		/// Gets the date of the install, as an invariantly stored op:DateTime value, in OPC Schema "o" (XSD) format, using the current culture's number and date formats.
		/// </summary>
		/// <param name="when">OUT the date at which the currently installed assembly version was installed.</param>
		/// <returns>True if the lookup succeeded, otherwise false.</returns>
		private bool GetInstalledWhenOK(out DateTime when, int libCallDepth)
		{
			++libCallDepth ;
			when = DateTime.MaxValue ;
			if (GetWhenOK(installedWhenValueNames, ref when, libCallDepth))
				return true ;
			return GetOldFormatWhenOK(installedWhenValueNames, ref when, libCallDepth) ;
		}
		//
		/// <summary>
		/// Gets a date, as an invariantly stored op:DateTime value, in OPC Schema "o" (XSD) format, using the current culture's number and date formats.
		/// </summary>
		/// <param name="valueNames">A value name to be checked for the desired date.</param>
		/// <param name="when">REF the date read.</param>
		/// <returns>True if the lookup succeeded, otherwise false.</returns>
		private bool GetWhenOK(string[] valueNames, ref DateTime when, int libCallDepth)
		{
			++libCallDepth ;
			// A null return means neither value name exists under the sub-key.
			string whenOpc = RegistryHelper.GetString(valueNames, subKeyPath, null, Registry.CurrentUser, libCallDepth) ;
			if (whenOpc == null)
				return false ;
			try
			{
				// Values written with the "o" round-trip format parse back here.
				when = DateTime.Parse(whenOpc) ;
				return true ;
			}
			catch (Exception)
			{
				return false ;
			}
		}
		//
		/// <summary>
		/// Gets a date, as the OncePerInstall v1.0.0.12 format.
		/// </summary>
		/// <param name="valueNames">A value name to be checked for the desired date.</param>
		/// <param name="when">REF the date read.</param>
		/// <returns>True if the lookup succeeded, otherwise false.</returns>
		private bool GetOldFormatWhenOK(string[] valueNames, ref DateTime when, int libCallDepth)
		{
			++libCallDepth ;
			string dateTime = RegistryHelper.GetString(valueNames, subKeyPath, null, Registry.CurrentUser, libCallDepth) ;
			if (dateTime == null)
				return false ;
			// The groups are read in order as month, day, year, hour, minute, second.
			Regex matcher = new Regex(@"(\d+)/(\d+)/(\d+)\s+(\d+):(\d+):(\d+)") ;
			Match match = matcher.Match(dateTime) ;
			if (! match.Success)
				return false ;
			try
			{
				int grp = 1 ;
				int month = Int32.Parse(match.Groups[grp++].Value) ;
				int day = Int32.Parse(match.Groups[grp++].Value) ;
				int year = Int32.Parse(match.Groups[grp++].Value) ;
				int hour = Int32.Parse(match.Groups[grp++].Value) ;
				int minute = Int32.Parse(match.Groups[grp++].Value) ;
				int second = Int32.Parse(match.Groups[grp++].Value) ;
				when = new DateTime(year, month, day, hour, minute, second) ;
				return true ;
			}
			catch (Exception)
			{
				return false ;
			}
		}
		//
		/// <summary>
		/// Gets a version stored under the specified value names.
		/// </summary>
		/// <param name="valueNames">A value name to be checked for the desired version.</param>
		/// <param name="version">REF the version read.</param>
		/// <returns>True if the lookup succeeded, otherwise false.</returns>
		private bool GetVersionOK(string[] valueNames, ref Version version, int libCallDepth)
		{
			++libCallDepth ;
			string versionString = RegistryHelper.GetString(valueNames, subKeyPath, null, Registry.CurrentUser, libCallDepth) ;
			if (versionString == null)
				return false ;
			Regex matcher = new Regex("0*(\\d+)\\.0*(\\d+)\\.0*(\\d+)\\.0*(\\d+)") ;
			Match match = matcher.Match(versionString) ;
			if (! match.Success)
				return false ;
			try
			{
				int grp = 1 ;
				int major = Int32.Parse(match.Groups[grp++].Value) ;
				int minor = Int32.Parse(match.Groups[grp++].Value) ;
				int build = Int32.Parse(match.Groups[grp++].Value) ;
				int revision = Int32.Parse(match.Groups[grp++].Value) ;
				version = new Version(major, minor, build, revision) ;
				return true ;
			}
			catch (Exception)
			{
				return false ;
			}
		}
		//
		/// <summary>
		/// Saves data so that the install is not performed multiple times due to future bugs.
		/// </summary>
		/// <param name="when">The date of first execution of the current version to be used to determine whether there is need for a differential install.</param>
		private void SetFirstRunWhen(DateTime when, int libCallDepth)
		{
			++libCallDepth ;
			SetWhen(firstRunWhenValueNames, when, libCallDepth) ;
		}
		//
		/// <summary>
		/// Sets the when value to the [opc schema format].
		/// </summary>
		/// <param name="valueNames">The names of the value to be set.</param>
		/// <param name="when">The date to be stored.</param>
		/// <param name="libCallDepth">Number of library functions between this function and the original call.</param>
		private void SetWhen(string[] valueNames, DateTime when, int libCallDepth)
		{
			++libCallDepth ;
			if (valueNames.Length == 0)
				throw new ArgumentException ("Please provide a name for the DateTime value to be set") ;
			try
			{
				// The "o" format round-trips through DateTime.Parse in GetWhenOK.
				string whenOpc = when.ToString("o") ;
				RegistryHelper.SetString(whenOpc, valueNames, subKeyPath, Registry.CurrentUser, libCallDepth) ;
			}
			catch(Exception)
			{
				return ;
			}
		}
		//
		/// <summary>
		///  Saves data so that the install is not performed multiple times due to future bugs.
		/// </summary>
		/// <param name="version">The version to be used to determine whether there is need for a differential install.</param>
		private void SetFirstRunVersion(Version version, int libCallDepth)
		{
			++libCallDepth ;
			SetVersion(firstRunVersionValueNames, version, libCallDepth) ;
		}
		//
		/// <summary>
		/// Sets the version value as "major.minor.build.revision".
		/// </summary>
		/// <param name="valueNames">The names of the value to be set.</param>
		/// <param name="version">The version to be stored.</param>
		/// <param name="libCallDepth">Number of library functions between this function and the original call.</param>
		private void SetVersion(string[] valueNames, Version version, int libCallDepth)
		{
			++libCallDepth ;
			if (valueNames.Length == 0)
				throw new ArgumentException ("Please provide a name for the Version value to be set") ;
			try
			{
				// Four parts are written to match the four-group pattern read by GetVersionOK.
				string versionString = string.Format ("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision) ;
				RegistryHelper.SetString(versionString, valueNames, subKeyPath, Registry.CurrentUser, libCallDepth) ;
			}
			catch(Exception)
			{
				return ;
			}
		}
		//
		// Value names that use to appear as "firstrun" and "InstallWhen". These upper-cased versions (L or U doesn't matter) should sort after.
		private static string [] firstRunWhenValueNames = { "First run when", "FirstRunWhen" } ;
		private static string [] firstRunVersionValueNames = { "First run version", "FirstRunVersion" } ;
		private static string [] installedWhenValueNames = { "Installed when", "InstallWhen" } ;
	}

	
	/// <summary>
	/// To facilitate one-per-day updates, by keeping track of the last time and date.
	/// </summary>
	public class OncePerDay
	{
		/// <summary>
		/// The registry value name for this activity.
		/// </summary>
		private string registryName ;
		/// <summary>
		/// Shared registry root for all activity trackers created by the library, can be changed by derived class.
		/// </summary>
		public static string RegistryKeyPath
		{
			get
			{
				// The path is static, so changing it moves every tracker at once, including ones
				// that were already created.
				return activitiesRootRegKeyPath ;
			}
			set
			{
				activitiesRootRegKeyPath = value ;
			}
		}
		//
		/// <summary>
		/// Creates an activity for a once-per-day.
		/// </summary>
		/// <param name="id">An identifier for the activity <see cref="OncePerDay"/>.</param>
		public OncePerDay (string id)
		{
			if (id == null)
			{
				throw new ArgumentNullException("id", "Cannot create activity tracker with null ID") ;
			}
			// Surrounding spaces are dropped, so " x " and "x" share one registry value.
			id = id.Trim() ;
			if (id.Length == 0)
			{
				throw new ArgumentException("Cannot use empty string as an activity tracker ID", "id") ;
			}
			// Make sure we don't put a bad name in the registry.
			this.registryName = RegistryHelper.MakeValidName(id) ;
		}
		//
		/// <summary>
		/// State of doneness for a given once-per-day token.
		/// </summary>
		public bool Done
		{
			get
			{
				int libCallDepth = 1 ;
				DateTime lastStarted = RegistryHelper.GetDateTime(registryName, activitiesRootRegKeyPath,
					DateTime.MinValue, Registry.CurrentUser, libCallDepth) ;
				// This is a rolling 24-hour window, not a calendar day. A missing value reads as
				// MinValue, which gives a large age and therefore false.
				TimeSpan age = DateTime.Now - lastStarted ;
				return (age.TotalDays < 1) ; 
			}
			set
			{
				int libCallDepth = 1 ;
				if (value)
				{
					// Setting true stamps the current time. Setting false removes the value, so
					// Done reads false.
					RegistryHelper.SetDateTime(DateTime.Now, registryName, activitiesRootRegKeyPath, Registry.CurrentUser, libCallDepth) ;
				}
				else
				{
					RegistryHelper.DeleteValueOK(Registry.CurrentUser, registryName, activitiesRootRegKeyPath, libCallDepth) ;
				}
			}
		}
		//
		// Base from which all activity trackers compute their registry location.
		//
		static string activitiesRootRegKeyPath = @"Software\Lorrovik Systems\Activities" ;
	}
}
