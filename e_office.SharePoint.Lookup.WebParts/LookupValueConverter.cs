using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;

namespace e_office.SharePoint.Lookup.WebParts
{
  /// <summary>
  /// Type converter that converts a lookup value to a string array;
  /// </summary>
  internal sealed class LookupValueConverter : TypeConverter
  {
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if (destinationType == typeof(string[])) return true;
      return base.CanConvertTo(context, destinationType);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      // Accepts only null, a lookup collection, a user collection or a string; anything else
      // throws before the destination type is even checked.
      if (value != null && !(value is SPFieldLookupValueCollection) && !(value is SPFieldUserValueCollection) && !(value is string))
      {
        throw new ArgumentException("Invalid lookup/user value (collection)", "value");
      }
      if (destinationType == typeof(string[]))
      {
        if (value == null) return null;
        var collection1 = value as SPFieldLookupValueCollection;
        var collection2 = value as SPFieldUserValueCollection;
        // A plain string is a single raw lookup value, so it becomes a one-element array with its
        // ID prefix removed.
        if (collection1 == null && collection2 == null) return new string[] {ConvertSharePointLinkToValue(value.ToString())};
        if (collection1 != null)
        {
          var arr = new string[collection1.Count];
          for (int i = 0; i < collection1.Count; ++i)
          {
            arr[i] = collection1[i].LookupValue;
          }
          return arr;
        }
        if (collection2 != null)
        {
          var arr = new string[collection2.Count];
          for (int i = 0; i < collection2.Count; ++i)
          {
            arr[i] = collection2[i].LookupValue;
          }
          return arr;
        }
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    /// <summary>
    /// Strips a leading numeric ID and ";#" separator, e.g. "12;#Sales" becomes "Sales"; text
    /// without that prefix comes back unchanged.
    /// </summary>
    private static string ConvertSharePointLinkToValue(string link)
    {
      return Regex.Replace(link, "^[0-9]+;#", "");
    }
  }
}
