/*
 * Extracts a file name from a response's Content-Disposition header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace ApiModel
{
    public static class HttpContentExtension
    {
        public static string GetContentDispositionFileName(this HttpContent content)
        {
            // If the header is missing, FirstOrDefault gives a default pair whose Value is null.
            IEnumerable<string> filename = content.Headers.Where(h => h.Key == "Content-Disposition").FirstOrDefault().Value;
            if (filename == null) return null;
            // Only the first header value is used. Prefixes, quotes and semicolons are removed and
            // + becomes a space, so attachment; filename="my+song.mp3" gives my song.mp3.
            return filename.FirstOrDefault().Replace("attachment; filename=", "").Replace("attachment; filename*=UTF-8''", "").Replace("\"", "").Replace("+", " ").Replace(";","");
        }
    }
}
