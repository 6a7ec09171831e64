/*
 * Drives the proxy end to end over loopback TCP. Each test builds the proxy through dependency
 * injection from one JSON operation and starts a LoopbackDdl peer. The proxy fills the template,
 * frames it and sends it, and the test checks both the answer the proxy parsed and the request the
 * peer captured. The peer's Answer task is started before the proxy call because it accepts the
 * connection, reads the request and only then replies. Awaiting that task afterwards yields the
 * captured request.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using DirectDataLink.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DirectDataLink.Tests
{
    public class ProxyTests
    {
        /// <summary>
        /// The one operation covers every request variable type. Header values come from
        /// LocationSettings (lineNo 2, statNo 3), Constant comes from Value, Standard comes from
        /// the request dictionary, and Struct values are comma lists. Each response variable splits
        /// its XPath at @ into node and attribute; for Array, the first test shows attribute v
        /// under root/body/values read as 7,8.
        /// </summary>
        private const string Configuration = """
            { "DDLProxyConfiguration": {
                "TimeOut": 5000, "IPAddress": "127.0.0.1",
                "MethodFactorySettings": { "VariableSuffix": "{", "VariablePrefix": "}", "XPathSeparator": "@" },
                "LocationSettings": { "ProcessNo": 1, "LineNo": 2, "StatNo": 3 },
                "Operations": [ {
                    "Name": "check",
                    "XMLTemplate": "<root><header version=\"{version}\"><location lineNo=\"{lineNo}\" statNo=\"{statNo}\"/></header><event><check id=\"{id}\"/></event><body><results><value value=\"{results}\" id=\"{id}\"/><other value=\"{others}\"/></results></body></root>",
                    "RequestVariables": [
                        { "Name": "lineNo", "Type": "Header" }, { "Name": "statNo", "Type": "Header" },
                        { "Name": "version", "Type": "Constant", "Value": "2.1" }, { "Name": "id", "Type": "Standard" },
                        { "Name": "results", "Type": "Struct" }, { "Name": "others", "Type": "Struct" } ],
                    "ResponseVariables": [
                        { "Name": "state", "Type": "Standard", "XPath": "root/event/result@state" },
                        { "Name": "values", "Type": "Array", "XPath": "root/body/values", "AttributeName": "v" } ] } ] } }
            """;

        private static IDirectDataLinkProxy Proxy(int port)
        {
            // The in-memory entry is added after the JSON, so it supplies Port. Each test passes
            // its own peer's port, or 1 where the LineControl overload must supply the address.
            IConfiguration configuration = new ConfigurationBuilder()
                .AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(Configuration)))
                .AddInMemoryCollection(new Dictionary<string, string?>() { ["DDLProxyConfiguration:Port"] = port.ToString() })
                .Build();

            return new ServiceCollection().AddDirectDataLinkProxy(configuration).BuildServiceProvider().GetRequiredService<IDirectDataLinkProxy>();
        }

        private static Dictionary<string, string> Request() => new Dictionary<string, string>() { ["id"] = "A1", ["results"] = "1,2,3", ["others"] = "x,y" };

        /// <summary>
        /// XPath unions return nodes in document order, so the joined values follow the template's
        /// order.
        /// </summary>
        private static string Values(XmlDocument xDoc, string xPath) => string.Join(",", xDoc.SelectNodes(xPath)!.Cast<XmlAttribute>().Select(a => a.Value));

        [Fact]
        public async Task PerformExecuteOperationSendsTheTelegramAndReadsTheResponseVariables()
        {
            using LoopbackDdl ddl = new LoopbackDdl();
            Task<XmlDocument> served = ddl.Answer("""<root><event><result returnCode="0" state="OK"/></event><body><values><v v="7"/><v v="8"/></values></body></root>""");
            Dictionary<string, string> response = new Dictionary<string, string>() { ["state"] = string.Empty, ["values"] = string.Empty };

            bool result = Proxy(ddl.Port).PerformExecuteOperation("check", Request(), ref response, out string errorMessage);

            Assert.True(result, errorMessage);
            Assert.Equal("OK", response["state"]);
            Assert.Equal("7,8", response["values"]);
            XmlDocument request = await served;
            // 2.1 is the Constant version, and 2 and 3 are the Header variables taken from
            // LocationSettings.
            Assert.Equal("2.1,2,3", Values(request, "root/header/@version|root/header/location/@lineNo|root/header/location/@statNo"));
            Assert.Equal("A1", Values(request, "root/event/check/@id"));
            // The Struct list 1,2,3 repeats the value element once per item, and each copy keeps
            // the Standard id A1. The list x,y likewise yields two other elements.
            Assert.Equal("1,2,3", Values(request, "root/body/results/value/@value"));
            Assert.Equal("A1,A1,A1", Values(request, "root/body/results/value/@id"));
            Assert.Equal("x,y", Values(request, "root/body/results/other/@value"));
        }

        [Fact]
        public async Task PerformExecuteOperationWithLineControlReportsTheResponseErrors()
        {
            using LoopbackDdl ddl = new LoopbackDdl();
            Task<XmlDocument> served = ddl.Answer("""<root><event><result returnCode="3">Blocked</result><trace><trace code="E1" text="Part locked" source="MES"/><trace code="E2" text="Late" source="PLC"/></trace></event></root>""");
            LineControl lineControl = new LineControl() { IPAddress = "127.0.0.1", Port = ddl.Port, LocationSettings = new LocationSettings() { LineNo = 8, StatNo = 9 } };

            // The proxy itself is built with port 1, so reaching the peer shows that the
            // LineControl's address, port and location (8, 9) replace the configured ones.
            bool result = Proxy(1).PerformExecuteOperation("check", lineControl, Request(), out string errorMessage, out List<ResponseError> responseErrors);

            Assert.False(result);
            Assert.Equal("8,9", Values(await served, "root/header/location/@lineNo|root/header/location/@statNo"));
            Assert.StartsWith(Resource.Format("txt_errorsOccured") + ":", errorMessage);
            // The result element becomes the first error, with returnCode 3 as its code and its
            // inner text Blocked as its text. Each trace entry follows in order. The error message
            // starts with the resource heading and a colon and contains each error's Information.
            Assert.Equal(new[] { "3", "E1", "E2" }, responseErrors.Select(e => e.Code));
            Assert.Equal(new[] { "Blocked", "Part locked", "Late" }, responseErrors.Select(e => e.Text));
            Assert.All(responseErrors, e => Assert.Contains(e.Information, errorMessage));
            // A trace error element counts as an error even when returnCode is 0.
            Assert.True(Miscellaneous.ErrorOccurred("""<root><event><result returnCode="0"/><trace><error code="E3"/></trace></event></root>"""));
        }

        [Fact]
        public void PerformExecuteOperationReportsAnUnknownOperationAndAnUndefinedVariable()
        {
            using LoopbackDdl ddl = new LoopbackDdl();
            IDirectDataLinkProxy proxy = Proxy(ddl.Port);

            Assert.False(proxy.PerformExecuteOperation("missing", Request(), out string errorMessage));
            Assert.Equal(Resource.Format("txt_OperationNotFound", "missing"), errorMessage);

            Dictionary<string, string> request = Request();
            request.Remove("id");
            Assert.False(proxy.PerformExecuteOperation("check", request, out errorMessage));
            Assert.Equal(Resource.Format("error_IndefinedVariable", "id"), errorMessage);
            // No connection waits on the listener, so both failures were found before the proxy
            // connected.
            Assert.False(ddl.Pending);
        }

        [Fact]
        public async Task PerformExecuteOperationReadsAHeaderInPiecesAndRejectsACutTelegram()
        {
            using LoopbackDdl ddl = new LoopbackDdl();
            IDirectDataLinkProxy proxy = Proxy(ddl.Port);
            const string answer = """<root><event><result returnCode="0" state="OK"/></event></root>""";

            // With headerPiece 2, the peer sends two bytes of the length prefix, pauses 200 ms and
            // then sends the rest. The proxy must keep reading until all 4 header bytes arrive.
            Task<XmlDocument> served = ddl.Answer(answer, headerPiece: 2);
            Assert.True(proxy.PerformExecuteOperation("check", Request(), out string errorMessage), errorMessage);
            await served;

            // With unsent 2, the prefix claims two more bytes than follow. The peer's client is
            // disposed when its task ends, so the proxy reaches the end of the stream before the
            // declared length.
            served = ddl.Answer(answer, unsent: 2);
            Assert.False(proxy.PerformExecuteOperation("check", Request(), out errorMessage));
            Assert.Equal("Incomplete telegram data.", errorMessage);
            await served;
        }

        /// <summary>
        /// A loopback DDL peer on a port the system picks: captures one framed request and answers with the given telegram,
        /// its header sent in two pieces and its body short by the given count of bytes.
        /// </summary>
        private sealed class LoopbackDdl : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public LoopbackDdl() => this.listener.Start();

            public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

            public bool Pending => this.listener.Pending();

            /// <summary>
            /// The task accepts one connection, reads the length-prefixed request and parses it as
            /// XML only after replying. WaitAsync fails the await after 10 seconds if the proxy
            /// never connects or never sends.
            /// </summary>
            public Task<XmlDocument> Answer(string telegram, int headerPiece = 4, int unsent = 0) => Task.Run(() =>
            {
                using TcpClient client = this.listener.AcceptTcpClient();
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[4];
                stream.ReadExactly(header);
                byte[] request = new byte[BinaryPrimitives.ReadInt32BigEndian(header) - 4];
                stream.ReadExactly(request);

                byte[] answer = Encoding.UTF8.GetBytes(telegram);
                byte[] frame = new byte[answer.Length + 4];
                // The prefix counts itself. A 60-byte telegram gives a 64-byte frame, and with
                // unsent 2 the prefix reads 66.
                BinaryPrimitives.WriteInt32BigEndian(frame, frame.Length + unsent);
                answer.CopyTo(frame, 4);
                stream.Write(frame, 0, headerPiece);
                Thread.Sleep(200);
                stream.Write(frame, headerPiece, frame.Length - headerPiece);

                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(new MemoryStream(request));
                return xDoc;
            }).WaitAsync(TimeSpan.FromSeconds(10));

            public void Dispose() => this.listener.Stop();
        }
    }
}
