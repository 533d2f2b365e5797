/*
 * Integration tests for the POP3 control against the local server, with mail placed straight into
 * the test account's Maildir through Servers. The constructor empties the Maildir, and xUnit
 * builds a new instance per test, so every test starts with no messages. The tests cover reading
 * over the plain and SSL ports, when a delete takes effect across sessions, a rejected login and
 * logging.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace AxFATHMAILLib.Tests
{
    public class Pop3Tests : IDisposable
    {
        private const string Body = "line 1\nline 2\nline 3\nline 4";

        private readonly AxPOP3 pop3 = Servers.Activated<AxPOP3>("POP3");

        public Pop3Tests()
        {
            Servers.EmptyMailbox();
        }

        public void Dispose()
        {
            Servers.Release(pop3);
        }

        [Theory]
        [InlineData("POP3", 0)]
        [InlineData("POP3S", 1)]
        public void ReadsTheMailbox(string port, int ssl)
        {
            Servers.Deliver("first", Body);
            Servers.Deliver("second", Body);
            // Each InlineData row names a port key in servers.conf and pairs it with an SSL
            // setting: 0 for POP3, 1 for POP3S.
            pop3.ServerPort = Servers.Port(port);
            pop3.SSL = ssl;
            pop3.Connect();
            Assert.Equal(1, pop3.Connected);

            Assert.Equal(2, pop3.GetMessageCount());
            // Deliver uses random file names, so which message is number 1 is not fixed; sizes are
            // compared as a sum and subjects against both choices.
            Assert.Equal(Servers.Arrived("first").Single().Length + Servers.Arrived("second").Single().Length, pop3.GetMessageSize(1) + pop3.GetMessageSize(2));
            Assert.NotEqual(pop3.GetMessageID(1), pop3.GetMessageID(2));
            var message = pop3.Retrieve(1);
            Assert.Contains(message.Subject, new[] { "first", "second" });
            // Deliver wrote CRLF line ends, and the body comes back with LF; TrimEnd drops the
            // trailing line end.
            Assert.Equal(Body, message.Body.TrimEnd());
            var header = pop3.RetrieveHeader(2);
            Assert.Contains(header.Subject, new[] { "first", "second" });
            Assert.NotEqual(message.Subject, header.Subject);
            Assert.Equal("", header.Body);
            // Both messages share Body, so the first two body lines are the same whichever message
            // is number 1.
            Assert.Equal("line 1\nline 2", pop3.RetrieveTop(1, 2).Body.TrimEnd());

            pop3.Disconnect();
            Assert.Equal(0, pop3.Connected);
        }

        [Fact]
        public void DeleteTakesEffectAtDisconnectUnlessReset()
        {
            Servers.Deliver("doomed", Body);
            pop3.Connect();
            // Reset undoes the delete before Disconnect, so one message remains; the second delete
            // has no Reset, and the next session finds none.
            pop3.Delete(1);
            pop3.Reset();
            pop3.Disconnect();
            pop3.Connect();
            Assert.Equal(1, pop3.GetMessageCount());
            pop3.Delete(1);
            pop3.Disconnect();
            pop3.Connect();
            Assert.Equal(0, pop3.GetMessageCount());
        }

        [Fact]
        public void WrongPasswordRaisesTheServersReply()
        {
            pop3.Password = "wrong";
            var e = Assert.Throws<COMException>(() => pop3.Connect());
            // The exception message is the server's -ERR reply itself, the same text
            // LastCommandResponse returns.
            Assert.StartsWith("-ERR", e.Message);
            Assert.Equal(pop3.LastCommandResponse(), e.Message);
        }

        [Fact]
        public void LogsTheCommandsSent()
        {
            var log = Path.GetTempFileName();
            // EnableLogging takes 1 here; the log must then hold STAT after GetMessageCount and
            // QUIT after Disconnect.
            pop3.EnableLogging = 1;
            pop3.LogFilePath = log;
            pop3.Connect();
            pop3.GetMessageCount();
            pop3.Disconnect();
            var text = File.ReadAllText(log);
            Assert.Contains("STAT", text);
            Assert.Contains("QUIT", text);
            File.Delete(log);
        }
    }
}
