/*
 * Maps each module type to the storage object that loads and saves it. A type must be registered
 * before Load or Save is called for it, and registering the same type twice makes Dictionary.Add
 * throw. Save looks up the runtime type of the module it is given.
 */
using System;
using System.Collections.Generic;

namespace ApiModel
{
    public class ApiModuleStorageController
    {
        public void registerStorage<T>(IModuleStorage module) where T : ApiModule
        {
            modules.Add(typeof(T), module);
        }

        public T Load<T>() where T : ApiModule
        {
            return (T)modules[typeof(T)].Load();
        }

        public void Save(ApiModule m)
        {
            modules[m.GetType()].Save(m);
        }

        private Dictionary<Type, IModuleStorage> modules = new Dictionary<Type, IModuleStorage>();
    }
}
