/*
 * Defines an Exception subclass with a parameterless constructor and one that takes a message.
 */
namespace ESFramework;

using System;

internal class FrameworkException : Exception
{
    public FrameworkException()
    {
    }

    public FrameworkException(string msg) : base(msg)
    {
    }
}
