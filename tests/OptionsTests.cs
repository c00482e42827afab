/*
 * Checks the WOptionsManager reads of an option by category and key: as text, boolean, integer,
 * key list, inner XML elements and the PreserveOldVersion count. Options models a caller's options
 * holding one category with one key and gives null for any other name, so each call either finds
 * the value or falls back to its default.
 */
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    public class OptionsTests
    {
        /// <summary>The caller's options: one category holding one key.</summary>
        class Options : IWOptions, IWOption, IWOptionKeys
        {
            readonly string _category, _key;
            readonly object _value;
            public Options(string category, string key, object value) { _category = category; _key = key; _value = value; }

            public IWOption ItemByName(string name) => name == _category ? this : null;
            public IWOptionKeys OptionNameValueCollection => this;
            public int Count => 1;
            /// <summary>
            /// Explicit, since IWOptions and IWOptionKeys both declare ItemByName(string) with
            /// different return types.
            /// </summary>
            IWContextItem IWOptionKeys.ItemByName(string name) => name == _key ? new Item { Object = _value } : null;
        }

        class Item : IWContextItem
        {
            public object Object { get; set; }
        }

        [Fact]
        public void OptionValue_String()
        {
            var options = new Options("cat", "key", 7);
            // A non-string value comes back as text, so 7 gives "7"; a missing key, a missing
            // category or null options give the default.
            Assert.Equal("7", WOptionsManager.GetOptionValue(options, "cat", "key", "d"));
            Assert.Equal("d", WOptionsManager.GetOptionValue(options, "cat", "other", "d"));
            Assert.Equal("d", WOptionsManager.GetOptionValue(options, "other", "key", "d"));
            Assert.Equal("d", WOptionsManager.GetOptionValue(null, "cat", "key", "d"));
        }

        [Fact]
        public void OptionValue_Boolean()
        {
            // "no" and "Y" override the default, while "maybe" and "tRuE" are expected to leave it
            // in place.
            Assert.False(WOptionsManager.GetOptionValueAsBoolean(new Options("c", "k", "no"), "c", "k", true));
            Assert.True(WOptionsManager.GetOptionValueAsBoolean(new Options("c", "k", "maybe"), "c", "k", true));
            Assert.True(WOptionsManager.GetOptionValueAsBoolean(new Options("c", "k", "Y"), "c", "k", false));
            Assert.False(WOptionsManager.GetOptionValueAsBoolean(new Options("c", "k", "tRuE"), "c", "k", false));
            // A missing key keeps the default whatever the stored value.
            Assert.True(WOptionsManager.GetOptionValueAsBoolean(new Options("c", "k", "0"), "c", "missing", true));
        }

        [Fact]
        public void OptionValue_Int()
        {
            Assert.Equal(42, WOptionsManager.GetOptionValueAsInt(new Options("c", "k", "42"), "c", "k", 5));
            // "12a" is not all digits, so the default 5 comes back, not 12.
            Assert.Equal(5, WOptionsManager.GetOptionValueAsInt(new Options("c", "k", "12a"), "c", "k", 5));
            Assert.Equal(5, WOptionsManager.GetOptionValueAsInt(new Options("c", "k", "42"), "c", "missing", 5));
        }

        [Fact]
        public void OptionList()
        {
            IWOptionKeys keys = WOptionsManager.GetOptionList(new Options("c", "k", "v"), "c");
            Assert.Equal("v", keys.ItemByName("k").Object);
            Assert.Null(WOptionsManager.GetOptionList(new Options("c", "k", "v"), "missing"));
        }

        [Fact]
        public void OptionInnerXMLObjects()
        {
            // Only the top-level elements a and c come back, not the nested b, and the space
            // between them is skipped.
            var objects = WOptionsManager.GetOptionInnerXMLObjects(new Options("c", "k", "<a id='1'><b/></a> <c/>"), "c", "k");
            Assert.Equal(new[] { "a", "c" }, objects.Cast<XElement>().Select(e => e.Name.LocalName));

            // Malformed XML and a missing key both give an empty result.
            Assert.Empty(WOptionsManager.GetOptionInnerXMLObjects(new Options("c", "k", "<a><b></a>"), "c", "k"));
            Assert.Empty(WOptionsManager.GetOptionInnerXMLObjects(new Options("c", "k", "<a/>"), "c", "missing"));
        }

        [Fact]
        public void PreserveOldVersion()
        {
            // Read from key PreserveOldVersion in category common; non-numeric text or another key
            // gives 0.
            Assert.Equal(3, WOptionsManager.GetPreserveOldVersionInfo(new Options("common", "PreserveOldVersion", "3")));
            Assert.Equal(0, WOptionsManager.GetPreserveOldVersionInfo(new Options("common", "PreserveOldVersion", "x")));
            Assert.Equal(0, WOptionsManager.GetPreserveOldVersionInfo(new Options("common", "other", "3")));
        }
    }
}
