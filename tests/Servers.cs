/*
 * Servers.conf, found beside the test binaries, is read once into a key-value map, which supplies
 * the account, the password, the port numbers and the Maildir path under the STATE directory.
 * Activated creates and activates a control and then sets the address, port and credentials
 * through dynamic, since the AxHost constraint has no such members; Release undoes the activation
 * before disposing. The Maildir helpers let tests deliver mail by writing files into new, and let
 * them clear or read the files in new and cur.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FATHMAILLib;

namespace AxFATHMAILLib.Tests
{
    /// <summary>
    /// The servers that stubs/servers started, as servers.conf describes them, and the test
    /// account's Maildir.
    /// </summary>
    internal static class Servers
    {
        /// <summary>
        /// Lines starting with # or without = are skipped; a value ends at its second =, so "A=b=c"
        /// gives value "b", and a repeated key makes ToDictionary throw when the type initializes.
        /// </summary>
        private static readonly Dictionary<string, string> Conf = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "servers.conf"))
            .Where(l => !l.StartsWith("#") && l.Contains("="))
            .ToDictionary(l => l.Split('=')[0], l => l.Split('=')[1]);

        public static readonly string Account = Conf["ACCOUNT"];
        public static readonly string Password = Conf["PASSWORD"];
        private static readonly string Maildir = Path.Combine(Conf["STATE"], "home", Account, "Maildir");

        public static int Port(string name)
        {
            // A missing key throws KeyNotFoundException, and a value that is not a number throws
            // from int.Parse.
            return int.Parse(Conf[name + "_PORT"]);
        }

        public static T Activated<T>(string port) where T : AxHost, new()
        {
            var control = new T();
            // Activation must come before the property sets, which throw on a control that is not
            // yet active.
            ComActivation.Activate(control);
            dynamic mail = control;
            mail.ServerAddr = "127.0.0.1";
            mail.ServerPort = Port(port);
            mail.Username = Account;
            mail.Password = Password;
            return control;
        }

        public static void Release(AxHost control)
        {
            // COM activation is released before Dispose tears down the control.
            ComActivation.Release(control);
            control.Dispose();
        }

        public static void EmptyMailbox()
        {
            foreach (var file in Mail())
            {
                File.Delete(file);
            }
        }

        public static void Deliver(string subject, string body)
        {
            // A fresh GUID per file keeps deliveries from overwriting each other, and writing into
            // new makes the file an unread message; LF in the body becomes CRLF.
            var name = Path.Combine(Maildir, "new", Guid.NewGuid().ToString("N"));
            File.WriteAllText(name, "From: sender@example.test\r\nTo: " + Account + "\r\nSubject: " + subject
                + "\r\nMessage-ID: <" + Guid.NewGuid() + "@example.test>\r\n\r\n" + body.Replace("\n", "\r\n") + "\r\n");
        }

        /// <summary>
        /// The texts of the messages in INBOX that contain text, waiting up to five seconds for one.
        /// </summary>
        public static string[] Arrived(string text)
        {
            // 50 tries with 100 ms sleeps give about five seconds; a hit on the first try returns
            // at once, and no hit returns an empty array.
            for (int i = 0; i < 50; i++)
            {
                var found = Mail().Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray();
                if (found.Length > 0)
                {
                    return found;
                }
                Thread.Sleep(100);
            }
            return new string[0];
        }

        private static IEnumerable<string> Mail()
        {
            // Both new and cur are read, since a Maildir message moves from new to cur once a
            // client has seen it.
            return Directory.GetFiles(Path.Combine(Maildir, "new")).Concat(Directory.GetFiles(Path.Combine(Maildir, "cur")));
        }
    }
}
