/*
 * Checks the helpers that turn caller data into objects: WFolderManager reading a folder from
 * output-data JSON, WIDManager parsing IDs into partial objects, and WIDManager gathering the
 * objects a command selects. The Command class here serves one named context item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    public class ObjectTests
    {
        [Fact]
        public void FolderFromOutputData_NestedWorkspace()
        {
            IWWorkspace ws;
            // Only the first selected entry counts: its nested workspace gives W1 and Matters, and
            // W9 from the second entry is not used. The server name goes to both the folder and
            // the workspace.
            WFolder folder = WFolderManager.GetWFolderFromOutputDataJson(
                "{\"output_data\":{\"selected\":[{\"workspace\":{\"id\":\"W1\",\"name\":\"Matters\"}},{\"workspace_id\":\"W9\"}]}}", "srv", out ws);

            Assert.Equal("srv", folder.ServerName);
            Assert.Same(folder.Workspace, ws);
            Assert.Equal(new[] { "W1", "Matters", "srv" }, new[] { ws.ID, ws.Name, ws.ServerName });
        }

        [Fact]
        public void FolderFromOutputData_FlatWorkspace()
        {
            IWWorkspace ws;
            // Flat workspace_id and workspace_name fields are expected to fill the workspace the
            // same way.
            WFolderManager.GetWFolderFromOutputDataJson(
                "{\"output_data\":{\"selected\":[{\"workspace_id\":\"W2\",\"workspace_name\":\"Flat\"}]}}", "srv", out ws);

            Assert.Equal(new[] { "W2", "Flat", "srv" }, new[] { ws.ID, ws.Name, ws.ServerName });
        }

        [Fact]
        public void FolderFromOutputData_NotJsonGivesNull()
        {
            IWWorkspace ws;
            // Text that is not JSON gives null for both results rather than an exception.
            Assert.Null(WFolderManager.GetWFolderFromOutputDataJson("not json", "srv", out ws));
            Assert.Null(ws);
        }

        [Fact]
        public void PartialObjectFromID_String()
        {
            // "DB.1!123.4" splits at '!' and then at the '.' after it: database DB.1, document
            // 123, version 4, with the whole text kept as ID.
            var doc = Assert.IsAssignableFrom<IWDocument>(WIDManager.GetPartialObjectInfoFromID("DB.1!123.4"));
            Assert.Equal(new object[] { "DB.1", "DB.1!123.4", 123L, 4L }, new object[] { doc.Database, doc.ID, doc.DocNum, doc.VersionNumber });

            // Text after '!' that isn't number.version gives a plain object, not a document.
            IWObject obj = WIDManager.GetPartialObjectInfoFromID("Temp!DB.NRTEMPLATE");
            Assert.IsNotType<WDocument>(obj);
            Assert.Equal("Temp", obj.Database);

            Assert.Null(WIDManager.GetPartialObjectInfoFromID("!12.1"));
        }

        [Fact]
        public void PartialObjectFromID_Reference()
        {
            IWObject obj = new WObject(null, "DB!77.2");
            // The by-ref form swaps the plain object for a document parsed from its ID.
            WIDManager.GetPartialObjectInfoFromID(ref obj);
            var doc = Assert.IsAssignableFrom<IWDocument>(obj);
            Assert.Equal(new object[] { "DB", 77L, 2L }, new object[] { doc.Database, doc.DocNum, doc.VersionNumber });

            IWObject kept = new WObject("Mine", "DB!77.x");
            IWObject before = kept;
            // A non-numeric version leaves the very same object with its own Database.
            WIDManager.GetPartialObjectInfoFromID(ref kept);
            Assert.Same(before, kept);
            Assert.Equal("Mine", kept.Database);
        }

        class Command : IWCommand, IWContextItems
        {
            readonly Dictionary<string, object> _items = new Dictionary<string, object>();
            public Command(string name, object item) { _items[name] = item; }
            public IWContextItems ContextItems => this;
            public object ObjectByName(string name) => _items.TryGetValue(name, out var item) ? item : null;
        }

        [Fact]
        public void SelectedObjects_FromEachFormOfContextItem()
        {
            var objects = new WObjects { new WObject("DB", "DB!1.1") };
            Assert.Same(objects, WIDManager.GetSelectedObjects(new Command("Sel", objects), "Sel"));

            var single = new WObject("DB", "x");
            Assert.Same(single, WIDManager.GetSelectedObjects(new Command("Sel", single), "Sel").Single());

            // IWObject entries and strings that parse as IDs are kept; "junk" and 42 are dropped,
            // leaving two.
            var list = new ArrayList { single, "DB!5.1", "junk", 42 };
            var fromList = WIDManager.GetSelectedObjects(new Command("Sel", list), "Sel").ToList();
            Assert.Equal(2, fromList.Count);
            Assert.Equal(5, Assert.IsAssignableFrom<IWDocument>(fromList[1]).DocNum);

            Assert.Equal("DB!6.2", WIDManager.GetSelectedObjects(new Command("Sel", "DB!6.2"), "Sel").Single().ID);
            // A list with nothing usable gives null rather than an empty sequence.
            Assert.Null(WIDManager.GetSelectedObjects(new Command("Sel", new ArrayList { "junk" }), "Sel"));
            Assert.Null(WIDManager.GetSelectedObjects(new Command("Sel", single), "Other"));
            Assert.Throws<ArgumentNullException>(() => WIDManager.GetSelectedObjects(null, "Sel"));
        }
    }
}
