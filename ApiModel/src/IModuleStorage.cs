/*
 * Contract to load and save a module as an untyped object.
 */
namespace ApiModel
{
    public interface IModuleStorage
    {
        object Load();
        void Save(object module);
    }
}
