/*
 * Shared enumerations for algorithm, level and output mode, plus a byte-sink interface;
 * OutputMode, ZipOptions and IBufferSink sit in the global namespace, outside
 * Ixdalia.Web.Performance.
 */
using System;
using System.Runtime.CompilerServices;

using System.Web;



using Ixdalia.Web.Configuration;

namespace Ixdalia.Web.Performance
{
    public enum Algorithm
    {
        deflate, 
        gzip,
        none
    }

    /// <summary>
    /// Casting a Level yields its number directly, e.g. (int)Level.normal is 5.
    /// </summary>
    public enum Level
    {
        high = 9,
        normal = 5,
        low = 1,
        none = 0,
    }

}

public enum OutputMode
{
    Off = 0,
    Auto = 1,
    On = 2,
}

/// <summary>
/// Each member is a distinct power of two, so values combine with bitwise OR.
/// </summary>
[FlagsAttribute]
enum ZipOptions
{
    Option1 = 1,
    Option2 = 2,
    Option3 = 4,
    Option4 = 8,
    Option5 = 16,
    Option6 = 32,
    Option7 = 64,
}

public interface IBufferSink
{
    void Write(int value);
    void Write(Byte[] dataToWrite);
    void Write(Byte[] dataToWrite, int offset, int count);
}
