/*
 * Checks how a title object's script is built from a template, saved into and loaded back from the
 * project XML, encrypted under a certificate, switched on and off, and checked against the engine
 * version on load. Projects are built as XML text with Project and Object and passed through
 * Sample's UTF-16 load and save helpers, so each test goes from text to project to text and checks
 * the result with assertions or regexes. Shown captures Trace output so a test can check what was
 * reported without a message box. Tests that change a process-wide setting put it back in a
 * finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using PritaRo.Example;
using PritaRo.Properties;
using PritaRo.Scripting;
using PritaRo.TitleProperties;
using SLTitleSecurity;
using Xunit;

namespace PritaRo.Tests
{
    public class ScriptOnObjectTests
    {
        internal static string Project(params string[] objects)
        {
            // The count attribute is the number of object strings, so the header always matches
            // the objects joined after it; size, frame rate and interlacing are fixed.
            return "<TitleProject count=\"" + objects.Length + "\" size=\"720, 576\" framerate=\"25\" interlaced=\"True\" name=\"Test\">" +
                string.Concat(objects) + "</TitleProject>";
        }

        // A title object with one region, the given script element and what follows it.
        internal static string Object(string name, string script)
        {
            // Each object gets exactly one region, after the script element, so a complete load
            // gives a Count of 1.
            return "<RegionsWithScript count=\"1\" name=\"" + name + "\">" + script +
                "<region name=\"Line\" element=\"LogotypeLib.TitleElementStandIn\" /></RegionsWithScript>";
        }

        /// <summary>
        /// A minimal JScript script with no encrypted or enabled attribute; the certificate test
        /// later decrypts its saved form back to "var speed = 1;".
        /// </summary>
        internal const string Script = "<script language=\"JScript\"><![CDATA[var speed = 1;]]></script>";

        // What Error.Show reported while the action ran.
        static string Shown(Action action)
        {
            // Everything written to Trace while the action runs lands in this writer.
            StringWriter text = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(text);
            Trace.Listeners.Add(listener);
            try { action(); }
            finally { Trace.Listeners.Remove(listener); }
            return text.ToString();
        }

        static RSAKey Key(RSACryptoServiceProvider rsa)
        {
            // Copies the whole key pair, private parts included (ToXmlString(true)), into an
            // RSAKey through its XML form.
            RSAKey key = new RSAKey();
            key.FromXmlString(rsa.ToXmlString(true));
            return key;
        }

        [Fact]
        public void ScriptFromATemplateIsSavedAndLoadedBackTheSame()
        {
            // The third argument selects the template: with 1 the result carries the code of
            // Items[1], as the check below expects.
            ScriptCode code = new CreateScriptParams(false, true, 1, null, null, false, false).ProcessTemplate(ScriptTemplates.Templates);
            string saved;
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase logo = project.Items.First();
                logo.CreateScript(code);
                // The task path is set before saving so that the round trip can show it comes back
                // unchanged.
                logo.ScriptTask = "/news/today.task";
                saved = Sample.Save(project);
            }
            // Loads the saved text into a new project, so every assertion below reads only what
            // was written to the XML.
            using (var project = Sample.Load(saved))
            {
                TitleObjectBase logo = project.Items.First();
                Assert.True(logo.ScriptPresent);
                Assert.Equal(ScriptTemplates.Templates.Items[1].Code, logo.ScriptCode.Code);
                Assert.Equal(VsaScriptingLanguages.JScript, logo.ScriptCode.Language);
                Assert.Equal("/news/today.task", logo.ScriptTask);
            }
        }

        [Fact]
        public void ScriptSavedWithACertificateIsEncryptedAndItsLoadStopsAtTheCertificateCheck()
        {
            // A developer certificate issued here: no one holds the maker's root key.
            SLTitleFullCert fullCert = new SLTitleFullCert(Key(new RSACryptoServiceProvider(1024)), Key(new RSACryptoServiceProvider(1024)));
            using (var project = Sample.Load(Project(Object("Crawl", Script))))
            {
                MemoryStream stream = new MemoryStream();
                // Disposing the writer flushes it into the memory stream; ToArray still works
                // after the writer closes that stream.
                using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Unicode))
                    project.Items.First().SerializeTemplate(writer, fullCert, true);
                string xml = Encoding.Unicode.GetString(stream.ToArray());

                // The script element is marked encrypted and enabled, and group 1 captures the
                // ciphertext from its CDATA. The developer certificate element and a signed script
                // info element must follow it directly.
                Match script = Regex.Match(xml, "<script language=\"JScript\" encrypted=\"true\" enabled=\"true\">\\s*<!\\[CDATA\\[(.*)\\]\\]>\\s*</script>" +
                    "<SLTItleDeveloperCert key=\"[^\"]+\" signature=\"[^\"]+\" /><SLTitleScriptInfo [^>]*signature=");
                Assert.True(script.Success, xml);
                // The plain code must not appear anywhere in the output, not even in an attribute.
                Assert.DoesNotContain("speed", xml);
                // Decrypting group 1 with the certificate's FullKey gives back the original code,
                // which shows that the ciphertext was made under that key.
                Assert.Equal("var speed = 1;", Cryptography.DecryptString(script.Groups[1].Value, fullCert.FullKey));

                using (var copy = new ExampleTitleObject(project))
                {
                    // The load throws a ProcessedException that wraps the CryptographicException
                    // from the certificate check, and it reports the failure under "Load Script".
                    string shown = Shown(() => Assert.IsType<CryptographicException>(
                        Assert.Throws<ProcessedException>(() => copy.LoadFromStream(new MemoryStream(stream.ToArray()))).InnerException));
                    Assert.Contains("Load Script: System.Security.Cryptography.CryptographicException", shown);
                    // The failed load leaves the object with no regions and no script, so the load
                    // stops entirely instead of continuing without the script.
                    Assert.Equal(0, copy.Count);
                    Assert.False(copy.ScriptPresent);
                }
            }
        }

        [Fact]
        public void TemplatesAreDefaultAndSimpleAndProcessTemplateGivesACopy()
        {
            ScriptTemplates.TemplateIterator items = ScriptTemplates.Templates.Items;
            // Only two templates are stored. Reading index 2 or -1 returns a DefaultTemplate,
            // which is a different object from items[0].
            Assert.Equal(2, items.Length);
            Assert.Equal(new[] { Resources.DefaultScript, Resources.DefaultScriptDescription, Resources.SimpleScript, Resources.SimpleScriptDescription },
                new[] { items[0].Name, items[0].Description, items[1].Name, items[1].Description });
            Assert.IsType<DefaultTemplate>(items[2]);
            Assert.NotSame(items[0], items[-1]);

            ScriptCode copy = new CreateScriptParams(false, true, 1, null, null, false, false).ProcessTemplate(ScriptTemplates.Templates);
            // ProcessTemplate returns a new ScriptCode with the same code, and it is not a draft,
            // so editing it cannot change the stored template.
            Assert.NotSame(items[1], copy);
            Assert.Equal(items[1].Code, copy.Code);
            Assert.False(copy.Draft);
            // The template list itself answers an index out of range with the default template.
            Assert.Equal(items[0].Code, new CreateScriptParams(false, true, 7, null, null, false, false).ProcessTemplate(ScriptTemplates.Templates).Code);

            // With no template list, ProcessTemplate reports the NullReferenceException through
            // Trace and returns null instead of throwing.
            string shown = Shown(() => Assert.Null(new CreateScriptParams(false, true, 0, null, null, false, false).ProcessTemplate(null)));
            Assert.Contains("ProcessTemplate: System.NullReferenceException", shown);
        }

        [Fact]
        public void CreateScriptMakesADesignHostUnderAValidUniqueNameAndLanguageNoneDropsIt()
        {
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase logo = project.Items.First();
                logo.Name = "Ticker!";
                // A VBScript script is not accepted: no script is attached.
                logo.CreateScript(new ScriptCode("var x;", VsaScriptingLanguages.VBScript));
                Assert.False(logo.ScriptPresent);

                logo.CreateScript(new ScriptCode("var x;", VsaScriptingLanguages.JScript));
                // Attaching a JScript script also fixes the name, so "Ticker!" becomes "Ticker_0".
                Assert.Equal("Ticker_0", logo.Name);
                Assert.IsType<VsaScriptingHost>(logo.ScriptHost);
                // The host is a plain object in this application domain, not a remoting proxy.
                Assert.False(RemotingServices.IsTransparentProxy(logo.ScriptHost));

                // Switching the script off drops its host. Switching it back on builds a new host
                // from the code the object kept.
                logo.ScriptPresent = false;
                Assert.Null(logo.ScriptHost);
                logo.ScriptPresent = true;
                Assert.Equal("var x;", logo.ScriptHost.ScriptCode.Code);

                // A script with the language None removes the script altogether.
                logo.CreateScript(new ScriptCode("", VsaScriptingLanguages.None));
                Assert.False(logo.ScriptPresent);
            }
        }

        [Fact]
        public void DebugScriptFollowsTheRegistryAndTheProjectButNeverEncryptedCode()
        {
            // Sets TraceDebug to 1 under the current user, so that scripts are debugged by
            // default.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\BelnoTia\FDTitle"))
            {
                key.SetValue("TraceDebug", 1);
                try
                {
                    using (var project = Sample.Load(Project(Object("Crawl", Script))))
                    {
                        TitleObjectBase crawl = project.Items.First();
                        // Debugging needs both the registry value and the project flag, and it is
                        // refused for encrypted code whatever those two say.
                        Assert.True(crawl.DebugScript);
                        project.DebugScript = false;
                        Assert.False(crawl.DebugScript);
                        project.DebugScript = true;
                        crawl.IsEncryptedScript = true;
                        Assert.False(crawl.DebugScript);
                    }
                }
                finally
                {
                    // Only the value is deleted, in finally, so that later tests read the default
                    // again; the check below shows the reader then returns false.
                    key.DeleteValue("TraceDebug");
                }
            }
            Assert.False(TitleProjectBase.ReadTraceDebugRegKey());
        }

        [Fact]
        public void ScriptElementKeepsItsSettingsAndCDataSafeCode()
        {
            // DestinationFileName is static, so it is saved here and restored in finally; relative
            // task paths are resolved against its folder.
            string destination = TitlePropertySpecFileName.DestinationFileName;
            string dir = Path.Combine(Path.GetTempPath(), "show") + Path.DirectorySeparatorChar;
            TitlePropertySpecFileName.DestinationFileName = dir + "show.title";
            try
            {
                // There is no language attribute, and the load takes JScript (checked below). The
                // code holds "]]>" encoded as _x005D__x005D__x003E_, so that it cannot end the
                // CDATA section.
                string script = "<script task=\"tasks\\news.task\" taskmask=\"News|*.task\"><![CDATA[var end = \"_x005D__x005D__x003E_\";]]></script>";
                using (var project = Sample.Load(Project(Object("Crawl", script))))
                {
                    TitleObjectBase crawl = project.Items.First();
                    Assert.Equal(VsaScriptingLanguages.JScript, crawl.ScriptCode.Language);
                    // After loading, the code holds the decoded "]]>".
                    Assert.Equal("var end = \"]]>\";", crawl.ScriptCode.Code);
                    // The relative task path is joined to the destination's folder, and it is
                    // written back relative when saved.
                    Assert.Equal(dir + "tasks\\news.task", crawl.ScriptTask);
                    Assert.Equal("News|*.task", crawl.GetScriptTaskFilter());

                    string saved = Sample.Save(project);
                    // On save, language, encrypted and enabled come before task and taskmask, the
                    // code is encoded again inside CDATA, and the script info element follows the
                    // script.
                    Assert.Matches("<RegionsWithScript [^>]*name=\"Crawl\">\\s*" +
                        "<script language=\"JScript\" encrypted=\"false\" enabled=\"true\" task=\"tasks\\\\news.task\" taskmask=\"News\\|\\*.task\">\\s*" +
                        "<!\\[CDATA\\[var end = \"_x005D__x005D__x003E_\";\\]\\]>\\s*</script>\\s*<SLTitleScriptInfo engineVersion=", saved);
                }
            }
            finally
            {
                TitlePropertySpecFileName.DestinationFileName = destination;
            }
        }

        [Fact]
        public void DisabledScriptKeepsItsCodeWithoutAHostAndAScriptWithoutCodeChangesNothing()
        {
            string disabled = "<script language=\"JScript\" enabled=\"false\"><![CDATA[var x;]]></script>";
            using (var project = Sample.Load(Project(Object("Crawl", disabled), Object("Clock", "<script language=\"JScript\"></script>"))))
            {
                TitleObjectBase crawl = project.Items.First(), clock = project.Items.Last();
                Assert.Equal("var x;", crawl.ScriptCode.Code);
                // A disabled script keeps its code but gets no host.
                Assert.False(crawl.ScriptPresent);
                // A script element with no code leaves the object with no ScriptCode at all.
                Assert.Null(clock.ScriptCode);
                Assert.False(clock.ScriptPresent);

                string saved = Sample.Save(project);
                // The disabled script is saved with enabled="false". The empty one writes no
                // script element, so the region comes right after the start tag.
                Assert.Matches("<Regions [^>]*name=\"Crawl\">\\s*<script language=\"JScript\" encrypted=\"false\" enabled=\"false\">", saved);
                Assert.Matches("<Regions [^>]*name=\"Clock\">\\s*<region", saved);
            }
        }

        [Fact]
        public void ScriptFromANewerEngineStopsTheLoadUnlessTheWarningIsAccepted()
        {
            // The engine version is the version of the assembly that holds TitleObjectBase. The
            // generated projects claim a slightly newer version.
            Version engine = typeof(TitleObjectBase).Assembly.GetName().Version;
            Func<Version, string> project = v => Project(Object("Crawl", Script + "<SLTitleScriptInfo engineVersion=\"" + v + "\" />"));
            // A newer build number with the same major and minor version loads without a warning.
            using (var newerBuild = Sample.Load(project(new Version(engine.Major, engine.Minor, engine.Build + 1))))
                Assert.True(newerBuild.Items.First().ScriptPresent);

            string newer = project(new Version(engine.Major, engine.Minor + 1));
            using (var refused = new ExampleProject())
                Assert.Throws<ProcessedException>(() => refused.LoadFromStream(new MemoryStream(Encoding.Unicode.GetBytes(newer)), 0));
            // IgnoreWarning lets the same project load; it is reset in finally so that later tests
            // still refuse newer scripts.
            WarningBox.IgnoreWarning = true;
            try
            {
                using (var accepted = Sample.Load(newer))
                    Assert.True(accepted.Items.First().ScriptPresent);
            }
            finally
            {
                WarningBox.IgnoreWarning = false;
            }
        }
    }
}
