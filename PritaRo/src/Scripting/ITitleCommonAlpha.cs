/*
 * COM interface for reading, setting and interpolating an integer alpha over a time span.
 */
namespace PritaRo.Scripting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("b112bbc9-7c66-48c8-9a22-97ddb7461113"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITitleCommonAlpha
    {
        int Alpha { get; set; }
        /// <summary>
        /// Moves Alpha toward toAlpha, starting at the given time and lasting the given duration.
        /// </summary>
        void Interpolate(double at, double duration, int toAlpha);
    }
}
