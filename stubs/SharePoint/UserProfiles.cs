// Stand-in for SharePoint's user-profile store: SharePoint cannot be had here, so a site's property
// definitions and profiles are kept in the site's XML file (see SPSite), read whole when a
// UserProfileManager is made and written whole on each change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.Office.Server.UserProfiles
{
    public enum ChoiceTypes
    {
        Off,
        Open,
        Closed
    }

    public class DuplicateEntryException : Exception
    {
        public DuplicateEntryException(string message)
            : base(message)
        {
        }
    }

    public class ChoiceList
    {
        private readonly List<string> terms = new List<string>();

        /// <summary>
        /// All terms in the order they were added; the flag is not used by this stand-in.
        /// </summary>
        public string[] GetAllTerms(bool flag)
        {
            return this.terms.ToArray();
        }

        public void Add(string term)
        {
            this.terms.Add(term);
        }
    }

    /// <summary>
    /// A property definition; its readable and writable members are what the store file keeps.
    /// </summary>
    public class Property
    {
        private readonly ChoiceList choiceList = new ChoiceList();

        public string Name { get; set; }

        public ChoiceTypes ChoiceType { get; set; }

        public bool IsAdminEditable { get; set; }

        public ChoiceList ChoiceList
        {
            get { return this.choiceList; }
        }
    }

    public class PropertyCollection : IEnumerable
    {
        private readonly UserProfileManager manager;
        private readonly List<Property> properties;

        internal PropertyCollection(UserProfileManager manager, List<Property> properties)
        {
            this.manager = manager;
            this.properties = properties;
        }

        /// <summary>
        /// A new definition, in the site only once it is added; the flag is not used by this stand-in.
        /// </summary>
        public Property Create(bool flag)
        {
            return new Property();
        }

        public void Add(Property property)
        {
            if (this.Find(property.Name) != null)
            {
                throw new DuplicateEntryException("The site already has a property named " + property.Name);
            }
            this.properties.Add(property);
            this.manager.Save();
        }

        internal Property Find(string name)
        {
            return this.properties.Find(p => p.Name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return this.properties.GetEnumerator();
        }
    }

    public class UserProfileValueCollection
    {
        private readonly Dictionary<string, object> values;
        private readonly Property property;

        internal UserProfileValueCollection(Dictionary<string, object> values, Property property)
        {
            this.values = values;
            this.property = property;
        }

        public Property Property
        {
            get { return this.property; }
        }

        /// <summary>
        /// The profile's value of the property, null when it has none.
        /// </summary>
        public object Value
        {
            get
            {
                object value;
                this.values.TryGetValue(this.property.Name, out value);
                return value;
            }
            set { this.values[this.property.Name] = value; }
        }
    }

    public class UserProfile
    {
        private readonly UserProfileManager manager;
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal UserProfile(UserProfileManager manager)
        {
            this.manager = manager;
        }

        public UserProfileValueCollection this[string name]
        {
            get
            {
                Property property = this.manager.Properties.Find(name);
                if (property == null)
                {
                    throw new ArgumentException("The site has no property named " + name);
                }
                return new UserProfileValueCollection(this.Values, property);
            }
        }

        public void Commit()
        {
            // Commit writes every definition and every profile of the site to the store file, not
            // only this profile. Changes made to other profiles without their own Commit are
            // written too.
            this.manager.Save();
        }
    }

    public class UserProfileManager : IEnumerable
    {
        private readonly string storePath;
        private readonly PropertyCollection properties;
        private readonly List<UserProfile> profiles = new List<UserProfile>();

        public UserProfileManager(ServerContext context)
        {
            this.storePath = context.Site.StorePath;
            XmlDocument store = new XmlDocument();
            store.Load(this.storePath);
            List<Property> definitions = new List<Property>();
            foreach (XmlElement element in store.SelectNodes("/Site/Properties/Property"))
            {
                Property property = new Property();
                property.Name = element.GetAttribute("Name");
                property.ChoiceType = (ChoiceTypes)Enum.Parse(typeof(ChoiceTypes), element.GetAttribute("ChoiceType"));
                property.IsAdminEditable = bool.Parse(element.GetAttribute("IsAdminEditable"));
                foreach (XmlElement choice in element.SelectNodes("Choice"))
                {
                    property.ChoiceList.Add(choice.InnerText);
                }
                definitions.Add(property);
            }
            this.properties = new PropertyCollection(this, definitions);
            foreach (XmlElement element in store.SelectNodes("/Site/Profiles/Profile"))
            {
                UserProfile profile = new UserProfile(this);
                foreach (XmlElement value in element.SelectNodes("Value"))
                {
                    // Every value read back from the store file is a string (the element's text),
                    // whatever the property's type. The SharePoint profile store keeps typed
                    // values.
                    profile.Values[value.GetAttribute("Name")] = value.InnerText;
                }
                this.profiles.Add(profile);
            }
        }

        public PropertyCollection Properties
        {
            get { return this.properties; }
        }

        public UserProfile GetUserProfile(string accountName)
        {
            UserProfile profile = this.profiles.Find(p => accountName.Equals(p["AccountName"].Value));
            if (profile == null)
            {
                throw new ArgumentException("No user profile has the account name " + accountName);
            }
            return profile;
        }

        public IEnumerator GetEnumerator()
        {
            return this.profiles.GetEnumerator();
        }

        /// <summary>
        /// Writes the site's definitions and profiles back to its store file.
        /// </summary>
        internal void Save()
        {
            XmlDocument store = new XmlDocument();
            XmlElement site = (XmlElement)store.AppendChild(store.CreateElement("Site"));
            XmlElement definitions = (XmlElement)site.AppendChild(store.CreateElement("Properties"));
            foreach (Property property in this.properties)
            {
                XmlElement element = (XmlElement)definitions.AppendChild(store.CreateElement("Property"));
                element.SetAttribute("Name", property.Name);
                element.SetAttribute("ChoiceType", property.ChoiceType.ToString());
                element.SetAttribute("IsAdminEditable", property.IsAdminEditable.ToString());
                foreach (string term in property.ChoiceList.GetAllTerms(false))
                {
                    element.AppendChild(store.CreateElement("Choice")).InnerText = term;
                }
            }
            XmlElement profileList = (XmlElement)site.AppendChild(store.CreateElement("Profiles"));
            foreach (UserProfile profile in this.profiles)
            {
                XmlElement element = (XmlElement)profileList.AppendChild(store.CreateElement("Profile"));
                foreach (KeyValuePair<string, object> value in profile.Values)
                {
                    if (value.Value != null)
                    {
                        XmlElement valueElement = (XmlElement)element.AppendChild(store.CreateElement("Value"));
                        valueElement.SetAttribute("Name", value.Key);
                        valueElement.InnerText = value.Value.ToString();
                    }
                }
            }
            store.Save(this.storePath);
        }
    }
}
