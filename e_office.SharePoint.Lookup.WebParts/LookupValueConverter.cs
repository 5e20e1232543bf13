/*
 * Turns SharePoint lookup or user field values into string arrays of their display texts. Each
 * item of a lookup or user value collection gives one entry, its LookupValue. A plain string gives
 * a single entry with any leading numeric "id;#" prefix removed. Conversions to other target types
 * are passed to the base TypeConverter.
 */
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
      // Any other input type is rejected before the target type is checked, so even conversions
      // passed to the base class must get one of these three types or null.
      if (value != null && !(value is SPFieldLookupValueCollection) && !(value is SPFieldUserValueCollection) && !(value is string))
      {
        throw new ArgumentException("Invalid lookup/user value (collection)", "value");
      }
      if (destinationType == typeof(string[]))
      {
        // Null input gives null, not an empty array.
        if (value == null) return null;
        var lookupValues = value as SPFieldLookupValueCollection;
        var userValues = value as SPFieldUserValueCollection;
        // Example: "12;#Sales" becomes {"Sales"}, and a string without the prefix is kept
        // unchanged.
        if (lookupValues == null && userValues == null) return new string[] {ConvertSharePointLinkToValue(value.ToString())};
        if (lookupValues != null)
        {
          var arr = new string[lookupValues.Count];
          for (int i = 0; i < lookupValues.Count; ++i)
          {
            arr[i] = lookupValues[i].LookupValue;
          }
          return arr;
        }
        if (userValues != null)
        {
          var arr = new string[userValues.Count];
          for (int i = 0; i < userValues.Count; ++i)
          {
            arr[i] = userValues[i].LookupValue;
          }
          return arr;
        }
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }

    private static string ConvertSharePointLinkToValue(string link)
    {
      return Regex.Replace(link, "^[0-9]+;#", "");
    }
  }
}
