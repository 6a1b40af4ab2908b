/*
 * An exception that always carries one fixed message text.
 */
namespace VelraVel
{
    using System;

    public class WorkBlockedException : Exception
    {
        public WorkBlockedException() : base("Время работы исчерпано")
        {
        }
    }
}
