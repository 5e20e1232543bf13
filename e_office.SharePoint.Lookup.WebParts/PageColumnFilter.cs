using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Portal;
using Microsoft.SharePoint.Portal.WebControls;

namespace e_office.SharePoint.Lookup.WebParts
{
  /// <summary>
  /// Custom WebPart to read a page field (e.g. when item is edited or viewed) an send the value to other webparts.
  /// </summary>
  public class PageColumnFilter : ContextFilterWebPart, IWebEditable
  {
    /// <summary>
    /// Guid.Empty means no field has been chosen yet; the designer text, PageField and
    /// FilterConfigured all treat it that way.
    /// </summary>
    private Guid _pageFieldID = Guid.Empty;

    /// <summary>
    /// ID of the listfield which should be read.
    /// </summary>
    [Browsable(false), Personalizable(PersonalizationScope.Shared)]
    public Guid PageFieldID 
    {
      get { return this._pageFieldID; }
      set { this._pageFieldID = value; }
    }

    protected override string DesignTimeHtml
    {
      get
      {
        if (PageFieldID == Guid.Empty)
        {
          return "Please select a field.";
        }
        else
        {
          if (PageField == null)
          {
            return string.Format("Field with the current ID could not be found in this list ({0}).", PageFieldID.ToString("B"));
          }
          else
          {
            return string.Format("This webpart sends the value of the page field '{0}' to connected webparts.", PageField.Title);
          }
        }
      }
    }

    /// <summary>
    /// Gets the configured page field.
    /// </summary>
    /// <value>SPField of the configured field or null if the field could not be found in the current list.</value>
    private SPField PageField
    {
      get
      {
        if (PageFieldID == Guid.Empty)
        {
          return null;
        }
        else {
          // With no list in the current context (e.g. a plain page), no field can match, so the
          // property yields null.
          if (SPContext.Current.List != null)
          {
            // Fields are scanned linearly by ID so a missing field gives null rather than the
            // exception the Guid indexer would raise.
            foreach (SPField field in SPContext.Current.List.Fields)
            {
              if (field.Id == PageFieldID) return field;
            }
          }
          return null;
        }
      }
    }

    /// <summary>
    /// Gets the current value of the page field.
    /// </summary>
    /// <returns>Current value or null if not avaliable.</returns>
    protected override string[] GetRawFilterValues()
    {
      SPListItem item = SPContext.Current.ListItem;
      // PageField is checked first because the Guid indexer below expects the field to exist in
      // the list.
      if (item != null && PageField != null)
      {
        SPField field = SPContext.Current.List.Fields[PageFieldID];
        return GetFieldValues(item[PageFieldID], field);
      }
      return null;
    }

    /// <summary>
    /// Takes a raw value and the field type and tries to get a nice list of strings...
    /// </summary>
    /// <param name="value">int (for lookup values), decimal/double (for number based fields), string etc.</param>
    /// <param name="field">SPField type of value</param>
    /// <returns></returns>
    private static string[] GetFieldValues(object value, SPField field)
    {
      if (value != null)
      {
        switch (field.Type)
        {
          case SPFieldType.Lookup:
          case SPFieldType.User:
          {
            // Lookup and user fields may hold a single "ID;#value" string or a collection; the
            // converter handles both shapes.
            TypeConverter converter = new LookupValueConverter();
            if (converter.CanConvertTo(typeof(string[])))
            {
              return (string[]) converter.ConvertTo(null, CultureInfo.InvariantCulture, value, typeof(string[]));
            }
            // Reached only if the converter refuses string arrays; control then leaves the switch
            // and null is returned.
            break;
          }

          case SPFieldType.MultiChoice:
          {
            string tmpStr = value.ToString();
            // Multi-choice values are stored as ";#A;#B;#", e.g. ";#Red;#Blue;#" gives {"Red",
            // "Blue"}; any other form is passed through whole.
            if (tmpStr.StartsWith(";#", System.StringComparison.Ordinal) && tmpStr.EndsWith(";#", System.StringComparison.Ordinal))
            {
              // RemoveEmptyEntries drops the empty pieces produced by the leading and trailing
              // separators.
              return tmpStr.Split(new String[] {";#"}, StringSplitOptions.RemoveEmptyEntries);
            }
            return new string[] { tmpStr };
          }

          default:
          {
            string str = value as string;
            if (str != null)
            {
              return new string[] { str };
            }
            var arr = value as string[];
            if (arr != null)
            {
              return arr;
            }

            // Non-string values such as numbers are converted with the invariant culture, so
            // decimals keep a "." separator regardless of page language.
            Type t = value.GetType();
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(string));
            if (converter.CanConvertFrom(t))
            {
              return new string[] { (string)converter.ConvertFrom(null, CultureInfo.InvariantCulture, value) };
            }
            converter = TypeDescriptor.GetConverter(typeof(string[]));
            if (converter.CanConvertFrom(t))
            {
              return (string[])converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }
            // Last resort so a non-null value never yields null here.
            return new string[] { Convert.ToString(value, CultureInfo.InvariantCulture) };
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Returns true if the filter has configuration, otherwise false.
    /// </summary>
    public override bool FilterConfigured
    {
      get
      {
        // Both the base configuration and a chosen field are required before the filter counts as
        // configured.
        if (!base.FilterConfigured) return false;
        return (PageFieldID != Guid.Empty);
      }
    }

    /// <summary>
    /// Creates the edit panels
    /// </summary>
    EditorPartCollection IWebEditable.CreateEditorParts()
    {
      List<EditorPart> parts = new List<EditorPart>();
      EditorPartCollection baseParts = base.CreateEditorParts();
      foreach (EditorPart part in baseParts)
      {
        parts.Add(part);
      }
      // The field picker is appended after the base editor parts so it appears below them.
      parts.Add(new PageColumnFilterEditor(this.ID));
      return new EditorPartCollection(parts);
    }

    /// <summary>
    /// Returns "this" 
    /// </summary>
    object IWebEditable.WebBrowsableObject
    {
      get { return this; }
    }
  }

  /// <summary>
  /// Editor panel for the PageColumnFilter webpart.
  /// </summary>
  internal class PageColumnFilterEditor : EditorPart
  {
    public PageColumnFilterEditor(string webPartID)
      : base()
    {
      // The web part ID is included so several filters on one page get distinct editor IDs.
      this.ID = string.Format("SelectListFieldEditor_{0}", webPartID);
      this.Title = "Select a list field";
    }
   
    private DropDownList _selectField;

    protected override void CreateChildControls()
    {
      _selectField = new DropDownList();
      if (SPContext.Current.List != null)
      {
        // The placeholder's value is Guid.Empty in "B" format, so choosing it clears the
        // configured field in ApplyChanges.
        _selectField.Items.Add(new ListItem("-- Please select a field --", Guid.Empty.ToString("B")));
        List<KeyValuePair<Guid, string>> fields = new List<KeyValuePair<Guid, string>>();
        for (int i = 0; i < SPContext.Current.List.Fields.Count; i++)
        {
          SPField fld = SPContext.Current.List.Fields[i];
          // Hidden fields are left out so only columns visible to users can be picked.
          if (!fld.Hidden)
          {
            fields.Add(new KeyValuePair<Guid, string>(fld.Id, fld.Title));
          }
        }
        // Sorted by title with culture-sensitive comparison so the list reads alphabetically; IDs
        // follow their titles.
        fields.Sort((KeyValuePair<Guid, string> field1, KeyValuePair<Guid, string> field2) => {
          return field1.Value.CompareTo(field2.Value);
        });
        for (int i = 0; i < fields.Count; i++)
        {
          KeyValuePair<Guid, string> f = fields[i];
          if (f.Key != Guid.Empty)
          {
            _selectField.Items.Add(new ListItem(f.Value, f.Key.ToString("B")));
          }
        }
      }
      this.Controls.Add(this._selectField);
      base.CreateChildControls();
    }

		public override bool ApplyChanges()
		{
			PageColumnFilter part = this.WebPartToEdit as PageColumnFilter;
			// Every option value is a Guid in "B" format, so this parse round-trips with
			// SyncChanges; with no list there are no options, and the stored field is kept.
			if (_selectField.SelectedValue.Length != 0)
			{
				part.PageFieldID = new Guid(_selectField.SelectedValue);
			}
			return true;
		}

    public override void SyncChanges()
    {
      // The drop-down is built in CreateChildControls, so it must exist before a selection can be
      // set.
      EnsureChildControls();
      PageColumnFilter part = WebPartToEdit as PageColumnFilter;
      // A stored ID that is not among the option values built in CreateChildControls (no list,
      // or a hidden or deleted field) leaves the selection as it is.
      ListItem stored = _selectField.Items.FindByValue(part.PageFieldID.ToString("B"));
      if (stored != null)
      {
        _selectField.SelectedValue = stored.Value;
      }
    }
  }
}
