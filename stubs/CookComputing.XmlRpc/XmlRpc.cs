// Stand-in for CookComputing.XmlRpc, the XML-RPC client library, which no package registry serves.
// Only the members the callers use are here. A call goes to the RemoteServer stand-in whose name is
// the host of Url (the remote PowerShell service there): the request's Command runs with its
// Arguments; the answer is { Response = [the objects] }, or { HasErrors, Errors } when the server
// refused the command, read into the return type of the proxy's method of that name.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Stubs;

namespace CookComputing.XmlRpc
{
    public class XmlRpcClientProtocol : IDisposable
    {
        public string Url { get; set; }

        public object Invoke(string methodName, params object[] parameters)
        {
            var request = JObject.FromObject(parameters[0]);
            object answer;
            try
            {
                answer = new
                {
                    Response = RemoteServer.Run(new Uri(Url).Host, (string)request["Command"],
                        request["Arguments"].ToObject<Dictionary<string, object>>())
                };
            }
            catch (RemoteServerException e)
            {
                answer = new { HasErrors = true, Errors = new[] { e.Message } };
            }
            return JObject.FromObject(answer).ToObject(GetType().GetMethod(methodName).ReturnType);
        }

        public void Dispose()
        {
        }
    }
}
