/*
 * Exception carrying only a message, which it passes unchanged to the base Exception.
 */
using System;

namespace TalmeTra.Utility.DataBase.Exceptions
{
    public class DatabaseExistsException : Exception
    {
        public DatabaseExistsException(String exceptionText)
            : base(exceptionText)
        {
        }
    }
}
