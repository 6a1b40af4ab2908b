/*
 * Downloadable image: its remote Url, plus a local file path once fetched.
 */
namespace ApiModel {
    public class Image : IDownloadble {
        public string LocalFileName { get; set; }
        public string Url { get; set; }
    }
}
