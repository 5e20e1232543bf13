/*
 * Drives PageColumnFilter through its filter values, its rendered design-time text and its editor
 * part, using a list and list item installed as SPContext.Current. xUnit builds a new instance for
 * each test, so every test starts with an empty list, an item without values, a new filter and a
 * replaced SPContext.Current. Tests add fields with AddField, point PageFieldID at one of them,
 * and then read the result the way a host or connected web part would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using e_office.SharePoint.Lookup.WebParts;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls PageColumnFilter as its host does, on a list item set as the page's context.
    /// </summary>
    public class PageColumnFilterTests
    {
        private readonly SPList list = new SPList();
        private readonly SPListItem item = new SPListItem();
        private readonly PageColumnFilter filter = new PageColumnFilter();

        public PageColumnFilterTests()
        {
            SPContext.Current = new SPContext { List = list, ListItem = item };
        }

        /// <summary>
        /// Adds the field to the list and stores its value on the item under the field's id, so a
        /// filter pointed at that id finds both the field and the value. hidden marks fields the
        /// editor must leave out.
        /// </summary>
        private SPField AddField(string title, SPFieldType type, object value, bool hidden = false)
        {
            SPField field = new SPField { Id = Guid.NewGuid(), Title = title, Type = type, Hidden = hidden };
            list.Fields.Add(field);
            item[field.Id] = value;
            return field;
        }

        private string Render()
        {
            StringWriter text = new StringWriter();
            filter.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }

        /// <summary>
        /// Each row is a field type, the value stored on the item, and the strings the filter must
        /// send. A lookup string "12;#Sales" gives only "Sales", and ";#Red;#Blue;#" gives Red and
        /// Blue without the empty ends. A single "Red" gives one value, a string array passes
        /// through element by element, and 42d gives "42".
        /// </summary>
        public static IEnumerable<object[]> FieldValues()
        {
            yield return new object[] { SPFieldType.Lookup, "12;#Sales", new[] { "Sales" } };
            yield return new object[] { SPFieldType.Lookup, new SPFieldLookupValueCollection { new SPFieldLookupValue("Sales"), new SPFieldLookupValue("Support") }, new[] { "Sales", "Support" } };
            yield return new object[] { SPFieldType.User, new SPFieldUserValueCollection { new SPFieldUserValue("Alice"), new SPFieldUserValue("Bob") }, new[] { "Alice", "Bob" } };
            yield return new object[] { SPFieldType.MultiChoice, ";#Red;#Blue;#", new[] { "Red", "Blue" } };
            yield return new object[] { SPFieldType.MultiChoice, "Red", new[] { "Red" } };
            yield return new object[] { SPFieldType.Text, new[] { "a", "b" }, new[] { "a", "b" } };
            yield return new object[] { SPFieldType.Number, 42d, new[] { "42" } };
        }

        [Theory]
        [MemberData(nameof(FieldValues))]
        public void SendsTheFieldsValues(SPFieldType type, object value, string[] expected)
        {
            filter.PageFieldID = AddField("Field", type, value).Id;
            Assert.Equal(expected, filter.ParameterValues);
        }

        [Fact]
        public void NoItemOrNoSuchFieldSendsNoValues()
        {
            // The first half sets an id that no field in the list has, so no values are sent. The
            // second half points at a real field but removes the context item, which also gives
            // null.
            filter.PageFieldID = Guid.NewGuid();
            AddField("Field", SPFieldType.Text, "x");
            Assert.Null(filter.ParameterValues);
            filter.PageFieldID = list.Fields[0].Id;
            SPContext.Current.ListItem = null;
            Assert.Null(filter.ParameterValues);
        }

        [Fact]
        public void LookupFieldRefusesOtherValueTypes()
        {
            // An int stored on a lookup field is neither a lookup string nor a lookup collection,
            // so reading the values throws.
            filter.PageFieldID = AddField("Field", SPFieldType.Lookup, 12).Id;
            Assert.Throws<ArgumentException>(() => filter.ParameterValues);
        }

        [Fact]
        public void DesignTimeTextAndFilterConfiguredFollowTheChosenField()
        {
            Assert.Equal("Please select a field.", Render());
            Assert.False(filter.FilterConfigured);
            filter.PageFieldID = Guid.NewGuid();
            // An unknown id is shown in the "B" format, inside braces.
            Assert.Equal(string.Format("Field with the current ID could not be found in this list ({0}).", filter.PageFieldID.ToString("B")), Render());
            filter.PageFieldID = AddField("Region", SPFieldType.Text, "North").Id;
            Assert.Equal("This webpart sends the value of the page field 'Region' to connected webparts.", Render());
            Assert.True(filter.FilterConfigured);
        }

        [Fact]
        public void EditorPartOffersVisibleFieldsAndStoresTheChoice()
        {
            AddField("Title", SPFieldType.Text, "x");
            SPField region = AddField("Region", SPFieldType.MultiChoice, "x");
            AddField("Order", SPFieldType.Number, 1d, true);
            AddField("Amount", SPFieldType.Number, 1d);
            // Single also asserts that the filter offers exactly one editor part. Setting
            // EditorPart's private webPartToEdit field stands in for the editor zone, so
            // SyncChanges and ApplyChanges have a web part to read and write.
            EditorPart editor = ((IWebEditable)filter).CreateEditorParts().Cast<EditorPart>().Single();
            typeof(EditorPart).GetField("webPartToEdit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, filter);
            editor.SyncChanges();
            DropDownList fields = (DropDownList)editor.Controls[0];
            // The fields were added as Title, Region, Order, Amount. The list expects the prompt
            // first, then the visible fields sorted by title, with the hidden Order left out.
            Assert.Equal(new[] { "-- Please select a field --", "Amount", "Region", "Title" }, fields.Items.Cast<ListItem>().Select(o => o.Text));

            // Items are valued by field id in the "B" format, so selecting Region's id chooses
            // Region.
            fields.SelectedValue = region.Id.ToString("B");
            Assert.True(editor.ApplyChanges());
            Assert.Equal(region.Id, filter.PageFieldID);

            // After the prompt is picked, SyncChanges reselects the field stored in PageFieldID,
            // so the drop-down follows the web part.
            fields.SelectedIndex = 0;
            editor.SyncChanges();
            Assert.Equal(region.Id.ToString("B"), fields.SelectedValue);
        }

        [Fact]
        public void EditorPartWithoutAListKeepsTheStoredField()
        {
            SPContext.Current.List = null;
            Guid stored = filter.PageFieldID = Guid.NewGuid();
            EditorPart editor = ((IWebEditable)filter).CreateEditorParts().Cast<EditorPart>().Single();
            typeof(EditorPart).GetField("webPartToEdit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, filter);
            editor.SyncChanges();
            // With no list in the context, ApplyChanges still succeeds and leaves the stored id as
            // it was.
            Assert.True(editor.ApplyChanges());
            Assert.Equal(stored, filter.PageFieldID);
        }
    }
}
