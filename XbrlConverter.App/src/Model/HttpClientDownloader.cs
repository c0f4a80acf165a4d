/*
 * Downloads an HTTP resource either to a file or into a byte array, streaming the body in 8 KB
 * chunks and raising ProgressChanged along the way. Both public entry points reset ShouldGoOn to
 * true and build a fresh HttpClient that uses the configured Proxy. A helper then checks the
 * status and Content-Length before ProcessContentStream copies the data. Setting ShouldGoOn to
 * false during a copy stops it after the current chunk; the file path then deletes the partial
 * file and the byte path returns an empty array. File downloads are retried on IOException, up to
 * three attempts in all.
 */
using System;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

namespace XbrlConverter.Model
{
    public class HttpClientDownloader
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Proxy is read each time a client is created, so a change applies to the next download
        /// call, not to one already running.
        /// </summary>
        public IWebProxy Proxy { get; set; }
        /// <summary>
        /// Checked by the copy loop after each chunk and by the retry loop; both public methods set
        /// it back to true when they start, so a stop request only affects the download in
        /// progress.
        /// </summary>
        public bool ShouldGoOn { get; set; }

        /// <summary>
        /// void delegate for reporting byte download progress
        /// </summary>
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        /// <summary>
        /// void delegate for reporting byte download progress
        /// </summary>
        public event ProgressChangedHandler ProgressChanged;

        public HttpClientDownloader()
        {
            this.ShouldGoOn = true;
        }

        /// <summary>
        /// download the requested resource as bytes
        /// </summary>
        public async Task DownloadAsync(string downloadUrl, string destinationFilePath)
        {
            this.ShouldGoOn = true;
            log.Info("Начало загрузки " + downloadUrl + " в " + destinationFilePath);
            using (HttpClient httpClient = CreateHttpClientInstance())
            {
                // A one-day timeout replaces the default 100-second HttpClient limit, so long
                // downloads end only through ShouldGoOn, an error or completion.
                httpClient.Timeout = TimeSpan.FromDays(1);
                int attemptNo = 0;
                bool doRetry;

                do
                {
                    doRetry = false;
                    try
                    {
                        // ResponseHeadersRead returns as soon as the headers arrive, so the body
                        // is streamed to disk through ProcessContentStream instead of being
                        // buffered in memory first.
                        using (HttpResponseMessage response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                        {
                            await this.DownloadFileFromHttpResponseMessage(response, destinationFilePath);
                        }

                        attemptNo++;
                    }
                    catch (IOException ex)
                    {
                        // A failed attempt may have left a partly written file; it is removed
                        // before retrying or rethrowing, and a failure to delete is only logged.
                        try
                        {
                            File.Delete(destinationFilePath);
                        }
                        catch (Exception exc)
                        {
                            HttpClientDownloader.log.Error(String.Format("Ошибка при удалении загруженного файла. Путь к файлу: {0}", destinationFilePath), exc);
                        }

                        // attemptNo counts attempts: 0 becomes 1 and retries, 1 becomes 2 and
                        // retries, 2 becomes 3 and rethrows. Only IOException is handled here, so
                        // other exceptions, such as the one for a missing Content-Length,
                        // propagate on the first attempt.
                        doRetry = ++attemptNo < 3;

                        if (doRetry)
                        {
                            HttpClientDownloader.log.Info("Повторная попытка скачивания " + downloadUrl, ex);
                        }

                        if (!doRetry)
                        {
                            throw;
                        }
                    }
                } while (doRetry && this.ShouldGoOn);
            }
        }

        /// <summary>
        /// download the requested resource as byte array
        /// </summary>
        public async Task<byte[]> DownloadDataAsync(Uri uri)
        {
            this.ShouldGoOn = true;
            using (HttpClient httpClient = CreateHttpClientInstance())
            {
                httpClient.Timeout = TimeSpan.FromDays(1);

                // This GetAsync uses the default completion option, so the whole body is buffered
                // before DownloadDataFromHttpResponseMessage reads it; there is no retry on this
                // path.
                using (HttpResponseMessage response = await httpClient.GetAsync(uri))
                {
                    return await this.DownloadDataFromHttpResponseMessage(response);
                }
            }
        }

        private static bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslErrors)
        {
            log.Info($"Requested URI: {requestMessage.RequestUri}");
            log.Info("Effective date: " + certificate?.GetEffectiveDateString());
            log.Info("Exp date: " + certificate?.GetExpirationDateString());
            log.Info("Issuer: " + certificate?.Issuer);
            log.Info("Subject: " + certificate?.Subject);
            log.Info($"Errors: {sslErrors}");
            return (sslErrors == System.Net.Security.SslPolicyErrors.None);
        }

        /// <summary>
        /// Each call builds a new handler and client; the caller's using block disposes the client,
        /// and with it the handler.
        /// </summary>
        private HttpClient CreateHttpClientInstance()
        {
            var httpClientHandler = new HttpClientHandler() { Proxy = Proxy };
            var httpClient = new HttpClient(httpClientHandler);
            return httpClient;
        }

        private async Task<byte[]> DownloadDataFromHttpResponseMessage(HttpResponseMessage response)
        {
            // Throws HttpRequestException for any non-2xx status before anything is read.
            response.EnsureSuccessStatusCode();

            long? totalBytes = response.Content.Headers.ContentLength;
            // A missing or non-positive Content-Length yields an empty array rather than an error,
            // so a response without a length header is returned empty.
            if (!totalBytes.HasValue || totalBytes <= 0)
            {
                return new byte[] { };
            }

            byte[] result;
            using (Stream contentStream = await response.Content.ReadAsStreamAsync())
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    await this.ProcessContentStream(totalBytes.Value, contentStream, memoryStream);
                    // A stopped download returns an empty array instead of the partial bytes.
                    result = (this.ShouldGoOn) ? memoryStream.ToArray() : new byte[] { };
                }

                contentStream.Close();
            }

            return result;
        }

        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response, string destinationFilePath)
        {
            response.EnsureSuccessStatusCode();

            long? totalBytes = response.Content.Headers.ContentLength;
            // On the file path a missing or zero Content-Length is an error; it is a plain
            // Exception, not IOException, so DownloadAsync does not retry it.
            if (!totalBytes.HasValue || totalBytes <= 0)
            {
                throw new Exception("Ошибка получения данных");
            }

            using (Stream contentStream = await response.Content.ReadAsStreamAsync())
            {
                // FileMode.Create overwrites an existing file, FileShare.None keeps other handles
                // out until writing ends, and the last argument enables asynchronous I/O.
                using (Stream fileStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    await this.ProcessContentStream(totalBytes.Value, contentStream, fileStream);
                }

                contentStream.Close();
            }

            // The stop flag is checked only after both streams are disposed, so the file is no
            // longer open when it is deleted.
            if (!this.ShouldGoOn)
            {
                try
                {
                    File.Delete(destinationFilePath);
                }
                catch (Exception exc)
                {
                    HttpClientDownloader.log.Error(String.Format("Ошибка при удалении загруженного файла. Путь к файлу: {0}", destinationFilePath), exc);
                }
            }
        }

        private async Task ProcessContentStream(long totalDownloadSize, Stream inputStream, Stream outputStream)
        {
            // Keeps the percentage in TriggerProgressChanged from being computed against a zero or
            // negative total.
            if (totalDownloadSize <= 0)
            {
                throw new ArgumentException("Значение аргумента должно быть больше ноля.", nameof(totalDownloadSize));
            }

            if (inputStream == null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }

            if (outputStream == null)
            {
                throw new ArgumentNullException(nameof(outputStream));
            }

            long totalBytesRead = 0L;
            long readCount = 0L;
            byte[] buffer = new byte[8192];
            bool isMoreToRead = true;

            do
            {
                // Reading continues until the stream returns 0; Content-Length is used only for
                // progress, not to decide when to stop.
                int bytesRead = await inputStream.ReadAsync(buffer, 0, buffer.Length);
                if (bytesRead == 0)
                {
                    isMoreToRead = false;
                    this.TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                    continue;
                }

                await outputStream.WriteAsync(buffer, 0, bytesRead);

                totalBytesRead += bytesRead;
                readCount++;

                // Progress is reported every 100 reads, that is after at most 819,200 bytes, plus
                // once at end of stream; a stopped download gets no final report.
                if (readCount % 100 == 0)
                {
                    this.TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                }
            }
            while (isMoreToRead && this.ShouldGoOn);
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
            {
                return;
            }

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
            {
                // Rounded to two decimals, e.g. 300,000 of 1,200,000 bytes gives 25.0; if the
                // server sends more bytes than announced, the value can exceed 100.
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);
            }

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }
    }
}
