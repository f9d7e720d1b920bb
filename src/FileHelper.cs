using System;
using System.IO;
using System.Text;
using System.Reflection;
//
namespace GalsaTor
{
	/// <summary>
	/// Assist with constructing valid file and folder names.
	/// </summary>
	public class FileHelper
	{
		/// <summary>
		/// The most path characters allowed for a folder in a StandardDataFolder and does not include the
		/// terminating path delimiter "\", because that's the largest a file name can be and still fit.
		/// </summary>
		protected const int MaxFolderPathLen = 247 ;
		/// <summary>
		/// The most path characters allowed for a file, which are also documented in MSDN.
		/// </summary>
		protected const int MaxFilePathLen = 260 ;
		/// <summary>
		/// The largest number tried when making a name unique.
		/// </summary>
		private const int MaxUniquifier = 999 ;
		/// <summary>
		/// To make a valid file name this character is substituted for any invalid character.
		/// </summary>
		private const char substitutePathChar = '_' ;
		/// <summary>
		/// The directory separator characters as strings.
		/// </summary>
		static readonly string directorySeparator ;
		/// <summary>
		/// On Windows this holds "/", so path checks accept either separator.
		/// </summary>
		static readonly string altDirectorySeparator ;
		/// <summary>
		/// Generates a platform-specific folder path that can be shared by or hidden from all users running the same application.
		/// </summary>
		/// <param name="common">True to use a folder path shared by all users, false to use a path specific to the current user</param>
		/// <returns>A folder path whose contents should be deleted periodically by the application.</returns>
		/// <remarks>
		///  On most computers the common application data folder resolves as:
		///  C:\Documents and Settings\All Users\Application Data\ ... the application data folder:
		///  C:\Documents and Settings\[user]\Application Data\ 
		///  From this folder root the application can safely create any folder it needs, intending to 
		///  keep all data the application generated in that folder, as a hedge against accidental
		///  modification or deletion. If the application creates its data in this folder, then the
		///  application should also provide a clean-up function that deletes all files it creates anywhere
		///  in that folder, as needed to free disk space.
		///  The folder is constructed from the name of the folder containing the executing assembly,
		///  appended to the application data folder name.
		/// </remarks>
		public static string GetDataFolder(bool common)
		{
			// Start from the all-users folder and replace it with the per-user folder only when
			// common is false.
			string basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) ;
			if (! common)
				basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) ;
			//  Add a layer above the layer using the program name as the folder name.
			//  Because $<Company Name> is likely to be 'Lorrovik', because AssemblyCompany and AssemblyCopyrightTrademark
			//  typically read 'Lorrovik Systems', we use 'Lorrovik', so the working folder is constructed like:
			//  C:\ProgramData\Lorrovik\[program folder]\ or C:\Users\User\AppData\Roaming\Lorrovik\[program folder] as below.
			//
			string company = "Lorrovik" ;
			// Only the name of the folder that holds the executing assembly is used. For example,
			// "...\MyApp\Lib.dll" gives "MyApp", so the result is basePath\<company>\MyApp.
			// Nothing is created on disk here.
			string executingPath = Assembly.GetExecutingAssembly().Location ;
			string folderName = Path.GetFileName(Path.GetDirectoryName(executingPath)) ;
			return Path.Combine(basePath, Path.Combine(company, folderName)) ;
		}
		//
		/// <summary>
		/// Gets a unique name like "Name (2)" for a file or folder that does not already exist, from the folder and preferred name.
		/// </summary>
		/// <param name="preferredPath">The folder path plus the preferred name, e.g. "C:\Folder\with\Document.txt"</param>
		/// <remarks>
		/// If more than 999 "Name (xxx)" folders have been created in that folder, this method will complain.
		/// 
		/// Under .Net more than 259 characters in the combined folder and file path is not standard
		/// supported, but file systems like NTFS are able to hold paths of nearly 32K characters, with
		/// suitable Win32 programming.
		/// 
		/// Therefore, we restrict the length of the path returned.
		/// This will prevent us from inadvertently creating folders that cannot be reached by
		/// traditional .Net 2.0 code.
		/// <list type="number">
		///	<listheader>
		///	<term>The folder path specified in the preferredPath</term>
		///	<description>If longer than 247 characters, and if no \ characters follow the first 246 characters, the path is truncated after 247 characters;</description> 
		///	</listheader>
		///	<item>
		///	if there are \ characters after the first 246 characters of the path, an exception is thrown.
		///	</item>
		/// </list>
		/// </remarks>
		public static string CreateUniqueFolderPath(string preferredPath)
		{
			// The depth counter is passed down and raised by each helper. It never changes what
			// the methods return.
			int libCallDepth = 1 ;
			return CreateUniqueFolderPath(preferredPath, libCallDepth) ;
		}
		//
		/// <summary>
		/// Gets the name of a file that does not already exist in the preferred folder.
		/// </summary>
		/// <param name="preferredPath">The folder path plus the preferred name, e.g. "C:\Folder\with\Document.txt"</param>
		/// <returns>The name of the next conflict free file, e.g. "C:\Folder\with\Document (2).txt"</returns>
		/// <remarks>
		/// This method uses the folder path and the file name from the concatenated filePath to
		/// obtain a unique file path.
		/// 
		/// Under .Net more than 259 characters in the combined folder and file path is not standard
		/// supported, but file systems like NTFS are able to hold paths of nearly 32K characters, with
		/// suitable Win32 programming.
		/// 
		/// Therefore, we restrict the length of the file path returned to less than 260 characters.
		/// This will prevent us from inadvertently creating files that cannot be reached by
		/// traditional .Net 2.0 code.
		/// <list type="number">
		///	<listheader>
		///	<term>The folder path specified in the filePath</term>
		///	<description>If the path exceeds 247 characters, and if there is a \ path delimiter after the first 246 characters, 
		/// the path is truncated after 247 characters. 
		/// Paths still longer than 260 characters are truncated after 259 characters;</description> 
		///	</listheader>
		///	<item>
		///	A file base name</item>
		///	<item>
		///	A default extension that is used only if the file exists.
		///	</item>
		/// </list>
		/// </remarks>
		public static string CreateUniqueFilePath(string preferredPath)
		{
			int libCallDepth = 1 ;
			if (preferredPath == null)
			{
				string msg = "Failed to make unique file path; please provide a non-null path for the file" ;
				throw new ArgumentNullException("filePath", msg) ;
			}
			if (preferredPath.Trim().Length == 0)
			{
				string msg = "Failed to make unique file path; please provide a non-empty path for the file" ;
				throw new ArgumentOutOfRangeException("filePath", msg) ;
			}
			// A path over 247 characters that still has a separator at index 246 or later is cut
			// to 247 characters. For example, a 300-character path becomes its first 247
			// characters.
			if (preferredPath.Length > MaxFolderPathLen && preferredPath.IndexOf("\\", MaxFolderPathLen-1) >= 0)
			{
				preferredPath = preferredPath.Substring(0, MaxFolderPathLen);
			}
			// Anything still over 260 characters is cut to 259, one less than the file path limit.
			if (preferredPath.Length > MaxFilePathLen)
			{
				preferredPath = preferredPath.Substring(0, MaxFilePathLen-1);
			}
			// Both parts are trimmed, so spaces around the folder or the name never reach the
			// uniquifying step.
			string folderPath = Path.GetDirectoryName(preferredPath).Trim() ;
			string fileName = Path.GetFileName(preferredPath).Trim();
			return CreateUniqueFilePath(folderPath, fileName, libCallDepth) ;
		}
		//
		/// <summary>
		/// Gets a conflict-free file path from a folder path and preferred file name.
		/// </summary>
		/// <param name="folderPath">The preferred folder to contain the file.</param>
		/// <param name="fileName">The preferred name for the file.</param>
		/// <returns>The name of the next conflict free file, e.g. "C:\Folder\with\Document (2).txt"</returns>
		/// <remarks>
		/// This method uses the folder path and the file name to obtain a unique file path.
		/// 
		/// Under .Net more than 259 characters in the combined folder and file path is not standard
		/// supported, but file systems like NTFS are able to hold paths of nearly 32K characters, with
		/// suitable Win32 programming.
		/// 
		/// Therefore, we restrict the length of the file path returned to less than 260 characters.
		/// This will prevent us from inadvertently creating files that cannot be reached by
		/// traditional .Net 2.0 code.
		/// <list type="number">
		///	<listheader>
		///	<term>The folder path specified in the folderPath parameter</term>
		///	<description>If the full folder path exceeds 247 characters, 
		/// the call raises an ArgumentException exception. 
		/// If the file path would be too long, the file name is shortened, keeping at least 8 characters;</description> 
		///	</listheader>
		///	<item>
		///	A file base name</item>
		///	<item>
		///	A default extension that is used only if the file exists.
		///	</item>
		/// </list>
		/// </remarks>
		public static string CreateUniqueFilePath(string folderPath, string fileName)
		{
			//  Create the file and open it only if there isn't already a file by that name.
			int libCallDepth = 1 ;
			// Null, empty and whitespace-only arguments are rejected before any disk access.
			if (folderPath == null)
			{
				string msg = "Failed to make unique file path; please provide a non-null folder path" ;
				throw new ArgumentNullException("folderPath", msg) ;
			}
			if (folderPath.Trim().Length == 0)
			{
				string msg = "Failed to make unique file path; please provide a non-empty folder path" ;
				throw new ArgumentOutOfRangeException("folderPath", msg) ;
			}
			if (fileName == null)
			{
				string msg = "Failed to make unique file path; please provide a non-null file name" ;
				throw new ArgumentNullException("folderPath", msg) ;
			}
			if (fileName == null || fileName.Trim().Length == 0)
			{
				string msg = "Failed to make unique file path; please provide a non-empty file name" ;
				throw new ArgumentOutOfRangeException("folderPath", msg) ;
			}
			return CreateUniqueFilePath(folderPath, fileName, libCallDepth) ;
		}
		//
		/// <summary>
		/// Returns a version of the supplied name that contains no invalid file name characters.
		/// </summary>
		/// <param name="candidateName">The initial file name to be checked for acceptability.</param>
		/// <returns>The candidate name with all invalid file name characters substituted with '_'.</returns>
		public static string GetValidFileName(string candidateName)
		{
			// The builder and the original string have the same length. Indexes found in the
			// original can therefore be written straight into the builder.
			StringBuilder candidateBuilder = new StringBuilder(candidateName) ;
			char[] invalidChars = Path.GetInvalidFileNameChars() ;
			int index = candidateName.IndexOfAny(invalidChars);
			while (index >= 0)
			{
				candidateBuilder[index] = substitutePathChar ;
				// Searching resumes one past the last hit, so every invalid character is replaced
				// exactly once.
				index = candidateName.IndexOfAny(invalidChars, index+1);
			}
			return candidateBuilder.ToString() ;
		}
		//
		/// <summary>
		/// Returns a version of the supplied file or folder path that contains no invalid directory path characters.
		/// </summary>
		/// <param name="candidatePath">The initial file or folder path to be checked for acceptability.</param>
		/// <returns>The candidate path with all invalid path characters substituted with '_'.</returns>
		/// <remarks>
		///  The invalid file name characters are substituted, except for the directory separator '\' and a drive letter's ':', which are kept.
		///  Goggle for GetInvalidFileNameChars for the definitive characters list.
		/// </remarks>
		public static string GetValidPath(string candidatePath)
		{
			StringBuilder candidateBuilder = new StringBuilder(candidatePath) ;
			char[] invalidChars = Path.GetInvalidFileNameChars() ;
			int index = candidatePath.IndexOfAny(invalidChars);
			while (index >= 0)
			{
				// '\' is in the invalid file name set but is kept here so folder structure
				// survives, as is a drive letter's ':'. Every other invalid character, including
				// '/', becomes '_'.
				if (candidatePath[index] != Path.DirectorySeparatorChar &&
					! (index == 1 && candidatePath[index] == Path.VolumeSeparatorChar))
					candidateBuilder[index] = substitutePathChar ;
				index = candidatePath.IndexOfAny(invalidChars, index+1);
			}
			return candidateBuilder.ToString() ;
		}
		//
		/// <summary>
		///  Returns a string containing the specified file path relative to the specified folder path.
		/// </summary>
		/// <param name="filePath">The path of the file for which a relative path is desired.</param>
		/// <param name="folderPath">The folder that contains the folder for which a file path is desired.</param>
		/// <returns>The file's path relative to the given folder's path.</returns>
		/// <remarks>
		/// <list type="bullet">
		///	<listheader>
		///	The folderPath is often obtained from a path string by calling any of the GetParent (folderPath) 
		/// or DirectoryName methods.
		///	</listheader>
		///	<item>
		///	For example, calling GetDirectoryName ("C:\Folder\with\name.txt except like") returns a folder path "C:\Folder\with\"
		///	</item>
		///	<item>
		///	Optional - within a PersistentDataFolder implementation check whether the file path contains the data folder path or not,
		///	when restoring or saving persistent data, so that a file outside the persistent data folder can be used.
		///	</item>
		///		<item>
		///		Optional - derive a path string to store in persistent data instead of the absolute path, because then that
		///		portion of the path can be restored symmestric to the preferred folder no matter where it is re-rooted.
		///		</item>
		///	<list type="bullet">
		///		<listheader>
		///		Together, any of these actions would allow a persistent package's data folder to be easily relocated, if needed.
		///		</listheader>
		///		<item>Absolute path to folders and files is stored for use when the application is in the same place as when data was saved.</item>
		///		<item>A change in the folder path to a persistent data file can be detected intelligently.</item>
		///		<item>Persistent data can be rooted on a folder other than the application's installation data folder, in case the data folder is re-rooted.</item>
		///	</list>
		///	<item>
		///	Folders with \ characters in their name will not be supported without a great deal of additional work.
		///	</item>
		/// </list>
		/// </remarks>
		public static string GetRelativePath(string filePath, string folderPath)
		{
			// An empty file name means the path ends in a separator, so it names a folder rather
			// than a file.
			if (filePath == null || Path.GetFileName(filePath) == string.Empty)
			{
				throw new ArgumentException ("Please provide a file path", "filePath") ;
			}
			if (filePath.Length > MaxFilePathLen)
			{
				throw new ArgumentException ("The length of the file's path exceeds the maximum allowed", "filePath") ;
			}
			if (folderPath == null || folderPath.Trim().Length == 0)
			{
				throw new ArgumentNullException ("folderPath", "Please provide a folder path.") ;
			}
			if (folderPath.Length > MaxFolderPathLen)
			{
				throw new ArgumentException ("The length of the folder's path exceeds the maximum allowed", "filePath") ;
			}
			// Only the folder is lowercased. The file path keeps its case so the returned relative
			// part keeps its original spelling, and comparisons lowercase the file path as they
			// go.
			filePath = Path.GetFullPath(filePath) ;
			folderPath = Path.GetFullPath(folderPath).ToLower() ;
			string relativePath ;
			// For a root such as "c:\" the root already ends in a separator, so the prefix is
			// simply stripped.
			if (IsRootFolder(folderPath))
			{
				relativePath = RootRelativePath(filePath, folderPath, string.Empty) ;
			}
			else if (EndsWithDirectorySeparator(folderPath))
			{
				// GetDirectoryName drops the trailing separator, so "c:\a\" is compared as "c:\a".
				relativePath = RelativeFilePath(filePath, Path.GetDirectoryName(folderPath), "") ;
			}
			else
			{
				relativePath = RelativeFilePath(filePath, folderPath, "") ;
			}
			return relativePath ;
		}
		//
		/// <summary>
		/// Deletes all files at a specified folder path that match a sepcified search pattern.
		/// </summary>
		/// <param name="folderPath">The folder path containing the files to be deleted.</param>
		/// <param name="searchPattern">The search pattern matching the files to be deleted.</param>
		/// <param name="searchSubFolders">True to search for matches in sub-folders.</param>
		/// <returns>True if all matching files were deleted, or if no matching files were found.</returns>
		public static bool DeleteFiles(string folderPath, string searchPattern, bool searchSubFolders)
		{
			int libCallDepth = 1 ;
			SearchOption option = searchSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly ;
			// A folder that does not exist has nothing to delete, so it counts as success.
			if (! Directory.Exists(folderPath))
				return true ;
			bool allDeleted = true ;
			string[] filePaths = Directory.GetFiles(folderPath, searchPattern, option) ;
			foreach (string filePath in filePaths)
			{
				// &= keeps deleting the remaining files after a failure. The result is false if
				// any single deletion failed.
				allDeleted &= DeleteFile(filePath, libCallDepth) ;
			}
			return allDeleted ;
		}
		//
		/// <summary>
		/// Deletes a file after absorbing exceptions that might be thrown relating to sharing, read-only or lock violations.
		/// </summary>
		/// <param name="filePath">The absolute path to the file to be deleted.</param>
		/// <returns>True if the file is deleted, otherwise false.</returns>
		public static bool DeleteFile(string filePath)
		{
			int libCallDepth = 1 ;
			return DeleteFile(filePath, libCallDepth) ;
		}
		//
		/// <summary>
		/// Returns true if the specified file exists and has all of the specified file attributes.
		/// </summary>
		/// <param name="filePath">The path to the file of interest.</param>
		/// <param name="attributes">A combination of desired attributes as above.</param>
		/// <returns>True if the file has all of the specified attributes.</returns>
		public static bool HasAttributes(string filePath, FileAttributes attributes)
		{
			// FileInfo reads the attributes from disk when Attributes is first accessed.
			FileInfo fileInfo = new FileInfo(filePath);
			return HasAttribute(fileInfo, attributes) ;
		}
		//
		/// <summary>
		/// Returns true if the specified file exists and has one or more of the specified file attributes.
		/// </summary>
		/// <param name="filePath">The path to the file of interest.</param>
		/// <param name="attributes">A list of desired attributes.</param>
		/// <returns>True if the file has one or more of the specified attributes.</returns>
		private static bool HasAnyOf(string filePath, params FileAttributes[] attributes)
		{
			bool result = false ;
			FileInfo fileInfo = new FileInfo(filePath);
			// The file is true for "any of" as soon as one attribute matches. The loop still
			// checks all of them.
			foreach (FileAttributes attribute in attributes)
			{
				result |= HasAttribute(fileInfo, attribute);
			}
			return result ;
		}
		//
		//
		/// <summary>
		/// Returns true only if the file specified by the input path has the specified attribute.
		/// </summary>
		/// <param name="fileInfo">A file information object.</param>
		/// <param name="attribute">The candidate attribute.</param>
		/// <returns>True only if the file information specifies the specified attribute.</returns>
		private static bool HasAttribute(FileInfo fileInfo, FileAttributes attribute)
		{
			// A missing file has no attributes. Every bit in attribute must be set. A combined mask
			// therefore means "all of", and an empty mask returns true for any existing file.
			return fileInfo.Exists && (((fileInfo.Attributes & attribute) == attribute)) ;
		}
		//
		/// <summary>
		/// Gets a unique name like "Name (2)" for a file or folder that does not already exist, from the folder and preferred name.
		///  This is a helper method for CreateUniqueFolderPath(string).
		/// </summary>
		/// <param name="preferredPath">The folder path plus the preferred name, e.g. "C:\Folder\with\Document.txt"</param>
		/// <param name="libCallDepth">The number of library calls to CreateUniqueFolderPath(string).</param>
		/// <remarks>
		/// Under .Net more than 263 characters in the combined folder and file path is not support,
		/// but file systems like NTFS are able to hold paths of 32K characters, with suitable Win32
		/// programming.
		/// A Win32 path string can be exactly MAX_PATH characters, including a terminating NULL. Also,
		/// certain shell and common dialog functions are limited to paths less than MAX_PATH characters
		/// in length.
		/// </remarks>
		protected static string CreateUniqueFolderPath(string preferredPath, int libCallDepth)
		{
			// Raising the depth here affects only this call's copy, which is then passed to the
			// helpers.
			libCallDepth++ ;
			if (preferredPath == null || preferredPath.Trim().Length == 0)
			{
				throw new ArgumentOutOfRangeException ("filePath", "Please provide a preferred name for the new folder");
			}
			string message ;
			if (preferredPath.Length > MaxFolderPathLen)
			{
				// A separator at or after index 246 means truncating would cut a parent folder's
				// name. The path is rejected instead.
				if (preferredPath.IndexOf("\\", MaxFolderPathLen-1) >= 0)
				{
					//  We are unwilling to split a folder path between two folders.
					message = string.Format("Failed to make unique folder, parent path is too long \"{0}\"", preferredPath) ;
					throw new ArgumentException(message);
				}
				preferredPath = preferredPath.Substring(0, MaxFolderPathLen) ;
			}
			//  Path.GetDirectoryName() and related calls need a full path to compute and return the parent path.
			//
			//  If an absolute path is passed in, it will be passed back essentially unchanged.
			//  If a relative path is passed in, it will be expanded to a full path like "C:\Folder\file.txt", for example.
			//
			preferredPath = Path.GetFullPath(preferredPath);	// May also throw an exception if the path is too long.
			//  GetFullPath() doesn't necessarily check the folder path length; it may just walk up the
			//  tree a couple of times. To ensure that it gets checked, limit it here again.
			//
			if (preferredPath.Length > MaxFolderPathLen)
			{
				if (preferredPath.IndexOf("\\", MaxFolderPathLen-1) >= 0)
				{
					//  We are unwilling to split a folder path between two folders.
					message = string.Format("Failed to make unique folder, parent path is too long \"{0}\"", preferredPath) ;
					throw new ArgumentException(message);
				}
				preferredPath = preferredPath.Substring(0, MaxFolderPathLen) ;
			}
			string parentPath = Path.GetDirectoryName(preferredPath).Trim() ;
			string uniqueName = Path.GetFileName(preferredPath) ;
			// The test uses the largest uniquifier, " (999)", as the worst case. If that fits,
			// every variant fits.
			string tryPath = MakeFolderPath(parentPath, uniqueName, MaxUniquifier) ;
			//  If we could not make any variant of the preferred name shorter, just fail.
			// The test string just has to fit, not be of the exact same length as the one being added; in 
			// our case, 11 characters if in the middle of a range.
			if (tryPath.Length > MaxFolderPathLen)
			{
				// This is the base length needed for the worst case to fit. For example, a
				// 20-character name with a 255-character try path gives 20 - 8 = 12.
				int newLen = uniqueName.Length - (tryPath.Length - MaxFolderPathLen) ;
				// Fewer than 10 characters of name would leave too little to tell folders apart,
				// so the call fails.
				if (newLen < 10)
				{
					// Too long for uniquifier and we cannot guess at extra room for a 10-12 character uniquifier...
					// so, give up, so that even a simulation delete would be certain of failing for each uniquifier.
					message = string.Format("Failed to make unique folder, path would be too long \"{0}\"", tryPath) ;
					throw new ArgumentException(message) ;
				}
				//  The rest of the method will try up to 999 variations, quitting at the first one that passes the length test.
				//  The length guess will be improved so that tryPath.Length changes from above-MaxLen to below now.
				uniqueName = uniqueName.Substring(0, newLen).Trim() ;
			}
			// Uniquifier 0 tries the plain name first, then "Name (1)" through "Name (999)".
			for (int uniquifier = 0; uniquifier <= MaxUniquifier; ++uniquifier)
			{
				string tryFolderPath = MakeFolderPath(parentPath, uniqueName, uniquifier) ;
				// The check also creates the folder. The returned path therefore already exists,
				// and no other caller can claim it.
				if (CreateUniqueFolderOK(tryFolderPath, libCallDepth))
					return tryFolderPath ;
			}
			message = string.Format("Failed to create unique name for folder \"{0}\" please report this error.", MakeFolderPath(parentPath, uniqueName, 0)) ;
			// All 1000 names were taken.
			throw new Exception(message) ;
		}
		//
		/// <summary>
		/// Gets the name of a file that does not already exist, starting from the supplied folder path and preferred name.
		///  This is a helper method for CreateUniqueFilePath(string, string).
		/// </summary>
		/// <param name="folderPath">The preferred folder to contain the file.</param>
		/// <param name="fileName">The preferred name for the file.</param>
		/// <param name="libCallDepth">The number of library calls to CreateUniqueFilePath(string, string).</param>
		/// <returns>The name of the next conflict free file, e.g. "C:\Folder\with\Document (2).txt"</returns>
		/// <remarks>
		/// Under .Net more than 263 characters in the combined folder and file path is not support,
		/// but file systems like NTFS are able to hold paths of 32K characters, with suitable Win32
		/// programming.
		/// A Win32 path string can be exactly MAX_PATH characters, including a terminating NULL. Also,
		/// certain shell and common dialog functions are limited to paths less than MAX_PATH characters
		/// in length.
		/// </remarks>
		protected static string CreateUniqueFilePath(string folderPath, string fileName, int libCallDepth)
		{
			libCallDepth++ ;
			//  Path.GetFileName() returns it portion of the preferred path, even when the preferred
			//  path ends in a directory separator. Path.GetDirectoryName retains the original.
			//  But GetFileName cannot handle a preferred path containing ".." or "..\", so
			//  expand the path first. If an absolute path is passed in, it will be passed back essentially
			//  unchanged. GetFullPath doesn't necessary check the full path length; it may just walk
			//  up the tree a couple of times.
			//
			folderPath = Path.GetFullPath(folderPath);
			if (folderPath.Length > MaxFolderPathLen)
			{
				//  ...but since GetFullPath is resolving relative paths, after GetFullPath it may have become too long again.
				//  In this case it is better to fail, because we have to assume that the relative path is relative to
				//  some folder after AppRoot (because AppRoot resolved the path to be too long) and we don't know what that is.
				//
				string message = string.Format("Failed to make unique file, folder path is too long \"{0}\"", folderPath) ;
				throw new ArgumentException(message);
			}
			// Only the base name is shortened later. The extension is kept whole.
			string uniqueName = Path.GetFileNameWithoutExtension(fileName).Trim() ;
			string extension = Path.GetExtension(fileName).Trim() ;
			// As with folders, the worst-case name "Name (999).ext" is measured against the
			// 260-character file limit, which a path must stay below.
			string tryPath = MakeFilePath(folderPath, uniqueName, MaxUniquifier, extension) ;
			//  If we could not make any variant of the preferred name shorter, just fail.
			// The test string just has to fit, not be of the exact same length as the one being added; in 
			// our case, 11 characters if in the middle of a range.
			if (tryPath.Length >= MaxFilePathLen)
			{
				// For example, a 30-character name whose worst-case path is 270 characters is cut
				// to 19.
				int newLen = uniqueName.Length - (tryPath.Length - MaxFilePathLen + 1) ;
				if (newLen < 8)
				{
					// Too long for extension and we cannot guess at extra room for a 8-11 character extension...
					// so, give up, so that even a simulation delete would be certain of failing for each extension.
					string message = string.Format("Failed to make unique file, path would be too long \"{0}\"", tryPath) ;
					throw new ArgumentException(message) ;
				}
				// The rest of the method will try up to 999 variations, quitting at the first one that passes the length test.
				// The length guess will be improved so that tryPath.Length changes from above-MaxLen to below now.
				uniqueName = uniqueName.Substring(0, newLen).Trim() ;
			}
			// Create the folder if it doesn't yet exist.
			EnsureFolderExists(folderPath) ;
			for (int uniquifier = 0; uniquifier <= MaxUniquifier; ++uniquifier)
			{
				string tryFileName = MakeFilePath(folderPath, uniqueName, uniquifier, extension) ;
				// A successful check leaves an empty file at the returned path, which reserves the
				// name.
				if (CreateUniqueFileOK(tryFileName, libCallDepth))
					return tryFileName ;
			}
			string msg = string.Format("Failed to create unique name for file \"{0}\" please report this error.", MakeFilePath(folderPath, uniqueName, 0, extension)) ;
			throw new Exception(msg) ;
		}
		//
		/// <summary>
		/// Creates a folder at the specified path, as long as a folder or file with that path doesn't already exist.
		/// </summary>
		/// <param name="path">The path of a folder or file of any size up to the maximum from MaxPath.</param>
		/// <returns>True if the folder was created, or if the path does not exist, otherwise false.</returns>
		protected static bool CreateUniqueFolderOK(string path, int libCallDepth)
		{
			libCallDepth++ ;
			// A file with the same name also blocks a folder, so both kinds are checked.
			if (Directory.Exists(path))
			{
				return false ;
			}
			if (File.Exists(path))
			{
				return false ;
			}
			Directory.CreateDirectory(path) ;
			return true ;
		}
		//
		/// <summary>
		/// Creates a file at the specified path, as long as a folder or file with that path doesn't already exist.
		/// </summary>
		/// <param name="path">The path of a folder or file of any size up to the maximum from MaxPath.</param>
		/// <returns>True if the file was created, otherwise false.</returns>
		protected static bool CreateUniqueFileOK(string path, int libCallDepth)
		{
			libCallDepth++ ;
			if (File.Exists(path) || Directory.Exists(path))
			{
				return false ;
			}
			//  Having determined that the path does not exist, now try to create the file at that path.
			FileStream stream = File.Open(path, FileMode.CreateNew) ;
			// The stream is closed at once; only the empty file is wanted.
			stream.Close() ;
			return true ;
		}
		//
		/// <summary>
		/// Creates a file path for the specified folder and file name combination, optionally with
		/// a uniquifier and an extension.
		/// </summary>
		/// <param name="folderPath">The folder to contain the new file path.</param>
		/// <param name="fileNameNoExt">The preferred file name.</param>
		/// <param name="extension">An extension to apply to the file name.</param>
		/// <param name="uniquifier">A number to help make the file name unique.</param>
		/// <returns>The combined file path.</returns>
		private static string MakeFilePath(string folderPath, string fileNameNoExt, int uniquifier, string extension)
		{
			// For example, ("Doc", 2, ".txt") gives "Doc (2).txt", and uniquifier 0 gives
			// "Doc.txt".
			string fileName = (uniquifier == 0) ?
				string.Format("{0}{1}", fileNameNoExt, extension) :
				string.Format("{0} ({2}){1}", fileNameNoExt, extension, uniquifier) ;
			return Path.Combine(folderPath, fileName) ;
		}
		//
		/// <summary>
		/// Creates a folder path for the specified parent path by appending a base and a uniquifier.
		/// </summary>
		/// <param name="parentPath">A path for a parent folder containing to contain the new folder path.</param>
		/// <param name="baseName">The preferred base name for the added folder.</param>
		/// <param name="uniquifier">Added to the folder name to make it unique</param>
		/// <returns>The combined folder path.</returns>
		private static string MakeFolderPath(string parentPath, string baseName, int uniquifier)
		{
			// For example, ("Data", 3) gives "Data (3)", and 0 gives "Data".
			string folderName = (uniquifier == 0) ?
				string.Format("{0}", baseName) :
				string.Format("{0} ({1})", baseName, uniquifier) ;
			return Path.Combine(parentPath, folderName) ;
		}
		//
		/// <summary>
		/// Creates a folder at a specified folder path, as needed.
		/// </summary>
		/// <param name="folderPath">The folder path to be created.</param>
		private static void EnsureFolderExists(string folderPath)
		{
			// CreateDirectory also creates missing parent folders and does nothing if the folder
			// exists.
			Directory.CreateDirectory(folderPath) ;
		}
		//
		/// <summary>
		/// Deletes a file after absorbing exceptions that might be thrown relating to sharing, read-only or lock violations.
		/// </summary>
		/// <param name="filePath">The absolute path to the file to be deleted.</param>
		/// <returns>True if the file is deleted, otherwise false.</returns>
		private static bool DeleteFile(string filePath, int libCallDepth)
		{
			++libCallDepth ;
			try
			{
				// File.Delete does not throw for a missing file, so a missing file reports true.
				File.Delete(filePath);
				return true ;
			}
			catch (IOException) // includes DirectoryNotFoundException
			{
				return false ;
			}
			catch (UnauthorizedAccessException)
			{
				return false ;
			}
			catch (Exception) // other unexpected exceptions
			{
				return false ;
			}
		}
		//
		//
		/// <summary>
		/// Starting at a given folder path, reports a file path relative to that folder or some ancestor.
		/// </summary>
		/// <param name="filePath">The file path for which a path relative to the folder path is required.</param>
		/// <param name="folderPath">A preferred root path being considered for a relative path.</param>
		/// <param name="prefix">A prefix whose meaning is reserved for recursive calls.</param>
		/// <returns>The relative file path.</returns>
		private static string RelativeFilePath(string filePath, string folderPath, string prefix)
		{
			// Each step up one folder adds "..\" to the prefix. The recursion always ends at the
			// root, where IsRootFolder is true.
			if (IsRootFolder(folderPath))
			{
				return RootRelativePath(filePath, folderPath, "\\") ;
			}
			else if ( filePath.ToLower().StartsWith(folderPath + directorySeparator) ||
				filePath.ToLower().StartsWith(folderPath + altDirectorySeparator))
			{
				// The +1 skips the separator after the folder. For example, "c:\a\b\f.txt" from
				// "c:\a\c" gives "..\b\f.txt".
				return prefix + filePath.Substring(folderPath.Length+1) ;
			}
			else
			{
				return RelativeFilePath(filePath, Path.GetDirectoryName(folderPath), "..\\" + prefix) ;
			}
		}
		//
		//
		/// <summary>
		/// Reports a file path relative to a root folder, or the file path itself when it lies on another root.
		/// </summary>
		/// <param name="filePath">The file path for which a relative path is required.</param>
		/// <param name="rootPath">The root folder path.</param>
		/// <param name="prefix">A prefix for the relative path.</param>
		/// <returns>The relative file path, or the file path itself.</returns>
		private static string RootRelativePath(string filePath, string rootPath, string prefix)
		{
			// A root already ends in a separator, so no extra character is skipped.
			if (filePath.ToLower().StartsWith(rootPath))
			{
				return prefix + filePath.Substring(rootPath.Length) ;
			}
			else
			{
				// A file on another drive cannot be made relative, so its full path is returned.
				return filePath ;
			}
		}
		//
		//
		/// <summary>
		/// Checks whether a path ends in a directory separator.
		/// </summary>
		/// <param name="path">The path to be inspected.</param>
		/// <returns>True if the path ends in a directory separator, otherwise false.</returns>
		private static bool EndsWithDirectorySeparator(string path)
		{
			return path.EndsWith(directorySeparator) || path.EndsWith(altDirectorySeparator) ;
		}
		//
		private static bool IsRootFolder(string path)
		{
			// GetPathRoot of "c:\" is "c:\", so only a bare root matches.
			return path == Path.GetPathRoot(path) ;
		}
		//
		static FileHelper()
		{
			// Link this string to any alternate value of directorySeparatorChar, to make calls like 
			// filePath.StartsWith(folder + Path.DirectorySeparatorChar) more readable and typo resistant.
			directorySeparator = Path.DirectorySeparatorChar.ToString() ;
			// Both separators are set once for the type, before any static method uses them.
			altDirectorySeparator = Path.AltDirectorySeparatorChar.ToString() ;
		}
	}
} // GalsaTor
