/*
 * Wraps MAUI SecureStorage behind synchronous calls. An isFile switch sends reads and writes to
 * plain files in the app data directory instead.
 */
using System.IO;
using Microsoft.Maui;
using Microsoft.Maui.Storage;

namespace NorvaTec.Services
{
    public class SecureStorageService
    {
		public bool HasKey(string key, bool isFile = false)
		{
			if(isFile)
			{
				string filepath = PathToFile(key);
				return File.Exists(filepath);
			} else
			{
				// A key counts as present when SecureStorage returns a non-null value for it.
				return GetValue(key) != null;
			}
		}

		public string GetValue(string key, bool isFile = false)
		{
			if(isFile)
			{
				return File.ReadAllText(PathToFile(key));
			} else
			{
				// Blocks the calling thread until the asynchronous read completes.
				return SecureStorage.GetAsync(key).GetAwaiter().GetResult();
			}
		}

		public void SetValue(string key, string value, bool isFile = false)
		{
			if(isFile)
			{
				File.WriteAllText(PathToFile(key), value);
			}
			else
			{
				SecureStorage.SetAsync(key, value).GetAwaiter().GetResult();
			}
		}

		public void DeleteKey(string key)
		{
			// Removes the SecureStorage entry only; files written with isFile are left in place.
			SecureStorage.Remove(key);
		}

		private string PathToFile(string filename)
		{
			return Path.Combine(FileSystem.AppDataDirectory, filename);
		}
	}
}
