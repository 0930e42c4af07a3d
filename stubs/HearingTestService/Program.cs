// Stand-in for the hearing test web service (hearingtestservice.cfc) that the proxy
// com_peldelinws.hearingtestservice_wrapService calls: SOAP rpc/encoded over plain HTTP on
// 127.0.0.1, answering the six operations from an in-memory store. Sign-in is not rebuilt: any user
// name and password are taken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace HearingTestServiceStandIn
{
    /// <summary>
    /// A hearing test session: its owner, the member and medPro user associated with it, and the
    /// test results saved in it by serial number.
    /// </summary>
    internal class TestSession
    {
        public string ID;
        public string Owner;
        public double? MemberID;
        public string MedProUsername;
        public Dictionary<string, string> TestResults = new Dictionary<string, string>();

        public string ToXml()
        {
            return "<session id=\"" + SecurityElement.Escape(ID) + "\" memberID=\"" +
                (MemberID.HasValue ? MemberID.Value.ToString(CultureInfo.InvariantCulture) : "") +
                "\" medProUsername=\"" + SecurityElement.Escape(MedProUsername ?? "") +
                "\" testResults=\"" + TestResults.Count + "\" />";
        }
    }

    /// <summary>
    /// The six operations of the service over one in-memory store.
    /// </summary>
    internal class HearingTestStore
    {
        #region "Member Variables"

        private readonly Dictionary<string, TestSession> m_Sessions = new Dictionary<string, TestSession>();
        private readonly Dictionary<string, string> m_ProgramResults = new Dictionary<string, string>();
        private int m_NextSession = 1000;

        #endregion "Member Variables"

        #region "Subroutines/Functions"

        /// <summary>
        /// Runs one operation with its parameters by name and returns its answer; a failure is
        /// thrown as ArgumentException, which the service sends as a SOAP fault.
        /// </summary>
        public string Invoke(string operation, Dictionary<string, string> args)
        {
            string username = Arg(args, "username");
            switch (operation)
            {
                case "saveTestResult":
                    {
                        string xml = Arg(args, "testResultXML");
                        string serialNumber = Required(xml, "serialNumber");
                        string sessionID = Field(xml, "sessionID");
                        TestSession session;
                        if (string.IsNullOrEmpty(sessionID))
                        {
                            session = new TestSession { ID = (m_NextSession++).ToString(CultureInfo.InvariantCulture), Owner = username };
                            m_Sessions[session.ID] = session;
                        }
                        else
                            session = FindSession(sessionID);
                        session.TestResults[serialNumber] = xml;
                        return session.ID;
                    }
                case "getTestResult":
                    {
                        TestSession session = FindSession(Arg(args, "sessionID"));
                        string xml;
                        if (!session.TestResults.TryGetValue(Arg(args, "serialNumber"), out xml))
                            throw new ArgumentException("No test result for serial number " + Arg(args, "serialNumber") + " in session " + session.ID + ".");
                        return xml;
                    }
                case "saveProgramResult":
                    {
                        string xml = Arg(args, "pgmResultXML");
                        string serialNumber = Required(xml, "serialNumber");
                        m_ProgramResults[serialNumber] = xml;
                        return serialNumber;
                    }
                case "getProgramResult":
                    {
                        string xml;
                        if (!m_ProgramResults.TryGetValue(Arg(args, "serialNumber"), out xml))
                            throw new ArgumentException("No program result for serial number " + Arg(args, "serialNumber") + ".");
                        return xml;
                    }
                case "getSessionInfo":
                    return "<sessions>" + string.Concat(m_Sessions.Values.Where(s => s.Owner == username).Select(s => s.ToXml())) + "</sessions>";
                case "associateMemberToSession":
                    {
                        TestSession session = FindSession(Arg(args, "sessionID"));
                        session.MemberID = double.Parse(Arg(args, "memberID"), CultureInfo.InvariantCulture);
                        session.MedProUsername = Arg(args, "medProUsername");
                        return session.ToXml();
                    }
                default:
                    throw new ArgumentException("Unknown operation " + operation + ".");
            }
        }

        private TestSession FindSession(string sessionID)
        {
            TestSession session;
            if (sessionID == null || !m_Sessions.TryGetValue(sessionID, out session))
                throw new ArgumentException("Unknown session " + sessionID + ".");
            return session;
        }

        private static string Arg(Dictionary<string, string> args, string name)
        {
            string value;
            args.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// The text of the first element of that name in a result document, or null.
        /// </summary>
        private static string Field(string xml, string name)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml ?? "");
            }
            catch (XmlException e)
            {
                throw new ArgumentException("The result is not well-formed XML: " + e.Message);
            }
            XmlNodeList nodes = doc.GetElementsByTagName(name);
            return nodes.Count > 0 ? nodes[0].InnerText.Trim() : null;
        }

        private static string Required(string xml, string name)
        {
            string value = Field(xml, name);
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("The result has no " + name + ".");
            return value;
        }

        #endregion "Subroutines/Functions"
    }

    internal static class Program
    {
        private const string ResponseNamespace = "https://ws.health-service.example/service/hearingtestservice.cfc";

        /// <summary>
        /// Serves http://127.0.0.1:port/service/hearingtestservice.cfc, the port from the command line.
        /// </summary>
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8500;
            HearingTestStore store = new HearingTestStore();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/service/");
            listener.Start();
            Console.WriteLine("Hearing test service stand-in listening on http://127.0.0.1:" + port + "/service/hearingtestservice.cfc");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(context, store);
                }
                catch (Exception e)
                {
                    Console.WriteLine("request failed: " + e.Message);
                }
            }
        }

        private static void Serve(HttpListenerContext context, HearingTestStore store)
        {
            string body;
            int status = 200;
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/hearingtestservice.cfc"))
            {
                status = 404;
                body = Envelope(Fault("soapenv:Client", "Not found: " + context.Request.Url.AbsolutePath));
            }
            else
            {
                string operation = "";
                try
                {
                    XmlDocument request = new XmlDocument();
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        request.LoadXml(reader.ReadToEnd());
                    XmlElement call = request.DocumentElement.ChildNodes.OfType<XmlElement>()
                        .First(e => e.LocalName == "Body").ChildNodes.OfType<XmlElement>().First();
                    operation = call.LocalName;
                    Dictionary<string, string> values = call.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText);

                    string result = store.Invoke(operation, values);
                    body = Envelope("<ns1:" + operation + "Response xmlns:ns1=\"" + ResponseNamespace + "\">" +
                        "<" + operation + "Return xsi:type=\"xsd:string\">" + SecurityElement.Escape(result) + "</" + operation + "Return>" +
                        "</ns1:" + operation + "Response>");
                }
                catch (Exception e)
                {
                    status = 500;
                    body = Envelope(Fault("soapenv:Server", e.Message));
                }
                Console.WriteLine(operation + " -> " + status);
            }

            byte[] data = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.OutputStream.Close();
        }

        private static string Fault(string code, string message)
        {
            return "<soapenv:Fault><faultcode>" + code + "</faultcode><faultstring>" + SecurityElement.Escape(message) + "</faultstring><detail /></soapenv:Fault>";
        }

        private static string Envelope(string content)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                "<soapenv:Body soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + content + "</soapenv:Body></soapenv:Envelope>";
        }
    }
}
