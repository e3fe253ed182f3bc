/*
 * Exception that carries only a caller-supplied message and adds nothing beyond Exception.
 */
using System;

namespace TalmeTra.Utility.DataBase.Exceptions
{
    public class DatabaseDoesNotExistsException : Exception
    {
        public DatabaseDoesNotExistsException(string exceptionText)
            : base(exceptionText)
        {

        }
    }
}
