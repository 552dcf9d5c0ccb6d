/*
 * Tests title objects and regions of the sample project. Object properties and region lists are
 * saved and reloaded, properties from another shape or name are refused, and names are made valid
 * and unique. Renaming a region also renames its script item, z-orders are kept apart, and the
 * chief stays on its region as the list changes. Bytes runs a save action into a memory stream,
 * and RegionList writes an object's regions through TitleObjectBase.Serialize as UTF-16. The
 * rename test relies on that encoding when it edits saved properties as a string.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using LogotypeLib;
using PritaRo.Example;
using PritaRo.Scripting;
using PritaRo.TitleProperties;
using Xunit;

namespace PritaRo.Tests
{
    public class TitleObjectTests
    {
        static TitlePropertySpec Property(TitleRegionBase region, string name)
        {
            // The property is found by name through IndexOf and cast to TitlePropertySpec.
            return (TitlePropertySpec)region.PropertyBag.Properties[region.PropertyBag.Properties.IndexOf(name)];
        }

        static byte[] Bytes(Action<Stream> save)
        {
            MemoryStream stream = new MemoryStream();
            save(stream);
            return stream.ToArray();
        }

        static byte[] RegionList(TitleObjectBase obj)
        {
            return Bytes(s =>
            {
                // The writer is disposed inside the action so its output is flushed before Bytes
                // calls ToArray, which still works on a closed MemoryStream.
                using (XmlTextWriter writer = new XmlTextWriter(s, Encoding.Unicode))
                {
                    TitleObjectBase.Serialize(writer, obj);
                }
            });
        }

        [Fact]
        public void ObjectPropertiesAndRegionListsAreSavedAndLoaded()
        {
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase ticker = project.Items.Last();
                TitlePropertySpec speed = Property(ticker.Items[0], "Speed");
                byte[] properties = Bytes(ticker.SavePropertiesToStream);
                speed.Value = 5.0;
                ticker.LoadPropertiesFromStream(new MemoryStream(properties));
                // Speed was 2.5 when saved, so loading the saved bytes undoes the change to 5.0.
                Assert.Equal(2.5, speed.Value);

                // A region list is written as a template (z-order -1), so another object takes it
                // once no region holds a z-order of its own.
                Property(ticker.Items[1], "ZOrder").Value = 0;
                byte[] regions = RegionList(ticker);
                using (var copy = new ExampleTitleObject(project))
                {
                    copy.LoadFromStream(new MemoryStream(regions));
                    Assert.Equal(new[] { "Crawl", "Clock" }, copy.Items.Select(r => r.Name));
                    // Index 1 is the first region, because Names holds the None entry at index 0.
                    Assert.Equal(1, copy.ChiefElementIndex);
                    Assert.Equal(2.5, Property(copy.Items[0], "Speed").Value);
                }
            }
        }

        [Fact]
        public void AnObjectWhoseChiefIsItsSecondRegionReloadsItsOwnRegionList()
        {
            using (var project = Sample.Load(ProjectFileTests.Project("count=\"1\" size=\"720, 576\"", ProjectFileTests.TwoRegions())))
            {
                TitleObjectBase obj = project.Items.First();
                obj.LoadFromStream(new MemoryStream(RegionList(obj)));
                // The chief survives a reload of the object's own list: still index 2, which is
                // Items[1].
                Assert.Equal(2, obj.ChiefElementIndex);
                Assert.True(obj.Items[1].IsChief && !obj.Items[0].IsChief);
            }
        }

        [Fact]
        public void PropertiesOfAnotherShapeOrNameAreRefused()
        {
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase logo = project.Items.First(), ticker = project.Items.Last();
                byte[] tickerProperties = Bytes(ticker.SavePropertiesToStream);
                // Logo refuses the Ticker's properties, with a message about the number of
                // regions.
                var ex = Assert.Throws<ProcessedException>(() => logo.LoadPropertiesFromStream(new MemoryStream(tickerProperties)));
                Assert.Contains("number of regions", ex.Message);
                // Editing the saved name as UTF-16 text makes the same bytes claim the object
                // 'Other'.
                string renamed = Encoding.Unicode.GetString(tickerProperties).Replace("name=\"Ticker\"", "name=\"Other\"");
                ex = Assert.Throws<ProcessedException>(() => ticker.LoadPropertiesFromStream(new MemoryStream(Encoding.Unicode.GetBytes(renamed))));
                Assert.Contains("'Other', not for 'Ticker'", ex.Message);
            }
        }

        [Fact]
        public void NamesAreMadeValidAndUnique()
        {
            // For example, "2 in 1!" gives "_2_in_1" and "!?" gives "_".
            Assert.Equal("_2_in_1", TitleProjectBase.GetValidName("2 in 1!"));
            Assert.Equal("_", TitleProjectBase.GetValidName("!?"));
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase logo = project.Items.First(), ticker = project.Items.Last();
                // A name held by another object or region gets a _0 suffix. With the extra true,
                // "My logo" comes back as "My_logo".
                Assert.Equal("Ticker_0", logo.GetUniqueName("Ticker"));
                Assert.Equal("Crawl_0", ticker.GetUniqueName("Crawl"));
                Assert.Equal("My_logo", logo.GetUniqueName("My logo", true));
                // Setting Name goes through the same rule, so Logo becomes Ticker_0, and the next
                // free name after that is Ticker_1.
                logo.Name = "Ticker";
                Assert.Equal("Ticker_0", logo.Name);
                Assert.Equal("Ticker_1", ticker.GetUniqueName("Ticker_0"));
                Assert.False(project.IsUniqueObjectName("Ticker_0", null));
                // Passing the object itself leaves it out of the check.
                Assert.True(project.IsUniqueObjectName("Ticker_0", logo));
            }
        }

        [Fact]
        public void RenamingARegionKeepsItUniqueAndRenamesItsScriptItem()
        {
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase ticker = project.Items.Last();
                TitleRegionBase crawl = ticker.Items[0];
                Assert.Equal(new[] { Properties.Resources.None, "Crawl", "Clock" }, ticker.Names);
                // A region may take neither a sibling's name nor its object's name.
                Assert.Throws<SLArgumentException>(() => crawl.Name = "Clock");
                Assert.Throws<SLArgumentException>(() => crawl.Name = "Ticker");
                // The name is design property 1.
                Property(crawl, "Name").Value = "Roll";
                Assert.Equal("Roll", crawl.Name);
                Assert.Equal("Ticker.Roll", crawl.FullName);
                Assert.Equal(new[] { Properties.Resources.None, "Roll", "Clock" }, ticker.Names);
                // The rename also moves the region's item in the object's script engine from
                // "Crawl" to "Roll".
                var host = (VsaScriptingHost)ticker.ScriptHost;
                Assert.NotNull(host.LookupEngineItem("Roll"));
                Assert.Null(host.LookupEngineItem("Crawl"));
            }
        }

        [Fact]
        public void ZOrdersStayApartOnObjectsAndRegions()
        {
            using (var project = Sample.LoadFile())
            {
                TitleObjectBase logo = project.Items.First(), ticker = project.Items.Last();
                // 230 is refused and the old base 0 is kept, while 300 is accepted.
                Assert.Throws<SLArgumentException>(() => logo.ZOrderBase = 230);
                Assert.Equal(0, logo.ZOrderBase);
                logo.ZOrderBase = 300;
                Assert.Equal(300, logo.ZOrderBaseReal);
                // With an object at 300, 251 counts as taken but 250 is free.
                Assert.False(project.CheckUniqueZOrder(251));
                Assert.True(project.CheckUniqueZOrder(250));
                // Automatic z-orders go up in hundreds and skip those near an object's.
                Assert.Equal(new[] { 0, 100, 400 }, new[] { project.GetZOrderBaseAuto(), project.GetZOrderBaseAuto(), project.GetZOrderBaseAuto() });

                TitleRegionBase crawl = ticker.Items[0], clock = ticker.Items[1];
                // 210 is Clock's z-order, so Crawl may not take it, and the message names
                // Ticker.Clock.
                var ex = Assert.Throws<SLArgumentException>(() => Property(crawl, "ZOrder").Value = 210);
                Assert.Contains("Ticker.Clock", ex.Message);
                Property(crawl, "ZOrder").Value = 220;
                // Moving Crawl off 220 frees that entry in the static ZOrderCollection.
                Property(crawl, "ZOrder").Value = 0;
                Assert.False(TitleRegionBase.ZOrderCollection.Contains(220));
                Assert.Same(clock, TitleRegionBase.ZOrderCollection[210]);
            }
            // Disposing the project removes its regions' z-orders from the static collection.
            Assert.False(TitleRegionBase.ZOrderCollection.Contains(210));
        }

        [Fact]
        public void TheChiefStaysOnItsRegionWhileRegionsComeAndGo()
        {
            using (var project = Sample.Load(ProjectFileTests.Project("count=\"1\" size=\"720, 576\"", ProjectFileTests.TwoRegions())))
            {
                TitleObjectBase obj = project.Items.First();
                TitleRegionBase b = obj.Items[1];
                Assert.Equal(2, obj.ChiefElementIndex);
                Assert.True(b.IsChief && !obj.Items[0].IsChief);
                // Chief indexes run from 0 (none) up to the region count, here 2.
                Assert.Throws<SLArgumentOutOfRangeException>(() => obj.ChiefElementIndex = 3);
                Assert.Throws<SLArgumentOutOfRangeException>(() => obj.ChiefElementIndex = -1);

                // Inserting before the chief shifts its index up, adding after it leaves the index
                // alone, and removing before it shifts the index down.
                obj.Insert(0, new TitleRegionBase(obj, new TitleElementStandIn()));
                Assert.Equal(3, obj.ChiefElementIndex);
                obj.Add(new TitleRegionBase(obj, new TitleElementStandIn()));
                Assert.Equal(3, obj.ChiefElementIndex);
                obj.RemoveAt(0);
                Assert.Equal(2, obj.ChiefElementIndex);
                Assert.True(b.IsChief);
                // Removing the chief region itself leaves no chief: index 0 and ChiefPresent
                // false.
                obj.RemoveAt(1);
                Assert.Equal(0, obj.ChiefElementIndex);
                Assert.False(b.IsChief || obj.ChiefPresent);
            }
        }
    }
}
