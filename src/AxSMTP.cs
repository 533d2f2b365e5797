/*
 * Hosts an SMTP COM control on a Windows Forms surface through AxHost and relays its send-progress
 * callback as a .NET event. AxSMTP forwards properties and methods to the ISMTP pointer that
 * AttachInterfaces stores in ocx, and throws InvalidActiveXStateException while that pointer is
 * null. CreateSink connects an AxSMTPEventMulticaster to the control's _ISMTPEvents connection
 * point. When the control calls SendProgress, the multicaster packs the arguments into an
 * _ISMTPEvents_SendProgressEvent, raises SendProgressEvent through RaiseOnSendProgressEvent, and
 * writes the event's cancel field back to the control. DetachSink disconnects the sink through the
 * saved cookie.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using AxHost = System.Windows.Forms.AxHost;
using FATHMAILLib;

namespace AxFATHMAILLib
{
    /// <summary>
    /// This attribute and the constructor string carry the same class ID. DefaultEvent makes
    /// SendProgressEvent the event the designer opens when the control is double-clicked.
    /// </summary>
    [AxHost.ClsidAttribute("{32260e7e-23ca-4f42-b284-dee699c49fc3}")]
    [DefaultEvent("SendProgressEvent")]
    [DesignTimeVisible(true)]
    public class AxSMTP : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Null until AttachInterfaces succeeds; each wrapper checks it before forwarding.
        /// </summary>
        private FATHMAILLib.ISMTP ocx = null;

        /// <summary>
        /// Created in CreateSink; it receives callbacks from the control and routes them back to
        /// this instance.
        /// </summary>
        private AxSMTPEventMulticaster eventMulticaster = null;
        /// <summary>
        /// Holds the connection made in CreateSink so that DetachSink can disconnect it; null if
        /// CreateSink failed.
        /// </summary>
        private ConnectionPointCookie cookie;

        /// <summary>
        /// Passes the class ID, without braces, to AxHost, which creates the COM instance from it.
        /// </summary>
        public AxSMTP() : base("32260e7e-23ca-4f42-b284-dee699c49fc3")
        {
        }

        // create the wrappers for each exposed property
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(1)]
        public virtual System.String ServerAddr
        {
            get
            {
                if (ocx == null)
                {
                    // The exception carries the member name and whether the access was a get, a
                    // set or a method call, so the message identifies which access failed.
                    throw new AxHost.InvalidActiveXStateException("ServerAddr", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ServerAddr;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ServerAddr", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.ServerAddr = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(2)]
        public virtual int ServerPort
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ServerPort", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.ServerPort;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ServerPort", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The port is forwarded unchanged; no check for zero or negative values is made
                // here.
                ocx.ServerPort = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(4)]
        public virtual System.String Username
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Username", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Username;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Username", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Username = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(5)]
        public virtual System.String Password
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Password", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Password;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Password", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The value is kept only by the control; the wrapper keeps no copy.
                ocx.Password = value;
            }
        }

        /// <summary>
        /// A read-only property here, unlike the POP3 wrapper's method of the same name; each read
        /// asks the control again.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(6)]
        public virtual System.String LastCommandResponse
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("LastCommandResponse", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LastCommandResponse;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(7)]
        public virtual int TimeoutMS
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("TimeoutMS", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.TimeoutMS;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("TimeoutMS", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // Zero or negative values are not rejected here and reach the control as given.
                ocx.TimeoutMS = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(8)]
        public virtual FATHMAILLib._SMTPLoginMethod LoginMethod
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("LoginMethod", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LoginMethod;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("LoginMethod", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // C# lets an enum variable hold values outside its named members, and such a value
                // would be passed through unchanged as well.
                ocx.LoginMethod = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(12)]
        public virtual int EnableEvents
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("EnableEvents", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.EnableEvents;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("EnableEvents", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // Only forwarded; SendProgressEvent handlers run only when the control actually
                // calls the connected sink.
                ocx.EnableEvents = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(13)]
        public virtual int Busy
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Busy", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Busy;
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(15)]
        public virtual System.String Version
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Version", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Read-only and fetched from the control on every access.
                return ocx.Version;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(17)]
        public virtual int SendProgress
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("SendProgress", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // A value polled from the control on demand, separate from the SendProgressEvent
                // callback below.
                return ocx.SendProgress;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DispIdAttribute(18)]
        public virtual int LastResponseCode
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("LastResponseCode", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LastResponseCode;
            }
        }

        // Event Management
        private _ISMTPEvents_SendProgressEventHandler sendProgressEvent;
        /// <summary>
        /// The accessors keep handlers in sendProgressEvent. Delegate.Combine appends, so a handler
        /// added twice runs twice; Delegate.Remove drops the last matching entry, leaves the list
        /// unchanged if the handler is absent, and yields null once every handler has been removed.
        /// </summary>
        public event _ISMTPEvents_SendProgressEventHandler SendProgressEvent
        {
            add { sendProgressEvent = (_ISMTPEvents_SendProgressEventHandler)System.Delegate.Combine(sendProgressEvent, value); }
            remove { sendProgressEvent = (_ISMTPEvents_SendProgressEventHandler)System.Delegate.Remove(sendProgressEvent, value); }
        }

        public virtual void Send(
            FATHMAILLib.Message msg)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Send", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The Message is handed to the control unchanged; a failing HRESULT surfaces as an
            // exception to the caller.
            ocx.Send(msg);
        }

        public virtual string GetMX(
            System.String domain)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetMX", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The domain string is forwarded as given; the lookup itself happens in the control,
            // the wrapper only relays the result.
            return ocx.GetMX(domain);
        }

        public virtual string GetMXIP(
            System.String domain)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetMXIP", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetMXIP(domain);
        }

        public virtual string GetIPByName(
            System.String hostName)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetIPByName", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Same forwarding pattern as GetMX and GetMXIP, with the host name passed straight
            // through.
            return ocx.GetIPByName(hostName);
        }

        public virtual void Abort()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Abort", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Forwards immediately; the wrapper tracks no send state of its own.
            ocx.Abort();
        }

        public virtual void Connect()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Connect", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.Connect();
        }

        public virtual void Disconnect()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Disconnect", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.Disconnect();
        }

        public virtual int Validate(
            System.String address)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Validate", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // The returned int comes straight from the control and is not interpreted here.
            return ocx.Validate(address);
        }


        /// <summary>
        /// Needs ocx from AttachInterfaces. Any exception is swallowed, leaving cookie null and
        /// SendProgressEvent never raised, while property and method calls still forward.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxSMTPEventMulticaster(this);
                // Connects by the _ISMTPEvents interface type, which AxSMTPEventMulticaster
                // implements, so the control's callbacks land in its SendProgress method.
                cookie = new ConnectionPointCookie(ocx, eventMulticaster, typeof(FATHMAILLib._ISMTPEvents));
            }
            catch (Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            try
            {
                // If CreateSink never stored a cookie, this throws and the catch drops the
                // exception, so teardown continues.
                cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // If the hosted object does not support ISMTP, the cast fails, the exception is
                // dropped, and ocx stays null.
                ocx = (FATHMAILLib.ISMTP)GetOcx();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Internal, so the multicaster in this assembly can raise the event. The null check skips
        /// the call when no handler is attached. Handlers run in list order, synchronously on the
        /// thread that delivered the COM callback, and all of them share the same event object.
        /// </summary>
        internal void RaiseOnSendProgressEvent(object sender, _ISMTPEvents_SendProgressEvent e)
        {
            if (sendProgressEvent != null)
            {
                sendProgressEvent(sender, e);
            }
        }



    } // AxSMTP 
    /// <summary>
    /// Mutable holder for one SendProgress callback. Handlers may change its fields, and the
    /// multicaster reads cancel back after they all return.
    /// </summary>
    public class _ISMTPEvents_SendProgressEvent
    {
        public int currentBytes;

        public int totalBytes;

        /// <summary>
        /// Starts as the value the control passed in; whatever value the last handler to write it
        /// leaves here is what the control receives.
        /// </summary>
        public int cancel;

        public _ISMTPEvents_SendProgressEvent(
                        int currentBytes,
                        int totalBytes,
                        int cancel)
        {
            this.currentBytes = currentBytes;
            this.totalBytes = totalBytes;
            this.cancel = cancel;
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class AxSMTPEventMulticaster : FATHMAILLib._ISMTPEvents
    {

        private AxSMTP parent;

        public AxSMTPEventMulticaster(AxSMTP parent)
        {
            this.parent = parent;
        }
        /// <summary>
        /// Called by the control through the connection point. The ref parameter is what lets a
        /// handler's choice flow back to the control.
        /// </summary>
        public virtual void SendProgress(int currentBytes, int totalBytes, ref int cancel)
        {
            _ISMTPEvents_SendProgressEvent e = new _ISMTPEvents_SendProgressEvent(currentBytes, totalBytes, cancel);

            // The owning AxSMTP is passed as sender, so handlers see the control rather than this
            // sink.
            parent.RaiseOnSendProgressEvent(parent, e);

            // Example: the control passes cancel 0 and one handler sets e.cancel to 1, so 1 is
            // written back here. With no handlers attached, e.cancel keeps the incoming 0.
            cancel = e.cancel;
        }
    }// AxSMTPEventMulticaster

}
