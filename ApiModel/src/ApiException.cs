/*
 * Exception type that carries only a message, for API-level errors.
 */
using System;

namespace ApiModel
{
    public class ApiException : Exception
    {
        public ApiException(String message) : base(message)
        {

        }
    }
}
