using System.Threading.Tasks;

namespace ApiModel {
    /**
     * функциональность объекта загрузки сведений о файлах с сервера
     */
    public abstract class DownloadbleObjectManager {

        protected ApplicationContext context;

        /**
         * проверяет, является ли объект однозначно определенным
         * и (если нужно, хэширует и проверяет файл на совпадение с объектом)
         * если проверка показыавет, что объект определен и файл, если его нужно
         * проверять, совпадает, то возвращает этот объект
         * если проверки не проходят, то обращается к API, пытается получить недостающую
         * часть (хэш или или файл), в случае успеха, возвращает объект, иначе Null
         */
        public abstract Task<T> GetObject<T>(T o, bool hashFile = false) where T : IDownloadble;

        public DownloadbleObjectManager(ApplicationContext ctx)
        {
            this.context = ctx;
        }

    }
}
