/*
 * Declares a CloudException subtype whose two constructors pass a message, and optionally a
 * wrapped cause, straight to the base.
 */
using System;

namespace ValdaNex
{
    /// <summary>
    /// With no access modifier, this class is internal and visible only within its own assembly.
    /// </summary>
    class CloudLibraryParseException : CloudException
    {
        public CloudLibraryParseException(string message) : base(message)
        {
        }

        public CloudLibraryParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
