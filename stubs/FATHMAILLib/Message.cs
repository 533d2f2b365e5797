// Part of the working replacement of the FATHMAILLib COM type library (see README): the mail that
// the controls send and retrieve, composed and parsed with MimeKit.
using System.IO;
using MimeKit;

namespace FATHMAILLib
{
    public class Message
    {
        public string From { get; set; } = "";

        /// <summary>
        /// One or more addresses separated by commas.
        /// </summary>
        public string To { get; set; } = "";

        public string Subject { get; set; } = "";

        /// <summary>
        /// Plain text.
        /// </summary>
        public string Body { get; set; } = "";

        internal MimeMessage ToMime()
        {
            var mime = new MimeMessage();
            mime.From.AddRange(InternetAddressList.Parse(From));
            mime.To.AddRange(InternetAddressList.Parse(To));
            mime.Subject = Subject;
            mime.Body = new TextPart("plain") { Text = Body };
            return mime;
        }

        /// <summary>
        /// Parses a message read off the wire, one char a byte.
        /// </summary>
        internal static Message Parse(string raw)
        {
            var mime = MimeMessage.Load(new MemoryStream(LineConnection.Latin1.GetBytes(raw)));
            return new Message
            {
                From = mime.From.ToString(),
                To = mime.To.ToString(),
                Subject = mime.Subject ?? "",
                Body = mime.TextBody ?? ""
            };
        }
    }
}
