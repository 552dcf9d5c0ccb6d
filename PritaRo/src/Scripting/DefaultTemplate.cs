/*
 * Keeps one shared, lazily created list of script templates. Each template is a named JScript
 * source with a description, used as a starting point for a title script. ScriptTemplates fills
 * its list once, in a fixed order, and gives it out only through TemplateIterator, which reads the
 * list by index or by foreach. ScriptTemplate adds a name and a description to ScriptCode, and its
 * constructor passes the code text and language on to ScriptCode. DefaultTemplate and
 * SimpleTemplate differ only in their source text: the default one carries a long set of override
 * stubs, while the simple one has only the constructor, init and CleanUp wiring.
 */
using System;
using PritaRo.Properties;
namespace PritaRo.Scripting
{
	/// <summary>
	/// Single registry of templates. The constructor is protected, so instances come only from the
	/// Templates property or from a subclass.
	/// </summary>
	public class ScriptTemplates
	{
		/// <summary>
		/// Shared by every caller of Templates. It stays null until Templates is first read, and a
		/// subclass may assign it because it is protected.
		/// </summary>
		protected static ScriptTemplates _instance;

		/// <summary>
		/// Only the constructor adds to this list, and no member of this class removes from it, so
		/// a plain ScriptTemplates always holds exactly two entries.
		/// </summary>
		private System.Collections.Generic.List<ScriptTemplate> templates = new System.Collections.Generic.List<ScriptTemplate>();
		/// <summary>
		/// The order of the Add calls fixes the indices that TemplateIterator exposes: index 0 is
		/// DefaultTemplate and index 1 is SimpleTemplate.
		/// </summary>
		protected ScriptTemplates()
		{
			templates.Add(new DefaultTemplate());
            templates.Add(new SimpleTemplate());
		}

		/// <summary>
		/// Builds the instance and its two templates on the first read and returns that same object
		/// on every later read.
		/// </summary>
		public static ScriptTemplates Templates
		{
            get
            {
                if (_instance == null)
                {
                    _instance = new ScriptTemplates();
                }
                return _instance;
            }
        }

        #region Iterator class
        /// <summary>
        /// A view over the outer object's list, not a copy. Length and the indexer read the list on
        /// each call, so they always reflect its current contents.
        /// </summary>
        public class TemplateIterator
        {
            /// <summary>
            /// Owner whose templates list every member of the iterator reads.
            /// </summary>
            private readonly ScriptTemplates outer;
            internal TemplateIterator(ScriptTemplates outer)
            {
                this.outer = outer;
            }

            /// <summary>
            /// Live count of the outer list, which is 2 for the templates added in the constructor.
            /// </summary>
            public int Length
            {
                get { return outer.templates.Count; }
            }

            /// <summary>
            /// An index outside 0..Length-1 never throws. For example, index -1 or index 5 returns
            /// a newly built DefaultTemplate instead of the stored one, so reference comparison
            /// with the entry at index 0 is false for such a result.
            /// </summary>
            public ScriptTemplate this[int index]
            {
                get
                {
                    if (index < 0 || index >= outer.templates.Count)
                    {
                        return new DefaultTemplate();
                    }
                    else
                    {
                        return outer.templates[index];
                    }

                }
            }

            /// <summary>
            /// Having a public GetEnumerator method is enough for C# foreach to work, even though
            /// the class implements no interface. The loop re-reads Length before each step and
            /// yields the templates in list order.
            /// </summary>
            public System.Collections.Generic.IEnumerator<ScriptTemplate> GetEnumerator()
            {
                for (int i = 0; i < Length; i++)
                {
                    yield return this[i];
                }
            }
        }
        #endregion
		/// <summary>
		/// Creates a new iterator on every read. All iterators share the same list, so holding on
		/// to one gives no snapshot.
		/// </summary>
		public TemplateIterator Items
		{
			get
			{
				return new TemplateIterator(this);
			}
		}
	}

	/// <summary>
	/// ScriptCode source plus a display Name and a Description. Both setters are private, so these
	/// values are fixed once the template is constructed.
	/// </summary>
	public class ScriptTemplate : ScriptCode
	{
		/// <summary>
		/// Anything that formats a template as text shows this value, because ToString returns it.
		/// </summary>
		public string Name
		{
			get; private set;
		}
        public string Description
        {
            get; private set;
        }
        /// <summary>
        /// Note that the argument order differs from the base call: this constructor takes (name,
        /// language, description, code) but passes (code, language) to ScriptCode.
        /// </summary>
        public ScriptTemplate(string name, VsaScriptingLanguages language, string description, string code)
            : base(code, language)
		{
            this.Name = name;
			this.Description = description;
		}
        /// <summary>
        /// Copy constructor. Name and Description are copied here, and base(from) takes the code
        /// and language from the source template.
        /// </summary>
        public ScriptTemplate(ScriptTemplate from)
			: base(from)
		{
			this.Name = from.Name;
			this.Description = from.Description;
		}
		/// <summary>
		/// Returns Name, so a template displayed as text shows its resource name rather than its
		/// type name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

	}


	/// <summary>
	/// Full template. The name and description come from project resources, and the code is
	/// JScript. The script imports System.IO, PritaRo.Scripting and LogotypeLib, then creates one
	/// Script object from titleRoot at load time. Script extends PritaRo.Scripting.ScriptBase, and
	/// its constructor calls super(obj) before init(), so _scriptingHost is used only after the
	/// base has been built. init registers CleanUp with _scriptingHost, and CleanUp unregisters
	/// itself when it runs, so each script instance handles cleanup once.
	/// </summary>
	public class DefaultTemplate : ScriptTemplate
	{
		/// <summary>
		/// Inside the script, BeginInitialize sets _initState to true and EndInitialize sets it
		/// back to false. The commented sample in SetPropertyValue uses this flag to skip SetColor
		/// while properties are being loaded and applies the colour once in EndInitialize instead.
		/// GetProperties, GetPropertyValue, GetTaskInfo, GetLoopped and GetPlayInfo return null.
		/// NeedBackGroundNotify returns false, and OnBackGroundNotify only becomes relevant once
		/// NeedBackGroundNotify returns true. Start, Stop, Abort and LoadTask log, rethrow any
		/// exception and otherwise return true. OnStatusChanged returns early when the old and new
		/// status are equal. All handlers marked as notifications from Elements log and swallow
		/// their own exceptions, so an error in them does not reach the caller.
		/// </summary>
		public DefaultTemplate()
			: base(PritaRo.Properties.Resources.DefaultScript,
			   VsaScriptingLanguages.JScript,
			   PritaRo.Properties.Resources.DefaultScriptDescription,
               "import System.IO;\r\n" +
               "import PritaRo.Scripting;\r\n" +
               "import LogotypeLib;\r\n" +
               "\r\n" +
               "var script = new Script(titleRoot);\r\n" +
               "\r\n" +
               "class Script extends  PritaRo.Scripting.ScriptBase {\r\n" +
               "    var _initState: Boolean = false;\r\n" +
               "    \r\n" +
               "    function Script(obj)\r\n" +
               "    {\r\n" +
               "    \tsuper(obj);\r\n" +
               "    \t//debugger\r\n" +
               "    \tinit();\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "    function CleanUp(obj, e : VsaScriptingHostEventArgs) {\r\n" +
               "    \t// Add Your clean\r\n" +
               "        _scriptingHost.remove_CleanUp(CleanUp);\r\n" +
               "        Debug.WriteLine(\"Script CleanUp\")\r\n" +
               "    }\r\n" +
               "\r\n" +
               "    function init(){\r\n" +
               "        _scriptingHost.add_CleanUp(CleanUp);\r\n" +
               "\r\n" +
               "    \ttry {\r\n" +
               "    \t\t// Add Your init code\r\n" +
               "\t\r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script init exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "    \r\n" +
               "    function Unload(): boolean {\r\n" +
               "    \treturn true;\r\n" +
               "    }\r\n" +
               "\r\n" +
               "\toverride function BeginInitialize() {\r\n" +
               "        Debug.WriteLine(\"script BeginInitialize\");\r\n" +
               "\t\t_initState = true;\r\n" +
               "\t}\r\n" +
               "\r\n" +
               "\toverride function EndInitialize() {\r\n" +
               "        Debug.WriteLine(\"script EndInitialize\");\r\n" +
               "\t\t_initState = false;\r\n" +
               "        // Add Your code after Init State\r\n" +
               "        /* Sample\r\n" +
               "        SetColor(\"GradientColor1\", _GradientColor1);\r\n" +
               "\t\tHeader.SetSubPropertyDummy(\"Animation\", \"GradientColor1\", true);\r\n" +
               "        */\r\n" +
               "    }\r\n" +
               "\r\n" +
               "\t//var _GradientColor1: System.Drawing.Color = System.Drawing.Color.FromArgb(0);\r\n" +
               "\r\n" +
               "    //var phoneStopSec :double = 10.0;\r\n" +
               "    //var phonesSplitter: String = \"|\";\r\n" +
               "    override function GetProperties(): ScriptPropertyInfo[] {\r\n" +
               "        //var list: ArrayList = new ArrayList();\r\n" +
               "        //var info: ScriptPropertyInfo = new ScriptPropertyInfo();\r\n" +
               "        //var i: int = 0;\r\n" +
               "        \r\n" +
               "        //// Общее время нахождения телефона на экране, вместе с въездом и выездом\r\n" +
               "        //info.type = ScriptPropertyKnownTypes.eDouble;\r\n" +
               "        //info.name = \"PhoneTime\";\r\n" +
               "        //info.displayName = \"PhoneTime\";\r\n" +
               "        //info.descr = \"Общее время нахождения телефона на экране, вместе с въездом и выездом\";\r\n" +
               "        //info.category = \"General\";\r\n" +
               "        //info.defaultVal = phoneStopSec;\r\n" +
               "        //info.index = i++;\r\n" +
               "        //info.attributes = ScriptPropertyFlags.Browsable;\r\n" +
               "        //info.extra = null;\r\n" +
               "        //list.Add(info);\r\n" +
               "\r\n" +
               "        //// Разделитель телефона\t\r\n" +
               "        //info = new  ScriptPropertyInfo();\r\n" +
               "        //info.type = ScriptPropertyKnownTypes.eString;\r\n" +
               "        //info.name = \"Separator\";\r\n" +
               "        //info.displayName = \"Separators\";\r\n" +
               "        //info.descr = \"Phone/Description Separators\";\r\n" +
               "        //info.category = \"General\";\r\n" +
               "        //info.defaultVal = phonesSplitter;\r\n" +
               "        //info.index = i++;\r\n" +
               "        //info.attributes = ScriptPropertyFlags.Browsable;\r\n" +
               "        //info.extra = null;\r\n" +
               "        //list.Add(info);\r\n" +
               "\r\n" +
               "        //info = new  ScriptPropertyInfo();\r\n" +
               "        //info.type = ScriptPropertyKnownTypes.eColor;\r\n" +
               "        //info.name = \"GradientColor1\";\r\n" +
               "        //info.displayName = \"Gradient color 1\";\r\n" +
               "        //info.descr = \"Gradient color 1.\";\r\n" +
               "        //info.category = \"General\";\r\n" +
               "        ////info.defaultVal = _GradientColor1;\r\n" +
               "        //info.index = i++;\r\n" +
               "        //info.attributes = ScriptPropertyFlags.Browsable;\r\n" +
               "        //list.Add(info)\r\n" +
               "        //\r\n" +
               "        //return ScriptPropertyInfo[](list.ToArray(info.GetType()));\r\n" +
               "        return null;\r\n" +
               "\t}    \r\n" +
               "\t\r\n" +
               "    //function GetColor(name: String): Color {\r\n" +
               "    //\ttry {\r\n" +
               "    //\t\tvar converter: ColorConverter = new ColorConverter()\r\n" +
               "    //\t\tvar ColorAsString2 : String  = String(Header.get_SubProp(\"Animation\", name));\r\n" +
               "    //\t    return converter.ConvertFromString(ColorAsString2);\r\n" +
               "    //\t}\r\n" +
               "    //\tcatch (e2) {\r\n" +
               "    //\t\tDebug.WriteLine(\"Get '\" + name + \"' Exception: \" + e2.toString());\r\n" +
               "    //       }          \r\n" +
               "    //\treturn new Color.FromArgb(0);\r\n" +
               "    //}\r\n" +
               "    //\r\n" +
               "    //function SetColor(name: String, color: Color) {\r\n" +
               "    //\tvar ColorAsString : String  = \"#\" + color.ToArgb().ToString(\"X8\");\r\n" +
               "    //\ttry {\r\n" +
               "    //\t\tHeader.set_SubProp(\"Animation\", name, ColorAsString);\r\n" +
               "    //\t}\r\n" +
               "    //\tcatch (e2) {\r\n" +
               "    //\t\tDebug.WriteLine(\"Set '\" + name + \"' color:'\" + ColorAsString2 + \"' Exception: \" + e2.toString());\r\n" +
               "    //\t}\r\n" +
               "    //}\r\n" +
               "\r\n" +
               "\toverride function SetPropertyValue(name : String, value : Object) {\r\n" +
               "        //switch (name) {\r\n" +
               "        //case \"PhoneTime\":{\r\n" +
               "        //\tphoneStopSec = double(value);\r\n" +
               "            // TODO: add your code for modify local variables\r\n" +
               "        //\tbreak;\r\n" +
               "        //case \"Separator\":\r\n" +
               "        //\tphonesSplitter = String(value);\r\n" +
               "        //\tbreak;\r\n" +
               "\t\t//case \"GradientColor1\":\r\n" +
               "    \t//    _GradientColor1 = Color(value);                \r\n" +
               "\t\t//\tif (!_initState) {\r\n" +
               "        //        SetColor(\"GradientColor1\", _GradientColor1);\r\n" +
               "\t\t//\t}\r\n" +
               "\t\t//\tbreak;\r\n" +
               "\r\n" +
               "        //}\r\n" +
               "\t}\r\n" +
               "    \r\n" +
               "\toverride function GetPropertyValue(name : String) :Object {\r\n" +
               "\t\t//switch (name) {\r\n" +
               "\t\t//case \"PhoneTime\":\r\n" +
               "\t\t//\treturn phoneStopSec;\r\n" +
               "\t\t//\tbreak;\r\n" +
               "\t\t//case \"Separator\":\r\n" +
               "\t\t//\treturn phonesSplitter;\r\n" +
               "\t\t//\tbreak;\r\n" +
               "        //case \"GradientColor1\":\r\n" +
               "        //    _GradientColor1 = GetColor(\"GradientColor1\");\r\n" +
               "        //    return _GradientColor1;\r\n" +
               "\t\t//}\r\n" +
               "\t\treturn null;\r\n" +
               "\t}\r\n" +
               "    \r\n" +
               "    override function OnBackGroundNotify(info: String):boolean {\r\n" +
               "   \t\t// Add Your code\r\n" +
               "        return false;\r\n" +
               "    }\r\n" +
               "    override function NeedBackGroundNotify(): boolean {\r\n" +
               "        return false;   // 'true' if your need recieve notifications.\r\n" +
               "    }\r\n" +
               "\r\n" +
               "    override function Start(atStart : double, fadeDuration : double) : boolean {\r\n" +
               "    \tDebug.WriteLine(\"script Start\");\r\n" +
               "    \ttry {\r\n" +
               "    \t\t// TODO: Start logic\t\t\r\n" +
               "\t    } catch (ee: Exception) {\r\n" +
               "\t    \tDebug.WriteLine(\"script Start exception:\" + ee.Message);\r\n" +
               "            throw;\r\n" +
               "\t    }\r\n" +
               "\t    return true;\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "    override function Stop(atStop : double, fadeDuration : double) : boolean {\r\n" +
               "    \tDebug.WriteLine(\"script Stop\");\r\n" +
               "    \ttry {\r\n" +
               "    \t\t// TODO: Stop logic\r\n" +
               "\t    } catch (ee: Exception) {\r\n" +
               "\t    \tDebug.WriteLine(\"script Stop exception:\" + ee.Message);\r\n" +
               "            throw;\r\n" +
               "\t    }\r\n" +
               "\t    return true;\r\n" +
               "    }\r\n" +
               "\r\n" +
               "    override function Abort(fadeDuration : double) : boolean {\r\n" +
               "    \tDebug.WriteLine(\"script Abort\");\r\n" +
               "    \ttry {\r\n" +
               "    \t\t// TODO: Abort logic\r\n" +
               "\t    } catch (ee: Exception) {\r\n" +
               "\t    \tDebug.WriteLine(\"script Abort exception:\" + ee.Message);\r\n" +
               "            throw;\r\n" +
               "\t    }\r\n" +
               "\t    return true;\r\n" +
               "    }\r\n" +
               "\r\n" +
               "    override function GetTaskInfo(task : String): TaskInfoArgs\r\n" +
               "    {\r\n" +
               "        //if (System.IO.Path.GetExtension(task) == \".txt\") {\r\n" +
               "\t    //\tvar info :TaskInfoArgs = new TaskInfoArgs()\r\n" +
               "    \t//    info.loopped = true;\r\n" +
               "    \t//    info.duration = 0;\r\n" +
               "        //    info.firstStop = 0;  \r\n" +
               "        //    return info;\r\n" +
               "        //}\r\n" +
               "        return null;\r\n" +
               "    }\r\n" +
               "\r\n" +
               "\r\n" +
               "    override function GetLoopped() : TaskInfoArgs{\r\n" +
               "    \t//var info = new TaskInfoArgs();\r\n" +
               "        //info.loopped = true;\r\n" +
               "        //return info;\r\n" +
               "        return null;\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "   \toverride function GetPlayInfo() : PlayInfoArgs {\r\n" +
               "        //var info = new PlayInfoArgs();\r\n" +
               "        //Crawl.GetPlayInfo(&info);\r\n" +
               "        //info.loopped = true;\r\n" +
               "        //return info;\r\n" +
               "        return null;\r\n" +
               "    }\r\n" +
               "\r\n" +
               "    override function LoadTask(task: String ) : boolean {\r\n" +
               "        Debug.Print(\"LoadTask '{0}'.\", task);\r\n" +
               "    \ttry {\r\n" +
               "    \t\t//  TODO: LoadTask logic\r\n" +
               "\t    } catch (ee: Exception) {\r\n" +
               "\t    \tDebug.WriteLine(\"script LoadTask exception:\" + ee.Message);\r\n" +
               "            throw;\r\n" +
               "\t    }\r\n" +
               "\t    return true;\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "    //override function GetTask( ) : String {\r\n" +
               "    //\treturn _task;\r\n" +
               "    //}\r\n" +
               "\r\n" +
               "    //override function GetTaskMask( ) : String {\r\n" +
               "    //\treturn  \"Text Files (*.txt)|*.txt|\";\r\n" +
               "    //}\r\n" +
               "    \r\n" +
               "    //override function GetStatus(): LogotypeLib.MELVETRORunTimeStatus {\r\n" +
               "    //    return  TODO: ;\r\n" +
               "    //}\r\n" +
               "\r\n" +
               "\t// notification from Elements\r\n" +
               "    override function OnStatusChanged(name: String, index: int, oldStatus: LogotypeLib.MELVETRORunTimeStatus, newStatus: LogotypeLib.MELVETRORunTimeStatus) {\r\n" +
               "    \ttry {\r\n" +
               "    \t\tif (oldStatus == newStatus) return;\r\n" +
               "    \t\t//  TODO: StatusChanged logic\r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script OnStateChanged exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "\r\n" +
               "\t// notification from Elements\r\n" +
               "    override function OnStopTimeChanged(elementName: String, index: int, newStopTime: double){\r\n" +
               "    \ttry {\r\n" +
               "    \t\t//  TODO: OnStopTimeChanged logic\r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script OnStopTimeChanged exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "\t// notification from Elements\r\n" +
               "    override function OnElementStart(name: String, index: int, id: int, time: double, firstStopTime: double, stopTime: double, text: String) {\r\n" +
               "        Debug.WriteLine(\"===script OnElementStart:\" + name + \" index:\" + index + \" id:\" + id + \" time:\" + time + \" firstStop:\" + firstStopTime + \" stop:\" + stopTime + \" text:\" + text);    \r\n" +
               "    \ttry {\r\n" +
               "    \t\t// TODO:  \r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script OnElementStart exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "\t// notification from Elements\r\n" +
               "    override function OnElementFinishing(name: String, index: int, id: int, time: double, text: String) {\r\n" +
               "        Debug.WriteLine(\"===script OnElementFinishing:\" + name + \" index:\" + index + \" id:\" + id + \" time:\" + time + \" text:\" + text);    \r\n" +
               "    \ttry {\r\n" +
               "    \t\t// TODO: \r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script OnElementFinishing exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "\r\n" +
               "\t// notification from Elements\r\n" +
               "    override function OnElementStop(name: String, index: int, id: int, time: double, text: String) {\r\n" +
               "        Debug.WriteLine(\"===script OnElementStop:\" + name + \" index:\" + index + \" id:\" + id + \" time:\" + time + \" text:\" + text);    \r\n" +
               "    \ttry {\r\n" +
               "    \t\t// TODO: \r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script OnElementStop exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "\r\n" +
               "}")
		{
		}
	}
    /// <summary>
    /// Minimal template with the same imports, the same Script class header and the same init and
    /// CleanUp pairing as DefaultTemplate, but with no overrides. It suits scripts that need only
    /// init code.
    /// </summary>
    public class SimpleTemplate : ScriptTemplate
    {
        /// <summary>
        /// Name and description come from the SimpleScript resources. Its code ends with a line
        /// break, unlike DefaultTemplate, whose code ends with the closing brace.
        /// </summary>
        public SimpleTemplate()
            : base(PritaRo.Properties.Resources.SimpleScript,
               VsaScriptingLanguages.JScript,
               PritaRo.Properties.Resources.SimpleScriptDescription,
               "import System.IO;\r\n" +
               "import PritaRo.Scripting;\r\n" +
               "import LogotypeLib;\r\n" +
               "\r\n" +
               "var script = new Script(titleRoot);\r\n" +
               "\r\n" +
               "class Script extends  PritaRo.Scripting.ScriptBase {\r\n" +
               "    \r\n" +
               "    function Script(obj)\r\n" +
               "    {\r\n" +
               "    \tsuper(obj);\r\n" +
               "    \t//debugger\r\n" +
               "    \tinit();\r\n" +
               "    }\r\n" +
               "    \r\n" +
               "    function CleanUp(obj, e : VsaScriptingHostEventArgs) {\r\n" +
               "    \t// Add Your clean\r\n" +
               "        _scriptingHost.remove_CleanUp(CleanUp);\r\n" +
               "        Debug.WriteLine(\"Script CleanUp\")\r\n" +
               "    }\r\n" +
               "\r\n" +
               "    function init(){\r\n" +
               "        _scriptingHost.add_CleanUp(CleanUp);\r\n" +
               "\r\n" +
               "    \ttry {\r\n" +
               "    \t\t// Add Your init code\r\n" +
               "\t\r\n" +
               "\t    } catch (ee) {\r\n" +
               "\t    \tDebug.WriteLine(\"script init exception:\" + ee);\r\n" +
               "\t    }\r\n" +
               "    }\r\n" +
               "}\r\n")
        {
        }
    }
}
