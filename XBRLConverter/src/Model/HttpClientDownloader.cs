/*
 * Downloads an HTTP resource either to a file or into a byte array, with a new HttpClient for each
 * call that uses the configured Proxy. Both paths check the status, read Content-Length and copy
 * the body in 8192-byte chunks through ProcessContentStream. That method raises ProgressChanged
 * every 100 chunks and once at the end of the stream. ShouldGoOn is the shared stop flag: each
 * download sets it to true, and clearing it from outside ends the copy loop after the current
 * chunk. After a stop the file path deletes the partial file and the data path returns an empty
 * array.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using XBRLConverter.Log;

namespace XBRLConverter.Model
{
    public class HttpClientDownloader
    {
        public IWebProxy Proxy { get; set; }
        /// <summary>
        /// This is checked after every chunk. Because both download methods set it back to true on
        /// entry, a stop request only takes effect if it is made after the download has started.
        /// </summary>
        public bool ShouldGoOn { get; set; }

        /// <summary>
        /// Download progress changed event handler.
        /// </summary>
        /// <param name="totalFileSize">Total file size of the file being downloaded.</param>
        /// <param name="totalBytesDownloaded">Total bytes that has been downloaded.</param>
        /// <param name="progressPercentage">Download progress percentage.</param>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        /// <summary>
        /// Download progress changed event handle.
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        public HttpClientDownloader()
        {
            ShouldGoOn = true;
        }
        
        public async Task DownloadAsync(string downloadUrl, string destinationFilePath)
        {
            // This clears any stop request left over from an earlier download.
            ShouldGoOn = true;
            using (var httpClient = CreateHttpClientInstance())
            {
                // The one-day timeout keeps long transfers from being cut off by HttpClient's
                // default timeout of 100 seconds.
                httpClient.Timeout = TimeSpan.FromDays(1);

                // ResponseHeadersRead makes GetAsync return once the headers arrive, so the body
                // is streamed and reported chunk by chunk instead of being buffered in memory
                // first.
                using (var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    await this.DownloadFileFromHttpResponseMessage(response, destinationFilePath);
                }
            }
        }
        public async Task<byte[]> DownloadDataAsync(Uri uri)
        {
            ShouldGoOn = true;
            using (var httpClient = CreateHttpClientInstance())
            {
                httpClient.Timeout = TimeSpan.FromDays(1);

                // Without a completion option GetAsync buffers the whole body before it returns,
                // so progress here reports the copy out of that buffer rather than the network
                // transfer.
                using (var response = await httpClient.GetAsync(uri))
                {
                    return await this.DownloadDataFromHttpResponseMessage(response);
                }
            }
        }
        private HttpClient CreateHttpClientInstance()
        {
            // Each call gets its own handler, which carries the current Proxy value and is
            // disposed along with the client.
            return new HttpClient(new HttpClientHandler { Proxy = this.Proxy });
        }

        /// <summary>
        /// Downloads data from HTTP response message.
        /// </summary>
        /// <param name="response">HTTP response message</param>
        private async Task<byte[]> DownloadDataFromHttpResponseMessage(HttpResponseMessage response)
        {
            // Any non-success status throws HttpRequestException before the body is read.
            response.EnsureSuccessStatusCode();
            var totalBytes = response.Content.Headers.ContentLength;

            // Unlike the file path, a missing or non-positive Content-Length returns an empty
            // array without reading the body at all.
            if (totalBytes is null || totalBytes <= 0)
                return new byte[] { };

            byte[] result;
            using (var contentStream = await response.Content.ReadAsStreamAsync())
            {
                using (var fileStream = new MemoryStream())
                {
                    await this.ProcessContentStream(totalBytes.Value, contentStream, fileStream);
                    // After a stop the bytes already copied are thrown away, so the caller cannot
                    // tell a stopped download from an empty one.
                    result = ShouldGoOn ? fileStream.ToArray() : new byte[] { };
                }
                contentStream.Close();
            }
            return result;
        }
        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response, string destinationFilePath)
        {
            // A failed status throws before the destination file is created or truncated.
            response.EnsureSuccessStatusCode();
            var totalBytes = response.Content.Headers.ContentLength;

            // Without a positive Content-Length the size is passed as 0, meaning unknown.
            if (totalBytes is null || totalBytes <= 0) totalBytes = 0;

            using (var contentStream = await response.Content.ReadAsStreamAsync())
            {
                // FileMode.Create overwrites an existing file. FileShare.None blocks other access
                // while it is written, and the last argument turns on asynchronous I/O.
                using (var fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    await this.ProcessContentStream(totalBytes.Value, contentStream, fileStream);
                }
                contentStream.Close();
            }
            // The delete comes after the using block so that the file is already closed. A failure
            // to delete is logged and not rethrown.
            if (!ShouldGoOn)
            {
                try
                {
                    File.Delete(destinationFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(String.Format("Ошибка при удалении загруженного файла. Путь к файлу: {0}", destinationFilePath), ex);
                }
            }
        }

        /// <summary>
        /// Process the HTTP content stream.
        /// </summary>
        /// <param name="totalDownloadSize">Total download file size.</param>
        /// <param name="inputStream">Input stream to read the file content from.</param>
        /// <param name="outputStream">Output stream to copy the file content to.</param>
        /// <returns>Returns when the stream has been read completed.</returns>
        private async Task ProcessContentStream(long totalDownloadSize, Stream inputStream, Stream outputStream)
        {
            // Zero means the size is unknown; progress is then reported without a percentage.
            if (totalDownloadSize < 0) throw new ArgumentException("Значение аргумента не должно быть отрицательным.", nameof(totalDownloadSize));
            // Null streams are rejected before anything is read or written.
            if (inputStream is null) throw new ArgumentNullException(nameof(inputStream));
            if (outputStream is null) throw new ArgumentNullException(nameof(outputStream));

            long totalBytesRead = 0L;
            long readCount = 0L;
            // A read returns at most 8192 bytes, so each loop pass copies one chunk of that size
            // or less.
            var buffer = new byte[8192];
            var isMoreToRead = true;

            do
            {
                var bytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length);
                // A zero-byte read marks the end of the stream. A final progress report is sent
                // here so that subscribers always get the complete count, even when it is not a
                // multiple of 100 chunks.
                if (bytesRead == 0)
                {
                    isMoreToRead = false;
                    this.TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                    // continue jumps to the loop condition, which is now false, so the loop ends
                    // without writing.
                    continue;
                }

                await outputStream.WriteAsync(buffer, 0, bytesRead);

                totalBytesRead += bytesRead;
                readCount += 1;

                // Reports come once every 100 chunks, which is about every 819,200 bytes when the
                // reads fill the buffer.
                if (readCount % 100 == 0)
                    this.TriggerProgressChanged(totalDownloadSize, totalBytesRead);
            }
            while (isMoreToRead && ShouldGoOn);
        }

        /// <summary>
        /// Trigger the progress changed event.
        /// </summary>
        /// <param name="totalDownloadSize">Total download file size.</param>
        /// <param name="totalBytesRead">Total bytes read.</param>
        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            // With no subscribers the method returns early and skips the percentage calculation.
            if (this.ProgressChanged == null)
                return;

            double? progressPercentage = null;
            // A percentage is computed only for a known positive size. For example, 409,600 bytes
            // read of 819,200 gives 50, and a size of 0 or null gives a null percentage.
            if (totalDownloadSize > 0)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            this.ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }
    }
}
