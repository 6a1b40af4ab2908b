using System;
using Newtonsoft.Json;

namespace ApiModel {
    public class ApplicationUpdate : IDownloadble{

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "version_code")]
        public int VersionCode { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Url { get; set; }

        public string LocalFileName { get; set; }

        public bool IsVersionGreaterThan(string curVersion) {
            string[] cv = curVersion.Split('.');
            string[] nv = Version.Split('.');
            for (int i = 0; i < Math.Max(cv.Length, nv.Length); i++) {
                int n = i < nv.Length ? int.Parse(nv[i]) : 0, c = i < cv.Length ? int.Parse(cv[i]) : 0;
                if (n > c)
                    return true;
                if (n < c)
                    return false;
            }
            return false;
        }
    }
}
