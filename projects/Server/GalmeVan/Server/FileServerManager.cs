/*
 * Downloads asset archives into a local cache, checks them against their expected size and MD5
 * hash, and extracts them into a folder for each asset, reporting each stage through the
 * FileUpdated event. Download starts a background fetch and queues it in _pendingList. The caller
 * must then call Update repeatedly; it collects finished fetches, writes them to disk and runs
 * ProcessDownload, which goes through CheckFile and then Unpack. DownloadBak reaches the same
 * ProcessDownload through WebClient callbacks instead. Each FileInfo carries the state, progress
 * and paths that handlers read when the event fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using BelbeTia.Utils;
using System.IO;

namespace GalmeVan.Server
{
	public class FileServerManager
	{
		private WebServiceClient _webServiceClient;
		public string CachePath { get; internal set; }

		/// <summary>
		/// Pairs the IAsyncResult from BeginInvoke with the delegate that began it, because
		/// EndInvoke must be called on that same delegate to get the result.
		/// </summary>
		public class FileServerResponse<T>
		{
			public IAsyncResult result { get; set; }
			public T requestDelegate { get; set; }
		}

		/// <summary>
		/// Adds to the pending request the FileInfo it downloads, so Update knows where to write
		/// the stream and which entry to report on.
		/// </summary>
		public class FileInfoResponse : FileServerResponse<AsyncMethodCallerFileAsStream>
		{
			public FileInfo Info { get; set; }
		}

		public delegate Stream AsyncMethodCallerFileAsStream(string RESTURL);

		protected string _serverUrl { get; set; }
		protected string _username { get; set; }
		protected string _password { get; set; }

		protected string _serverUrlPath { get; set; }

		/// <summary>
		/// The cache root is created up front so later paths under it can be built by string
		/// concatenation alone.
		/// </summary>
		public FileServerManager (string serverUrl, string serverUrlPath, string userName, string password, string cachePath)
		{
			_webServiceClient = new WebServiceClient(serverUrl, userName, password);
			_username = userName;
			_password = password;

			_serverUrl = serverUrl;
			_serverUrlPath = serverUrlPath;
			CachePath = cachePath;

			if (!Directory.Exists(CachePath))
			{
				Directory.CreateDirectory(CachePath);
			}
		}

		/// <summary>
		/// Returns true as soon as the fetch is queued, not when it finishes. Only Bundle and
		/// Config types are fetched; any other type returns false with nothing queued or reported.
		/// </summary>
		public bool Download (ResourceServerManager.AssetInfo assetInfo)
		{
			var info = new FileInfo(assetInfo);

			var fileType = assetInfo.Type;
			switch(fileType)
			{
			case ResourceServerManager.FileType.Bundle:
			case ResourceServerManager.FileType.Config:
				using(var webClient = new WebClient())
				{
					var cacheDir = GetCacheDir(info);
					if (!Directory.Exists(cacheDir))
					{
						Directory.CreateDirectory(cacheDir);
					}

					info.FilePath 	= GetCacheFile(info);
					info.UnpackPath = GetUnpackDir(info);

					// During download, Progress is a 0 to 100 percentage; Unpack later reuses
					// these fields with an entry count as the maximum.
					info.ProgressMax = 100;
					info.Progress 	= 0;

					// step 1 - fetch asset file

					var getRequest = new AsyncMethodCallerFileAsStream(_webServiceClient.GetDataAsStream);
					// The request path is the server path, asset id, version and file name, e.g.
					// "/files/42/3/pack.zip" for those values.
					var uri = _serverUrlPath + "/" + info.AssetId + "/" + info.Version + "/" + info.FileName;
					// Runs GetDataAsStream on a worker thread; its result is only collected later,
					// when Update calls EndInvoke.
					var result = getRequest.BeginInvoke(uri, null, null);

					// keep track of where it was sent and what it was

					var fileInfoResponse = new FileInfoResponse();
					fileInfoResponse.result = result;
					fileInfoResponse.requestDelegate = getRequest;
					fileInfoResponse.Info = info;
					_pendingList.Add(fileInfoResponse);

					NotifyWithState(info, FileState.Download);


				}
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Copies in 8192-byte chunks until Read returns 0, so a 20000-byte stream takes three
		/// writes: 8192, 8192 and 3616 bytes.
		/// </summary>
		public static void CopyStream(Stream input, Stream output)
		{
			byte[] buffer = new byte[8192];

			int bytesRead;
			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, bytesRead);
			}
		}

		/// <summary>
		/// Polls the pending fetches, and entries not yet completed stay queued for the next call.
		/// Finished entries are removed after the loop because removing from a List while a foreach
		/// enumerates it throws.
		/// </summary>
		public void Update()
		{
			List<FileInfoResponse> doneList = new List<FileInfoResponse>();

			foreach(var response in _pendingList)
			{
				if (response.result.IsCompleted)
				{
					try
					{
						var result 						= response.result;
						Stream webStream 				= response.requestDelegate.EndInvoke(result);
						FileServerManager.FileInfo info = response.Info;

						// An older copy is removed before the new file is written.
						if (File.Exists(info.FilePath))
						{
							File.Delete(info.FilePath);
						}

						using (webStream)
						using (var fileStream = File.Create(info.FilePath))
						{
							CopyStream(webStream, fileStream);
						}

						// Verification and extraction run on the thread that called Update, inside
						// the try.
						ProcessDownload(info);
					}
					catch(Exception)
					{
						// Any failure in EndInvoke, the file write, the check or the unpack ends
						// as Corrupted.
						NotifyWithState(response.Info, FileState.Corrupted);
					}
					finally
					{
						// The entry is removed whether it succeeded or failed, so a failed fetch
						// is reported once and Update never retries it.
						doneList.Add(response);
					}
				}
			}

			foreach(var done in doneList)
			{
				_pendingList.Remove(done);
			}
		}

		/// <summary>
		/// Downloads with WebClient to the absolute URL using digest credentials; progress and
		/// completion arrive through the WebClient events rather than through Update.
		/// </summary>
		public bool DownloadBak (ResourceServerManager.AssetInfo assetInfo)
		{
			var info = new FileInfo(assetInfo);

			var fileType = assetInfo.Type;
			switch(fileType)
			{
			case ResourceServerManager.FileType.Bundle:
			case ResourceServerManager.FileType.Config:
				using(var webClient = new WebClient())
				{
					var cacheDir = GetCacheDir(info);
					if (!Directory.Exists(cacheDir))
					{
						Directory.CreateDirectory(cacheDir);
					}

					info.FilePath 	= GetCacheFile(info);
					info.UnpackPath = GetUnpackDir(info);

					info.ProgressMax = 100;
					info.Progress 	= 0;
					var url = _serverUrl + _serverUrlPath + "/" + info.AssetId + "/" + info.Version + "/" + info.FileName;

					NetworkCredential myNetworkCredential = new NetworkCredential(_username, _password, "torritro");
					CredentialCache myCredentialCache = new CredentialCache();
					string urlPurified = url;
					// The credential cache key is the URL without its query string, e.g.
					// "/a/pack.zip?x=1" is registered as "/a/pack.zip".
					if (urlPurified.IndexOf('?') >= 0)
					{
						urlPurified = urlPurified.Substring(0, urlPurified.IndexOf('?'));
					}
					myCredentialCache.Add(new Uri(urlPurified), "Digest", myNetworkCredential);
					
					webClient.UseDefaultCredentials = true;
					webClient.Credentials = myCredentialCache;
					
					webClient.DownloadProgressChanged 	+= OnDownloadProgressChanged;
					webClient.DownloadFileCompleted 	+= OnDownloadFileCompleted;
					
					// The FileInfo is passed as user state so both event handlers can recover it
					// from their event args.
					webClient.DownloadFileAsync(new Uri(url), info.FilePath, info);

					NotifyWithState(info, FileState.Download);
				}
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Copies the bytes received and the percentage from the event into the FileInfo before
		/// raising the Download state again.
		/// </summary>
		void OnDownloadProgressChanged (object sender, DownloadProgressChangedEventArgs e)
		{
			var info = e.UserState as FileInfo;

			info.RcvSize = e.BytesReceived;
			info.Progress = e.ProgressPercentage;

			NotifyWithState(info, FileState.Download);
		}

		/// <summary>
		/// Returns false when the file does not exist, when its length differs from Size, or when
		/// its MD5 differs from Hash. The size test runs first, so a file of the wrong length is
		/// rejected without being hashed.
		/// </summary>
		bool CheckFile (FileInfo info)
		{
			if (File.Exists(info.FilePath))
			{
				using (var stream = new FileStream(info.FilePath, FileMode.Open))
				{
					using (var checkMD5 = MD5.Create())
					{
						if (info.Size != stream.Length)
						{
							return false;
						}

						// Upper-case hex without dashes: hash bytes 0xAB 0x01 give "AB-01" and
						// then "AB01". The comparison with Hash is case-sensitive, so an expected
						// hash in lower case never matches.
						var md5 = BitConverter.ToString(checkMD5.ComputeHash(stream)).Replace("-", "").ToUpper();
						if (!string.Equals(info.Hash, md5))
						{
							return false;
						}

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// The state is set before the event is raised so handlers see the new state; the null test
		/// skips raising the event when nobody has subscribed.
		/// </summary>
		void NotifyWithState(FileInfo info, FileState state)
		{
			info.State = state;
			if (FileUpdated != null)
			{
				FileUpdated(info);
			}
		}

		void OnDownloadFileCompleted (object sender, AsyncCompletedEventArgs e)
		{
			ProcessDownload(e.UserState as FileInfo);
		}

		/// <summary>
		/// Reports 100 percent, then verifies, and only a file that passes CheckFile is unpacked.
		/// Completed is reported only when both steps succeed; otherwise the state is Corrupted.
		/// </summary>
		void ProcessDownload(FileInfo info)
		{
			info.Progress = 100;
			NotifyWithState(info, FileState.Download);

			if (CheckFile(info))
			{
				if (Unpack(info))
				{
					NotifyWithState(info, FileState.Completed);
				}
				else
				{
					NotifyWithState(info, FileState.Corrupted);
				}

				return;
			}

			NotifyWithState(info, FileState.Corrupted);
		}

		public event FileUpdateDelegate FileUpdated;

		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="info">Info.</param>
		public void DeleteFile(FileInfo info)
		{
			DeleteFile(info.AssetId);
		}

		/// <summary>
		/// Deletes the file.
		/// </summary>
		/// <param name="assetId">Asset identifier.</param>
		public void DeleteFile(string assetId)
		{
			try
			{
				// Deletes the whole asset folder recursively, both the archive and its unpacked
				// copy. Any error is swallowed, so a failed delete is not reported.
				var path = GetCacheDir(assetId);
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
			catch
			{
				// ignore
			}
		}

		public string GetCacheFile(FileInfo info)
		{
			// With CachePath "c", AssetId "42" and FileName "pack.zip" this gives "c/42/pack.zip"
			// on a system that uses '/'.
			return CachePath + Path.DirectorySeparatorChar + info.AssetId + Path.DirectorySeparatorChar + info.FileName;
		}

		public string GetUnpackDir(FileInfo info)
		{
			// The same values give "c/42/pack": the archive name without its extension, next to
			// the archive.
			return GetCacheDir(info) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(info.FileName);
		}

		public string GetCacheDir(FileInfo info)
		{
			return GetCacheDir(info.AssetId);
		}

		public string GetCacheDir(string assetId)
		{
			return CachePath + Path.DirectorySeparatorChar + assetId;
		}

		/// <summary>
		/// Extracts every file entry of the archive under the unpack folder and reports progress
		/// for each entry. It returns false at the first entry that would land outside that folder,
		/// and entries already written stay on disk. Exceptions from the zip library propagate to
		/// the caller.
		/// </summary>
		protected bool Unpack(FileInfo info)
		{
			using (var zip = new ZipFile(info.FilePath))
			{
				// Progress now counts entries, including directory entries, which advance the
				// count but write nothing.
				info.ProgressMax = zip.Count;
				info.Progress = 0;

				NotifyWithState(info, FileState.Unpack);

				var unpackDir = GetUnpackDir(info);
				
				foreach(ZipEntry entry in zip)
				{
					info.Progress++;

					if (!entry.IsDirectory)
					{
						string simpleName = Path.GetFileName(entry.Name);

						// Entries whose name ends in a separator have an empty file name and are
						// skipped.
						if( simpleName.Length > 0)
						{
							// Entry names keep their subfolders, e.g. "levels/a.bin" goes to
							// "c/42/pack/levels/a.bin".
							var path = unpackDir + Path.DirectorySeparatorChar + entry.Name;
							if (!IsInsideDir(path, unpackDir))
							{
								return false;
							}
							var dname = Path.GetDirectoryName(path);
							info.SelectedItem = simpleName;
							NotifyWithState(info, FileState.Unpack);

							if (dname.Length > 0)
							{
								// Missing parent folders for nested entries are created before the
								// file is.
								Directory.CreateDirectory(dname);
							}

							using (Stream s = zip.GetInputStream(entry))
							{
								using (FileStream streamWriter = File.Create(path))
								{

									int size = 2048;
									byte[] data = new byte[2048];
									while (true)
									{
										size = s.Read(data, 0, data.Length);
										if (size > 0)
										{
											streamWriter.Write(data, 0, size);
										}
										else
										{
											break;
										}
									}
								}
							}
						}
					}
				}

				// Sets the final value to the maximum and reports it once more.
				info.Progress = (int)info.ProgressMax;
				NotifyWithState(info, FileState.Unpack);

				return true;
			}
		}

		/// <summary>
		/// Resolves both paths and checks that the entry path starts with the folder plus one
		/// separator. Trailing separators are trimmed and one is added back, so "c/42/pack" becomes
		/// "c/42/pack/" and a sibling such as "c/42/pack2/x" is rejected. ".." segments are
		/// resolved before the test, and the comparison is ordinal and case-sensitive.
		/// </summary>
		private static bool IsInsideDir(string path, string dir)
		{
			var fullDir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(fullDir, StringComparison.Ordinal);
		}

		public delegate void FileUpdateDelegate(FileInfo info);

		public enum FileState
		{
			Lookup,
			Download,
			Unpack,
			Completed,
			Corrupted
		}

		/// <summary>
		/// Copies the looked-up metadata into a new object that adds download state; the source's
		/// async request fields are not copied.
		/// </summary>
		public class FileInfo : ResourceServerManager.AssetInfo
		{
			public FileInfo(ResourceServerManager.AssetInfo info)
			{
				AppId = info.AppId;
				AppName = info.AppName;
				AssetId = info.AssetId;
				AssetName = info.AssetName;
				Version = info.Version;
				FileName = info.FileName;
				Hash = info.Hash;
				Size = info.Size;
				Type = info.Type;
				Description = info.Description;
			}

			public string Name { get; set; }
			
			public FileState State { get; internal set; }
			public int Progress { get; internal set; }
			
			public string FilePath { get; internal set; }
			
			public long RcvSize { get; internal set; }
			
			public string Error { get; internal set; }

			public long ProgressMax { get; internal set; }

			public string SelectedItem { get; internal set; }

			public string UnpackPath { get; internal set; }
		}
		
		/// <summary>
		/// Fetches started by Download that Update has not yet collected.
		/// </summary>
		private List<FileInfoResponse> _pendingList = new List<FileInfoResponse>();
	}
}
