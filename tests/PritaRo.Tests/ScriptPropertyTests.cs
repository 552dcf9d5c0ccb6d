/*
 * Checks the script property bag: how a running script's declared properties appear as descriptors
 * in a PropertyGrid, which editor and converter each property kind gets, how numbers are clamped
 * to their range, how flags set read-only, browsable and mergeable, and how the bag's values are
 * written to and read back from the object's XML. PropsScript takes the place of the user's script
 * and stores values in a dictionary, so a test can see what the bag handed to the script. Add
 * builds one bag entry straight from a ScriptPropertyInfo, and GridItem finds the grid row whose
 * context the converters need. Changed static settings and the culture are restored in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PritaRo.Scripting;
using PritaRo.TitleProperties;
using SLTitleHelperLib;
using Xunit;
using static PritaRo.Tests.ScriptOnObjectTests;

namespace PritaRo.Tests
{
    public class ScriptPropertyTests
    {
        // Stands for the user's script, made on the title object's wrapper as `new Script(titleRoot)` is.
        class PropsScript : ScriptBase
        {
            /// <summary>
            /// Starts empty, so GetPropertyValue returns null for a property that was never set.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            public PropsScript(object root) : base(root) { }

            /// <summary>
            /// Declares a browsable int Speed, with default 10 and range 0 to 100 taken from extra,
            /// and a browsable enum Mode with the labels Slow and Fast. The bag shows them in this
            /// order.
            /// </summary>
            public override ScriptPropertyInfo[] GetProperties()
            {
                return new[]
                {
                    new ScriptPropertyInfo { name = "Speed", type = ScriptPropertyKnownTypes.eInt, defaultVal = 10, attributes = ScriptPropertyFlags.Browsable, extra = new[] { 0, 100 } },
                    new ScriptPropertyInfo { name = "Mode", type = ScriptPropertyKnownTypes.eEnum, defaultVal = 0, attributes = ScriptPropertyFlags.Browsable, extra = new[] { "Slow", "Fast" } },
                };
            }

            public override object GetPropertyValue(string name) { object v; return Values.TryGetValue(name, out v) ? v : null; }

            public override void SetPropertyValue(string name, object value) { Values[name] = value; }
        }

        static PropertyDescriptor Add(ScriptPropertyBag bag, string name, ScriptPropertyKnownTypes type, object extra,
            ScriptPropertyFlags flags = ScriptPropertyFlags.Browsable)
        {
            // The spec is given the bag as its owner. The descriptor is then read back from the
            // bag's own GetProperties, so the test sees what a grid would see.
            bag.Properties.Add(new ScriptPropertyBag.ScriptPropertySpec(new ScriptPropertyInfo { name = name, type = type, extra = extra, attributes = flags }, bag));
            return bag.GetProperties()[name];
        }

        // The grid's item for a property: the context its editors and converters are given.
        static ITypeDescriptorContext GridItem(PropertyGrid grid, string label)
        {
            // Climbs to the root row, then searches the second level under it, where the grid puts
            // property rows beneath their category rows. First throws if no row has the label.
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null)
                root = root.Parent;
            return (ITypeDescriptorContext)root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).First(g => g.Label == label);
        }

        [Fact]
        public void RunningScriptsPropertiesAreShownEditedSavedAndHandedBackOnLoad()
        {
            string saved;
            using (var project = Sample.LoadFile())
            using (var grid = new PropertyGrid())
            {
                TitleObjectBase ticker = project.Items.Last();
                // The script is made on the wrapper before Init, with Speed already 20, and after
                // Init the object reports that its script is running.
                var script = new PropsScript(ticker.ScriptWrapper);
                script.Values["Speed"] = 20;
                project.Init(new TitleTargetStandIn(720, 576, 25), null);
                Assert.True(ticker.IsScriptRunning);

                ScriptPropertyBag bag = ticker.ScriptPropertyBag;
                grid.SelectedObject = bag;
                PropertyDescriptorCollection props = bag.GetProperties();
                Assert.Equal(new[] { "Speed", "Mode" }, props.Cast<PropertyDescriptor>().Select(p => p.Name));
                // The bag reads the value from the running script, not from a default.
                Assert.Equal(20, props["Speed"].GetValue(bag));
                props["Speed"].SetValue(bag, 150);
                // 150 is clamped to the upper bound 100 taken from extra before it reaches the
                // script.
                Assert.Equal(100, script.Values["Speed"]);
                // The Mode converter needs the grid row's context to turn the label "Fast" into
                // its index 1, and the index is what the script receives.
                props["Mode"].SetValue(bag, props["Mode"].Converter.ConvertFrom(GridItem(grid, "Mode"), null, "Fast"));
                Assert.Equal(1, script.Values["Mode"]);
                Assert.Equal("Fast", props["Mode"].GetValue(bag).ToString());
                saved = Sample.Save(project);
                project.Uninit();
            }
            // The property is saved with the default category Misc, an empty descr and an empty
            // extra, and its value 100 is the element text.
            Assert.Contains("<property name=\"Speed\" displayName=\"Speed\" type=\"eInt\" category=\"Misc\" descr=\"\" flags=\"Browsable\" defaultVal=\"10\" extra=\"\">100</property>", saved);

            using (var project = Sample.Load(saved))
            {
                TitleObjectBase ticker = project.Items.Last();
                // A new script made after the reload receives the saved values at Init. This
                // includes Mode, which was never set on this script.
                var script = new PropsScript(ticker.ScriptWrapper);
                project.Init(new TitleTargetStandIn(720, 576, 25), null);
                Assert.Equal(100, script.Values["Speed"]);
                Assert.Equal(1, script.Values["Mode"]);
                project.Uninit();
            }
        }

        [Fact]
        public void EveryKindGetsItsTypeEditorAndConverter()
        {
            var bag = new ScriptPropertyBag();
            // Describes each kind as "type editor converter". A kind with no editor leaves two
            // spaces in a row, as in "String  StringConverter".
            Func<ScriptPropertyKnownTypes, object, string> kind = (type, extra) =>
            {
                PropertyDescriptor d = Add(bag, type.ToString(), type, extra);
                return d.PropertyType.Name + " " + d.GetEditor(typeof(UITypeEditor))?.GetType().Name + " " + d.Converter.GetType().Name;
            };
            Assert.Equal(new[]
            {
                "Int32 ScriptTitleNumEditor`1 Int32Converter", "Double ScriptTitleNumEditor`1 TitleDoubleConverter", "String  StringConverter",
                "String TitleFileNameEditor StringConverter", "String TitleFolderNameEditor StringConverter", "Boolean  BooleanConverter",
                "Color ColorEditor ColorConverter", "Point  PointConverter", "ScriptTitleEnum  ScriptEnumConverter",
            }, new[]
            {
                kind(ScriptPropertyKnownTypes.eInt, new[] { 0, 10 }), kind(ScriptPropertyKnownTypes.eDouble, new[] { 0.0, 1.0 }),
                kind(ScriptPropertyKnownTypes.eString, null), kind(ScriptPropertyKnownTypes.eFileName, "Images|*.png"),
                kind(ScriptPropertyKnownTypes.eFolder, null), kind(ScriptPropertyKnownTypes.eBool, null), kind(ScriptPropertyKnownTypes.eColor, null),
                kind(ScriptPropertyKnownTypes.eSystemType, typeof(Point).AssemblyQualifiedName), kind(ScriptPropertyKnownTypes.eEnum, new[] { "Slow", "Fast" }),
            });
            // The double kind's editor is a TitleNumEditor<double>, the generic editor closed over
            // double.
            Assert.IsAssignableFrom<TitleNumEditor<double>>(bag.GetProperties()["eDouble"].GetEditor(typeof(UITypeEditor)));
            // An int with no range gets no editor.
            Assert.Null(Add(bag, "Free", ScriptPropertyKnownTypes.eInt, null).GetEditor(typeof(UITypeEditor)));
            // The file-name kind carries its extra string as the filter attribute.
            Assert.Equal("Images|*.png", ((TitleFileNameFilterAttribute)bag.GetProperties()["eFileName"].Attributes[typeof(TitleFileNameFilterAttribute)]).Filter);

            using (var grid = new PropertyGrid { SelectedObject = bag })
            {
                ITypeDescriptorContext mode = GridItem(grid, "eEnum");
                TypeConverter labels = mode.PropertyDescriptor.Converter;
                // The enum's standard values are its labels, and only the grid row's context gives
                // the converter access to them.
                Assert.Equal(new[] { "Slow", "Fast" }, labels.GetStandardValues(mode).Cast<object>().Select(v => v.ToString()));
                Assert.Equal("Fast", labels.ConvertFrom(mode, null, "Fast").ToString());
                // Labels are matched case-sensitively, so "fast" is refused with an
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => labels.ConvertFrom(mode, null, "fast"));
            }
        }

        [Fact]
        public void NumbersAreClampedToTheirRangeAndAnUnreadableValueIsRefused()
        {
            var bag = new ScriptPropertyBag();
            PropertyDescriptor count = Add(bag, "Count", ScriptPropertyKnownTypes.eInt, new[] { 0, 10 });
            PropertyDescriptor ratio = Add(bag, "Ratio", ScriptPropertyKnownTypes.eDouble, new[] { 0.0, 1.0 });
            PropertyDescriptor pinned = Add(bag, "Pinned", ScriptPropertyKnownTypes.eInt, new[] { 5, 5 });
            // Values are clamped to the range in extra: 15 becomes 10, the string "-3" is parsed
            // and becomes 0, and "1.5" becomes 1.0.
            count.SetValue(bag, 15);
            Assert.Equal(10, bag["Count"]);
            count.SetValue(bag, "-3");
            Assert.Equal(0, bag["Count"]);
            ratio.SetValue(bag, "1.5");
            Assert.Equal(1.0, bag["Ratio"]);
            // A range from 5 to 5 pins the value at 5 and leaves the property without an editor.
            pinned.SetValue(bag, 9);
            Assert.Equal(5, bag["Pinned"]);
            Assert.Null(pinned.GetEditor(typeof(UITypeEditor)));

            // The warning is answered No: the edit is refused and the value kept.
            Assert.Throws<ProcessedException>(() => count.SetValue(bag, "many"));
            // The refused edit leaves the last good value, 0.
            Assert.Equal(0, bag["Count"]);
        }

        [Fact]
        public void FlagsMakePropertiesReadOnlyBrowsableAndMergable()
        {
            var bag = new ScriptPropertyBag();
            // The flags are set one at a time, and the assertions below give the read-only,
            // browsable and mergeable result for each.
            PropertyDescriptor[] d =
            {
                Add(bag, "A", ScriptPropertyKnownTypes.eString, null, ScriptPropertyFlags.None),
                Add(bag, "B", ScriptPropertyKnownTypes.eString, null, ScriptPropertyFlags.ReadOnly),
                Add(bag, "C", ScriptPropertyKnownTypes.eString, null, ScriptPropertyFlags.Browsable),
                Add(bag, "D", ScriptPropertyKnownTypes.eString, null, ScriptPropertyFlags.Mergable),
            };
            Assert.Equal(new[] { false, true, false, true }, d.Select(p => p.IsReadOnly));
            Assert.Equal(new[] { false, false, true, true }, d.Select(p => p.IsBrowsable));
            Assert.Equal(new[] { false, true, true, true }, d.Select(p => ((MergablePropertyAttribute)p.Attributes[typeof(MergablePropertyAttribute)]).AllowMerge));
            // Filtering by BrowsableAttribute.Yes keeps only the two browsable properties, C and
            // D, in the order they were added.
            Assert.Equal(new[] { "C", "D" }, bag.GetProperties(new Attribute[] { BrowsableAttribute.Yes }).Cast<PropertyDescriptor>().Select(p => p.Name));
        }

        [Fact]
        public void BagIsSavedInTheObjectsXmlRelativeToTheDestinationAndInvariantAndABadPropertyIsSkipped()
        {
            // Names and descriptions are XmlConvert-encoded ("Line_x0020_speed" is "Line speed"),
            // and missing attributes take defaults. The eVector property Broken is left out of the
            // bag, while the properties after it still load.
            const string properties = "<properties>" +
                "<property name=\"Line_x0020_speed\" displayName=\"Line_x0020_speed\" type=\"eDouble\" category=\"Motion\" descr=\"Pixels_x0020_per_x0020_frame\" flags=\"Browsable\" defaultVal=\"1.5\">2.5</property>" +
                "<property name=\"Logo\" type=\"eFileName\" flags=\"Browsable\">img\\logo.png</property>" +
                "<property name=\"Folder\" type=\"eFolder\" flags=\"Browsable\">.\\</property>" +
                "<property name=\"Mode\" type=\"eEnum\" flags=\"Browsable\" defaultVal=\"0\" extra=\"Slow|Fast\">1</property>" +
                "<property name=\"Broken\" type=\"eVector\" flags=\"Browsable\">1</property>" +
                "<property name=\"Tint\" type=\"eColor\" flags=\"Browsable\">1, 2, 3</property>" +
                "</properties>";
            string destination = TitlePropertySpecFileName.DestinationFileName;
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string dir = Path.Combine(Path.GetTempPath(), "show") + Path.DirectorySeparatorChar;
            TitlePropertySpecFileName.DestinationFileName = dir + "show.title";
            try
            {
                using (var project = Sample.Load(Project(Object("Crawl", Script + properties))))
                {
                    ScriptPropertyBag bag = project.Items.First().ScriptPropertyBag;
                    // Broken is absent from the list, and Tint, which follows it in the XML, is
                    // present.
                    Assert.Equal(new[] { "Line speed", "Logo", "Folder", "Mode", "Tint" }, bag.Properties.Select(p => p.Name));
                    // The relative Logo path is joined to the destination's folder, ".\" for
                    // Folder becomes the folder itself, Mode 1 shows as "Fast", and "1, 2, 3"
                    // becomes Color.FromArgb(1, 2, 3).
                    Assert.Equal(new object[] { 2.5, Path.Combine(dir, "img", "logo.png"), dir, "Fast", Color.FromArgb(1, 2, 3) },
                        new[] { bag["Line speed"], bag["Logo"], bag["Folder"], bag["Mode"].ToString(), bag["Tint"] });

                    // German formatting writes 2.5 as "2,5", so the check below proves the value
                    // is saved in the invariant culture.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                    string saved = Sample.Save(project);
                    Assert.Contains("<property name=\"Line_x0020_speed\" displayName=\"Line_x0020_speed\" type=\"eDouble\" category=\"Motion\" " +
                        "descr=\"Pixels_x0020_per_x0020_frame\" flags=\"Browsable\" defaultVal=\"1.5\">2.5</property>", saved);
                    // The file path is written relative to the destination's folder again.
                    Assert.Contains(">" + Path.Combine("img", "logo.png") + "</property>", saved);
                    // A property read without displayName, category or descr is saved with its
                    // name as displayName, the category Misc and an empty descr.
                    Assert.Contains("<property name=\"Folder\" displayName=\"Folder\" type=\"eFolder\" category=\"Misc\" descr=\"\" flags=\"Browsable\">.\\</property>", saved);
                    // The enum labels are joined with "|", which is saved encoded as _x007C_.
                    Assert.Contains("defaultVal=\"0\" extra=\"Slow_x007C_Fast\">1</property>", saved);
                    Assert.Contains(">1, 2, 3</property>", saved);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                TitlePropertySpecFileName.DestinationFileName = destination;
            }
        }

        [Fact]
        public void EmptyPropertiesElementLeavesTheRestOfTheObjectAndAnEmptyBagWritesNone()
        {
            using (var project = Sample.Load(Project(Object("Crawl", Script + "<properties/>"))))
            {
                TitleObjectBase crawl = project.Items.First();
                // An empty properties element does not stop the rest of the object loading: its
                // region is still there.
                Assert.Equal(1, crawl.Count);
                Assert.Empty(crawl.ScriptPropertyBag.Properties);
                // With no properties in the bag, the save writes no properties element at all.
                Assert.DoesNotContain("<properties", Sample.Save(project));
            }
        }
    }
}
