/*
 * Helpers that walk an exception and its chain of inner exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApiModel {
    public static class ExceptionExtensions {

        /// <summary>
        /// Lazily yields the exception itself, then each InnerException until one is null.
        /// </summary>
        public static IEnumerable<Exception> InnerExceptions(this Exception exception) {
            Exception ex = exception;
            while (ex != null) {
                yield return ex;
                ex = ex.InnerException;
            }
        }

        public static string GetAllMessages(this Exception exception) {
            // Every message gets a trailing comma, so "A" wrapping "B" gives "A,B,".
            return string.Concat(exception.InnerExceptions().Select(e => e.Message + ","));
        }
    }
}
