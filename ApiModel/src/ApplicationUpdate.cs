/*
 * Application update offered by the API: a version string, a numeric version code, a download
 * location, and a local file name once downloaded.
 */
using System;
using Newtonsoft.Json;

namespace ApiModel {
    public class ApplicationUpdate : IDownloadble{

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "version_code")]
        public int VersionCode { get; set; }

        /// <summary>
        /// Url is read from the JSON field "name".
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public string Url { get; set; }

        public string LocalFileName { get; set; }

        /// <summary>
        /// Parses both strings into AppVersion and compares them with its &gt; operator.
        /// </summary>
        public bool IsVersionGreaterThan(string curVersion) {
            return new AppVersion(Version) > new AppVersion(curVersion);
        }
    }
}
