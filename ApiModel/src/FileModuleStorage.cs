/*
 * Stores each API module type as its own JSON file. The generic class reads and writes one file
 * and returns null when the file does not exist, which makes the registry fall back to defaults.
 * InFolder builds a storage controller with one <TypeName>.json file per module type.
 */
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

    public static class FileModuleStorage
    {
        /* Хранилища всех модулей API : по JSON файлу на модуль в папке folder */
        public static ApiModuleStorageController InFolder(string folder)
        {
            var storage = new ApiModuleStorageController();
            // Example: ConfigModule is kept in folder/ConfigModule.json.
            void Add<T>() where T : ApiModule => storage.registerStorage<T>(new FileModuleStorage<T>(Path.Combine(folder, typeof(T).Name + ".json")));
            Add<ConfigModule>(); Add<PlaylistModule>(); Add<MixModule>(); Add<AdvertModule>();
            Add<DayPlansModule>(); Add<ScheduleModule>(); Add<MessagesModule>(); Add<CategoriesModule>();
            return storage;
        }
    }
}
