/*
 * Wraps a COM logging object so that title code can log under a named source. SetLogObject or
 * SetTitleLog creates a child logger parented to an outside logger or to another TitleLog's
 * logger, or clears it when no usable parent is given. Each Trace call writes to the logger when
 * one exists and, depending on its flag, to System.Diagnostics.Trace. Dispose or the finalizer
 * releases the COM object.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SLLogDllLib;

namespace PritaRo {
    /// <summary>
    /// Title specific version of logging that deals with titleSLLog.dll capabilities
    /// </summary>
    public class TitleLog : IDisposable {
        protected ISLLSLogging _iSLLogging = null;

        private TitleLog _parent;
        private string _source;
        /// <summary>
        /// Read once when the type initializes and shared by all instances; it decides whether
        /// debug and warning messages also go to Diagnostics trace.
        /// </summary>
        private static bool _traceDebug = TitleProjectBase.ReadTraceDebugRegKey();

        private bool disposed;

        public TitleLog() {
        }

        ~TitleLog() {
            Dispose(false);
        }

        public ISLLSLogging ISLLogging {
            get {
                return _iSLLogging;
            }
        }

        public void SetLogObject(object iUnknown, string source) {
            _parent = null;

            // Null or any object that is not ISLLSLogging clears the current logger, but the
            // source name is still stored.
            ISLLSLogging iLog = iUnknown as ISLLSLogging;
            if (iLog == null) {
                ClearLogObject();
            } else {
                CreateLogObject();
                _iSLLogging.SetParent(iLog);
                iLog = null;
            }
            this.Source = source;
        }

        public void SetTitleLog(TitleLog parent, string source) {
            _parent = parent;
            if ((_parent == null) || (_parent.ISLLogging == null)) {
                ClearLogObject();
            } else {
                CreateLogObject();
                _iSLLogging.SetParent(_parent.ISLLogging);
            }
            this.Source = source;
        }

        private void CreateLogObject() {
            if (_iSLLogging == null) {
                _iSLLogging = new SLLSLoggingClass();
                disposed = false;
                // Dispose suppresses finalization and sets disposed, so recreating a logger
                // re-arms both and lets the new COM object be released later.
                GC.ReRegisterForFinalize(this);
            }
        }

        public void ClearLogObject() {
            if (_iSLLogging != null) {
                if (Marshal.IsComObject(_iSLLogging))
                    Marshal.ReleaseComObject(_iSLLogging);
                _iSLLogging = null;
            }
        }

        public string Source {
            set {
                _source = value;
                if (_iSLLogging != null) {
                    _iSLLogging.SetSource(_source);
                }
            }
            get {
                // With no logger, the name is built from the parent chain, so parent "App" with
                // source "Ui" gives "App.Ui".
                if (_iSLLogging != null) {
                    return _iSLLogging.GetAllSources();
                }
                string source = (_parent != null) ? (_parent.Source + ".") : "";
                return source + _source;
            }
        }

        public void SetSource(string source) {
            Source = source;
        }

        public void Trace(string type, string msg, bool trace) {
            // The logger receives every message whatever the flag; only the Diagnostics output
            // depends on it.
            string str = string.Format("TitleLog source:{0} type:{1} msg:{2}", Source, type, msg);
            if (trace) {
                System.Diagnostics.Trace.WriteLine(str);
            }
            if (_iSLLogging != null) {
                _iSLLogging.Log(type, msg);
            }
        }

        public void TraceState(string msg) {
            Trace("TitleState", msg, false);
        }

        public void TraceDebug(string msg) {
            Trace("TitleDebug", msg, _traceDebug);
        }

        public void TraceError(string msg) {
            Trace("TitleError", msg, true);
        }

        public void TraceWarning(string msg) {
            Trace("TitleWarning", msg, _traceDebug);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (!this.disposed) {
                // The parent reference is dropped only on explicit Dispose; the finalizer path
                // only releases the COM object.
                if (disposing) {
                    _parent = null;
                }
                ClearLogObject();
                disposed = true;
            }
        }
    }
}
