/*
 * Builds SOAP 1.1 envelopes by string concatenation, posts them to the local .asmx endpoints and
 * parses each reply into an XDocument. The extension methods then search that document by local
 * name, ignoring namespaces. Every request goes through one shared HttpClient and blocks on
 * Result, so tests stay synchronous. Scalar runs psql as a child process to read back what the
 * service wrote to its database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace VelsaLia.Tests
{
    /// <summary>
    /// Sends SOAP 1.1 requests to the web application started by run.sh and reads the replies.
    /// </summary>
    public static class Soap
    {
        public const string Ns = "http://tempuri.org/";
        /// <summary>
        /// Call sends these credentials in every AuthHeader; only the password can be overridden
        /// per call.
        /// </summary>
        public const string InterfaceUniqueId = "VELSALIA-LOCAL-IF";
        public const string InterfaceUserName = "interface.user";
        public const string InterfacePassword = "interface-pass";
        private static readonly HttpClient g_Client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

        public static string Unique(string prefix)
        {
            // The "N" format gives 32 hex digits, of which the first 10 are kept and uppercased,
            // so Unique("DRV") returns a 13-character ID.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpperInvariant();
        }

        /// <summary>
        /// Posts the body (an XML fragment of the method's parameters) with the seeded AuthHeader and
        /// a RequestHeader, and returns the whole reply envelope.
        /// </summary>
        public static XDocument Call(string service, string method, string body, string password = InterfacePassword, string requestHeader = null)
        {
            // The default header carries today's date and a fixed TransactionID; callers pass
            // their own requestHeader to vary these.
            requestHeader = requestHeader ?? "<RequestHeader><RequestedSystem>TESTS</RequestedSystem><RetryLimit>1</RetryLimit>"
                + "<RequestedDate>" + DateTime.Now.ToString("yyyy-MM-dd") + "</RequestedDate><TransactionID>TX-1</TransactionID></RequestHeader>";
            // Body and method are inserted as given, so body must already be well-formed XML. The
            // default namespace on soap:Header places AuthHeader and RequestHeader in Ns.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<soap:Header xmlns=\"" + Ns + "\"><AuthHeader><InterfaceUserName>" + InterfaceUserName + "</InterfaceUserName>"
                + "<InterfacePassword>" + password + "</InterfacePassword><InterfaceUniqueId>" + InterfaceUniqueId + "</InterfaceUniqueId></AuthHeader>"
                + requestHeader + "</soap:Header><soap:Body><" + method + " xmlns=\"" + Ns + "\">" + body + "</" + method + "></soap:Body></soap:Envelope>";
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/" + service + ".asmx")
            {
                Content = new StringContent(envelope, Encoding.UTF8, "text/xml")
            };
            // The SOAPAction value is wrapped in double quotes.
            request.Headers.Add("SOAPAction", "\"" + Ns + method + "\"");
            HttpResponseMessage response = g_Client.SendAsync(request).Result;
            // The reply is parsed whatever the HTTP status, so a fault envelope sent with status
            // 500 comes back like a success, which the Unauthorized tests rely on.
            return XDocument.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public static string Value(this XContainer reply, string name)
        {
            // Returns the first match anywhere in document order, or null when the element is
            // absent.
            XElement element = reply.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return element == null ? null : element.Value;
        }

        public static XElement Part(this XDocument reply, string name)
        {
            // Searches only direct children of the root, such as Header or Body, and throws when
            // none matches.
            return reply.Root.Elements().First(e => e.Name.LocalName == name);
        }

        public static List<XElement> All(this XContainer reply, string name)
        {
            return reply.Descendants().Where(e => e.Name.LocalName == name).ToList();
        }

        public static string Get(string url)
        {
            // Unlike Call, this throws on a non-success status.
            return g_Client.GetStringAsync(url).Result;
        }

        /// <summary>
        /// Reads one value from the stand-in's PostgreSQL database; the values go as psql variables.
        /// </summary>
        public static string Scalar(string sql, params string[] values)
        {
            var info = new ProcessStartInfo("psql") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            // Here -X skips the startup file and -tA prints bare unaligned tuples, so the output
            // is just the value; ON_ERROR_STOP halts on the first failing statement.
            info.Arguments = "-X -q -tA -h 127.0.0.1 -U velsalia -d velsalia -v ON_ERROR_STOP=1";
            for (int i = 0; i < values.Length; i++)
            {
                // Values are numbered from v0 in argument order, and the SQL refers to them as
                // :'v0', :'v1' and so on.
                info.Arguments += " -v v" + i + "=" + values[i];
            }
            // PGPASSWORD lets psql connect without prompting.
            info.EnvironmentVariables["PGPASSWORD"] = "velsalia-local";
            using (Process process = Process.Start(info))
            {
                process.StandardInput.WriteLine(sql);
                // Closing stdin ends psql's input so it exits after the statement, and reading
                // stdout before WaitForExit keeps a full pipe from blocking.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }
    }
}
