/*
 * Checks that the three ActiveX wrappers, constructed but never activated, reject property access
 * and method calls with an InvalidActiveXStateException whose text names the member. The assembly
 * attribute turns off parallel test runs for the whole assembly, so tests that share the local
 * servers and the Maildir run one at a time.
 */
using System;
using System.Windows.Forms;
using AxFATHMAILLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AxFATHMAILLib.Tests
{
    public class InactiveControlTests
    {
        [Fact]
        public void MembersThrowNamingThemselvesUntilActivated()
        {
            using (var smtp = new AxSMTP())
            using (var pop3 = new AxPOP3())
            using (var imap4 = new AxIMAP4())
            {
                Throws("ServerAddr", () => smtp.ServerAddr = "localhost");
                Throws("Send", () => smtp.Send(null));
                Throws("LastCommandResponse", () => pop3.LastCommandResponse());
                Throws("RetrieveTop", () => pop3.RetrieveTop(1, 1));
                Throws("Connected", () => imap4.Connected.ToString());
                Throws("SendCommand", () => imap4.SendCommand("NOOP"));
            }
        }

        private static void Throws(string member, Action call)
        {
            var e = Assert.Throws<AxHost.InvalidActiveXStateException>(call);
            Assert.Contains(member, e.ToString());
        }
    }
}
