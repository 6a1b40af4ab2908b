/*
 * Sends HTTP GET and JSON POST requests to the API, adds the device UID header to each one, and
 * rejects any response that lacks the verification header. getAsync does the reads, and the string
 * and file helpers call it and then read or copy its content. postAsync builds its own request
 * with the same header and check. Each call creates a new HttpClient whose read/write timeout
 * comes from Timeout. The file helpers write with FileMode.Create and delete a partly written file
 * if copying fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;

using System.Threading;
using System.Threading.Tasks;

namespace ApiModel
{
    /// <summary>
    /// Thrown when a response arrives without the verification header, even if its status was
    /// successful.
    /// </summary>
    public class NotVerifiedResponseException : Exception
    {
        public NotVerifiedResponseException() : base("Not verified response")
        {

        }
    }

    public class ApiHttpClient
    {
        /// <summary>
        /// Only the presence of this header is checked, never its value.
        /// </summary>
        private const string VERIFY_HEADER = "Cyderex";
        private const string AUTH_HEADER = "X-Device-Uid";

        public string Url { get; set; }
        /// <summary>
        /// Milliseconds, passed as ReadWriteTimeout to each new handler, so 5000 means five
        /// seconds.
        /// </summary>
        public int Timeout { get; set; } = 5000;
        public string AuthUid { get; set; }

        public ApiHttpClient(string authUid)
        {
            AuthUid = authUid;
        }

        /// <summary>
        /// Returns the raw response and leaves disposing it to the caller. With ensureSuccess
        /// false, a non-2xx response is returned, but the verification header is still required.
        /// ResponseHeadersRead lets the caller stream the body instead of buffering it.
        /// </summary>
        public async Task<HttpResponseMessage> getAsync(string url, bool ensureSuccess = true, bool autoRedirect = true, HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead)
        {
            HttpRequestMessage req = new HttpRequestMessage
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Get,
            };
            req.Headers.Add(AUTH_HEADER, AuthUid);

            var httpClient = new HttpClient(new WebRequestHandler { ReadWriteTimeout = Timeout, AllowAutoRedirect = autoRedirect });

            var response = await httpClient.SendAsync(req, completion);
            // EnsureSuccessStatusCode throws HttpRequestException for any status outside 200-299.
            // It runs before the header check, so an error status surfaces as that exception
            // rather than NotVerifiedResponseException.
            if (ensureSuccess) response.EnsureSuccessStatusCode();

            if (!response.Headers.Contains(VERIFY_HEADER))
            {
                throw new NotVerifiedResponseException();
            }

            return response;
        }

        public async Task<string> getStringAsync()
        {
            // Url must be set first, because a null Url makes the Uri constructor throw.
            var response = await getAsync(Url);

            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> getStringAsync(string url)
        {
            var response = await getAsync(url);

            return await response.Content.ReadAsStringAsync();
        }

        public async Task getFileAsync(string url, string filename, bool overwrite)
        {
            var pathname = Path.GetFullPath(filename);
            // The existence check runs before any request, so a refused overwrite sends nothing
            // over the network.
            if (!overwrite && File.Exists(filename))
            {
                throw new InvalidOperationException(string.Format("File {0} already exists.", pathname));
            }

            var response = await getAsync(url);
            {
                FileStream fileStream = null;
                try
                {
                    // FileMode.Create truncates an existing file, which is how overwrite true
                    // replaces it.
                    fileStream = new FileStream(pathname, FileMode.Create, FileAccess.Write, FileShare.None);
                    await response.Content.CopyToAsync(fileStream);
                    fileStream.Close();
                }
                catch
                {
                    // fileStream is still null when the constructor itself failed, so a file that
                    // could not be opened is not deleted.
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        File.Delete(pathname);
                    }
                    throw;
                };
            }
        }

        /// <summary>
        /// Returns the local path. Without fn, the name comes from the response's
        /// Content-Disposition file name, or else from the last URL segment; for example, url
        /// .../files/a.mp3 with no header gives destDir/a.mp3.
        /// </summary>
        public async Task<string> getFileAsync(string url, string destDir, string fn = null)
        {
            HttpResponseMessage response = null;

            string filename;
            if (fn != null)
            {
                filename = Path.Combine(destDir, fn);
            }
            else
            {
                response = await getAsync(url);
                string content_fn = response.Content.GetContentDispositionFileName();
                // The outer GetFileName strips any directory part from the header name, so the
                // file stays inside destDir.
                string filename_header = Path.GetFileName(content_fn != null ? content_fn : Path.GetFileName(url));
                filename = Path.Combine(destDir, filename_header);
            }
            
            if (File.Exists(filename)) return filename;             // если файл уже был загружен
            if (response == null) response = await getAsync(url);     // Если не скачивали файл еще

            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                await response.Content.CopyToAsync(fileStream);
                fileStream.Close();
            }
            catch
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    File.Delete(filename); // a partly written file would pass for a downloaded one
                }
                throw;
            }

            return filename;
        }

        public async Task<string> postAsync(string data)
        {
            return await postAsync(Url, data);
        }

        /// <summary>
        /// Sends data as a UTF-8 JSON body and returns the response body as a string. The client
        /// and response are disposed only after the body has been read.
        /// </summary>
        public async Task<string> postAsync(string url, string data)
        {
            HttpContent httpContent = new StringContent(data, Encoding.UTF8, "application/json");

            HttpRequestMessage req = new HttpRequestMessage
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Post,
                Content = httpContent
            };
            req.Headers.Add(AUTH_HEADER, AuthUid);

            using var httpClient = new HttpClient(new WebRequestHandler { ReadWriteTimeout = Timeout });

            using HttpResponseMessage response = await httpClient.SendAsync(req);

            response.EnsureSuccessStatusCode();

            if (!response.Headers.Contains(VERIFY_HEADER))
            {
                throw new NotVerifiedResponseException();
            }

            return await response.Content.ReadAsStringAsync();
        }
    }
}
