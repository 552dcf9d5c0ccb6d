using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml;
using ExtendedInterface.Windows.Forms;
using LogotypeLib;
using PritaRo.Example;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
    public class RegionPropertyGridTests
    {
        class DesignProject : ExampleProject { public override bool IsDesignMode { get { return true; } } }

        // The grid's editor service standing for the user: picks a list entry, moves a track bar,
        // types into a custom control and presses its OK.
        class User : IServiceProvider, IWindowsFormsEditorService
        {
            public int Pick;
            public double Slide;
            public string Type;
            public string[] Listed;
            public Control Shown;

            public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
            public void CloseDropDown() { }

            public void DropDownControl(Control control)
            {
                Shown = control;
                if (control is ListBox list)
                {
                    Listed = list.Items.Cast<object>().Select(o => o.ToString()).ToArray();
                    list.SelectedIndex = Pick;
                }
                if (control is ICustomUIEditorControl)
                {
                    control.Controls.OfType<TextBox>().Single().Text = Type;
                    control.Controls.OfType<Button>().Single().PerformClick();
                }
            }

            public DialogResult ShowDialog(Form dialog)
            {
                ((TrackBarExDouble)(Shown = dialog)).Value = Slide;
                return DialogResult.OK;
            }
        }

        static ExampleProject Load(string properties, bool design = false)
        {
            string xml = "<TitleProject count=\"1\" size=\"720, 576\" framerate=\"25\" name=\"P\"><Regions count=\"1\" ZOrderBase=\"0\" chief=\"0\" name=\"Logo\">" +
                "<region name=\"Image\" element=\"LogotypeLib.TitleElementStandIn\">" + properties + "</region></Regions></TitleProject>";
            ExampleProject project = design ? new DesignProject() : new ExampleProject();
            project.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)), 0);
            return project;
        }

        static TitleRegionBase Region(TitleProjectBase project) => project.Items.First().Items[0];
        static TitlePropertySpec Spec(TitleRegionBase region, string name) => (TitlePropertySpec)region.PropertyBag.Properties[region.PropertyBag.Properties.IndexOf(name)];
        static PropertyGrid Grid(TitleRegionBase region) => new PropertyGrid { SelectedObject = region.PropertyBag };
        static UITypeEditor Editor(GridItem row) => (UITypeEditor)row.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
        static object Edit(GridItem row, User user) => Editor(row).EditValue((ITypeDescriptorContext)row, user, row.Value);

        static GridItem Row(PropertyGrid grid, string name)
        {
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            return root.GridItems["Element"].GridItems[name];
        }

        static string Xml(Action<XmlWriter> write)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment })) write(writer);
            return text.ToString();
        }

        [Fact]
        public void GridShowsTheRegionsPropertiesAndItsEditsAreSaved()
        {
            string saved;
            using (var project = Sample.LoadFile())
            using (var grid = Grid(Region(project)))
            {
                TitleRegionBase region = Region(project);
                Assert.Equal(new Point(600, 40), Row(grid, "Position").Value);
                Assert.Equal(Color.FromArgb(255, 0, 0, 255), Row(grid, "BackColor").Value);
                Assert.Equal("Once", Row(grid, "PlayMode").Value.ToString());
                Assert.Equal(new[] { "Height", "Outline", "Shadow" }, Row(grid, "Font").GridItems.Cast<GridItem>().Select(i => i.Label));

                Row(grid, "Size").PropertyDescriptor.SetValue(region.PropertyBag, new Size(200, 100));
                Row(grid, "Speed").PropertyDescriptor.SetValue(region.PropertyBag, 2.5);
                Assert.Equal(new Rectangle(600, 40, 120, 100), region.Rect);
                saved = Sample.Save(project);
            }
            using (var reopened = Sample.Load(saved))
            {
                TitleRegionBase region = Region(reopened);
                Assert.Equal(new Size(200, 100), Spec(region, "Size").Value);
                Assert.Equal(2.5, Spec(region, "Speed").Value);
            }
        }

        [Theory]
        [InlineData("FramesPerLine", 0, "[1, 10000]")]
        [InlineData("TimeOffset", -1L, "[0, 1099511627776]")]
        [InlineData("Speed", 11.0, "[0, 10]")]
        public void NumbersOutsideTheirRangeAreRefused(string name, object value, string range)
        {
            using (var project = Load(""))
            {
                var ex = Assert.Throws<SLArgumentOutOfRangeException>(() => Spec(Region(project), name).Value = value);
                Assert.StartsWith("Image: The value " + value + " of '" + name + "' is outside " + range + ".", ex.Message);
            }
        }

        [Fact]
        public void EnumOffersItsLabelsAndRefusesOthers()
        {
            using (var project = Load("<PlayMode value=\"1\" />"))
            using (var grid = Grid(Region(project)))
            {
                GridItem row = Row(grid, "PlayMode");
                var context = (ITypeDescriptorContext)row;
                TypeConverter converter = row.PropertyDescriptor.Converter;
                Assert.Equal(new[] { "Once", "Loop" }, converter.GetStandardValues(context).Cast<object>().Select(v => v.ToString()));
                Assert.Equal(0, ((TitleEnum)converter.ConvertFrom(context, null, "Once")).Value);
                Assert.Throws<ArgumentException>(() => converter.ConvertFrom(context, null, "Forever"));
                Assert.Throws<SLArgumentOutOfRangeException>(() => Spec(Region(project), "PlayMode").Value = "Forever");

                var user = new User { Pick = 0 };
                Assert.Equal("Once", Edit(row, user).ToString());
                Assert.Equal(new[] { "Once", "Loop" }, user.Listed);
            }
            // PlayMode leaves its range to the element, OnAirNotify checks it itself.
            Assert.Throws<SLArgumentOutOfRangeException>(() => Load("<PlayMode value=\"2\" />"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Load("<OnAirNotify value=\"2\" />"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FlagsDecideWhatTheGridShowsAndLetsEdit(bool design)
        {
            using (var project = Load("", design))
            using (var grid = Grid(Region(project)))
            {
                TitleRegionBase region = Region(project);
                Func<MELVETROPropertyFlags, TitlePropertySpec> speedWith = flags =>
                {
                    MELVETROPropertyInfo info = region.Design.GetPropInfo(8);
                    info.attributes |= flags;
                    return TitlePropertySpec.Create(region, info, true);
                };
                // Name may not be written at runtime, Type never.
                Assert.Equal(!design, Row(grid, "Name").PropertyDescriptor.IsReadOnly);
                Assert.True(Row(grid, "Type").PropertyDescriptor.IsReadOnly);
                Assert.True(speedWith(MELVETROPropertyFlags.SLPF_DUMMY).IsReadOnly);
                Assert.False(speedWith(MELVETROPropertyFlags.SLPF_DEPRECATED).IsBrowsable);
                Assert.Equal(design, speedWith(MELVETROPropertyFlags.SLPF_DESIGNTIME_ONLY).IsBrowsable);
                Assert.Null(speedWith(MELVETROPropertyFlags.SLPF_NO_EDITOR).GetEditor(typeof(UITypeEditor)));
                Assert.True(Row(grid, "Speed").PropertyDescriptor.Attributes.Contains(MergablePropertyAttribute.Yes));
                Assert.True(Row(grid, "Name").PropertyDescriptor.Attributes.Contains(MergablePropertyAttribute.No));

                var filter = (TitleFileNameFilterAttribute)Row(grid, "Task").PropertyDescriptor.Attributes[typeof(TitleFileNameFilterAttribute)];
                Assert.Equal("Text task (*.txt)|*.txt|All files (*.*)|*.*", filter.Filter);
                Assert.Equal(UITypeEditorEditStyle.Modal, Editor(Row(grid, "BackColor")).GetEditStyle(null));
            }
        }

        [Fact]
        public void PropertiesAreSavedWhenTheyDifferFromTheirDefaultOrAllOrTasksAreAsked()
        {
            using (var project = Load("<Speed value=\"2\" />"))
            {
                TitleRegionBase region = Region(project);
                MELVETROPropertyInfo info = region.Design.GetPropInfo(8);
                info.attributes |= MELVETROPropertyFlags.SLPF_DUMMY;
                Func<TitlePropertySpec, bool, bool, bool> writes = (spec, tasks, all) => Xml(w => spec.Serialize(w, tasks, all)).Contains("<" + spec.Name);
                TitlePropertySpec speed = Spec(region, "Speed"), frames = Spec(region, "FramesPerLine"), task = Spec(region, "Task");
                Assert.Equal(new[] { true, false, true }, new[] { writes(speed, false, false), writes(frames, false, false), writes(frames, false, true) });
                Assert.Equal(new[] { false, true, false }, new[] { writes(speed, true, false), writes(task, true, false), writes(task, false, false) });
                Assert.False(writes(TitlePropertySpec.Create(region, info, true), false, true));
                Assert.True(writes(Spec(region, "Font"), false, false));

                // Properties that are not serialized are never written, not even when all are asked.
                string all = Xml(w => region.Save(w, false, true));
                Assert.DoesNotContain("<Type ", all);
                Assert.DoesNotContain("<Layer ", all);
            }
        }

        [Fact]
        public void EveryKindIsSavedAndLoadedBackAndAMissingFileIsIgnoredOrAbortsTheLoad()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string taskFile = Path.Combine(Directory.CreateDirectory(dir).FullName, "task.txt");
            File.WriteAllText(taskFile, "one\ntwo\n");
            string destination = TitlePropertySpecFileName.DestinationFileName;
            bool ignoreWarning = WarningBox.IgnoreWarning;
            var values = new Dictionary<string, object>
            {
                { "FramesPerLine", 40 }, { "TimeOffset", 1L << 33 }, { "Speed", 0.25 }, { "Caption", "a \"b\"" },
                { "Clip", new Rectangle(1, 2, 3, 4) }, { "Position", new Point(5, 6) }, { "Size", new Size(7, 8) },
                { "Task", taskFile }, { "BackColor", Color.FromArgb(1, 2, 3, 4) }, { "PlayMode", "Loop" },
            };
            try
            {
                TitlePropertySpecFileName.DestinationFileName = Path.Combine(dir, "show.title");
                WarningBox.IgnoreWarning = false;
                string saved;
                using (var project = Load(""))
                {
                    TitleRegionBase region = Region(project);
                    foreach (var pair in values)
                    {
                        Spec(region, pair.Key).Value = pair.Value;
                    }
                    region.ScriptWrapper.set_SubProp("Font", "Shadow", Color.Red);
                    // A dummy sub-property keeps no value in the file.
                    region.ScriptWrapper.SetSubPropertyDummy("Font", "Outline", true);
                    ((ISLTMTitleSubProperties)region.TitleComObject).set_SubProp(11, "Outline", 5.0);
                    saved = Sample.Save(project);
                }
                Assert.Contains("<Task value=\"task.txt\" />", saved);
                using (var project = Sample.Load(saved))
                {
                    TitleRegionBase region = Region(project);
                    foreach (var pair in values)
                    {
                        Assert.Equal(pair.Value.ToString(), Spec(region, pair.Key).Value.ToString());
                    }
                    Assert.Equal(Color.Red.ToArgb(), ((Color)region.ScriptWrapper.get_SubProp("Font", "Shadow")).ToArgb());
                    Assert.Equal(1.0, region.ScriptWrapper.get_SubProp("Font", "Outline"));
                }

                // A missing file aborts the load unless the warning is answered with Ignore.
                File.Delete(taskFile);
                var ex = Assert.Throws<ProcessedException>(() => Sample.Load(saved));
                Assert.Equal(taskFile, ((FileNotFoundException)ex.InnerException).FileName);
                WarningBox.IgnoreWarning = true;
                using (var project = Sample.Load(saved))
                {
                    Assert.Equal("", Spec(Region(project), "Task").Value);
                }
            }
            finally
            {
                WarningBox.IgnoreWarning = ignoreWarning;
                TitlePropertySpecFileName.DestinationFileName = destination;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void SubPropertiesReachTheElementFromTheGridAndTheScript()
        {
            using (var project = Load(""))
            using (var grid = Grid(Region(project)))
            {
                TitleRegionBase region = Region(project);
                var element = (ISLTMTitleSubProperties)region.TitleComObject;
                GridItem font = Row(grid, "Font");
                font.GridItems["Height"].PropertyDescriptor.SetValue(region.PropertyBag, 500);
                Assert.Equal(200, element.get_SubProp(11, "Height"));
                region.ScriptWrapper.set_SubProp("Font", "Height", 20);
                Assert.Equal(20, font.GridItems["Height"].PropertyDescriptor.GetValue(region.PropertyBag));
                Assert.Equal(3, region.ScriptWrapper.GetSubPropCount("Font"));
                Assert.Throws<ApplicationException>(() => region.ScriptWrapper.get_SubProp("Size", "Width"));
                region.ScriptWrapper.SetSubPropertyDummy("Font", "Outline", true);
                Assert.True(font.GridItems["Outline"].PropertyDescriptor.IsReadOnly);

                Assert.Equal(100, Edit(font.GridItems["Height"], new User { Slide = 100 }));
                Assert.Equal(100, element.get_SubProp(11, "Height"));
            }
        }

        [Fact]
        public void ASavedSubPropertyKeepsTheElementsRangeAndEditorOnLoad()
        {
            string saved;
            using (var project = Load("")) saved = Sample.Save(project);
            using (var project = Sample.Load(saved))
            using (var grid = Grid(Region(project)))
            {
                TitleRegionBase region = Region(project);
                GridItem height = Row(grid, "Font").GridItems["Height"];
                height.PropertyDescriptor.SetValue(region.PropertyBag, 500);
                Assert.Equal(200, ((ISLTMTitleSubProperties)region.TitleComObject).get_SubProp(11, "Height"));
                Assert.NotNull(Editor(height));
            }
        }

        [Theory]
        [InlineData("Speed", 0, 4.5)]
        [InlineData("Speed", 1, 7.5)]
        [InlineData("Caption", -1, "4.5")]
        public void CustomEditorsOfTheElementAreOfferedBesideTheStandardOnes(string name, int pick, object expected)
        {
            using (var project = Load(""))
            using (var grid = Grid(Region(project)))
            {
                TitleRegionBase region = Region(project);
                ((TitleElementStandIn)region.TitleComObject).CustomEditorStyle = UITypeEditorEditStyle.DropDown;
                var user = new User { Pick = pick, Slide = 7.5, Type = "4.5" };
                Assert.Equal(expected, Edit(Row(grid, name), user));
                // Caption has no standard editor, so no menu.
                Assert.Equal(pick == -1 ? null : new[] { "Speed editor...", "Standard editor" }, user.Listed);
                if (pick == 1)
                {
                    var track = (TrackBarExDouble)user.Shown;
                    Assert.Equal(new[] { 0.0, 10.0, 1.0 }, new[] { track.Minimum, track.Maximum, track.Precision });
                    Assert.Equal(7.5, Spec(region, name).Value);
                    return;
                }
                Assert.Same(region, ((TextEditorControl)user.Shown).TitleRegion);
            }
        }
    }
}
