// A stand-in for LiveJournal, not LiveJournal itself: a small HTTP proxy on 127.0.0.1 that the
// program is pointed at through its proxy setting, so the program's own addresses stay as they are.
// Rule for pages: a GET for http://HOST/PATH?QUERY answers the file SITE/HOST/PATH_QUERY
// (the "?" becomes "_"; no query, no "_"), or 404 when there is no such file.
// POST http://www.livejournal.com/interface/flat with mode=getchallenge answers a fresh challenge;
// POST http://www.livejournal.com/login.bml sets the ljsession cookie for .livejournal.com only
// when response = md5(chal + md5(password)) for the one user it was started with.
// Usage: mono LJStub.exe PORT SITE_FOLDER USER PASSWORD
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace LJStub
{
    public class LJStub
    {
        readonly TcpListener _listener;
        readonly string _site;
        readonly string _user;
        readonly string _password;
        readonly List<string> _challenges = new List<string>();

        public LJStub(int port, string site, string user, string password)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _site = site;
            _user = user;
            _password = password;
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            LJStub stub = new LJStub(int.Parse(args[0]), args[1], args[2], args[3]);
            stub.Start();
            Console.WriteLine("LiveJournal stand-in on 127.0.0.1:{0}, site {1}", stub.Port, args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(Serve, client);
            }
        }

        void Serve(object state)
        {
            using (TcpClient client = (TcpClient)state)
            using (NetworkStream stream = client.GetStream())
            {
                string[] head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                string[] requestLine = head[0].Split(' ');
                string method = requestLine[0];
                Uri uri = new Uri(requestLine[1]);
                string cookie = "";
                int length = 0;
                foreach (string line in head)
                {
                    int colon = line.IndexOf(':');
                    if (colon <= 0)
                        continue;
                    string name = line.Substring(0, colon).Trim().ToLowerInvariant();
                    string value = line.Substring(colon + 1).Trim();
                    if (name == "cookie")
                        cookie = value;
                    else if (name == "content-length")
                        length = int.Parse(value);
                    else if (name == "expect")
                        Send(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                byte[] body = new byte[length];
                for (int read = 0; read < length; )
                    read += stream.Read(body, read, length - read);
                Console.WriteLine("{0} {1} Cookie: {2}", method, uri, cookie);

                string status = "200 OK";
                string headers = "";
                string content;
                Dictionary<string, string> form = ParseForm(Encoding.UTF8.GetString(body));
                if (method == "POST" && uri.AbsolutePath == "/interface/flat" && Value(form, "mode") == "getchallenge")
                {
                    string challenge = "c0:" + Guid.NewGuid().ToString("N");
                    lock (_challenges)
                        _challenges.Add(challenge);
                    // The answer carries only the challenge and success keys, and a challenge here
                    // stays valid until one login uses it; the real flat interface's getchallenge
                    // also returns auth_scheme, expire_time and server_time, and its challenges
                    // expire.
                    content = "challenge\n" + challenge + "\nsuccess\nOK\n";
                }
                else if (method == "POST" && uri.AbsolutePath == "/login.bml")
                {
                    string challenge = Value(form, "chal");
                    bool issued;
                    lock (_challenges)
                        issued = _challenges.Remove(challenge);
                    if (issued && Value(form, "user") == _user && Value(form, "response") == Md5(challenge + Md5(_password)))
                    {
                        headers = "Set-Cookie: ljsession=v1:" + Guid.NewGuid().ToString("N") + "; domain=.livejournal.com; path=/\r\n";
                        content = "Вы вошли";
                    }
                    else
                        content = "Неверное имя или пароль";
                }
                else
                {
                    string file = Path.Combine(Path.Combine(_site, uri.Host), (uri.AbsolutePath + uri.Query.Replace('?', '_')).TrimStart('/'));
                    if (method == "GET" && File.Exists(file))
                        content = File.ReadAllText(file);
                    else
                    {
                        status = "404 Not Found";
                        content = "Not found";
                    }
                }
                byte[] answer = Encoding.UTF8.GetBytes(content);
                Send(stream, string.Format("HTTP/1.1 {0}\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {1}\r\nConnection: close\r\nProxy-Connection: close\r\n{2}\r\n", status, answer.Length, headers));
                stream.Write(answer, 0, answer.Length);
            }
        }

        static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b == -1)
                    break;
                head.Append((char)b);
            }
            return head.ToString();
        }

        static void Send(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2)
                    form[Uri.UnescapeDataString(parts[0].Replace('+', ' '))] = Uri.UnescapeDataString(parts[1].Replace('+', ' '));
            }
            return form;
        }

        static string Value(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) ? value : "";
        }

        static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
