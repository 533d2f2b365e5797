/*
 * Hosts an ActiveX IMAP4 mail control as a Windows Forms control by deriving from AxHost.
 * AttachInterfaces casts the hosted object to the control's interface and stores it in ocx. Every
 * property and method then checks ocx and forwards the call unchanged, throwing
 * InvalidActiveXStateException while ocx is null. CreateSink uses ocx to connect an event
 * multicaster through a connection point, so it needs AttachInterfaces to have set ocx first.
 * DetachSink later disconnects that same cookie, and all three hooks swallow any exception they
 * hit.
 */
namespace AxFATHMAILLib {
	using System;
	using System.Windows;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// The class id here and the string passed to the base constructor are the same; both must
	/// change together or the host would create a different COM class than the one this wrapper
	/// casts to.
	/// </summary>
	[System.Windows.Forms.AxHost.ClsidAttribute("{cdcfba0f-660d-4e58-9b2c-fb71164a9f9c}")] 
	[System.ComponentModel.DesignTimeVisible(true)] 
	public class AxIMAP4 : System.Windows.Forms.AxHost {
		/// <summary>
		/// Stays null until AttachInterfaces succeeds, and every member below guards on it before
		/// touching the control.
		/// </summary>
		private FATHMAILLib.IIMAP4 ocx;

		/// <summary>
		/// Held in a field so the sink object passed to the connection point stays referenced for
		/// as long as the connection is open.
		/// </summary>
		private AxIMAP4EventMulticaster eventMulticaster;

		/// <summary>
		/// Set only in CreateSink and used only by DetachSink; if CreateSink failed it is still
		/// null, and the resulting exception in DetachSink is caught there.
		/// </summary>
		private AxHost.ConnectionPointCookie cookie;

		/// <summary>
		/// Only records the class id with AxHost; the control is not created yet, so ocx is null
		/// and any member called now throws.
		/// </summary>
		public AxIMAP4() : 
				base("cdcfba0f-660d-4e58-9b2c-fb71164a9f9c") {
		}
		
		/// <summary>
		/// Hidden serialization keeps the designer from writing this value into generated code, so
		/// it must be set at run time; the same holds for every property below.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		[DispId(1)] 
		public virtual string ServerAddr {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ServerAddr", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.ServerAddr;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ServerAddr", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.ServerAddr = value;
			}
		}
		
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		[DispId(2)] 
		public virtual int ServerPort {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ServerPort", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.ServerPort;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("ServerPort", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.ServerPort = value;
			}
		}
		
		[DispId(3)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual string Username {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Username", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Username;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Username", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.Username = value;
			}
		}
		
		[DispId(4)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual string Password {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Password", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Password;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Password", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.Password = value;
			}
		}
		
		[DispId(14)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual int Timeout {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Timeout", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Timeout;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Timeout", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.Timeout = value;
			}
		}
		
		[DispId(17)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual bool Connected {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Connected", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Connected;
			}
		}

		[DispId(26)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual bool EnableLogging {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EnableLogging", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.EnableLogging;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EnableLogging", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.EnableLogging = value;
			}
		}
		
		[DispId(28)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual string LogFilePath {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("LogFilePath", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.LogFilePath;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("LogFilePath", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.LogFilePath = value;
			}
		}
		
		[DispId(30)] 
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		public virtual bool EnableEvents {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EnableEvents", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.EnableEvents;
			}
			set {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("EnableEvents", AxHost.ActiveXInvokeKind.PropertySet);
				}
				this.ocx.EnableEvents = value;
			}
		}
		
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)] 
		[DispId(31)] 
		public virtual bool Busy {
			get {
				if ((this.ocx == null)) {
					throw new AxHost.InvalidActiveXStateException("Busy", AxHost.ActiveXInvokeKind.PropertyGet);
				}
				return this.ocx.Busy;
			}
		}
		
		public virtual void ClearLogFile() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("ClearLogFile", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.ClearLogFile();
		}
		
		/// <summary>
		/// The command string and the returned response text are passed through unparsed.
		/// </summary>
		public virtual string SendCommand(string cmdString) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("SendCommand", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.SendCommand(cmdString);
		}
		
		/// <summary>
		/// The first and last message numbers go to the control as given; no ordering or range
		/// check happens here.
		/// </summary>
		public virtual int CopyMessages(string destMailboxName, int first, int last) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("CopyMessages", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.CopyMessages(destMailboxName, first, last);
		}
		
		public virtual int GetMessageFlags(int msgNo) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMessageFlags", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMessageFlags(msgNo);
		}
		
		/// <summary>
		/// Flags travel as a plain int in both directions; their bit meanings are defined by the
		/// control.
		/// </summary>
		public virtual int SetMessageFlags(int msgNo, int flags) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("SetMessageFlags", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.SetMessageFlags(msgNo, flags);
		}
		
		public virtual int AppendMessage(string mailboxName, string msg, string date, int flags) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("AppendMessage", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.AppendMessage(mailboxName, msg, date, flags);
		}
		
		/// <summary>
		/// The returned count sets the valid range for the index taken by GetMailboxName,
		/// GetMailboxDelimiter and GetMailboxFlags.
		/// </summary>
		public virtual int GetMailboxCount(bool bOnlySubscribed) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMailboxCount", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMailboxCount(bOnlySubscribed);
		}
		
		public virtual string GetMailboxName(int mailboxIndex) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMailboxName", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMailboxName(mailboxIndex);
		}
		
		public virtual string GetMailboxDelimiter(int mailboxIndex) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMailboxDelimiter", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMailboxDelimiter(mailboxIndex);
		}
		
		public virtual int GetMailboxFlags(int mailboxIndex) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMailboxFlags", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMailboxFlags(mailboxIndex);
		}
		
		/// <summary>
		/// Forwarded like the others, so it also throws when ocx is null rather than doing nothing.
		/// </summary>
		public virtual void Abort() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Abort", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.Abort();
		}
		
		public virtual int CloseMailbox() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("CloseMailbox", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.CloseMailbox();
		}
		
		/// <summary>
		/// Returns the control's result as one string; any splitting into message numbers is left
		/// to the caller.
		/// </summary>
		public virtual string Search(string searchCriteria) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Search", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Search(searchCriteria);
		}
		
		public virtual void Connect() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Connect", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.Connect();
		}
		
		public virtual void Disconnect() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Disconnect", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			this.ocx.Disconnect();
		}
		
		public virtual string LastCommandResponse() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("LastCommandResponse", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.LastCommandResponse();
		}
		
		/// <summary>
		/// SelectMailbox and ExamineMailbox both take a mailbox name and return the control's int
		/// result unchanged.
		/// </summary>
		public virtual int SelectMailbox(string mailboxName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("SelectMailbox", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.SelectMailbox(mailboxName);
		}
		
		public virtual int GetMessageCount() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMessageCount", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMessageCount();
		}
		
		public virtual int GetMessageSize(int msgNo) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMessageSize", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMessageSize(msgNo);
		}
		
		public virtual int Delete(int msgNo) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Delete", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Delete(msgNo);
		}
		
		/// <summary>
		/// Returns the control's Message object directly without wrapping it.
		/// </summary>
		public virtual FATHMAILLib.Message RetrieveHeader(int msgNo) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("RetrieveHeader", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.RetrieveHeader(msgNo);
		}
		
		public virtual FATHMAILLib.Message Retrieve(int msgNo) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Retrieve", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Retrieve(msgNo);
		}
		
		public virtual string RetrievePart(int msgNo, string part) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("RetrievePart", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.RetrievePart(msgNo, part);
		}
		
		public virtual string GetMessageID(int msgNo) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetMessageID", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetMessageID(msgNo);
		}
		
		public virtual int Ping() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Ping", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Ping();
		}
		
		public virtual int GetRecentCount() {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("GetRecentCount", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.GetRecentCount();
		}
		
		public virtual int ExamineMailbox(string mailboxName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("ExamineMailbox", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.ExamineMailbox(mailboxName);
		}
		
		public virtual int CreateMailbox(string mailboxName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("CreateMailbox", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.CreateMailbox(mailboxName);
		}
		
		public virtual int DeleteMailbox(string mailboxName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("DeleteMailbox", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.DeleteMailbox(mailboxName);
		}
		
		public virtual int RenameMailbox(string oldName, string newName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("RenameMailbox", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.RenameMailbox(oldName, newName);
		}
		
		public virtual int Subscribe(string mailboxName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Subscribe", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Subscribe(mailboxName);
		}
		
		public virtual int Unsubscribe(string mailboxName) {
			if ((this.ocx == null)) {
				throw new AxHost.InvalidActiveXStateException("Unsubscribe", AxHost.ActiveXInvokeKind.MethodInvoke);
			}
			return this.ocx.Unsubscribe(mailboxName);
		}

		/// <summary>
		/// Runs after the control exists; any failure is caught and ignored, leaving no event
		/// connection and cookie null.
		/// </summary>
		protected override void CreateSink() {
			// Create a new instance of our event multicaster
			try {
				eventMulticaster = new AxIMAP4EventMulticaster(this);
				// Uses ocx as the event source, so if AttachInterfaces left ocx null this
				// constructor call fails and the catch hides it.
				cookie = new AxHost.ConnectionPointCookie(this.ocx, eventMulticaster, typeof(FATHMAILLib._IIMAP4Events));
			}
			catch (System.Exception) {
			}
		}
		
		/// <summary>
		/// Exceptions from Disconnect, including the one raised when cookie was never set, are
		/// caught so teardown continues.
		/// </summary>
		protected override void DetachSink() {
			try {
				cookie.Disconnect();
			}
			catch (System.Exception) {
			}
		}
		
		protected override void AttachInterfaces() {
			try {
				// If the hosted object does not implement the interface the cast throws, the catch
				// leaves ocx null, and every member then throws InvalidActiveXStateException.
				this.ocx = (FATHMAILLib.IIMAP4)this.GetOcx();
			}
			catch (System.Exception) {
			}
		}
	}
}
