/*
 * Sends one plain-text message from the account to itself over SMTP with AUTH LOGIN on the
 * loopback address. It then lists that account's messages by subject over POP3, and over IMAP4
 * lists its mailboxes, counts INBOX and searches INBOX for the subject. Each control is activated
 * before any property is set and released before it is disposed. Returns 2 on a wrong argument
 * count and 0 once every step has run.
 */
using System;
using AxHost = System.Windows.Forms.AxHost;
using AxFATHMAILLib;
using FATHMAILLib;

namespace Example
{
    /// <summary>
    /// Sends a message to an account of stubs/servers through AxSMTP, then reads that mailbox
    /// through AxPOP3 and AxIMAP4.
    /// </summary>
    internal static class Program
    {
        // The ports of stubs/servers.conf.
        private const int SubmissionPort = 10587;
        private const int Pop3Port = 10110;
        private const int ImapPort = 10143;

        private static int Main(string[] args)
        {
            // Exactly four arguments are required; otherwise nothing connects.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: mono Example.exe ACCOUNT PASSWORD SUBJECT BODY");
                return 2;
            }
            string account = args[0], password = args[1], subject = args[2], body = args[3];
            var smtp = new AxSMTP();
            var pop3 = new AxPOP3();
            var imap4 = new AxIMAP4();
            // Typed as AxHost so that the same loops activate and release all three controls.
            var controls = new AxHost[] { smtp, pop3, imap4 };
            foreach (var control in controls)
            {
                // This must precede any property access, since the wrapper forwards its members to
                // the object that Activate stores.
                ComActivation.Activate(control);
            }

            smtp.ServerAddr = "127.0.0.1";
            smtp.ServerPort = SubmissionPort;
            smtp.Username = account;
            smtp.Password = password;
            smtp.LoginMethod = _SMTPLoginMethod.AuthLogin;
            // Without this flag set, the SendProgress handler below is never called.
            smtp.EnableEvents = 1;
            smtp.SendProgressEvent += (sender, e) => Console.WriteLine("SMTP: sent {0} of {1} bytes", e.currentBytes, e.totalBytes);
            smtp.Connect();
            smtp.Send(new Message { From = account, To = account, Subject = subject, Body = body });
            smtp.Disconnect();

            pop3.ServerAddr = "127.0.0.1";
            pop3.ServerPort = Pop3Port;
            pop3.Username = account;
            pop3.Password = password;
            pop3.Connect();
            int count = pop3.GetMessageCount();
            Console.WriteLine("POP3: {0} messages", count);
            // POP3 numbers messages from 1, so a count of 3 visits 1, 2 and 3.
            for (int i = 1; i <= count; i++)
            {
                Console.WriteLine("POP3: message {0}: {1}", i, pop3.RetrieveHeader(i).Subject);
            }
            pop3.Disconnect();

            imap4.ServerAddr = "127.0.0.1";
            imap4.ServerPort = ImapPort;
            imap4.Username = account;
            imap4.Password = password;
            imap4.Connect();
            // Mailbox indexes count from 0. GetMailboxCount(false) lists every mailbox, not only
            // subscribed ones, and fills the list that GetMailboxName reads, so it must run first.
            for (int i = 0, n = imap4.GetMailboxCount(false); i < n; i++)
            {
                Console.WriteLine("IMAP4: mailbox {0}", imap4.GetMailboxName(i));
            }
            // GetMessageCount returns the EXISTS value reported by this select, so the select must
            // come first.
            imap4.SelectMailbox("INBOX");
            Console.WriteLine("IMAP4: INBOX holds {0} messages", imap4.GetMessageCount());
            // Search gives matching message numbers separated by spaces, such as "1 4", or "" when
            // none match.
            Console.WriteLine("IMAP4: the subject is in messages {0}", imap4.Search("SUBJECT \"" + subject + "\""));
            imap4.Disconnect();

            foreach (var control in controls)
            {
                // Release clears the stored object and sink so that Dispose works.
                ComActivation.Release(control);
                control.Dispose();
            }
            return 0;
        }
    }
}
