using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TimeStampClient
{
    /// <summary>
    /// The answer of the Time Stamp Server to one request.
    /// </summary>
    public class TsaHttpResult
    {
        public int HttpStatus;
        /// <summary>
        /// The media type of the answer, without parameters; null when the server sent none.
        /// </summary>
        public string ContentType;
        public byte[] Body;
    }

    /// <summary>
    /// HTTP for the time stamp requests and the revocation downloads. Each call has its own
    /// timeout, so one client serves them all.
    /// </summary>
    public static class TsaHttpClient
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Posts a time stamp request. A non-success status and a timeout throw; a timeout is a
        /// TimeoutException, so that only a cancelled <paramref name="ct"/> reads as cancelled.
        /// </summary>
        public static async Task<TsaHttpResult> PostAsync(string url, byte[] body, string user, string password,
            int timeoutSeconds, CancellationToken ct)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            using (var request = Post(url, body, "application/timestamp-query"))
            {
                if (user != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                try
                {
                    using (var response = await Client.SendAsync(request, cts.Token))
                    {
                        if (!response.IsSuccessStatusCode)
                            throw new HttpRequestException("The Time Stamp Server answered HTTP " +
                                (int)response.StatusCode + " " + response.ReasonPhrase);
                        return new TsaHttpResult
                        {
                            HttpStatus = (int)response.StatusCode,
                            ContentType = response.Content.Headers.ContentType?.MediaType,
                            Body = await response.Content.ReadAsByteArrayAsync()
                        };
                    }
                }
                catch (Exception) when (ct.IsCancellationRequested)
                {
                    throw new OperationCanceledException(ct);
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException("The Time Stamp Server did not answer within " + timeoutSeconds + " s");
                }
            }
        }

        /// <summary>
        /// Downloads a URL; null on any failure, error status or timeout.
        /// </summary>
        public static Task<byte[]> TryGetAsync(string url, int timeoutSeconds, CancellationToken ct)
        {
            return TrySendAsync(() => new HttpRequestMessage(HttpMethod.Get, url), timeoutSeconds, ct);
        }

        /// <summary>
        /// Posts a body; null on any failure, error status or timeout.
        /// </summary>
        public static Task<byte[]> TryPostAsync(string url, byte[] body, string contentType, int timeoutSeconds,
            CancellationToken ct)
        {
            return TrySendAsync(() => Post(url, body, contentType), timeoutSeconds, ct);
        }

        private static HttpRequestMessage Post(string url, byte[] body, string contentType)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(body) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return request;
        }

        /// <summary>
        /// A cancelled <paramref name="ct"/> still throws, so that it ends the analysis.
        /// </summary>
        private static async Task<byte[]> TrySendAsync(Func<HttpRequestMessage> create, int timeoutSeconds,
            CancellationToken ct)
        {
            try
            {
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                using (var request = create())
                {
                    cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
                    using (var response = await Client.SendAsync(request, cts.Token))
                        return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
                }
            }
            catch (Exception)
            {
                ct.ThrowIfCancellationRequested();
                return null;
            }
        }
    }
}
