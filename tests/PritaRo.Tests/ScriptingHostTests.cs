/*
 * Exercises VsaScriptingHost across its lifecycle. Init names the engine. Setting ScriptCode
 * builds the source behind an import header and raises the reference and global events once.
 * Compile, Run and Execute drive the script, global items come and go with their events, and
 * Reset, Close and Dispose tear the host down. Each test builds a fresh host with NewHost, so no
 * engine state carries over. Within a test the order of calls matters, because each assertion
 * depends on whether a script has been set, compiled, run or closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using Microsoft.JScript.Vsa;
using PritaRo.Scripting;
using Xunit;

namespace PritaRo.Tests
{
    public class ScriptingHostTests
    {
        // As TitleObjectBase makes the host of a script's own domain.
        static VsaScriptingHost NewHost()
        {
            VsaScriptingHost host = new VsaScriptingHost();
            host.Init(VsaScriptingLanguages.JScript, "Title", "pritaro://Project/Title", "Root", false);
            return host;
        }

        static ScriptCode Code()
        {
            return new ScriptCode("var x = 1;", VsaScriptingLanguages.JScript);
        }

        [Fact]
        public void HostCompilesRunsAndExecutesTheScriptBehindItsImportHeader()
        {
            using (VsaScriptingHost host = NewHost())
            {
                // The root namespace is "Root.Title" followed by a counter. For example,
                // "Root.Title4" gives n = 4, and the engine must then be named "Title5".
                int n = int.Parse(host.VsaEngine.RootNamespace.Substring("Root.Title".Length));
                Assert.Equal("Title" + (n + 1), host.VsaEngine.Name);

                // This handler is added before ScriptCode is set, so the header built from it must
                // end its imports with "My.Space".
                host.NamespacesNeeded += (s, e) => e.ImportsCollection.Add("My.Space");
                host.ScriptCode = Code();
                // The header's last line carries this assembly's Major.Minor as
                // @TitleEngineVersion, so the expected text is built from the same assembly rather
                // than written out.
                Version v = typeof(VsaScriptingHost).Assembly.GetName().Version;
                string source = host.VsaEngine.Items.OfType<IJSVsaCodeItem>().Single().SourceText;
                Assert.StartsWith("import System;", source);
                Assert.EndsWith("import My.Space;" + Environment.NewLine +
                    "@set @TitleEngineVersion = " + v.Major + "." + v.Minor + Environment.NewLine + "var x = 1;", source);

                Assert.True(host.Compile(false));
                Assert.NotEmpty(host.CompiledState);
                // Run succeeds once and returns false while the script is already running. Execute
                // still returns true and leaves IsRunning set.
                Assert.True(host.Run());
                Assert.False(host.Run());
                Assert.True(host.Execute());
                Assert.True(host.IsRunning);
            }
        }

        [Fact]
        public void OnlyJScriptIsTakenAndReferencesAndGlobalsAreAskedForOnce()
        {
            // Any language but JScript is refused at Init, and the exception carries the rejected
            // language.
            Assert.Equal(VsaScriptingLanguages.VBScript, Assert.Throws<VsaScriptingLanguageNotSupportedException>(() =>
                new VsaScriptingHost().Init(VsaScriptingLanguages.VBScript, "Title", "pritaro://Project/Title", "Root", false)).Language);

            using (VsaScriptingHost host = NewHost())
            {
                int references = 0, globals = 0;
                // The reference is added through the event's Host. The lookup below finds it as
                // "extra.dll", so item lookup must ignore case.
                host.AssemblyReferencesNeeded += (s, e) => { references++; e.Host.CreateAssemblyReferences("Extra.dll"); };
                host.GlobalItemsNeeded += (s, e) => globals++;
                host.ScriptCode = Code();
                // Setting ScriptCode a second time checks that the reference and global events
                // fire for the first script only, not on each assignment.
                host.ScriptCode = Code();
                host.Compile(false);
                Assert.Equal(1, references);
                Assert.Equal(1, globals);
                Assert.IsAssignableFrom<IJSVsaReferenceItem>(host.LookupEngineItem("extra.dll"));
                // The host is registered as the global "_scriptingHost", which is why renaming an
                // item to "_ScriptingHost" below clashes.
                Assert.Same(host, host.GetGlobalInstance("_scriptingHost"));
            }
        }

        [Fact]
        public void GlobalItemsAreAddedRemovedAndRenamedWithTheirEvents()
        {
            using (VsaScriptingHost host = NewHost())
            {
                host.ScriptCode = Code();
                List<string> added = new List<string>(), renamed = new List<string>();
                host.GlobalItemAdded += (s, e) => added.Add(e.Item.Name + (e.Added ? "+" : "-"));
                host.ItemRenamed += (s, e) => renamed.Add(e.OldName + ">" + e.NewName);
                object region = new object();
                ObjectHandle handle = new ObjectHandle(region);

                host.CreateGlobalItem("region1", handle, false);
                // Global names compare without case, so "REGION1" collides with "region1".
                Assert.Throws<VsaItemAlreadyExistsException>(() => host.CreateGlobalItem("REGION1", handle, false));
                Assert.Throws<VsaItemAlreadyExistsException>(() => host.RenameGlobalItem("region1", "_ScriptingHost"));
                // GlobalItemAdded reports this rename as "region1-" then "logo+", and ItemRenamed
                // is not raised for it, as the renamed list later shows.
                host.RenameGlobalItem("region1", "logo");
                Assert.Null(host.GetGlobalInstance("region1"));
                Assert.Same(region, host.GetGlobalInstance("logo"));
                host.RemoveGlobalItem("logo", handle);
                Assert.Null(host.LookupEngineItem("logo"));
                Assert.Equal(new[] { "region1+", "region1-", "logo+", "logo-" }, added);

                string codeName = host.VsaEngine.Name;
                // Renaming the code item, which carries the engine's name, raises ItemRenamed and
                // renames the engine. The script must still compile afterwards.
                host.RenameGlobalItem(codeName, "Renamed");
                Assert.Equal(new[] { codeName + ">Renamed" }, renamed);
                Assert.Equal("Renamed", host.VsaEngine.Name);
                Assert.True(host.Compile(false));
            }
        }

        [Fact]
        public void CompileErrorsComeThroughTheEventOrAreThrown()
        {
            using (VsaScriptingHost host = NewHost())
            {
                List<IJSVsaError> errors = new List<IJSVsaError>();
                int starts = 0, ends = 0;
                host.CompileErrorEvent += (s, e) => errors.Add(e.Exception);
                host.CompileStartEvent += (s, e) => starts++;
                host.CompileEndEvent += (s, e) => ends++;

                // No script set yet: the engine has no code item to compile.
                Assert.False(host.Compile(false));
                // With false, a failed compile is reported only through CompileErrorEvent and
                // CompiledState stays null. With true it also throws, which makes two errors.
                Assert.Single(errors);
                Assert.Null(host.CompiledState);
                Assert.Throws<JSVsaException>(() => host.Compile(true));
                Assert.Equal(2, errors.Count);

                host.ScriptCode = Code();
                Assert.True(host.Compile(true));
                byte[] compiled = host.CompiledState;
                // After Close, Compile fails with EngineClosed through the event and keeps the
                // last CompiledState, while Execute throws that code.
                host.Close();
                Assert.False(host.Compile(false));
                Assert.Equal((int)JSVsaError.EngineClosed, errors[2].Number);
                Assert.Same(compiled, host.CompiledState);
                Assert.Equal(JSVsaError.EngineClosed, Assert.Throws<JSVsaException>(() => host.Execute()).ErrorCode);
                // Start and end counts match, so the end event is raised even when a compile fails
                // or throws.
                Assert.Equal(5, starts);
                Assert.Equal(5, ends);
            }
        }

        [Fact]
        public void ResetCleansUpWhileRunningAndDisposeClosesTheEngineAndItsDebugDirectory()
        {
            VsaScriptingHost host = NewHost();
            host.ScriptCode = Code();
            int cleanUps = 0, disposed = 0;
            host.CleanUp += (s, e) => cleanUps++;
            host.DisposeEvent += (s, e) => disposed++;
            // Reset before anything has run raises no CleanUp. Only resetting a running host does,
            // and that clears IsRunning.
            host.Reset();
            Assert.Equal(0, cleanUps);
            host.Execute();
            host.Reset();
            Assert.Equal(1, cleanUps);
            Assert.False(host.IsRunning);

            // TEMP is filled in from Path.GetTempPath when it is unset, before debug info is
            // switched on below.
            if (Environment.GetEnvironmentVariable("TEMP") == null)
                Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            using (VsaScriptingHost noCodeYet = NewHost())
            {
                // Switching on debug info must also work on a host with no script yet.
                noCodeYet.GenerateDebugInfo = true;
                Assert.True(noCodeYet.GenerateDebugInfo);
            }
            host.GenerateDebugInfo = true;
            Assert.True(host.GenerateDebugInfo);
            string debugDirectory = (string)host.VsaEngine.GetOption("DebugDirectory");
            Directory.CreateDirectory(debugDirectory); // where an engine writes its debug files

            // Dispose raises DisposeEvent once, removes the engine's debug directory and closes
            // the engine, so a later Compile(true) throws.
            host.Dispose();
            Assert.Equal(1, disposed);
            Assert.False(Directory.Exists(debugDirectory));
            Assert.Throws<JSVsaException>(() => host.Compile(true));
        }
    }
}
