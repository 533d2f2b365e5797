// Part of the working replacement of the FATHMAILLib COM type library (see README): the IMAP4
// coclass, which speaks IMAP4rev1 with tagged commands over the shared line connection.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace FATHMAILLib
{
    [Guid("cdcfba0f-660d-4e58-9b2c-fb71164a9f9c")]
    public class IMAP4 : LineConnection, IIMAP4
    {
        /// <summary>
        /// Each flag's bit is 1 shifted by its place here; Recent is only reported.
        /// </summary>
        private static readonly string[] MessageFlags = { @"\Seen", @"\Answered", @"\Flagged", @"\Deleted", @"\Draft", @"\Recent" };
        private static readonly string[] MailboxFlags = { @"\Noinferiors", @"\Noselect", @"\Marked", @"\Unmarked", @"\HasChildren", @"\HasNoChildren" };

        private int tag;
        private int exists;
        private int recent;
        private string lastResponse = "";
        private List<string> untagged = new List<string>();
        private List<Match> mailboxes = new List<Match>();

        /// <summary>
        /// Seconds that each read and write may take.
        /// </summary>
        public int Timeout { get; set; } = 30;

        public bool Connected { get; private set; }

        public bool EnableLogging
        {
            get { return logging; }
            set { logging = value; }
        }

        public bool EnableEvents { get; set; }

        public bool Busy
        {
            get { return IsBusy; }
        }

        public void Connect()
        {
            Run(() =>
            {
                Open(false, Timeout * 1000);
                lastResponse = ReadLine();
                if (!lastResponse.StartsWith("* OK") || Command("LOGIN " + Quote(Username) + " " + Quote(Password)) != 0)
                {
                    throw new COMException(lastResponse);
                }
                Connected = true;
            });
        }

        public void Disconnect()
        {
            Run(() =>
            {
                Command("LOGOUT");
                Close();
                Connected = false;
            });
        }

        public void ClearLogFile()
        {
            File.WriteAllText(LogFilePath, "");
        }

        /// <summary>
        /// Every line of the reply, untagged and tagged, as received.
        /// </summary>
        public string SendCommand(string cmdString)
        {
            return Run(() =>
            {
                Command(cmdString);
                return string.Join("\r\n", untagged.Concat(new[] { lastResponse }));
            });
        }

        public string LastCommandResponse()
        {
            return lastResponse;
        }

        public int SelectMailbox(string mailboxName)
        {
            return Run(() => Command("SELECT " + Quote(mailboxName)));
        }

        public int ExamineMailbox(string mailboxName)
        {
            return Run(() => Command("EXAMINE " + Quote(mailboxName)));
        }

        /// <summary>
        /// Expunges the messages flagged Deleted.
        /// </summary>
        public int CloseMailbox()
        {
            return Run(() => Command("CLOSE"));
        }

        public int CreateMailbox(string mailboxName)
        {
            return Run(() => Command("CREATE " + Quote(mailboxName)));
        }

        public int DeleteMailbox(string mailboxName)
        {
            return Run(() => Command("DELETE " + Quote(mailboxName)));
        }

        public int RenameMailbox(string oldName, string newName)
        {
            return Run(() => Command("RENAME " + Quote(oldName) + " " + Quote(newName)));
        }

        public int Subscribe(string mailboxName)
        {
            return Run(() => Command("SUBSCRIBE " + Quote(mailboxName)));
        }

        public int Unsubscribe(string mailboxName)
        {
            return Run(() => Command("UNSUBSCRIBE " + Quote(mailboxName)));
        }

        public int Ping()
        {
            return Run(() => Command("NOOP"));
        }

        public int CopyMessages(string destMailboxName, int first, int last)
        {
            return Run(() => Command("COPY " + first + ":" + last + " " + Quote(destMailboxName)));
        }

        public int SetMessageFlags(int msgNo, int flags)
        {
            return Run(() => Command("STORE " + msgNo + " FLAGS (" + FlagNames(flags) + ")"));
        }

        /// <summary>
        /// Flags the message Deleted; it goes at CloseMailbox.
        /// </summary>
        public int Delete(int msgNo)
        {
            return Run(() => Command("STORE " + msgNo + @" +FLAGS (\Deleted)"));
        }

        /// <summary>
        /// date is an IMAP date-time such as "13-Dec-2026 10:00:00 +0000", left out when empty.
        /// </summary>
        public int AppendMessage(string mailboxName, string msg, string date, int flags)
        {
            var when = string.IsNullOrEmpty(date) ? "" : " " + Quote(date);
            return Run(() => Command("APPEND " + Quote(mailboxName) + " (" + FlagNames(flags) + ")" + when, Encoding.UTF8.GetBytes(msg)));
        }

        /// <summary>
        /// The message numbers found, separated by spaces, "" when none.
        /// </summary>
        public string Search(string searchCriteria)
        {
            return Run(() =>
            {
                Command("SEARCH " + searchCriteria);
                return string.Join(" ", untagged.Where(l => l.StartsWith("* SEARCH")).Select(l => l.Substring(8).Trim()));
            });
        }

        /// <summary>
        /// EXISTS of the selected mailbox as the server last reported it.
        /// </summary>
        public int GetMessageCount()
        {
            return exists;
        }

        public int GetRecentCount()
        {
            return recent;
        }

        public int GetMessageSize(int msgNo)
        {
            return Run(() => int.Parse(Fetch(msgNo, "RFC822.SIZE", @"RFC822\.SIZE (\d+)").Groups[1].Value));
        }

        public int GetMessageFlags(int msgNo)
        {
            return Run(() => Bits(Fetch(msgNo, "FLAGS", @"FLAGS \(([^)]*)\)").Groups[1].Value, MessageFlags));
        }

        public string GetMessageID(int msgNo)
        {
            var header = RetrievePart(msgNo, "HEADER.FIELDS (MESSAGE-ID)");
            return header.Substring(header.IndexOf(':') + 1).Trim();
        }

        public Message Retrieve(int msgNo)
        {
            return Message.Parse(RetrievePart(msgNo, ""));
        }

        public Message RetrieveHeader(int msgNo)
        {
            return Message.Parse(RetrievePart(msgNo, "HEADER"));
        }

        /// <summary>
        /// The text of body section part ("1", "HEADER", "TEXT", ...), "" for the whole message.
        /// </summary>
        public string RetrievePart(int msgNo, string part)
        {
            return Run(() =>
            {
                var literal = Fetch(msgNo, "BODY.PEEK[" + part + "]", @"\{(\d+)\}\r\n([\s\S]*)");
                return literal == null ? "" : literal.Groups[2].Value.Substring(0, int.Parse(literal.Groups[1].Value));
            });
        }

        /// <summary>
        /// LIST "" "*", or LSUB when bOnlySubscribed, keeping the list that GetMailboxName,
        /// GetMailboxDelimiter and GetMailboxFlags read, counted from 0.
        /// </summary>
        public int GetMailboxCount(bool bOnlySubscribed)
        {
            return Run(() =>
            {
                Command((bOnlySubscribed ? "LSUB" : "LIST") + " \"\" \"*\"");
                mailboxes = untagged.Select(l => Regex.Match(l, @"^\* (?:LIST|LSUB) \(([^)]*)\) (?:NIL|""\\?(.)"") (.*)$")).Where(m => m.Success).ToList();
                return mailboxes.Count;
            });
        }

        public string GetMailboxName(int mailboxIndex)
        {
            var name = mailboxes[mailboxIndex].Groups[3].Value;
            return name.StartsWith("\"") ? Regex.Replace(name.Substring(1, name.Length - 2), @"\\(.)", "$1") : name;
        }

        public string GetMailboxDelimiter(int mailboxIndex)
        {
            return mailboxes[mailboxIndex].Groups[2].Value;
        }

        public int GetMailboxFlags(int mailboxIndex)
        {
            return Bits(mailboxes[mailboxIndex].Groups[1].Value, MailboxFlags);
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static int Bits(string flags, string[] names)
        {
            var set = flags.Split(' ');
            return names.Select((name, i) => set.Contains(name, System.StringComparer.OrdinalIgnoreCase) ? 1 << i : 0).Sum();
        }

        private static string FlagNames(int flags)
        {
            return string.Join(" ", MessageFlags.Take(5).Where((name, i) => (flags & 1 << i) != 0));
        }

        /// <summary>
        /// FETCH msgNo (item), giving the first match of pattern in the reply, null when none.
        /// </summary>
        private Match Fetch(int msgNo, string item, string pattern)
        {
            if (Command("FETCH " + msgNo + " (" + item + ")") != 0)
            {
                throw new COMException(lastResponse);
            }
            return untagged.Select(l => Regex.Match(l, pattern)).FirstOrDefault(m => m.Success);
        }

        /// <summary>
        /// Sends a tagged command, with a literal after the server's go-ahead when one is given,
        /// and reads the reply up to its tagged line: 0 for OK, -1 for NO or BAD.
        /// </summary>
        private int Command(string command, byte[] literal = null)
        {
            var id = "A" + ++tag;
            untagged = new List<string>();
            WriteLine(id + " " + command + (literal == null ? "" : " {" + literal.Length + "}"));
            while (true)
            {
                var line = ReadResponse();
                if (line.StartsWith("+") && literal != null)
                {
                    WriteBytes(literal, 0, literal.Length);
                    WriteLine("");
                    literal = null;
                }
                else if (line.StartsWith(id + " "))
                {
                    lastResponse = line;
                    return line.StartsWith(id + " OK") ? 0 : -1;
                }
                else
                {
                    untagged.Add(line);
                    var count = Regex.Match(line, @"^\* (\d+) (EXISTS|RECENT)");
                    if (count.Success && count.Groups[2].Value == "EXISTS")
                    {
                        exists = int.Parse(count.Groups[1].Value);
                    }
                    else if (count.Success)
                    {
                        recent = int.Parse(count.Groups[1].Value);
                    }
                }
            }
        }

        /// <summary>
        /// One response line, with each literal {n} it announces read by its byte count and kept
        /// in the line after "{n}\r\n".
        /// </summary>
        private string ReadResponse()
        {
            var line = ReadLine();
            Match literal;
            while ((literal = Regex.Match(line, @"\{(\d+)\}$")).Success)
            {
                line += "\r\n" + ReadChars(int.Parse(literal.Groups[1].Value)) + ReadLine();
            }
            return line;
        }
    }
}
