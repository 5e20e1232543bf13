// Does the host's part for the PageColumnFilter web part, as SharePoint would on a list item's page:
// the list and its item as the page's context, the web part, and its editor part in an editor zone.
// Usage: Example.exe <field title> [raw value of that field in the item]
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using e_office.SharePoint.Lookup.WebParts;
using Microsoft.SharePoint;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Main builds a list with six fields and one item, makes them the page's context, and
        /// prints the web part's text before and after its editor applies the field named in
        /// args[0]; args[1], when given, first replaces that field's raw value in the item.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example.exe <field title> [raw value of that field]");
                return;
            }
            SPList list = new SPList();
            SPListItem item = new SPListItem();
            AddField(list, item, "Title", SPFieldType.Text, false, "Quarterly report");
            AddField(list, item, "Region", SPFieldType.MultiChoice, false, ";#North;#West;#");
            AddField(list, item, "Department", SPFieldType.Lookup, false, "12;#Sales");
            AddField(list, item, "Owners", SPFieldType.User, false, new SPFieldUserValueCollection { new SPFieldUserValue("Alice"), new SPFieldUserValue("Bob") });
            AddField(list, item, "Amount", SPFieldType.Number, false, 1234.5);
            // Sort Order is the only hidden field, so the Fields offered output shows whether
            // hidden fields reach the drop-down.
            AddField(list, item, "Sort Order", SPFieldType.Number, true, 3.0);
            // This is set before the web part is created or rendered, so it sees this list and
            // item as its page's context.
            SPContext.Current = new SPContext { List = list, ListItem = item };

            PageColumnFilter filter = new PageColumnFilter();
            // Printed before any editor part has applied changes, so this shows the unconfigured
            // text.
            Console.WriteLine("Design-time text: " + Render(filter));

            // The editor zone hands the web part to its editor parts and syncs them before showing them.
            EditorPart editor = ((IWebEditable)filter).CreateEditorParts()[0];
            // WebPartToEdit has no public setter, so the private field is set by reflection; if
            // the runtime's field has another name, GetField returns null and this line throws
            // NullReferenceException.
            typeof(EditorPart).GetField("webPartToEdit", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(editor, filter);
            editor.SyncChanges();
            // The editor's first child is taken to be the field drop-down; the cast throws
            // InvalidCastException otherwise.
            DropDownList fields = (DropDownList)editor.Controls[0];
            // The match is on the exact title; an unknown or unoffered title gives null, so
            // nothing is selected and the item is left as it is.
            ListItem option = fields.Items.FindByText(args[0]);
            if (option != null)
            {
                fields.SelectedValue = option.Value;
                SPField field = list.Fields[new Guid(option.Value)];
                if (args.Length > 1)
                {
                    // Number fields take a double parsed with the invariant culture, e.g. Amount
                    // 99.5; any text that is not a number throws FormatException, which is not
                    // caught; other types keep the raw text, e.g. "7;#Finance".
                    item[field.Id] = field.Type == SPFieldType.Number ? (object)double.Parse(args[1], CultureInfo.InvariantCulture) : args[1];
                }
            }
            // Runs even when no field was matched.
            editor.ApplyChanges();

            Console.WriteLine("Fields offered:");
            foreach (ListItem offered in fields.Items)
            {
                Console.WriteLine("  " + offered.Text);
            }
            Console.WriteLine("FilterConfigured: " + filter.FilterConfigured);
            Console.WriteLine("Design-time text: " + Render(filter));
            Console.WriteLine("ParameterValues:");
            if (filter.ParameterValues != null)
            {
                foreach (string value in filter.ParameterValues)
                {
                    Console.WriteLine("  " + value);
                }
            }
        }

        /// <summary>
        /// Every call makes a new Guid, so field ids change from run to run; the value is stored in
        /// the item under that id.
        /// </summary>
        static void AddField(SPList list, SPListItem item, string title, SPFieldType type, bool hidden, object value)
        {
            SPField field = new SPField { Id = Guid.NewGuid(), Title = title, Type = type, Hidden = hidden };
            list.Fields.Add(field);
            item[field.Id] = value;
        }

        static string Render(Control control)
        {
            StringWriter text = new StringWriter();
            control.RenderControl(new HtmlTextWriter(text));
            return text.ToString();
        }
    }
}
