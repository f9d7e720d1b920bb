using System;
using System.IO;
using System.Collections;

namespace GalsaTor
{
	#region Class TempFileHelper

	/// <summary>
	/// Class to help manage the creation of temporary files.  All Temp
	/// files are in a provided folder.  If the folder does not exist, it is created within the user's temp path
	/// under the provided folder name. EVBEDEX is always added as the parent folder.
	/// 
	/// The TempFileHelper object is best used as a parent object to many objects
	/// that need to use Temp files (thus having their own temp folder under the parent),
	/// but it can also be used to manage a lone Temp file instead of using
	/// System.IO.Path.GetTempFileName.
	/// The object must be Disposed (ideally using the using keyword) to
	/// guarantee cleanup of the temp folder path.
	/// Ideally, the structure of an object using a TempFileHelper instance will
	/// have the TempFileHelper as a member object and implement IDisposable to dispose of
	/// the TempFileHelper, thus cleaning up the temp Folder and every temp file
	/// constructed based on the TempFileHelper instance.
	/// </summary>
	public class TempFileHelper : FileHelper, IDisposable
	{
		/// <summary>
		/// True after object is disposed of.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Stores the path of the root temp folder in which the object will
		/// create temp files.
		/// </summary>
		private string tempFolderPath;

		// substitutePathChar can be used as the substitute
		// character for invalid character replacement
		private const char substitutePathChar = '_';

		/// <summary>
		/// Limit on how long the Temp Folder Name can be. Longer names will be
		/// truncated to this length.
		/// </summary>
		private const int MaxTempFolderNameLen = 30;

		/// <summary>
		/// Initializes a new instance of the TempFileHelper
		/// class using a folderName to determine a unique name
		/// to store the Temp files in, within the current
		/// user's temp folder.
		/// </summary>
		/// <param name="folderName">Name of temp folder within EVBEDEX in temp directory</param>
		/// <exception cref="ArgumentOutOfRangeException">Raised if the provided
		/// folder name is null or empty string.</exception>
		public TempFileHelper(string folderName)
		{
			// The whitespace check uses Trim, but the truncation below applies to the untrimmed
			// name. Leading spaces therefore count toward the 30-character limit.
			if (folderName == null || folderName.Trim().Length == 0)
			{
				throw new ArgumentOutOfRangeException("filePath", "Please provide a folder for the temp file");
			}

			// Truncate overly long folder names
			if (folderName.Length > MaxTempFolderNameLen)
			{
				folderName = folderName.Substring(0, MaxTempFolderNameLen);
			}

			// Any root such as "C:" or "\" is stripped and invalid characters are replaced. This
			// keeps the folder inside the temp root.
			folderName = GetValidRelativeFilePath(folderName.Trim());

			// Make the Temp folder directory, including EVBEDEX as the root folder
			tempFolderPath = CreateUniqueFolderPath(System.IO.Path.Combine(RootFolderPath, folderName), 1);
		}

		/// <summary>
		/// Returns the location of EVBEDEX root folder within the temp directory
		/// </summary>
		protected static string RootFolderPath
		{
			get
			{
				// Recomputed on each read from the current user's temp path.
				return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EVBEDEX");
			}
		}

		#region Properties FolderPath, FileCount

		/// <summary>
		/// Gets the folder Path created under
		/// the user's temporary folder for the
		/// TempFileHelper.
		/// </summary>
		public string FolderPath
		{
			get { return tempFolderPath; }
		}

		#endregion

		#region Methods CreateFile, DeleteFile, DeleteTempFile, DeleteTempFolder, ToString

		/// <summary>
		/// Creates a unique temp file path within the user's temporary
		/// folder in a folder named according to the
		/// folderName paramater provided to the constructor.
		/// </summary>
		/// <param name="fileName">Desired file name for the temp file, including extension</param>
		/// <returns>string containing the full file path of the new
		/// temp file, in the unique folderName folder, based on the
		/// provided fileName.</returns>
		/// <exception cref="ArgumentOutOfRangeException">Temp file name provided
		/// is empty string or null.</exception>
		/// <exception cref="InvalidOperationException">Attempt made to use a disposed
		/// TempFileHelper instance.</exception>
		public string CreateFile(string fileName)
		{
			// Checked first because the temp folder may already be deleted after Dispose.
			if (disposed)
			{
				throw new InvalidOperationException("Cannot use a TempFileHelper instance after it has been Disposed.");
			}

			if (fileName == null || fileName.Trim().Length == 0)
			{
				throw new ArgumentOutOfRangeException("fileName", "Please provide a name for the temp file.");
			}

			// The name is sanitized before uniqueness is resolved, so two raw names that differ
			// only in invalid characters still get distinct paths.
			fileName = GetValidFileName(fileName);
			// Only a path is returned. This call alone is not shown to create the file.
			return CreateUniqueFilePath(tempFolderPath, fileName, 1);
		}

		
		/// <summary>
		/// Deletes the named file, removing its read-only attribute first.
		/// </summary>
		/// <param name="tempFilePath">filename of temp file to delete.</param>
		/// <returns>True if newly deleted file is removed from the hard drive or
		/// if the file did not exist, false if an error is encountered while attempting
		/// the delete operation, such as permissions denied or if the file in use.</returns>
		public bool DeleteFile(string tempFilePath)
		{
			// The path is not checked against this instance's folder, so any file path is
			// accepted.
			return DeleteFile(tempFilePath, 1);
		}

		/// <summary>
		/// Static method to delete a temp file without Disposing or needing
		/// an existing TempFileHelper object. The file path should be fully qualified.
		/// </summary>
		/// <param name="filePath">MUST be fully qualified file path.</param>
		/// <returns>True if newly deleted file is removed from the hard drive or
		/// if the file did not exist, false if an error is encountered while attempting
		/// the delete operation, such as permissions denied or if the file in use.</returns>
		public static bool DeleteTempFile(string filePath)
		{
			return DeleteFile(filePath, 1);
		}

		/// <summary>
		/// Static method to delete a temp folder and all its contents without Disposing
		/// or needing an existing TempFileHelper object. The folder path should be
		/// fully qualified; a relative path is resolved against the current directory.
		/// </summary>
		/// <param name="folderPath">MUST be fully qualified folder path
		/// of desired folder to delete.</param>
		/// <returns>True if the folder and all its contents are removed from
		/// the hard drive or if the folder did not exist, false if an error is encountered
		/// while attempting the delete operation, such as permissions denied or if a file
		/// in a subfolder is in use.</returns>
		public static bool DeleteTempFolder(string folderPath)
		{
			return DeleteFolder(folderPath, 1);
		}

		/// <summary>
		/// Returns the number of files left in the temp folder.
		/// </summary>
		/// <returns>Number of files in the temp folder.</returns>
		[Obsolete("Use FileCount property instead. Library no longer writes to log",true)]
		public int LogAnyLeaks()
		{
			return this.FileCount;
		}

		/// <summary>
		/// Number of files within the folder. This could be useful in a debugging
		/// software component that checks for leaks, writing detected leaks
		/// to a log file. Effectively, if FileCount is greater than 0 after
		/// the object was Disposed, Then there is a temp file leak wherever the object was
		/// disposed.
		/// </summary>
		public int FileCount
		{
			get
			{
				// Counts only the top-level files, not files in subfolders. A folder that Dispose
				// removed holds none.
				return Directory.Exists(tempFolderPath) ? Directory.GetFiles(tempFolderPath).Length : 0;
			}
		}

		/// <summary>
		/// Retrieves the name of the temp folder as string.
		/// </summary>
		/// <returns>Name of the temp folder as refered to in this object only.
		/// (Doesn't include temp folder access path).</returns>
		public override string ToString()
		{
			return System.IO.Path.GetFileName(tempFolderPath);
		}

		#endregion // Methods CreateFile, DeleteFile, DeleteTempFile, DeleteTempFolder, ToString

		#region Methods Dispose, Dispose(bool)

		/// <summary>
		/// Method which must be called for all temporary files constructed based on a temp folder,
		/// in order to not leak temp files. Generally, either use the 'using' keyword for all TempFileHelper
		/// objects to ensure Dispose is called, or make the TempFileHelper a member object and call Dispose
		/// on that member object in the Disposing process of the owning object. This
		/// deletes the temp folder and the temp files in it that are not in use.
		/// </summary>
		public void Dispose()
		{
			// Clean up the files and Directories that were created by this object.
			Dispose(true, 1);

			// Take out this object from the Garbage Collectors Finalization Queue
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The object is cleaned up automatically when it is garbage collected,
		/// but cleanup cannot be guaranteed because files of the folder may be in use.
		/// Safer to call Dispose explicitly.
		/// </summary>
		~TempFileHelper()
		{
			// Disposing is false and the depth is 0 because the garbage collector, not library
			// code, is the caller.
			Dispose(false, 0);
		}

		/// <summary>
		/// Protected implementation of the Dispose method, disposing of the state of the object
		/// and the folder containing temporary files.
		/// </summary>
		/// <param name="disposing">True if called by the Dispose() method</param>
		/// <param name="libCallDepth">Level of recurrsion inside the library with depth 0 representing the consumer of TempFileHelper</param>
		private void Dispose(bool disposing, int libCallDepth)
		{
			// Incremented before use, so the depth passed down is one greater than this method
			// received.
			libCallDepth++;
			// A repeated Dispose does nothing.
			if (disposed)
			{
				return;
			}

			// Temp folder and all temp structures within may be in use
			// causing a failure to free these temp file structures, it is
			// up to the application to instantiate this temp class at such
			// a level and be sure to Dispose of it once the files are no
			// longer used by another process.
			DeleteFolder(tempFolderPath, libCallDepth);

			// The flag is set even when the delete returned false. A folder that was in use is not
			// retried by a later Dispose.
			disposed = true;
		}

		#endregion // Methods Dispose, Dispose(bool)

		#region Private Methods

		private string GetValidRelativeFilePath(string rawPath)
		{
			// Remove any path root, such as C:, \, or \\
			string path = Path.GetPathRoot(rawPath);
			// GetPathRoot returns an empty string for a plain relative name, and nothing is
			// removed.
			if (path.Length > 0)
			{
				rawPath = rawPath.Substring(path.Length);
			}

			// Get rid of any remaining invalid path chars
			return GetValidPath(rawPath);
		}

		/// <summary>
		/// Deletes the named folder.
		/// For safety, this is a private method-
		/// use DeleteTempFolder instead.  DeleteTempFolder calls this method.
		/// Deletes the deep structure; i.e. all folders and files inside the temp folder.
		/// </summary>
		/// <param name="folderPath">Path of the temp folder to delete.</param>
		/// <param name="libCallDepth">Level of recurrsion inside the library with depth 0 representing the consumer of TempFileHelper</param>
		/// <returns>True if newly deleted folder is removed from the hard drive or
		/// if the folder did not exist, false if an error is encountered while attempting
		/// the delete operation, such as permissions denied or if the file in use.</returns>
		private static bool DeleteFolder(String folderPath, int libCallDepth)
		{
			libCallDepth++;

			// A folder that is already gone counts as success.
			if (!Directory.Exists(folderPath))
			{
				return true;
			}

			// First delete all the subfolders
			foreach (string subFolderPath in Directory.GetDirectories(folderPath))
			{
				// Failures in subfolders are ignored here. The final recursive Directory.Delete
				// reports them through its own exception.
				DeleteFolder(subFolderPath, libCallDepth);
			}

			// Then all the subfiles
			foreach (string subFilePath in Directory.GetFiles(folderPath))
			{
				// Allow undeleted temp files to remain in the folder, until determined
				// they can be deleted, later.
				DeleteFile(subFilePath, libCallDepth);
			}

			// Then this folder
			try
			{
				// The recursive flag removes anything the per-item deletes missed.
				Directory.Delete(folderPath, true);
				return true;
			}
			catch (DirectoryNotFoundException)
			{
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Deletes the named file. For safety, this is a private method- use DeleteTempFile instead.
		/// DeleteFile calls this method.
		/// </summary>
		/// <param name="tempFilePath">filename of temp file to delete.</param>
		/// <param name="libCallDepth">Level of recurrsion inside the library with depth 0 representing the consumer of TempFileHelper</param>
		/// <returns>True if newly deleted file is removed from the hard drive or
		/// if the file did not exist, false if an error is encountered while attempting
		/// the delete operation, such as permissions denied or if the file in use.</returns>
		private static bool DeleteFile(string tempFilePath, int libCallDepth)
		{
			libCallDepth++;
			try
			{
				// A directory at this path returns false rather than being deleted as a file.
				if (Directory.Exists(tempFilePath))
				{
					return false;
				}

				if (!File.Exists(tempFilePath))
				{
					return true;
				}

				// Remove read-only-ness of temp file in case it was 
				// not removed for some reason.
				FileInfo fileInfo = new FileInfo(tempFilePath);
				// The read-only flag must be cleared first, because File.Delete throws
				// UnauthorizedAccessException on a read-only file.
				fileInfo.IsReadOnly = false;

				// Delete the file from the hard drive
				File.Delete(tempFilePath);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			catch (System.Security.SecurityException)
			{
				return false;
			}
		}

		#endregion
	}
		#endregion
}
