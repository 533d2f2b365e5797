/*
 * Integration tests for the SMTP control against the local submission port, checking delivery by
 * reading the Maildir through Servers. The constructor selects AUTH LOGIN and turns on events for
 * every test, and one test switches to AUTH PLAIN before connecting. The tests cover progress
 * events, stopping a send by cancel and by Abort, a rejected login, DNS lookups at a local server,
 * and address validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using FATHMAILLib;
using Xunit;

namespace AxFATHMAILLib.Tests
{
    public class SmtpTests : IDisposable
    {
        private readonly AxSMTP smtp = Servers.Activated<AxSMTP>("SUBMISSION");

        public SmtpTests()
        {
            smtp.LoginMethod = _SMTPLoginMethod.AuthLogin;
            smtp.EnableEvents = 1;
        }

        public void Dispose()
        {
            Servers.Release(smtp);
        }

        [Fact]
        public void SentMessageArrivesWithRisingProgress()
        {
            var subject = "progress " + Guid.NewGuid();
            // 500 lines that each start with a dot make the send large enough for several progress
            // events, and the text arrives whole only if the dots survive SMTP dot-stuffing.
            var body = string.Join("\n", Enumerable.Repeat(".a line that starts with a dot", 500));
            var sent = new List<int>();
            int total = 0;
            // The handler runs during Send, so Busy is 1; SendProgress must equal the integer
            // percentage, e.g. 1000 of 4000 bytes gives 25.
            smtp.SendProgressEvent += (sender, e) =>
            {
                Assert.Same(smtp, sender);
                Assert.Equal(1, smtp.Busy);
                sent.Add(e.currentBytes);
                total = e.totalBytes;
                Assert.Equal(100 * e.currentBytes / e.totalBytes, smtp.SendProgress);
            };
            smtp.LoginMethod = _SMTPLoginMethod.AuthPlain;
            smtp.Connect();
            smtp.Send(Mail(subject, body));
            smtp.Disconnect();

            var arrived = Servers.Arrived(subject);
            Assert.Single(arrived);
            Assert.Contains(body, arrived[0]);
            Assert.True(sent.Count > 1);
            // Sorting and removing repeats must leave the list unchanged, so the byte counts rise
            // strictly, and the last one must equal the total.
            Assert.Equal(sent.OrderBy(n => n).Distinct(), sent);
            Assert.Equal(total, sent.Last());
            Assert.Equal(100, smtp.SendProgress);
            Assert.Equal(0, smtp.Busy);
        }

        [Fact]
        public void CancelAndAbortStopTheSend()
        {
            var subject = "stopped " + Guid.NewGuid();
            var body = new string('x', 20000);
            smtp.Connect();
            // Setting cancel to 1 in the handler makes Send throw COMException.
            smtp.SendProgressEvent += (sender, e) => e.cancel = 1;
            Assert.Throws<COMException>(() => smtp.Send(Mail(subject, body)));

            var aborter = new Thread(smtp.Abort);
            // Handlers run in the order they were added, so this one sets cancel back to 0 and
            // then runs Abort on another thread, joining it before Send goes on.
            smtp.SendProgressEvent += (sender, e) =>
            {
                e.cancel = 0;
                aborter.Start();
                aborter.Join();
            };
            // The control is connected again before the second send.
            smtp.Connect();
            Assert.Throws<COMException>(() => smtp.Send(Mail(subject, body)));
            // Arrived waits about five seconds and must find neither stopped message.
            Assert.Empty(Servers.Arrived(subject));
        }

        [Fact]
        public void WrongPasswordKeepsTheServersRejection()
        {
            smtp.Password = "wrong";
            var e = Assert.Throws<COMException>(() => smtp.Connect());
            // Dividing by 100 gives the reply class, here 5 for a permanent failure; the exception
            // message is the server's reply line.
            Assert.Equal(5, smtp.LastResponseCode / 100);
            Assert.Equal(smtp.LastCommandResponse, e.Message);
        }

        [Fact]
        public void LooksUpNamesAtTheConfiguredServer()
        {
            // The environment variable named by SMTP.DnsServerVariable points lookups at the local
            // DNS server. The domain resolves to a mail host and its address, while the mail host
            // itself has no MX and gives empty strings.
            Environment.SetEnvironmentVariable(SMTP.DnsServerVariable, "127.0.0.1:" + Servers.Port("DNS"));
            Assert.Equal("mail.example.test", smtp.GetMX("example.test"));
            Assert.Equal("127.0.0.1", smtp.GetMXIP("example.test"));
            Assert.Equal("127.0.0.1", smtp.GetIPByName("mail.example.test"));
            Assert.Equal("", smtp.GetMX("mail.example.test"));
            Assert.Equal("", smtp.GetMXIP("mail.example.test"));
        }

        [Fact]
        public void ValidatesMailboxAddresses()
        {
            // Validate returns 1 for a full address and 0 when the @ or the domain is missing.
            Assert.Equal(1, smtp.Validate("user@example.test"));
            Assert.Equal(0, smtp.Validate("user"));
            Assert.Equal(0, smtp.Validate("user@"));
        }

        private static Message Mail(string subject, string body)
        {
            return new Message { From = "sender@example.test", To = Servers.Account, Subject = subject, Body = body };
        }
    }
}
