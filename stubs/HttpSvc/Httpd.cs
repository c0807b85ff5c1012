// Stand-in for HttpSvc.Httpd.Httpd (unpublished), written from its caller (the CompileServer start):
// a System.Net.HttpListener on one address and port that hands each request to the handler mapped to its path
// (404 for other paths, 500 with the message when the handler throws), each on a thread-pool thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace HttpSvc.Httpd
{
    public delegate void RequestHandler(HttpRequest request, HttpResponse response);

    public class HttpResponse
    {
        private readonly HttpListenerResponse m_response;

        internal HttpResponse(HttpListenerResponse response)
        {
            m_response = response;
        }

        public void Write(string sBody, string sContentType, Encoding encoding)
        {
            byte[] body = encoding.GetBytes(sBody);
            m_response.ContentType = string.Format("{0}; charset={1}", sContentType, encoding.WebName);
            m_response.ContentLength64 = body.Length;
            m_response.OutputStream.Write(body, 0, body.Length);
        }
    }

    public class Httpd : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, RequestHandler> m_handlers = new Dictionary<string, RequestHandler>(StringComparer.OrdinalIgnoreCase);

        public Httpd(string sAddress, int nPort)
        {
            m_listener.Prefixes.Add(string.Format("http://{0}:{1}/", sAddress, nPort));
        }

        public void Map(string sPath, RequestHandler handler)
        {
            m_handlers[sPath] = handler;
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = new HttpRequest(context.Request);
            var response = new HttpResponse(context.Response);
            try
            {
                RequestHandler handler;
                if (m_handlers.TryGetValue(request.Path, out handler))
                    handler(request, response);
                else
                    context.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    response.Write(ex.Message, "text/plain", Encoding.UTF8);
                }
                catch (Exception)
                {
                    // the response is already gone (e.g. the client's request was refused): one request must not end the server
                }
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
