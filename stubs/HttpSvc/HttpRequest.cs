// Stand-in for HttpSvc.Httpd.HttpRequest (unpublished), written from its callers (013 RequestParam, the CompileServer start):
// the path, query values and headers of one request received by System.Net.HttpListener.
using System.Collections.Specialized;
using System.Net;

namespace HttpSvc.Httpd
{
    public class HttpRequest
    {
        public HttpRequest(HttpListenerRequest request)
        {
            Path = request.Url.AbsolutePath;
            Query = request.QueryString;
            Headers = request.Headers;
        }

        public string Path { get; private set; }
        public NameValueCollection Query { get; private set; }
        public NameValueCollection Headers { get; private set; }
    }
}
