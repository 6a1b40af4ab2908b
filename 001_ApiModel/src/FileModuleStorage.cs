using System.IO;
using Newtonsoft.Json;

namespace ApiModel
{
    /* Хранит модуль T в одном JSON файле */
    public class FileModuleStorage<T> : IModuleStorage where T : ApiModule
    {
        private string path;

        public FileModuleStorage(string path)
        {
            this.path = path;
        }

        public object Load()
        {
            if (!File.Exists(path))
                return null;
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public void Save(object module)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(module));
        }
    }
}
