/*
 * Declares an exception type with no members beyond Exception's own.
 */
using System;

namespace LicenseServer.Exceptions
{
    public class ModuleNotFoundException : Exception
    {
    }
}
