// Stand-in for the activation server and the account (RMC) server: answers on 127.0.0.1 (port 80 unless given) and refuses every request.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ActivationServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 80;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Activation server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    stream.ReadTimeout = 10000;
                    string headers = ReadRequest(stream, out string body);
                    if (headers.Length > 0)
                    {
                        byte[] reply = Encoding.UTF8.GetBytes(Answer(headers, body));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Request failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the request line and headers (ended by an empty line, "\r\n\r\n" or the activation client's "\r\n\n") and the body.
        /// </summary>
        private static string ReadRequest(NetworkStream stream, out string body)
        {
            var head = new StringBuilder();
            while (head.ToString().IndexOf("\n\r\n", StringComparison.Ordinal) < 0 && head.ToString().IndexOf("\n\n", StringComparison.Ordinal) < 0)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }
                head.Append((char)b);
            }

            string headers = head.ToString();
            int length = 0;
            foreach (string line in headers.Split('\n'))
            {
                string[] parts = line.Split(new[] { ':' }, 2);
                if (parts.Length == 2 && parts[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    length = int.Parse(parts[1].Trim());
                }
                if (parts.Length == 2 && parts[0].Trim().Equals("Expect", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                    stream.Write(go, 0, go.Length);
                }
            }

            var data = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(data, read, length - read);
                if (n <= 0)
                {
                    break;
                }
                read += n;
            }
            body = Encoding.UTF8.GetString(data);
            return headers;
        }

        private static string Answer(string headers, string body)
        {
            string[] requestLine = headers.Split('\n')[0].Trim().Split(' ');
            string target = requestLine.Length > 1 ? requestLine[1] : "";
            string path = target.Split('?')[0];
            Console.WriteLine(requestLine[0] + " " + path);

            if (path == "/cgi-bin/disp/dispatcher.php")
            {
                // v=1&a={1 activate|0 deactivate};KEY;HID: the reply body after "\r\n\r\n\n" holds the refusal marker and its text.
                string[] request = Form(target.Contains("?") ? target.Substring(target.IndexOf('?') + 1) : "").TryGetValue("a", out string a) ? a.Split(';') : new string[0];
                if (request.Length != 3)
                {
                    return Reply("400 Bad Request", "The activation request is malformed.");
                }
                return "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nConnection: close\r\n\r\n\nVXKACT " +
                       string.Format("The {0} of the license key {1} was refused by the activation server.",
                                     request[0] == "1" ? "activation" : "deactivation", request[1]);
            }
            if (requestLine[0] == "POST")
            {
                // the account server: login, password, product and hardware id as a form
                Dictionary<string, string> form = Form(body);
                form.TryGetValue("login", out string login);
                form.TryGetValue("product", out string product);
                return Reply("403 Forbidden", string.Format("The account '{0}' has no license for {1}.", login, product));
            }
            return Reply("404 Not Found", "Unknown request: " + path);
        }

        private static Dictionary<string, string> Form(string text)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                values[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "";
            }
            return values;
        }

        private static string Reply(string status, string text)
        {
            return "HTTP/1.1 " + status + "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + Encoding.UTF8.GetByteCount(text) +
                   "\r\nConnection: close\r\n\r\n" + text;
        }
    }
}
