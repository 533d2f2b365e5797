/*
 * Integration tests drive an activated IMAP control against the local server that Servers
 * describes, covering mailbox management, message append, fetch, flag, search and copy, raw
 * commands, aborting a blocked command, a rejected login and logging. xUnit builds a new instance
 * for each test, so each test gets its own control and its own mailbox name, made unique by a GUID
 * so runs and tests never share mailboxes. Dispose releases the control after every test. Find
 * turns a mailbox name into an index into the control's mailbox list, and Raw builds the message
 * text that sizes and bodies are compared against.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace AxFATHMAILLib.Tests
{
    public class Imap4Tests : IDisposable
    {
        private readonly AxIMAP4 imap4 = Servers.Activated<AxIMAP4>("IMAP");
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string name = "test" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Servers.Release(imap4);
        }

        [Fact]
        public void ManagesMailboxes()
        {
            imap4.Connect();
            Assert.True(imap4.Connected);
            // CreateMailbox returns 0 on success; creating the same name a second time returns -1.
            Assert.Equal(0, imap4.CreateMailbox(name));
            Assert.Equal(0, imap4.CreateMailbox(name + ".child"));
            Assert.Equal(-1, imap4.CreateMailbox(name));
            // The failed create leaves a tagged reply, so its second space-separated token is the
            // status, which must begin with NO.
            Assert.StartsWith("NO", imap4.LastCommandResponse().Split(' ')[1]);
            // Passing false searches every mailbox, not only the subscribed ones.
            int i = Find(name, false);
            Assert.Equal(".", imap4.GetMailboxDelimiter(i));
            // Masking with 48 keeps only bits 16 and 32: the parent, which now has a child, must
            // report 16 and the child 32.
            Assert.Equal(16, imap4.GetMailboxFlags(i) & 48);
            Assert.Equal(32, imap4.GetMailboxFlags(Find(name + ".child", false)) & 48);

            // A newly created mailbox is not subscribed, so the subscribed-only search finds it
            // only between Subscribe and Unsubscribe.
            Assert.Equal(-1, Find(name + ".child", true));
            Assert.Equal(0, imap4.Subscribe(name + ".child"));
            Assert.NotEqual(-1, Find(name + ".child", true));
            Assert.Equal(0, imap4.Unsubscribe(name + ".child"));
            Assert.Equal(-1, Find(name + ".child", true));

            // After the rename the old child name must be gone, and the renamed child is deleted
            // before its parent.
            Assert.Equal(0, imap4.RenameMailbox(name + ".child", name + ".renamed"));
            Assert.Equal(-1, Find(name + ".child", false));
            Assert.Equal(0, imap4.DeleteMailbox(name + ".renamed"));
            Assert.Equal(0, imap4.DeleteMailbox(name));
            Assert.Equal(-1, Find(name, false));
            imap4.Disconnect();
            Assert.False(imap4.Connected);
        }

        [Fact]
        public void ManagesMessages()
        {
            imap4.Connect();
            imap4.CreateMailbox(name);
            imap4.CreateMailbox(name + "copy");
            // The first message gets an explicit internal date and flags 0, and the second gets an
            // empty date and flags 1 | 16, which are read back further on.
            Assert.Equal(0, imap4.AppendMessage(name, Raw("first", "<first@example.test>"), "13-Dec-2026 10:00:00 +0000", 0));
            Assert.Equal(0, imap4.AppendMessage(name, Raw("second", "<second@example.test>"), "", 1 | 16));
            Assert.Equal(0, imap4.SelectMailbox(name));
            Assert.Equal(2, imap4.GetMessageCount());
            // Both appended messages count as recent in the freshly selected mailbox.
            Assert.Equal(2, imap4.GetRecentCount());

            // Raw's text is all ASCII with CRLF line ends, so its string length equals the size
            // the server reports.
            Assert.Equal(Raw("first", "<first@example.test>").Length, imap4.GetMessageSize(1));
            Assert.Equal("<second@example.test>", imap4.GetMessageID(2));
            var message = imap4.Retrieve(1);
            Assert.Equal("first", message.Subject);
            // Retrieve gives the body with LF line ends, while RetrievePart with "TEXT" returns
            // the raw CRLF text, and a header-only retrieve has an empty body.
            Assert.Equal("the body\n", message.Body);
            Assert.Equal("", imap4.RetrieveHeader(1).Body);
            Assert.Equal("the body\r\n", imap4.RetrievePart(1, "TEXT"));

            // Mask 31 keeps the five low bits, so message 2 reads back 17, the flags it was
            // appended with.
            Assert.Equal(1 | 16, imap4.GetMessageFlags(2) & 31);
            Assert.Equal(0, imap4.SetMessageFlags(1, 2 | 4));
            // The read is unmasked: setting 2 | 4 gives back 38, the set bits plus 32.
            Assert.Equal(2 | 4 | 32, imap4.GetMessageFlags(1));
            Assert.Equal("1", imap4.Search("FLAGGED"));
            // Both messages contain "the body", so the result lists both numbers separated by a
            // space; a search with no match gives an empty string.
            Assert.Equal("1 2", imap4.Search("BODY \"the body\""));
            Assert.Equal("", imap4.Search("SUBJECT nothing"));

            // Messages 1 to 2 are copied first, then message 1 is marked, setting bit 8.
            Assert.Equal(0, imap4.CopyMessages(name + "copy", 1, 2));
            Assert.Equal(0, imap4.Delete(1));
            Assert.Equal(8, imap4.GetMessageFlags(1) & 8);
            Assert.Equal(0, imap4.CloseMailbox());
            // After CloseMailbox the source holds one message, so the marked one is gone, while
            // the copy mailbox still holds both.
            Assert.Equal(0, imap4.ExamineMailbox(name));
            Assert.Equal(1, imap4.GetMessageCount());
            Assert.Equal(0, imap4.ExamineMailbox(name + "copy"));
            Assert.Equal(2, imap4.GetMessageCount());
            Assert.Equal(0, imap4.Ping());
            // Cleanup ignores the results of these deletes.
            imap4.DeleteMailbox(name);
            imap4.DeleteMailbox(name + "copy");
        }

        [Fact]
        public void SendCommandGivesEveryLineOfTheReply()
        {
            imap4.Connect();
            // The reply is split at CRLF into the untagged CAPABILITY line and the tagged
            // completion line, which LastCommandResponse also returns.
            var lines = imap4.SendCommand("CAPABILITY").Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.StartsWith("* CAPABILITY IMAP4rev1", lines[0]);
            Assert.Equal(imap4.LastCommandResponse(), lines[1]);
            Assert.Contains(" OK ", lines[1]);
        }

        [Fact]
        public void AbortEndsARunningCommand()
        {
            imap4.Timeout = 10;
            imap4.Connect();
            var busy = false;
            // IDLE does not complete until the client ends it, so SendCommand blocks; after 500 ms
            // this thread records Busy and calls Abort, which makes SendCommand throw.
            var aborter = new Thread(() =>
            {
                Thread.Sleep(500);
                busy = imap4.Busy;
                imap4.Abort();
            });
            aborter.Start();
            Assert.Throws<COMException>(() => imap4.SendCommand("IDLE"));
            // Join comes before the asserts, so busy holds the value the aborter read while the
            // command was running.
            aborter.Join();
            Assert.True(busy);
            Assert.False(imap4.Busy);
        }

        [Fact]
        public void WrongPasswordRaisesTheServersReply()
        {
            // Only the password is overridden, so the login is refused; the exception message
            // carries the server's NO reply and the control stays disconnected.
            imap4.Password = "wrong";
            var e = Assert.Throws<COMException>(() => imap4.Connect());
            Assert.Contains("NO", e.Message);
            Assert.False(imap4.Connected);
        }

        [Fact]
        public void LogsTheLinesUntilCleared()
        {
            var log = Path.GetTempFileName();
            // Logging and the log path are set before Connect, so the Ping traffic lands in the
            // log and NOOP must appear in it.
            imap4.EnableLogging = true;
            imap4.LogFilePath = log;
            imap4.Connect();
            imap4.Ping();
            Assert.Contains("NOOP", File.ReadAllText(log));
            imap4.ClearLogFile();
            // ClearLogFile empties the file but leaves it in place, since it is read again
            // afterwards.
            Assert.Equal("", File.ReadAllText(log));
            File.Delete(log);
        }

        /// <summary>
        /// The index of the mailbox in the list that GetMailboxCount makes, -1 when it is absent.
        /// </summary>
        private int Find(string mailbox, bool onlySubscribed)
        {
            // Scans from the last index down to 0; an empty list skips the loop and gives -1.
            for (int i = imap4.GetMailboxCount(onlySubscribed) - 1; i >= 0; i--)
            {
                if (imap4.GetMailboxName(i) == mailbox)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string Raw(string subject, string messageID)
        {
            // Headers and body are separated by a blank line, and every line ends in CRLF.
            return "From: sender@example.test\r\nSubject: " + subject + "\r\nMessage-ID: " + messageID + "\r\n\r\nthe body\r\n";
        }
    }
}
