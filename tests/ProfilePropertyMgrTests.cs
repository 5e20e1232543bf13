using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs ProfilePropertyMgr.exe under mono as a user does, on a temporary copy of the sample site.
    /// </summary>
    public class ProfilePropertyMgrTests : IDisposable
    {
        /// <summary>
        /// The folder name comes from a new Guid, and xUnit makes an instance for each test, so
        /// tests never share files.
        /// </summary>
        private readonly string sites = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ProfilePropertyMgrTests()
        {
            Directory.CreateDirectory(sites);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "moss2007.xml"), Path.Combine(sites, "moss2007.xml"));
        }

        public void Dispose()
        {
            Directory.Delete(sites, true);
        }

        private string Run(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProfilePropertyMgr.exe");
            // The exe path is quoted but the arguments are joined with plain spaces, so an
            // argument must not contain a space. An empty argument adds only a space.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.WorkingDirectory = sites;
            start.EnvironmentVariables["SHAREPOINT_SITES"] = sites;
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit, so a full output pipe cannot stall the
                // child while the test waits for it.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private XmlDocument Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(sites, file));
            return doc;
        }

        private static string[] Texts(XmlNode node, string xpath)
        {
            // Attribute nodes carry their text in Value. Element nodes have a null Value, so their
            // InnerText is used instead.
            return node.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value ?? n.InnerText).ToArray();
        }

        [Fact]
        public void ExportPropertiesSkipsSystemNamesAndWritesMembersAndChoices()
        {
            Run("-url", "http://moss2007", "-filename", "props.xml", "-exportproperties");
            XmlDocument doc = Load("props.xml");
            Assert.Equal(new[] { "AccountName", "Region", "Office", "Nickname" }, Texts(doc, "/Properties/Property/PropertyInfo[@Name='Name']/@Data"));
            XmlNode region = doc.SelectSingleNode("/Properties/Property[PropertyInfo[@Data='Region']]");
            // The Region definition must export exactly these three members, in this order,
            // followed by its four choices.
            Assert.Equal(new[] { "Name", "ChoiceType", "IsAdminEditable" }, Texts(region, "PropertyInfo/@Name"));
            Assert.Equal(new[] { "Closed" }, Texts(region, "PropertyInfo[@Name='ChoiceType']/@Data"));
            Assert.Equal(new[] { "North", "South", "East", "West" }, Texts(region, "Choices/Choice"));
        }

        [Fact]
        public void ImportPropertiesAddsNewDefinitionsAndSkipsDuplicates()
        {
            Run("-url", "http://moss2007", "-filename", "props.xml", "-exportproperties");
            // The new site already defines AccountName, so the import must report that one
            // duplicate and add the other three definitions after it.
            File.WriteAllText(Path.Combine(sites, "newsite.xml"), "<Site><Properties><Property Name=\"AccountName\" ChoiceType=\"Off\" IsAdminEditable=\"False\" /></Properties><Profiles /></Site>");
            string output = Run("-url", "http://newsite", "-filename", "props.xml", "-importproperties");
            // The whole output is compared, so any other printed line fails the test.
            Assert.Equal("Ignoring Duplicate Entry:AccountName\n", output);
            XmlDocument site = Load("newsite.xml");
            Assert.Equal(new[] { "AccountName", "Region", "Office", "Nickname" }, Texts(site, "/Site/Properties/Property/@Name"));
            Assert.Equal(new[] { "North", "South", "East", "West" }, Texts(site, "//Property[@Name='Region' and @ChoiceType='Closed']/Choice"));
            // Office arrives with IsAdminEditable False; the next test relies on this.
            Assert.Equal(new[] { "False" }, Texts(site, "//Property[@Name='Office']/@IsAdminEditable"));
        }

        [Fact]
        public void ExportProfilesWritesOnlyValuesThatAreSet()
        {
            Run("-url", "http://moss2007", "-filename", "profiles.xml", "-exportprofiles");
            XmlDocument doc = Load("profiles.xml");
            Assert.Equal(new[] { "EXAMPLE\\alice", "EXAMPLE\\bob" }, Texts(doc, "/Profiles/Profile/Property[@Name='AccountName']/@Value"));
            // Only one sample profile has a Nickname, so only its value appears. Unset values are
            // not written.
            Assert.Equal(new[] { "Ali" }, Texts(doc, "/Profiles/Profile/Property[@Name='Nickname']/@Value"));
            Assert.Equal(6, doc.SelectNodes("/Profiles/Profile[1]/Property").Count);
        }

        [Fact]
        public void ImportProfilesWritesAdminEditableValuesOfKnownAccounts()
        {
            // Bob's Nickname is admin-editable and changes to Bobby. Office is not admin-editable,
            // so it keeps Room 205 although the file gives Room 9.
            File.WriteAllText(Path.Combine(sites, "in.xml"), "<Profiles><Profile><Property Name=\"AccountName\" Value=\"EXAMPLE\\bob\" /><Property Name=\"Nickname\" Value=\"Bobby\" /><Property Name=\"Office\" Value=\"Room 9\" /></Profile></Profiles>");
            Run("-url", "http://moss2007", "-filename", "in.xml", "-importprofiles");
            // The profile is found through a Value child whose text is the account name.
            XmlNode bob = Load("moss2007.xml").SelectSingleNode("//Profile[Value='EXAMPLE\\bob']");
            Assert.Equal(new[] { "Bobby" }, Texts(bob, "Value[@Name='Nickname']"));
            Assert.Equal(new[] { "Room 205" }, Texts(bob, "Value[@Name='Office']"));

            // No profile in the sample site has this account, so the lookup fails and the run
            // prints the import error.
            File.WriteAllText(Path.Combine(sites, "in.xml"), "<Profiles><Profile><Property Name=\"AccountName\" Value=\"EXAMPLE\\carol\" /></Profile></Profiles>");
            Assert.StartsWith("Error while import:", Run("-url", "http://moss2007", "-filename", "in.xml", "-importprofiles"));
        }

        [Theory]
        [InlineData("http://moss2007", "", "InvalidOperationException")]
        [InlineData("http://nosite", "-exportprofiles", "FileNotFoundException")]
        public void FailuresAreTraced(string url, string operation, string exception)
        {
            string output = Run("-url", url, "-filename", "out.xml", operation);
            Assert.StartsWith("** ERR:Unexpected error occurred:\n", output);
            Assert.Contains(exception, output);
        }
    }
}
