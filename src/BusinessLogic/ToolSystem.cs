/*
 * Fetches a PDF over HTTP through one client shared by every job. A status that is not success
 * throws, so the caller's retries see it like any other failure.
 */
using System.Net.Http;

namespace CallaVia.BusinessLogic;

public static class ToolSystem
{
    static readonly HttpClient Http = new();

    public static Task<byte[]> DownloadBytesAsync(string url) => Http.GetByteArrayAsync(url);
}
