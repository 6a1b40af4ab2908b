/*
 * Returns the store's root directory by reading IsolatedStorageFile's private m_RootDir field
 * through reflection.
 */
namespace VelraVel
{
    using System.IO.IsolatedStorage;
    using System.Reflection;
    
    public static class IsolatedStorageFileExtension
    {
        public static string GetPath(this IsolatedStorageFile store)
        {
            return store.GetType().GetField("m_RootDir", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store).ToString();
        }
    }
}
