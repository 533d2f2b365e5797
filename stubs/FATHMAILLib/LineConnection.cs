// Part of the working replacement of the FATHMAILLib COM type library (see README): the line
// connection that the SMTP, POP3 and IMAP4 coclasses share. TLS, when asked for, checks no
// certificate: the local test servers use a self-signed one.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace FATHMAILLib
{
    public abstract class LineConnection
    {
        /// <summary>
        /// Lines are read and written one char a byte, so that message bytes pass unchanged.
        /// </summary>
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        /// <summary>
        /// The event sink that ComActivation hands on, as a connection point's Advise would.
        /// </summary>
        internal object Sink;

        protected bool logging;
        private volatile bool busy;
        private TcpClient client;
        private Stream stream;
        private Stream input;

        public string ServerAddr { get; set; } = "";

        public int ServerPort { get; set; }

        public string Username { get; set; } = "";

        public string Password { get; set; } = "";

        public string LogFilePath { get; set; } = "";

        protected bool IsBusy
        {
            get { return busy; }
        }

        /// <summary>
        /// Closes the connection, also from another thread, so that a running command fails.
        /// </summary>
        public void Abort()
        {
            Close();
        }

        /// <summary>
        /// Runs one member's work with Busy set; every failure reaches the caller as a
        /// COMException, as it would through COM.
        /// </summary>
        protected T Run<T>(Func<T> work)
        {
            busy = true;
            try
            {
                return work();
            }
            catch (Exception e) when (!(e is COMException))
            {
                throw new COMException(e.Message, e);
            }
            finally
            {
                busy = false;
            }
        }

        protected void Run(Action work)
        {
            Run(() =>
            {
                work();
                return 0;
            });
        }

        protected void Open(bool ssl, int timeoutMS)
        {
            client = new TcpClient();
            client.ReceiveTimeout = timeoutMS;
            client.SendTimeout = timeoutMS;
            client.Connect(ServerAddr, ServerPort);
            stream = client.GetStream();
            if (ssl)
            {
                var tls = new SslStream(stream, false, (sender, certificate, chain, errors) => true);
                tls.AuthenticateAsClient(ServerAddr);
                stream = tls;
            }
            input = new BufferedStream(stream);
        }

        protected void Close()
        {
            if (client != null)
            {
                client.Close();
            }
        }

        protected string ReadLine()
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = Input().ReadByte()) != '\n')
            {
                if (b < 0)
                {
                    throw new IOException("The server closed the connection");
                }
                bytes.WriteByte((byte)b);
            }
            var line = Latin1.GetString(bytes.ToArray()).TrimEnd('\r');
            Log("S: " + line);
            return line;
        }

        protected string ReadChars(int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = Input().Read(bytes, read, count - read);
                if (n == 0)
                {
                    throw new IOException("The server closed the connection");
                }
            }
            return Latin1.GetString(bytes);
        }

        protected void WriteLine(string line)
        {
            Log("C: " + line);
            var bytes = Latin1.GetBytes(line + "\r\n");
            WriteBytes(bytes, 0, bytes.Length);
        }

        protected void WriteBytes(byte[] bytes, int offset, int count)
        {
            if (stream == null)
            {
                throw new COMException("Not connected");
            }
            stream.Write(bytes, offset, count);
        }

        private Stream Input()
        {
            if (input == null)
            {
                throw new COMException("Not connected");
            }
            return input;
        }

        private void Log(string line)
        {
            if (logging)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
    }
}
