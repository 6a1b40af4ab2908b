/*
 * Exception with a fixed message saying the channel has no reserve and it is loading.
 */
namespace VelraVel
{
    using System;

    public class ExceptionNoReserv : Exception
    {
        public ExceptionNoReserv() : base("Нет резерва для канала, идёт загрузка")
        {
        }
    }
}
