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
            for (int i = 0; i < cv.Length; i++) {
                if (int.Parse(nv[i]) > int.Parse(cv[i]))
                    return true;
                if (int.Parse(nv[i]) < int.Parse(cv[i]))
                    return false;
            }
            return false;
        }
    }
}
