/*
 * Carries the OpenFileDialog filter string that TitleFileNameEditor applies to a file name
 * property.
 */
using System;

namespace PritaRo.TitleProperties
{
    public class TitleFileNameFilterAttribute : Attribute
    {
        private string _filter;
        public string Filter
        {
            get
            {
                return _filter;
            }
        }

        public TitleFileNameFilterAttribute(string filter)
        {
            _filter = filter;
        }
    }
}
