using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Jalteto.Tests
{
    /// <summary>
    /// A network between the app and the server that can break: it passes every connection on to
    /// the server, and while CutAfter is set it drops the app's connection once that many bytes of a
    /// PUT's body have gone through, as a lost mobile connection would; the server is left waiting.
    /// OnPut, when set, is called as a PUT reaches it, before the PUT goes on to the server.
    /// </summary>
    internal sealed class CuttingProxy : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> waiting = new List<TcpClient>();
        private readonly Uri server;

        public CuttingProxy(string serverUrl)
        {
            server = new Uri(serverUrl);
            listener.Start();
            Task.Run(Accept);
        }

        public int CutAfter { get; set; } = -1;

        public Action OnPut { get; set; }

        public string Url
        {
            get { return TestCloud.UrlOf(listener); }
        }

        private async Task Accept()
        {
            while (true)
            {
                TcpClient app;
                try
                {
                    app = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                TcpClient target = new TcpClient();
                await target.ConnectAsync(server.Host, server.Port);
                _ = Pump(target, app, false);
                _ = Pump(app, target, true);
            }
        }

        private async Task Pump(TcpClient from, TcpClient to, bool mayCut)
        {
            byte[] buffer = new byte[65536];
            long left = -1;
            try
            {
                int read;
                while ((read = await from.GetStream().ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    string text = Encoding.ASCII.GetString(buffer, 0, read);
                    int put = text.IndexOf("PUT ");
                    if (mayCut && put >= 0 && OnPut != null)
                    {
                        OnPut();
                    }
                    if (mayCut && CutAfter >= 0 && left < 0 && put >= 0)
                    {
                        left = text.IndexOf("\r\n\r\n", put) + 4 + CutAfter;
                    }
                    int count = left >= 0 ? (int)Math.Min(read, left) : read;
                    await to.GetStream().WriteAsync(buffer, 0, count);
                    if (left >= 0 && (left -= count) == 0)
                    {
                        Thread.Sleep(100);
                        lock (waiting)
                        {
                            waiting.Add(to);
                        }
                        from.Close();
                        return;
                    }
                }
            }
            catch (Exception)
            {
            }
            from.Close();
            to.Close();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (waiting)
            {
                waiting.ForEach(connection => connection.Close());
            }
        }
    }
}
