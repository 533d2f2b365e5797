// Part of the working replacement of the FATHMAILLib COM type library (see README): the POP3
// coclass, which reads a mailbox over the shared line connection. With SSL on it speaks TLS from
// the first byte and checks no certificate, since the local server's is self-signed.
using System.Runtime.InteropServices;
using System.Text;

namespace FATHMAILLib
{
    [Guid("f2a0295f-273d-487d-80c9-275a5a3d72d1")]
    public class POP3 : LineConnection, IPOP3
    {
        private string lastResponse = "";

        /// <summary>
        /// Seconds that each read and write may take.
        /// </summary>
        public int Timeout { get; set; } = 30;

        public int Connected { get; private set; }

        public int Busy
        {
            get { return IsBusy ? 1 : 0; }
        }

        public int EnableLogging
        {
            get { return logging ? 1 : 0; }
            set { logging = value != 0; }
        }

        public int EnableEvents { get; set; }

        public int SSL { get; set; }

        public void Connect()
        {
            Run(() =>
            {
                Open(SSL != 0, Timeout * 1000);
                Status();
                Command("USER " + Username);
                Command("PASS " + Password);
                Connected = 1;
            });
        }

        /// <summary>
        /// The server removes the messages marked for deletion at QUIT.
        /// </summary>
        public void Disconnect()
        {
            Run(() =>
            {
                Command("QUIT");
                Close();
                Connected = 0;
            });
        }

        public string LastCommandResponse()
        {
            return lastResponse;
        }

        public void Delete(int msgNo)
        {
            Run(() => Command("DELE " + msgNo));
        }

        public void Reset()
        {
            Run(() => Command("RSET"));
        }

        public int GetMessageCount()
        {
            return Run(() => int.Parse(Command("STAT").Split(' ')[1]));
        }

        public int GetMessageSize(int msgNo)
        {
            return Run(() => int.Parse(Command("LIST " + msgNo).Split(' ')[2]));
        }

        public string GetMessageID(int msgNo)
        {
            return Run(() => Command("UIDL " + msgNo).Split(' ')[2]);
        }

        public Message Retrieve(int msgNo)
        {
            return Run(() => Lines("RETR " + msgNo));
        }

        /// <summary>
        /// The header alone: its Body is empty.
        /// </summary>
        public Message RetrieveHeader(int msgNo)
        {
            return RetrieveTop(msgNo, 0);
        }

        public Message RetrieveTop(int msgNo, int lines)
        {
            return Run(() => Lines("TOP " + msgNo + " " + lines));
        }

        private string Command(string line)
        {
            WriteLine(line);
            return Status();
        }

        private string Status()
        {
            lastResponse = ReadLine();
            if (!lastResponse.StartsWith("+OK"))
            {
                throw new COMException(lastResponse);
            }
            return lastResponse;
        }

        /// <summary>
        /// Reads a multi-line reply up to its lone dot, undoing the dot-stuffing.
        /// </summary>
        private Message Lines(string command)
        {
            Command(command);
            var raw = new StringBuilder();
            for (var line = ReadLine(); line != "."; line = ReadLine())
            {
                raw.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
            }
            return Message.Parse(raw.ToString());
        }
    }
}
