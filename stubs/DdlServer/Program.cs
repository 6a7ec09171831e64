// Stand-in for the Direct Data Link (DDL) server, the manufacturing system a station talks to; the real server is not rebuilt.
// It answers each framed request telegram with the same document carrying root/event/result returnCode="0",
// or, when the telegram cannot be loaded, with returnCode="-1" and a root/event/trace/trace entry.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

int port = args.Length > 0 ? int.Parse(args[0]) : 50100;
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"DDL stand-in listening on 127.0.0.1:{port}");

while (true)
{
    using TcpClient client = listener.AcceptTcpClient();
    NetworkStream stream = client.GetStream();

    //Read one telegram: a 4-byte big-endian length that counts itself, then the XML bytes
    byte[] header = new byte[4];
    stream.ReadExactly(header);
    byte[] request = new byte[BinaryPrimitives.ReadInt32BigEndian(header) - 4];
    stream.ReadExactly(request);

    XmlDocument answer = new XmlDocument();
    try
    {
        answer.Load(new MemoryStream(request));
        XmlElement eventElement = Child(answer.DocumentElement!, "event");
        Child(eventElement, "result").SetAttribute("returnCode", "0");
    }
    catch (XmlException ex)
    {
        answer.LoadXml("<root><event><result returnCode=\"-1\"/><trace><trace code=\"-1\" source=\"DdlServer\"/></trace></event></root>");
        ((XmlElement)answer.SelectSingleNode("root/event/trace/trace")!).SetAttribute("text", ex.Message);
    }

    byte[] response = Encoding.UTF8.GetBytes(answer.DocumentElement!.OuterXml);
    byte[] frame = new byte[response.Length + 4];
    BinaryPrimitives.WriteInt32BigEndian(frame, frame.Length);
    response.CopyTo(frame, 4);
    stream.Write(frame);
    Console.WriteLine($"Request:{Environment.NewLine}{Encoding.UTF8.GetString(request)}{Environment.NewLine}Answer:{Environment.NewLine}{answer.DocumentElement.OuterXml}");
}

//Gets the named child element, creating it when absent
static XmlElement Child(XmlElement parent, string name)
{
    return parent.SelectSingleNode(name) as XmlElement ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name))!;
}
