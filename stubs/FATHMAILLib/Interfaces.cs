// Part of the working replacement of the FATHMAILLib COM type library (see README): the
// interfaces that the AxFATHMAILLib wrappers call, with the names and types that they use.
namespace FATHMAILLib
{
    public enum _SMTPLoginMethod
    {
        NoLogin = 0,
        AuthPlain = 1,
        AuthLogin = 2
    }

    public interface _ISMTPEvents
    {
        void SendProgress(int currentBytes, int totalBytes, ref int cancel);
    }

    public interface _IPOP3Events
    {
    }

    public interface _IIMAP4Events
    {
    }

    public interface ISMTP
    {
        string ServerAddr { get; set; }
        int ServerPort { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string LastCommandResponse { get; }
        int TimeoutMS { get; set; }
        _SMTPLoginMethod LoginMethod { get; set; }
        int EnableEvents { get; set; }
        int Busy { get; }
        string Version { get; }
        int SendProgress { get; }
        int LastResponseCode { get; }
        void Send(Message msg);
        string GetMX(string domain);
        string GetMXIP(string domain);
        string GetIPByName(string hostName);
        void Abort();
        void Connect();
        void Disconnect();
        int Validate(string address);
    }

    public interface IPOP3
    {
        string ServerAddr { get; set; }
        int ServerPort { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        int Timeout { get; set; }
        int Connected { get; }
        int Busy { get; }
        int EnableLogging { get; set; }
        string LogFilePath { get; set; }
        int EnableEvents { get; set; }
        int SSL { get; set; }
        void Connect();
        void Disconnect();
        string LastCommandResponse();
        void Delete(int msgNo);
        Message Retrieve(int msgNo);
        Message RetrieveHeader(int msgNo);
        int GetMessageCount();
        int GetMessageSize(int msgNo);
        string GetMessageID(int msgNo);
        void Reset();
        Message RetrieveTop(int msgNo, int lines);
    }

    public interface IIMAP4
    {
        string ServerAddr { get; set; }
        int ServerPort { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        int Timeout { get; set; }
        bool Connected { get; }
        bool EnableLogging { get; set; }
        string LogFilePath { get; set; }
        bool EnableEvents { get; set; }
        bool Busy { get; }
        void ClearLogFile();
        string SendCommand(string cmdString);
        int CopyMessages(string destMailboxName, int first, int last);
        int GetMessageFlags(int msgNo);
        int SetMessageFlags(int msgNo, int flags);
        int AppendMessage(string mailboxName, string msg, string date, int flags);
        int GetMailboxCount(bool bOnlySubscribed);
        string GetMailboxName(int mailboxIndex);
        string GetMailboxDelimiter(int mailboxIndex);
        int GetMailboxFlags(int mailboxIndex);
        void Abort();
        int CloseMailbox();
        string Search(string searchCriteria);
        void Connect();
        void Disconnect();
        string LastCommandResponse();
        int SelectMailbox(string mailboxName);
        int GetMessageCount();
        int GetMessageSize(int msgNo);
        int Delete(int msgNo);
        Message RetrieveHeader(int msgNo);
        Message Retrieve(int msgNo);
        string RetrievePart(int msgNo, string part);
        string GetMessageID(int msgNo);
        int Ping();
        int GetRecentCount();
        int ExamineMailbox(string mailboxName);
        int CreateMailbox(string mailboxName);
        int DeleteMailbox(string mailboxName);
        int RenameMailbox(string oldName, string newName);
        int Subscribe(string mailboxName);
        int Unsubscribe(string mailboxName);
    }
}
