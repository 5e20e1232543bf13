// Stand-in for SharePoint's lists, fields and field values: SharePoint cannot be had here. The
// host's part (the example, a test) builds a list with its fields and an item, and sets
// SPContext.Current to them as SharePoint does for the page it shows.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        /// <summary>
        /// Settable here so a host can supply the context; SharePoint's SPContext.Current has only
        /// a getter and is built from the current request.
        /// </summary>
        public static SPContext Current { get; set; }

        public SPList List { get; set; }

        public SPListItem ListItem { get; set; }
    }

    public class SPList
    {
        private readonly SPFieldCollection fields = new SPFieldCollection();

        public SPFieldCollection Fields
        {
            get { return this.fields; }
        }
    }

    public class SPFieldCollection : IEnumerable
    {
        private readonly List<SPField> fields = new List<SPField>();

        public int Count
        {
            get { return this.fields.Count; }
        }

        public SPField this[int index]
        {
            get { return this.fields[index]; }
        }

        public SPField this[Guid id]
        {
            get
            {
                SPField field = this.fields.Find(f => f.Id == id);
                if (field == null)
                {
                    throw new ArgumentException("The list has no field " + id.ToString("B"), "id");
                }
                return field;
            }
        }

        public void Add(SPField field)
        {
            this.fields.Add(field);
        }

        public IEnumerator GetEnumerator()
        {
            return this.fields.GetEnumerator();
        }
    }

    public enum SPFieldType
    {
        Text,
        Number,
        Lookup,
        User,
        MultiChoice
    }

    public class SPField
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public bool Hidden { get; set; }

        public SPFieldType Type { get; set; }
    }

    public class SPListItem
    {
        private readonly Dictionary<Guid, object> values = new Dictionary<Guid, object>();

        /// <summary>
        /// The raw value of a field, null when the item has none.
        /// </summary>
        public object this[Guid fieldId]
        {
            get
            {
                object value;
                this.values.TryGetValue(fieldId, out value);
                return value;
            }
            set { this.values[fieldId] = value; }
        }
    }

    public class SPFieldLookupValue
    {
        private readonly string lookupValue;

        /// <summary>
        /// The string is kept whole as LookupValue; SharePoint's constructor parses a value such as
        /// "12;#Sales" into the id 12 and the lookup text Sales.
        /// </summary>
        public SPFieldLookupValue(string lookupValue)
        {
            this.lookupValue = lookupValue;
        }

        public string LookupValue
        {
            get { return this.lookupValue; }
        }
    }

    public class SPFieldUserValue : SPFieldLookupValue
    {
        public SPFieldUserValue(string lookupValue)
            : base(lookupValue)
        {
        }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
    }
}
