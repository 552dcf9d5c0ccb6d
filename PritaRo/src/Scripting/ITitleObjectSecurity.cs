/*
 * COM interface with one check taking a software id and plugin name.
 */
namespace PritaRo.Scripting
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No InterfaceType attribute is given, so COM sees this as a dual interface by default.
    /// </summary>
    [Guid("7b356ec4-78fb-4e49-85c4-de004fa37390")]
    public interface ITitleObjectSecurity
    {
        void CheckSoftwareId(int id, string pluginName);
    }
}
