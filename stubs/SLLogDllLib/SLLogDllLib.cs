// Stand-in for the maker's SLLogDllLib COM log service: log objects chained to a parent, each
// with a source; a record goes to System.Diagnostics.Trace with the dotted chain of sources.
using System.Diagnostics;

namespace SLLogDllLib
{
    public interface ISLLSLogging
    {
        void SetParent(ISLLSLogging parent);
        void SetSource(string source);
        string GetAllSources();
        void Log(string type, string msg);
    }

    public class SLLSLoggingClass : ISLLSLogging
    {
        private ISLLSLogging _parent;
        private string _source = "";

        public void SetParent(ISLLSLogging parent)
        {
            _parent = parent;
        }

        public void SetSource(string source)
        {
            _source = source ?? "";
        }

        /// <summary>The parent's chain, a dot and the own source, e.g. "Main.Page.Clock".</summary>
        public string GetAllSources()
        {
            return _parent == null ? _source : _parent.GetAllSources() + "." + _source;
        }

        public void Log(string type, string msg)
        {
            Trace.WriteLine(string.Format("{0} [{1}] {2}", GetAllSources(), type, msg));
        }
    }
}
