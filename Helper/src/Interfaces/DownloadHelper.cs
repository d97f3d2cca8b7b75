/*
 * Downloads a URL with an HTTP GET and streams the response body into a file in the MvvmCross file
 * store, 4096 bytes at a time, reporting cumulative progress after each chunk. FetchFileAsync
 * returns a TResponse describing the file only when the body has been read to its end. A
 * non-success status, cancellation or any exception yields null instead. Cancellation and
 * exceptions also delete whatever partial file was written. ProgressDownloadBytes carries the byte
 * counts to the caller's reporter, and FileResponse carries the media type, URL and local path of
 * the finished file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace Helper.Interfaces
{
	public interface IDownloadHelper
	{
		Task<TResponse> FetchFileAsync<TResponse>(string urlToDownload, string filePathToDownloadTo, IProgress<DownloadHelper.ProgressDownloadBytes> progessReporter, CancellationToken cancelationToken, Dictionary<string, string> headers = null) where TResponse : DownloadHelper.FileResponse, new();
	}

	public class DownloadHelper : IDownloadHelper
	{
		/// <summary>
		/// Applied to the single shared client, so it is the limit for every request this instance
		/// sends.
		/// </summary>
		private const int DEFAULT_TIMEOUT_SECONDS = 10;

		private const int BUFFER_SIZE = 4096;

		#region Properties

		private HttpClient Client;
		private IMvxFileStore _fileStore;

		#endregion

		public DownloadHelper(IMvxFileStore fileStore)
		{
			_fileStore = fileStore;
			// One client is created per helper and reused by every FetchFileAsync call, so default
			// headers and the timeout are shared.
			Client = new HttpClient();
			Client.Timeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SECONDS);
			// Stops the "Expect: 100-continue" header from being sent.
			Client.DefaultRequestHeaders.ExpectContinue = false;
		}

		/// <summary>
		/// Fetchs the file async.
		/// </summary>
		/// <returns>The file async.</returns>
		/// <param name="urlToDownload">URL to download.</param>
		/// <param name="filePathToDownloadTo">File path to download to.</param>
		/// <param name="progessReporter">Progess reporter.</param>
		/// <param name="cancelationToken">Cancelation token.</param>
		/// <param name="headers">Headers.</param>
		/// <typeparam name="TResponse">The 1st type parameter.</typeparam>
		public async Task<TResponse> FetchFileAsync<TResponse>(string urlToDownload, string filePathToDownloadTo, IProgress<ProgressDownloadBytes> progessReporter, CancellationToken cancelationToken, Dictionary<string, string> headers = null) where TResponse : FileResponse, new()
		{
			// Stays null unless the read loop reaches end of stream, so a null result covers a
			// non-success status, cancellation and exceptions alike.
			TResponse result = default(TResponse);
			long totalBytesDownloaded = 0;
			// Set to -1 when the server sends no Content-Length, and that -1 is passed through to
			// every progress report.
			long totalBytesToDownload = 0;
			try
			{
				// Prepare REquest
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, urlToDownload))
				{
					// Add Headers
					addHeaders(request, headers);
					// Request
					using (HttpResponseMessage response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancelationToken).ConfigureAwait(false))
					{
						// Check
						if (response != null && response.IsSuccessStatusCode)
						{
							// Get Size total
							totalBytesToDownload = response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : -1;
							using (Stream fileStream = _fileStore.OpenWrite(filePathToDownloadTo))
							{
								using (Stream remoteStream = await response.Content.ReadAsStreamAsync())
								{
									// Read Binary
									byte[] bytesBufferRead = new byte[BUFFER_SIZE];
									int bytesRead;
									// The token is checked here and is also passed to ReadAsync,
									// so cancellation either ends the loop or throws into the
									// catch below; both paths delete the file.
									while (!cancelationToken.IsCancellationRequested)
									{
										bytesRead = await remoteStream.ReadAsync(bytesBufferRead, 0, bytesBufferRead.Length, cancelationToken);
										// Result
										if (bytesRead == 0)
										{
											// Reached only when ReadAsync returns 0, which marks
											// the end of the body.
											result = new TResponse();
											result.FileType = response.Content.Headers.ContentType?.MediaType;
											result.FileUrl = urlToDownload;
											result.FilePath = filePathToDownloadTo;
											await Task.Yield();
											break;
										}
										// Write in Cache
										fileStream.Write(bytesBufferRead, 0, bytesRead);
										totalBytesDownloaded += bytesRead;
										// Send Progess
										if (progessReporter != null)
										{
											// For a 10000-byte body this reports 4096, 8192 and
											// then 10000 bytes received.
											ProgressDownloadBytes progress = new ProgressDownloadBytes(urlToDownload, totalBytesDownloaded, totalBytesToDownload);
											progessReporter.Report(progress);
										}
									}
								}
							}
							// Delete, Is Canceled!
							if (cancelationToken.IsCancellationRequested)
							{
								// Runs after the using blocks have disposed the file stream, so
								// the partial file is closed before it is deleted.
								deleteFileIfExists(filePathToDownloadTo);
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Every exception is swallowed here, including timeouts, write errors and
				// cancellation thrown by ReadAsync. The partial file is removed and null is
				// returned.
				deleteFileIfExists(filePathToDownloadTo);
			}
			return result;
		}

		#region Helper

		private void addHeaders(HttpRequestMessage request, Dictionary<string, string> headers)
		{
			// A null dictionary adds nothing. A header name that the request header collection
			// rejects throws, and FetchFileAsync then returns null.
			if (request != null && headers != null)
			{
                foreach (KeyValuePair<string, string> entry in headers)
                {
                    request.Headers.Add(entry.Key,entry.Value);
                }
			}
		}

		/// <summary>
		/// Checks for exists and deletes file.
		/// </summary>
		/// <returns>The and delete if exists.</returns>
		/// <param name="filePathToDownloadTo">File path to download to.</param>
		private void deleteFileIfExists(string filePathToDownloadTo)
		{
			if (_fileStore.Exists(filePathToDownloadTo))
			{
				_fileStore.DeleteFile(filePathToDownloadTo);
			}
		}

		#endregion

		#region Nested Types

		public class ProgressDownloadBytes
		{
			public long TotalBytes { get; private set; }

			public long BytesReceived { get; private set; }

			public int PercentComplete
			{
				get
				{
					// Truncates toward zero: 1000 of 3000 bytes gives 33.
					return (int)((float)BytesReceived / (float)TotalBytes * 100);
				}
			}

			public double PercentCompleteInFloat
			{
				get
				{
					return ((double)BytesReceived / (double)TotalBytes) * 100;
				}
			}

			// Can be a FileId, an URL or anything to reference this download in cloud
			public string Filename { get; private set; }

			public bool IsFinished
			{
				get
				{
					// Only true once the received count equals the total, so it never becomes true
					// when the total is -1.
					return BytesReceived == TotalBytes;
				}
			}

			public ProgressDownloadBytes(string fileName, long bytesReceived, long totalBytes)
			{
				Filename = fileName;
				BytesReceived = bytesReceived;
				TotalBytes = totalBytes;
			}
		}

		public class FileResponse
		{
			public string FileType;
			public string FileUrl;
			public string FilePath;

			// Filename from URL
			public string FileName
			{
				get
				{
					if (FileUrl == null)
					{
						return null;
					}
					// Takes the text after the last path separator in the URL, so
					// "files/b.zip?v=1" gives "b.zip?v=1".
					return Path.GetFileName(FileUrl);
				}
			}

		}

		#endregion
	}
}
