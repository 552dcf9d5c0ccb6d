// Stand-in for the maker's ExtendedInterface library: its localized strings (LocalizationManager).
//
// Resource naming: the strings for a type are read by
// new ResourceManager(type.FullName, type.Assembly), that is from the manifest resource
// "<namespace>.<TypeName>.resources" of the type's own assembly (for example
// PritaRo.TitleObjectBase.resources, built from a resx beside the class) and its satellite
// assemblies, for CultureInfo.CurrentUICulture. A key that is not found, or a type that ships no
// strings, gives the key itself.
// Format is string.Format(CultureInfo.CurrentCulture, GetString(type, key), args).
// FormatP is Format prefixed with the name of the element the message is about:
// "<elementName>: <text>"; no prefix when elementName is null or empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace ExtendedInterface.Localization
{
    public class LocalizationManager
    {
        readonly Dictionary<Type, ResourceManager> _managers = new Dictionary<Type, ResourceManager>();

        public static LocalizationManager Inst { get; } = new LocalizationManager();

        public string GetString(Type type, string key)
        {
            ResourceManager manager;
            lock (_managers)
            {
                if (!_managers.TryGetValue(type, out manager))
                {
                    manager = new ResourceManager(type.FullName, type.Assembly);
                    _managers.Add(type, manager);
                }
            }
            try
            {
                return manager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
            }
            catch (MissingManifestResourceException)
            {
                return key;
            }
        }

        public string Format(Type type, string key, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, GetString(type, key), args);
        }

        public string FormatP(Type type, string elementName, string key, params object[] args)
        {
            string text = Format(type, key, args);
            return string.IsNullOrEmpty(elementName) ? text : elementName + ": " + text;
        }
    }
}
