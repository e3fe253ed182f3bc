/*
 * Another Exception subclass that only carries a message, with no other members.
 */
using System;

namespace TalmeTra.Utility.DataBase.Exceptions
{
    public class TableExistsException : Exception
    {
        public TableExistsException(string exceptionText)
            : base(exceptionText)
        {

        }
    }
}
