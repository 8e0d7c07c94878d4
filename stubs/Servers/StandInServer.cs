// Stand-in: shared HttpListener loop of the server stand-ins (template site, licence server,
// mail service), which cannot be had here. Listens on http://127.0.0.1:<free port>/ until disposed.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DalnoLin.Servers
{
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();

        /// <param name="port">0 takes a free port (the system picks it), else this one.</param>
        protected StandInServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            Url = "http://127.0.0.1:" + port;
            m_listener.Prefixes.Add(Url + "/");
            m_listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        /// <summary>Base address, without trailing slash.</summary>
        public string Url { get; }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception) when (!m_listener.IsListening)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext _context)
        {
            try
            {
                Handle(_context);
            }
            catch (Exception ex)
            {
                try
                {
                    Answer(_context, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.ToString()));
                }
                catch (Exception)
                {
                    // The client is gone or the listener stopped.
                }
            }
        }

        protected abstract void Handle(HttpListenerContext _context);

        protected static void Answer(HttpListenerContext _context, int _status, string _contentType, byte[] _body)
        {
            _context.Response.StatusCode = _status;
            _context.Response.ContentType = _contentType;
            _context.Response.ContentLength64 = _body.Length;
            _context.Response.OutputStream.Write(_body, 0, _body.Length);
            _context.Response.Close();
        }

        protected static void AnswerJson(HttpListenerContext _context, int _status, string _json)
        {
            Answer(_context, _status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(_json));
        }

        public void Dispose()
        {
            if (m_listener.IsListening)
            {
                m_listener.Stop();
            }
            m_listener.Close();
        }
    }
}
