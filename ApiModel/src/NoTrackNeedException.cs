using System;

namespace ApiModel
{
    /* Исключение : нету треков, которые можно добавить */
    public class NoTrackNeedException : Exception
    {
        public NoTrackNeedException() : base()
        {
        }
    }
}
