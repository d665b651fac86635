using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// File and directory helpers. Temporary files are named in one folder of their own, so that
	/// IsTempFile can tell them from the user's files.
	/// </summary>
	public static class FileUtils
	{
		private const int DEFAULT_BUFFER_SIZE = 64 * 1024;

		public static string TempDirectory
		{
			get { return Path.Combine(Utilities.GetTempBasePath(), "Obnotix", "Temp Files"); }
		}

		public static bool FileExists(this string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path);
		}

		public static bool DirectoryExists(this string path)
		{
			return !string.IsNullOrEmpty(path) && Directory.Exists(path);
		}

		public static void EnsureDirectoryExists(string path)
		{
			if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Deletes the file if it exists; read-only files too.
		/// </summary>
		public static void FileDelete(this string path)
		{
			if (FileExists(path))
			{
				File.SetAttributes(path, FileAttributes.Normal);
				File.Delete(path);
			}
		}

		public static void FileDelete(this FileInfo file)
		{
			if (file != null)
			{
				FileDelete(file.FullName);
			}
		}

		/// <summary>
		/// Moves the file aside (to a ".deleted" name beside it) instead of deleting it.
		/// </summary>
		public static void FileSoftDelete(string path)
		{
			if (FileExists(path))
			{
				FileMove(path, path + "." + DateTime.Now.ToString("yyyyMMddHHmmss") + ".deleted", true);
			}
		}

		public static void FileMove(string from, string to, bool overwrite)
		{
			if (overwrite)
			{
				FileDelete(to);
			}
			EnsureDirectoryExists(Path.GetDirectoryName(Path.GetFullPath(to)));
			File.Move(from, to);
		}

		public static void DirectoryDelete(string path)
		{
			DirectoryDelete(path, true, true);
		}

		/// <summary>
		/// Deletes the directory if it exists, with its contents when recursive; when throwOnError
		/// is false a failure is only logged.
		/// </summary>
		public static void DirectoryDelete(string path, bool recursive, bool throwOnError)
		{
			try
			{
				if (DirectoryExists(path))
				{
					Directory.Delete(path, recursive);
				}
			}
			catch (Exception e)
			{
				if (throwOnError)
				{
					throw;
				}
				DebugUtils.WriteException("Could not delete directory " + path, e);
			}
		}

		public static bool IsDirectoryEmpty(string path)
		{
			return !DirectoryExists(path) || !Directory.EnumerateFileSystemEntries(path).Any();
		}

		/// <summary>
		/// A new, unused path in the temporary folder (no file is created).
		/// </summary>
		public static string GetTempFileName()
		{
			return GetTempFileName("");
		}

		/// <summary>
		/// A new, unused path in the temporary folder that ends with suffix (an extension or a file
		/// name, whose extension is then kept).
		/// </summary>
		public static string GetTempFileName(string suffix)
		{
			EnsureDirectoryExists(TempDirectory);
			return Path.Combine(TempDirectory, Guid.NewGuid().ToString("N") + (suffix ?? ""));
		}

		public static bool IsTempFile(this string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}
			string directory = StandardisePath(TempDirectory) + Path.DirectorySeparatorChar;
			return StandardisePath(path).StartsWith(directory, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The full path, without a trailing separator.
		/// </summary>
		public static string StandardisePath(string path)
		{
			return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}

		public static string JoinPath(params string[] parts)
		{
			return Path.Combine(parts.Select(part => part ?? "").ToArray());
		}

		/// <summary>
		/// Throws when the path could climb out of the folder it is joined to.
		/// </summary>
		public static void AssertSafePath(string path)
		{
			if (path == null || Path.IsPathRooted(path) || path.Split('/', '\\').Contains(".."))
			{
				throw new ArgumentException("Unsafe path: " + path);
			}
		}

		/// <summary>
		/// Joins directory and fileName after replacing the characters that a file name can't hold.
		/// </summary>
		public static string SanitisePath(string directory, string fileName)
		{
			return Path.Combine(directory, Utilities.ConvertToValidFileName(fileName));
		}

		public static void CopyTimeDetails(this string fromFile, string toFile)
		{
			File.SetCreationTimeUtc(toFile, File.GetCreationTimeUtc(fromFile));
			File.SetLastWriteTimeUtc(toFile, File.GetLastWriteTimeUtc(fromFile));
		}

		public static string CalculateMD5Hash(string filePath)
		{
			using (var md5 = MD5.Create())
			using (var stream = File.OpenRead(filePath))
			{
				return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
			}
		}

		public static string CalculateMD5Hash(byte[] data)
		{
			using (var md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
			}
		}

		/// <summary>
		/// The MD5 hash of the text's UTF-8 bytes.
		/// </summary>
		public static string CalculateMD5HashFromText(string text)
		{
			return CalculateMD5Hash(System.Text.Encoding.UTF8.GetBytes(text ?? ""));
		}

		/// <summary>
		/// One hash over the relative names and contents of every file below the directory.
		/// </summary>
		public static byte[] GetDirectoryMD5Hash(string directory)
		{
			string root = StandardisePath(directory);
			using (var md5 = MD5.Create())
			using (var all = new MemoryStream())
			{
				foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
				{
					byte[] name = System.Text.Encoding.UTF8.GetBytes(file.Substring(root.Length));
					all.Write(name, 0, name.Length);
					byte[] content = File.ReadAllBytes(file);
					all.Write(content, 0, content.Length);
				}
				return md5.ComputeHash(all.ToArray());
			}
		}

		public static BigArray<byte> ReadAllBytesBig(string path)
		{
			var result = new BigArray<byte>();
			byte[] buffer = new byte[BigArray<byte>.CHUNK_SIZE];
			using (var stream = File.OpenRead(path))
			{
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					result.Append(buffer, read);
				}
			}
			return result;
		}

		public static void WriteAllBytesBig(string path, BigArray<byte> data)
		{
			using (var stream = File.Create(path))
			{
				foreach (byte[] chunk in data.Chunks)
				{
					stream.Write(chunk, 0, chunk.Length);
				}
			}
		}

		public static void BlockingCopyStream(Stream from, Stream to, Action<float> progressCallback, ref bool cancel)
		{
			BlockingCopyStream(from, to, null, progressCallback, ref cancel, null, DEFAULT_BUFFER_SIZE);
		}

		public static void BlockingCopyStream(Stream from, Stream to, Action<float> progressCallback, ref bool cancel, CopyStreamChunkProcess chunkProcess)
		{
			BlockingCopyStream(from, to, null, progressCallback, ref cancel, chunkProcess, DEFAULT_BUFFER_SIZE);
		}

		/// <summary>
		/// Copies until the end of from or until cancel is set (by the progress callback or another
		/// thread). chunkProcess may change each chunk before it is written; progress is reported
		/// as a fraction of totalLength (of from's length when null and from can tell it).
		/// </summary>
		public static void BlockingCopyStream(Stream from, Stream to, long? totalLength, Action<float> progressCallback, ref bool cancel, CopyStreamChunkProcess chunkProcess, int bufferSize)
		{
			long total = totalLength ?? (from.CanSeek ? from.Length : 0);
			long copied = 0;
			byte[] buffer = new byte[bufferSize];
			int read;
			while (!cancel && (read = from.Read(buffer, 0, buffer.Length)) > 0)
			{
				if (chunkProcess != null)
				{
					chunkProcess(buffer, read);
				}
				to.Write(buffer, 0, read);
				copied += read;
				if (progressCallback != null && total > 0)
				{
					progressCallback((float)copied / total);
				}
			}
		}

		public static void BlockingCopyDirectory(string fromPath, string toPath, Action<float> progressCallback, ref bool cancel, bool overwrite)
		{
			string[] files = Directory.GetFiles(fromPath, "*", SearchOption.AllDirectories);
			EnsureDirectoryExists(toPath);
			string root = StandardisePath(fromPath);
			for (int i = 0; i < files.Length && !cancel; i++)
			{
				string target = Path.Combine(toPath, files[i].Substring(root.Length + 1));
				EnsureDirectoryExists(Path.GetDirectoryName(target));
				File.Copy(files[i], target, overwrite);
				if (progressCallback != null)
				{
					progressCallback((float)(i + 1) / files.Length);
				}
			}
		}
	}
}
