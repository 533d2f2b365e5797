// Part of the working replacement of the FATHMAILLib COM type library (see README): the SMTP
// coclass, which sends mail over the shared line connection and looks names up with DnsClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using DnsClient;
using MimeKit;

namespace FATHMAILLib
{
    [Guid("32260e7e-23ca-4f42-b284-dee699c49fc3")]
    public class SMTP : LineConnection, ISMTP
    {
        private const int ChunkSize = 4096;

        /// <summary>
        /// Names the DNS server as host:port; unset, the system's name server answers.
        /// </summary>
        public const string DnsServerVariable = "FATHMAIL_DNS_SERVER";

        public string LastCommandResponse { get; private set; } = "";

        public int TimeoutMS { get; set; } = 30000;

        public _SMTPLoginMethod LoginMethod { get; set; }

        public int EnableEvents { get; set; }

        public int Busy
        {
            get { return IsBusy ? 1 : 0; }
        }

        public string Version
        {
            get { return typeof(SMTP).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The percentage of the message sent so far.
        /// </summary>
        public int SendProgress { get; private set; }

        public int LastResponseCode { get; private set; }

        public void Connect()
        {
            Run(() =>
            {
                Open(false, TimeoutMS);
                Expect('2');
                Command("EHLO " + Dns.GetHostName(), '2');
                if (LoginMethod == _SMTPLoginMethod.AuthPlain)
                {
                    Command("AUTH PLAIN " + Base64("\0" + Username + "\0" + Password), '2');
                }
                else if (LoginMethod == _SMTPLoginMethod.AuthLogin)
                {
                    Command("AUTH LOGIN", '3');
                    Command(Base64(Username), '3');
                    Command(Base64(Password), '2');
                }
            });
        }

        public void Send(Message msg)
        {
            Run(() =>
            {
                var mime = msg.ToMime();
                Command("MAIL FROM:<" + mime.From.Mailboxes.First().Address + ">", '2');
                foreach (var to in mime.To.Mailboxes)
                {
                    Command("RCPT TO:<" + to.Address + ">", '2');
                }
                Command("DATA", '3');
                var data = Latin1.GetBytes(DotStuffed(mime));
                SendProgress = 0;
                var events = Sink as _ISMTPEvents;
                for (int sent = 0; sent < data.Length;)
                {
                    int count = Math.Min(ChunkSize, data.Length - sent);
                    WriteBytes(data, sent, count);
                    sent += count;
                    SendProgress = (int)(100L * sent / data.Length);
                    int cancel = 0;
                    if (EnableEvents != 0 && events != null)
                    {
                        events.SendProgress(sent, data.Length, ref cancel);
                    }
                    if (cancel != 0)
                    {
                        Close();
                        throw new COMException("The send was cancelled");
                    }
                }
                Expect('2');
            });
        }

        public void Disconnect()
        {
            Run(() =>
            {
                Command("QUIT", '2');
                Close();
            });
        }

        /// <summary>
        /// 1 for a well-formed mailbox address, else 0.
        /// </summary>
        public int Validate(string address)
        {
            var options = ParserOptions.Default.Clone();
            options.AllowAddressesWithoutDomain = false;
            MailboxAddress mailbox;
            return MailboxAddress.TryParse(options, address, out mailbox) ? 1 : 0;
        }

        /// <summary>
        /// The host of the lowest-preference MX record, "" when there is none.
        /// </summary>
        public string GetMX(string domain)
        {
            var mx = Resolver().Query(domain, QueryType.MX).Answers.MxRecords().OrderBy(r => r.Preference).FirstOrDefault();
            return mx == null ? "" : mx.Exchange.Value.TrimEnd('.');
        }

        public string GetMXIP(string domain)
        {
            var host = GetMX(domain);
            return host == "" ? "" : GetIPByName(host);
        }

        public string GetIPByName(string hostName)
        {
            var a = Resolver().Query(hostName, QueryType.A).Answers.ARecords().FirstOrDefault();
            return a == null ? "" : a.Address.ToString();
        }

        private static LookupClient Resolver()
        {
            var server = Environment.GetEnvironmentVariable(DnsServerVariable);
            if (string.IsNullOrEmpty(server))
            {
                return new LookupClient();
            }
            var parts = server.Split(':');
            return new LookupClient(IPAddress.Parse(parts[0]), int.Parse(parts[1]));
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The message as DATA sends it: seven-bit, CRLF lines, a leading dot doubled, ending in a
        /// line with a lone dot.
        /// </summary>
        private static string DotStuffed(MimeMessage mime)
        {
            mime.Prepare(EncodingConstraint.SevenBit);
            var options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            var bytes = new MemoryStream();
            mime.WriteTo(options, bytes);
            var text = ("\r\n" + Latin1.GetString(bytes.ToArray())).Replace("\r\n.", "\r\n..").Substring(2);
            return (text.EndsWith("\r\n") ? text : text + "\r\n") + ".\r\n";
        }

        private void Command(string line, char expected)
        {
            WriteLine(line);
            Expect(expected);
        }

        /// <summary>
        /// Reads a reply, all its lines, and fails unless its code starts with the expected digit.
        /// </summary>
        private void Expect(char expected)
        {
            var lines = new List<string>();
            string line;
            do
            {
                line = ReadLine();
                lines.Add(line);
            }
            while (line.Length > 3 && line[3] == '-');
            LastCommandResponse = string.Join("\r\n", lines);
            LastResponseCode = int.Parse(line.Substring(0, 3));
            if (line[0] != expected)
            {
                throw new COMException(LastCommandResponse);
            }
        }
    }
}
