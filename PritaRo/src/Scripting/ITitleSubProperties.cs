/*
 * COM interface for sub-properties addressed by a property name plus a sub-property name.
 */
namespace PritaRo.Scripting
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("b5f938d5-7fbf-4595-9b6c-aade59857c9d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITitleSubProperties
    {
        /// <summary>
        /// Reads and writes a sub-property by the pair of names, counts a property's
        /// sub-properties, and sets a sub-property's dummy flag.
        /// </summary>
        object get_SubProp(string propertyName, string subPropertyName);
        void set_SubProp(string propertyName, string subPropertyName, object val);
        int GetSubPropCount(string propertyName);
        void SetSubPropertyDummy(string propertyName, string subPropertyName, bool dummy);
    }
}
