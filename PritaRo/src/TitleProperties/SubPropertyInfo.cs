/*
 * Serializable field-for-field copy of an element's MELVETROPropertyInfo, kept by the program
 * apart from the element.
 */
using System;
using LogotypeLib;

namespace PritaRo.TitleProperties
{
    /// <summary>
    /// Description of one sub-property, read from the element or from the saved XML.
    /// </summary>
    [Serializable]
    public class SubPropertyInfo
    {
        public string name;
        public string displayName;
        public MELVETROKnownTypes type;
        public string category;
        public string descr;
        public object defaultVal;
        public int index;
        public MELVETROPropertyFlags attributes;
        public object extra;

        public SubPropertyInfo()
        {
        }

        /// <summary>
        /// Copies each field of the info record one to one, including defaultVal and extra.
        /// </summary>
        public SubPropertyInfo(ref MELVETROPropertyInfo info)
        {
            name = info.name;
            displayName = info.displayName;
            type = info.type;
            category = info.category;
            descr = info.descr;
            defaultVal = info.defaultVal;
            index = info.index;
            attributes = info.attributes;
            extra = info.extra;
        }
    }
}
