/*
 * Checks the configuration entities with no network involved. It loads the proxy configuration
 * from its default source and from a JSON file. It builds a ValidationStep error message from the
 * rules a scanned value breaks. It writes location settings into an operation's XML template and
 * reads an attribute through a separator-joined XPath. Expected messages come from the library's
 * own resources through Resource.Format, so changing resource text does not break these tests.
 */
using System.Xml;
using DirectDataLink.Entities;
using Xunit;

namespace DirectDataLink.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LoadMainConfigurationReadsTheShippedTemplateAndAFile()
        {
            DDLProxyConfiguration configuration = DDLProxyConfiguration.LoadMainConfiguration();

            Assert.Equal("127.0.0.1", configuration.IPAddress);
            Assert.True(configuration.TimeOut > 0);
            Assert.Equal("@", configuration.MethodFactorySettings!.XPathSeparator);
            Assert.NotNull(configuration[configuration.Operations![0].Name]);

            string path = Path.GetTempFileName();
            // The file holds only Port and one operation. The reads below therefore show that a
            // path replaces the default source and that the indexer finds operations by Name,
            // giving null for an unknown name.
            File.WriteAllText(path, """{ "Port": 4711, "Operations": [ { "Name": "fromFile" } ] }""");
            DDLProxyConfiguration fromFile = DDLProxyConfiguration.LoadMainConfiguration(path);
            File.Delete(path);

            Assert.Equal(4711, fromFile.Port);
            Assert.NotNull(fromFile["fromFile"]);
            Assert.Null(fromFile["other"]);
        }

        /// <summary>
        /// A1 against B2 breaks only EqualToValue, and length 0 adds no length error. XX12 against
        /// SN and 6 breaks both prefix and length. SN12 against SN and 6 breaks only length, since
        /// it has 4 characters. SN12 against SN and 4 passes, so ErrorMessage must be empty. The
        /// trailing values become the format arguments through params.
        /// </summary>
        [Theory]
        [InlineData("A1", null, 0, "B2", "txt_InvalidValue", "A1")]
        [InlineData(null, "SN", 6, "XX12", "txt_InvalidStartWithAndInvalidLength", "SN", 6)]
        [InlineData(null, "SN", 4, "XX12", "txt_InvalidStartWith", "SN")]
        [InlineData(null, "SN", 6, "SN12", "txt_InvalidLength", 6)]
        [InlineData(null, "SN", 4, "SN12", null)]
        public void ValidationStepErrorMessageNamesTheBrokenRule(string? equalTo, string? startWith, int length, string scanned, string? message, params object[] args)
        {
            ValidationStep step = new ValidationStep() { EqualToValue = equalTo!, StartWith = startWith!, Length = length, ScanedValue = scanned };

            Assert.Equal(message == null ? string.Empty : Resource.Format(message, args), step.ErrorMessage);
        }

        [Theory]
        [InlineData("<root><event/></root>")]
        [InlineData("<root><header><location lineNo=\"0\"/></header><event/></root>")]
        public void SynchronizeXmlTemplateAttributeWritesTheLocation(string template)
        {
            // The first template has no header, so a header/location element must be created. The
            // second already has a location with lineNo 0, which must be overwritten and not
            // duplicated, as Assert.Single requires.
            Operation operation = new Operation() { XMLTemplate = template };

            operation.SynchronizeXmlTemplateAttribute(new LocationSettings() { LineNo = 2, StatNo = 3, StatIdx = 4, FuNo = 5, WorkPos = 6, ToolPos = 7 });

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(operation.XMLTemplate);
            XmlElement location = Assert.IsType<XmlElement>(Assert.Single(xDoc.SelectNodes("root/header/location")!.Cast<XmlNode>()));
            Assert.Equal("2,3,4,5,6,7", string.Join(",", new[] { "lineNo", "statNo", "statIdx", "fuNo", "workPos", "toolPos" }.Select(location.GetAttribute)));
        }

        [Fact]
        public void GetAttributeValueUsingXPathReadsAnAttributeOrNamesWhatIsMissing()
        {
            MethodFactorySettings settings = new MethodFactorySettings() { XPathSeparator = "@" };
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml("<root><event><result returnCode=\"0\"/></event></root>");

            // The separator splits the path into the node path root/event/result and the attribute
            // returnCode. A missing node is reported with the node path only, and a missing
            // attribute with the whole path. ThrowsAny leaves the exception type open and checks
            // only the message.
            Assert.Equal("0", settings.GetAttributeValueUsingXPath(xDoc, "root/event/result@returnCode"));
            Assert.Equal(Resource.Format("error_MissingNode", "root/event/trace"), Assert.ThrowsAny<Exception>(() => settings.GetAttributeValueUsingXPath(xDoc, "root/event/trace@code")).Message);
            Assert.Equal(Resource.Format("error_MissingAttribute", "root/event/result@text"), Assert.ThrowsAny<Exception>(() => settings.GetAttributeValueUsingXPath(xDoc, "root/event/result@text")).Message);
        }
    }
}
