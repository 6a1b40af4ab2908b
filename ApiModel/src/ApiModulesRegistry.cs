/*
 * Keeps one module instance per API module type, keyed by runtime type. The constructor loads
 * eight module types from the storage controller; when storage returns null for a type, it creates
 * a new instance filled by Default(). Reads and saves lock the dictionary. SaveModule replaces the
 * entry, persists it and then raises OnModuleUpdate, so views can rebuild from the new module.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiModel
{
    /* Держит по одному экземпляру каждого модуля API, загружает и сохраняет их через ApiModuleStorageController */
    public class ApiModulesRegistry
    {
        public delegate void ModuleUpdateDelegate(ApiModule m);
        /// <summary>
        /// Starts with an empty handler, so raising the event never meets a null delegate.
        /// </summary>
        public event ModuleUpdateDelegate OnModuleUpdate = m => { };

        private ApiModuleStorageController storage;
        private Dictionary<Type, ApiModule> modules = new Dictionary<Type, ApiModule>();

        public ApiModulesRegistry(ApiModuleStorageController storage)
        {
            this.storage = storage;
            Load<ConfigModule>();
            Load<PlaylistModule>();
            Load<MixModule>();
            Load<AdvertModule>();
            Load<DayPlansModule>();
            Load<ScheduleModule>();
            Load<MessagesModule>();
            Load<CategoriesModule>();
        }

        private void Load<T>() where T : ApiModule, new()
        {
            T module = storage.Load<T>();
            if (module == null)
            {
                module = new T();
                module.Default();
            }
            modules[typeof(T)] = module;
        }

        public T Module<T>() where T : ApiModule
        {
            // The dictionary indexer throws KeyNotFoundException for any type not loaded in the
            // constructor.
            lock (modules)
                return (T)modules[typeof(T)];
        }

        public List<ApiModule> Modules()
        {
            lock (modules)
                return modules.Values.ToList();
        }

        public void SaveModule(ApiModule m)
        {
            lock (modules)
            {
                modules[m.GetType()] = m;
                storage.Save(m);
            }
            // Raised after the lock is released, so handlers run without holding the dictionary.
            OnModuleUpdate(m);
        }
    }
}
