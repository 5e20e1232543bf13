/*
 * Copies user profile property definitions and profile values between the profile manager and XML
 * files, with an import routine that reads back each export layout. Property export reflects over
 * the Property type and writes each member that ShouldExport accepts as a PropertyInfo element
 * holding its name, assembly-qualified type and text value, plus a Choices list for choice
 * properties. Property import rebuilds a new Property from those elements by converting each text
 * value back to its recorded type. Profile export writes a Name/Value pair for each non-null
 * property of each profile, and profile import finds each profile by its AccountName entry and
 * commits its admin-editable values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Office.Server.UserProfiles;
using Briravex.PPI.Common;
using System.Xml;

namespace ProfilePropertyMgr
{
    static class WorkerBee
    {
        internal static void ExportProperties(ProgramInputs inputs, UserProfileManager profileManager)
        {
            PropertyCollection pc = profileManager.Properties;
            XmlDocument doc = new XmlDocument();
            XmlNode propertyNode = doc.CreateNode(XmlNodeType.Element, "Properties", "");
            doc.AppendChild(propertyNode);

            // The reflected members are keyed by name so the Name member can be fetched directly
            // and import can match XML entries back to members.
            PropertyInfo[] profilePropeties = typeof(Property).GetProperties();
            Dictionary<string, PropertyInfo> allProperties = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo pi in profilePropeties)
            {
                allProperties.Add(pi.Name, pi);
            }
            foreach(Property p in pc)
            {
                // Passing true also applies the name filter, so a property named
                // "UserProfile_GUID" or starting with "SPS-" is left out entirely, while one named
                // "CustomField" is exported.
                if(ShouldExport(allProperties["Name"], p, true))
                {
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "Property", "");
                    propertyNode.AppendChild(node);
                    foreach (PropertyInfo pi in allProperties.Values)
                    {
                        // With false only the type check applies: the member must be readable,
                        // writable, and a value type or string.
                        if (ShouldExport(pi, p, false))
                        {
                            XmlNode tempNode = doc.CreateNode(XmlNodeType.Element, "PropertyInfo", "");
                            XmlAttribute attr = doc.CreateNode(XmlNodeType.Attribute, "Name", "") as XmlAttribute;
                            attr.Value = pi.Name;
                            tempNode.Attributes.Append(attr);
                            attr = doc.CreateNode(XmlNodeType.Attribute, "Type", "") as XmlAttribute;
                            // The assembly-qualified name is stored so import can resolve the
                            // exact type with Type.GetType.
                            attr.Value = pi.PropertyType.AssemblyQualifiedName;
                            tempNode.Attributes.Append(attr);
                            attr = doc.CreateNode(XmlNodeType.Attribute, "Data", "") as XmlAttribute;
                            object data = pi.GetValue(p, null);
                            // A null member value is written as an empty Data attribute.
                            attr.Value = data == null ? string.Empty : data.ToString();
                            tempNode.Attributes.Append(attr);
                            node.AppendChild(tempNode);
                        }
                    }
                    // Choice terms are written only for open or closed choice properties that
                    // actually have a choice list.
                    if (p.ChoiceType == ChoiceTypes.Open || p.ChoiceType == ChoiceTypes.Closed)
                    {
                        if (p.ChoiceList != null)
                        {
                            XmlElement choices = doc.CreateElement("Choices");
                            node.AppendChild(choices);
                            String[] terms = p.ChoiceList.GetAllTerms(false);
                            foreach (String term in terms)
                            {
                                XmlElement ele = doc.CreateElement("Choice");
                                choices.AppendChild(ele);
                                ele.InnerText = term;
                            }
                        }
                    }
                }
            }
            // The document is saved once at the end, so an exception partway through leaves no
            // file written.
            doc.Save(inputs.FileName);
        }

        internal static void ExportProfiles(ProgramInputs inputs, UserProfileManager profileManager)
        {
            PropertyCollection pc = profileManager.Properties;
            XmlDocument doc = new XmlDocument();
            XmlNode mainNode = doc.CreateNode(XmlNodeType.Element, "Profiles", "");
            doc.AppendChild(mainNode);
            foreach (UserProfile up in profileManager)
            {
                XmlNode profileNode = doc.CreateNode(XmlNodeType.Element, "Profile", "");
                mainNode.AppendChild(profileNode);

                foreach (Property p in pc)
                {
                    // Properties whose value is null on this profile get no element, so import
                    // leaves them unchanged.
                    if (up[p.Name].Value != null)
                    {
                        XmlNode propertyNode = doc.CreateNode(XmlNodeType.Element, "Property", "");

                        XmlAttribute attr = doc.CreateNode(XmlNodeType.Attribute, "Name", "") as XmlAttribute;
                        attr.Value = p.Name;
                        propertyNode.Attributes.Append(attr);

                        attr = doc.CreateNode(XmlNodeType.Attribute, "Value", "") as XmlAttribute;
                        // Values are stored as their ToString text, and import writes them back as
                        // strings.
                        attr.Value = up[p.Name].Value.ToString();
                        propertyNode.Attributes.Append(attr);

                        profileNode.AppendChild(propertyNode);
                    }
                }
            }
            doc.Save(inputs.FileName);
        }

        internal static void ImportProperties(ProgramInputs inputs, UserProfileManager profileManager)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(inputs.FileName);
            PropertyInfo[] profilePropeties = typeof(Property).GetProperties();
            Dictionary<string, PropertyInfo> allProperties = new Dictionary<string, PropertyInfo>();
            foreach (PropertyInfo pi in profilePropeties)
            {
                allProperties.Add(pi.Name, pi);
            }
            PropertyCollection pc = profileManager.Properties;
            XmlNodeList properties = xmlDoc.SelectNodes("./Properties/Property");

            foreach (XmlNode propertyRoot in properties)
            {
                // Each XML Property element produces a separate new Property object that is filled
                // in and then added to the collection.
                Property prop = pc.Create(false);
                // The name is read only for the duplicate message, and an element without a Name
                // entry throws here.
                string propertyName = propertyRoot.SelectSingleNode("./PropertyInfo[@Name='Name']").Attributes["Data"].Value;
                foreach (XmlNode node in propertyRoot.SelectNodes("./PropertyInfo"))
                {
                    // The dictionary lookup throws if the file names a member that the Property
                    // type does not have.
                    PropertyInfo pi = allProperties[node.Attributes["Name"].Value];
                    Type t = Type.GetType(node.Attributes["Type"].Value);
                    object data = null;
                    // Enums were exported by name through ToString, so they are parsed by name;
                    // for example ChoiceType "Closed" becomes ChoiceTypes.Closed.
                    if(t.IsEnum)
                    {
                        data = Enum.Parse(t, node.Attributes["Data"].Value);
                    }
                    else
                    {
                        // Convert.ChangeType parses with the current culture, which matches the
                        // culture ToString used on export when both run under the same culture.
                        data = Convert.ChangeType(node.Attributes["Data"].Value, t);
                    }
                    // Members are set in the order the file lists them.
                    pi.SetValue(prop, data, null);
                }
                // ChoiceType was already set by the loop above, so this test reads the imported
                // value.
                if (prop.ChoiceType == ChoiceTypes.Open || prop.ChoiceType == ChoiceTypes.Closed)
                {
                    XmlNode choicesNode = propertyRoot.SelectSingleNode("Choices");
                    if (choicesNode != null)
                    {
                        foreach (XmlNode choice in choicesNode.ChildNodes)
                        {
                            prop.ChoiceList.Add(choice.InnerText);
                        }
                    }
                }
                try
                {
                    // A duplicate is logged and skipped so the rest of the file still imports,
                    // while any other exception reaches Main's handler and stops the remaining
                    // properties.
                    pc.Add(prop);
                }
                catch (DuplicateEntryException)
                {
                    Trace.WriteLine("Ignoring Duplicate Entry:" + propertyName);
                }
            }
        }

        /// <summary>
        /// Decides which Property members can round-trip through text; with entireProperty set,
        /// typeProperty must be the Name member, whose value is also checked against the reserved
        /// names.
        /// </summary>
        private static bool ShouldExport(PropertyInfo typeProperty, Property profileProperty, bool entireProperty)
        {
            // The non-short-circuit & operators still give a plain boolean AND here, because every
            // operand is a bool with no side effects.
            bool ret = typeProperty.CanRead & typeProperty.CanWrite & (typeProperty.PropertyType.IsValueType | typeProperty.PropertyType.FullName.Equals("System.String"));
            if(ret & entireProperty)
            {
                // This reads the Name member's value from the profile property so built-in
                // property names can be excluded.
                object tempData = typeProperty.GetValue(profileProperty, null);
                string tempStr = tempData == null ? string.Empty : tempData.ToString();
                ret &= !tempStr.Equals("UserProfile_GUID");
                ret &= !tempStr.StartsWith("SPS-");
            }
            return ret;
        }

        internal static void ImportProfiles(ProgramInputs inputs, UserProfileManager profileManager)
        {
            // One failure ends the whole import with only the message logged, and profiles
            // committed before it keep their changes.
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(inputs.FileName);
                XmlNodeList profiles = xmlDoc.SelectNodes("./Profiles/Profile");
                foreach (XmlNode node in profiles)
                {
                    // Each Profile element must contain an AccountName entry, which is used to
                    // look up the existing profile.
                    string acountname = node.SelectSingleNode("./Property[@Name='AccountName']").Attributes["Value"].Value;
                    UserProfile up = profileManager.GetUserProfile(acountname);
                    foreach (XmlNode child in node.SelectNodes("./Property"))
                    {
                        string propertyName = child.Attributes["Name"].Value;
                        string propertyValue = child.Attributes["Value"].Value;
                        // Properties that are not admin-editable are skipped silently, even though
                        // export wrote them.
                        if (up[propertyName].Property.IsAdminEditable)
                        {
                            up[propertyName].Value = propertyValue;
                        }
                    }
                    // Each profile's changes are committed right after its values are set, before
                    // the next profile is read.
                    up.Commit();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error while import:" + ex.Message);
            }
        }
    }
}
