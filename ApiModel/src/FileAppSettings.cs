/*
 * Keeps AppSettings in a JSON file. Load copies the file's values onto this instance, so defaults
 * such as Volume 100 remain when the file or a field is missing. Save rewrites the whole file
 * under a lock on the instance.
 */
using System.IO;
using Newtonsoft.Json;

namespace ApiModel
{
    /* Настройки приложения в JSON файле */
    public class FileAppSettings : AppSettings
    {
        private string path;

        public FileAppSettings(string path)
        {
            this.path = path;
            Volume = 100;
        }

        public override void Load()
        {
            if (File.Exists(path))
                JsonConvert.PopulateObject(File.ReadAllText(path), this);
        }

        public override void Save()
        {
            lock (this)
                File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }
    }
}
