using System;

namespace ApiModel
{
    /* Исключение : не удалось удалить файл */
    public class CantDeleteFileException : Exception
    {
        public CantDeleteFileException(string message) : base(message)
        {
        }
    }
}
