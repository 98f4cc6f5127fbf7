using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

using Cyvinix.PPC.Json;

using Newtonsoft.Json.Linq;

namespace Cyvinix.PPC.HttpLocalAPI
{
    public class PpcHost : IDisposable
    {
        /// <summary>
        /// Holds the formatted prefix only once the constructor has replaced the port placeholder.
        /// </summary>
        public string URL => this.listeningPrefix;

        /// <summary>
        /// The {0} is filled with the port; HttpListener prefixes must end with a slash.
        /// </summary>
        private string listeningPrefix = @"http://localhost:{0}/PPCAPI/";

        /// <summary>
        /// Empty at start and null after a successful close; IsNullOrEmpty treats both as "no
        /// port".
        /// </summary>
        private string currentComPort;

        private HttpListener host = null;

        private Thread listenThreadHandle;

        private Interface ppcJson;

        /// <summary>
        /// Accepts dotted identifiers such as "cb" or "app.handlers.done" and rejects "1x" or
        /// "a(b)", so the callback text cannot inject other script.
        /// </summary>
        private static readonly Regex callbackNamePattern = new Regex(
            @"^[A-Za-z_$][A-Za-z0-9_$]*(\.[A-Za-z_$][A-Za-z0-9_$]*)*$",
            RegexOptions.CultureInvariant);

        private static bool IsValidCallbackName(string name)
        {
            return name.Length <= 256 && callbackNamePattern.IsMatch(name);
        }

        public PpcHost(int port)
        {
            this.CreateLog();
            WriteEntry("Creating PPC Host...");
                     
            this.host = new HttpListener();

            this.listeningPrefix = string.Format(this.listeningPrefix, port);
            this.host.Prefixes.Add(this.listeningPrefix);
            this.host.Prefixes.Add(this.listeningPrefix.Replace("localhost", "127.0.0.1"));

            this.ppcJson = new Interface();

            WriteEntry("Starting host...");
            this.host.Start();

            this.currentComPort = string.Empty;
            this.listenThreadHandle = new Thread(this.ListenThread);

            WriteEntry("Starting http listener...");
            this.listenThreadHandle.Start();
        }

        private const string LogSource = "Cyvinix.PPC.HttpLocalAPI";

        void CreateLog()
        {
            // Registers the source under the Application log only when it is absent, so repeated
            // construction does not try to recreate it.
            if (!EventLog.SourceExists(LogSource))
            {
                EventLog.CreateEventSource(LogSource, "Application");
            }
        }

        void WriteEntry(string message, EventLogEntryType type = EventLogEntryType.Information)
        {
            EventLog.WriteEntry(LogSource, message, type);
        }

        /// <summary>
        /// Stopping the listener makes the blocked GetContext in ListenThread throw, and the outer
        /// catch then ends that thread.
        /// </summary>
        public void Dispose()
        {
            WriteEntry("disposing PpcHost object");
            if (this.host.IsListening) this.host.Stop();
        }

        private void ListenThread()
        {
            WriteEntry("entering ListenThread...");
            try
            {
                WriteEntry("Starting tick...");
                // Shared by all iterations; every branch assigns it before it is written out.
                var result = string.Empty;
                while(true)
                {
                    // Blocks until a request arrives, so requests are handled strictly in order.
                    var context = this.host.GetContext();
                    try
                    {
                        WriteEntry("request received: " + context.Request.Url);
                        WriteEntry("method: " + context.Request.HttpMethod);
                        string jsonPCallbackParameter = context.Request.QueryString["callback"];

                        // "/PPCAPI/" splits into the segments "/" and "PPCAPI/", a count of 2,
                        // which selects the test page; "/PPCAPI/help" has a count of 3.
                        if (context.Request.HttpMethod == "GET" && context.Request.Url.Segments.Length == 2)
                        {
                            context.Response.ContentType = "text/html";
                            result = Properties.Resources.test_html.Replace("%%%LISTENING_PREFIX%%%", this.listeningPrefix);
                        }
                        else if(context.Request.HttpMethod == "GET" && context.Request.Url.Segments.Length == 3 && 
                            context.Request.Url.Segments[2] == "help")
                        {
                            result = "";
                            context.Response.ContentType = "text/plain";
                            foreach(Interface.CallDescription call in this.ppcJson.JsonApiDescription)
                            {
                                result += call.Function + "\n";
                                foreach(var param in call.Parameters)
                                {
                                    result += "  " + param.Key + ": " + param.Value + "\n";
                                }
                                result += "\n";
                            }
                        }
                        else if ((context.Request.HttpMethod == "GET" || context.Request.HttpMethod == "POST") && context.Request.Url.Segments.Length == 3)
                        {
                            context.Response.ContentType = "application/json";
                            using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                            {
                                var parameters = reader.ReadToEnd();
                                // A GET with a query value besides callback takes the JSON from
                                // that value and ignores the body. For "?callback=cb&p={...}", key
                                // 0 is callback, so index 1 is used. Only key 0 is checked for
                                // being the callback.
                                if(context.Request.HttpMethod == "GET" && context.Request.QueryString.Count > (jsonPCallbackParameter == null ? 0 : 1))
                                {
                                    parameters = context.Request.QueryString[context.Request.QueryString.GetKey(0) == "callback" ? 1 : 0];
                                }

                                var function = context.Request.Url.Segments[2];
                                var p = function.IndexOf('?');
                                if (p > 0) function = function.Substring(0, p);

                                // Runs before every function call while a port is stored,
                                // including the open and close calls themselves. A success
                                // (dwResult 0) is only logged; a failure does not stop the call.
                                if (!string.IsNullOrEmpty(this.currentComPort))
                                {
                                    result = this.ppcJson.Call("PP_TookCandle", 
                                        new JObject { { "pbPort", this.currentComPort } }.ToString());
                                    // int.Parse throws on a non-numeric dwResult, and the
                                    // per-request catch then aborts the response.
                                    string dwResult = (string)JObject.Parse(result)["dwResult"];
                                    WriteEntry("Opening port ... " + result);
                                    if (dwResult != null && int.Parse(dwResult) == 0)
                                    {
                                        WriteEntry("Port opened");
                                    }
                                }

                                WriteEntry("Calling function -> " + function + " with " + parameters);
                                result = this.ppcJson.Call(function, parameters);
                                WriteEntry(function + ": " + result);

                                // The port is remembered only when the open reports dwResult 0,
                                // and it is read from the caller's own pbPort parameter.
                                if (function == "PPC_OpenSerial")
                                {
                                    string dwResult = (string)JObject.Parse(result)["dwResult"];
                                    if (dwResult != null && int.Parse(dwResult) == 0)
                                    {
                                        this.currentComPort = (string)JObject.Parse(parameters)["pbPort"];
                                        WriteEntry("Port: " + this.currentComPort);
                                    }
                                }
                                else if(function == "PPC_CloseSerial")
                                {
                                    string dwResult = (string)JObject.Parse(result)["dwResult"];
                                    if (dwResult != null && int.Parse(dwResult) == 0)
                                    {
                                        // Clearing the port stops the PP_TookCandle pre-call on
                                        // later requests.
                                        this.currentComPort = null;
                                        WriteEntry("Port: " + this.currentComPort);
                                    }
                                }
                                else
                                {
                                    // Runs after every other function, even when no port is
                                    // stored. Its result is discarded, so the response still
                                    // carries the main call's result.
                                    this.ppcJson.Call("PP_PutCandle", "");
                                    WriteEntry("PP_PutCandle: " + this.currentComPort);
                                }

                            }
                        }
                        else
                        {
                            context.Response.ContentType = "application/json";
                            result = "{\"error\": \"Invalid Request\"}";
                        }
                    
                        // Disposing the writer closes the output stream, which completes the
                        // response.
                        using (var writer = new System.IO.StreamWriter(context.Response.OutputStream))
                        {
                            // A callback that fails validation is dropped, and the plain result is
                            // sent with its original content type. With callback=cb and result
                            // {"a":1}, the body becomes cb({"a":1});
                            if (!string.IsNullOrEmpty(jsonPCallbackParameter) && IsValidCallbackName(jsonPCallbackParameter))
                            {
                                context.Response.ContentType = "application/javascript";
                                // Stops browsers from treating the JSONP body as another content
                                // type.
                                context.Response.Headers["X-Content-Type-Options"] = "nosniff";
                                result = string.Format("{0}({1});",
                                    jsonPCallbackParameter, result);
                            }
                                               
                            WriteEntry("responding: " + result);
                            writer.Write(result);
                        }
                    }
                    catch(Exception e)
                    {
                        // A failure in one request aborts only that connection, and the loop goes
                        // on to the next request.
                        WriteEntry("Error: " + e.Message);
                        context.Response.Abort();
                    }
                }
            }
            catch(HttpListenerException e)
            {
                // Listener failures, such as after Stop, leave the loop and end the thread. No
                // restart is attempted.
                WriteEntry("Error: " + e.Message);
            }
            catch(Exception e)
            {
                WriteEntry("Error: " + e.Message);
            }
            WriteEntry("Exiting ListenThread...");
        }

    }
}
