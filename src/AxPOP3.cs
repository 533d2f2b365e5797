/*
 * Hosts a POP3 COM control on a Windows Forms surface through AxHost and forwards every property
 * and method to the IPOP3 interface pointer kept in ocx. AxHost calls AttachInterfaces once the
 * underlying object exists, and that call fills ocx. Until then, or if the cast fails, each
 * wrapper throws InvalidActiveXStateException naming itself and the kind of access. CreateSink
 * connects an AxPOP3EventMulticaster to the control's _IPOP3Events connection point and keeps the
 * returned cookie, which DetachSink later uses to disconnect it.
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
    /// The constructor passes the same class ID to AxHost, without braces; keep this attribute and
    /// that string identical.
    /// </summary>
    [AxHost.ClsidAttribute("{f2a0295f-273d-487d-80c9-275a5a3d72d1}")]
    [DesignTimeVisible(true)]
    public class AxPOP3 : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Null until AttachInterfaces casts the hosted object. Every wrapper tests it first, so a
        /// call made before the control exists, or after a failed cast, throws
        /// InvalidActiveXStateException rather than a NullReferenceException.
        /// </summary>
        private FATHMAILLib.IPOP3 ocx = null;

        /// <summary>
        /// Sink object created in CreateSink and handed to the connection point for _IPOP3Events.
        /// </summary>
        private AxPOP3EventMulticaster eventMulticaster = null;
        /// <summary>
        /// Set only by CreateSink and read only by DetachSink; stays null if CreateSink threw
        /// before the connection was made.
        /// </summary>
        private ConnectionPointCookie cookie;

        /// <summary>
        /// AxHost receives the class ID here and creates the COM instance from it; no state of this
        /// class is touched until AttachInterfaces runs.
        /// </summary>
        public AxPOP3() : base("f2a0295f-273d-487d-80c9-275a5a3d72d1")
        {
        }

        // create the wrappers for each exposed property
        [DispIdAttribute(1)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual System.String ServerAddr
        {
            get
            {
                // Same pattern for every member of this class: check ocx, throw with the member
                // name and access kind, otherwise forward the call unchanged. Nothing is cached or
                // validated on the .NET side.
                if (ocx == null)
                {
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

        /// <summary>
        /// The DispId values match the dispatch IDs of the COM interface. Hidden serialization
        /// keeps the designer from writing these properties into generated code, so they must be
        /// set in code at run time, after the control has been created.
        /// </summary>
        [DispIdAttribute(2)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
                // No range check happens here; zero, negative or out-of-range ports reach the
                // control exactly as given.
                ocx.ServerPort = value;
            }
        }

        [DispIdAttribute(3)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

        [DispIdAttribute(4)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
                // The password lives only in the COM object; this class holds no field for it.
                ocx.Password = value;
            }
        }

        [DispIdAttribute(8)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int Timeout
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Timeout", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Timeout;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Timeout", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.Timeout = value;
            }
        }

        /// <summary>
        /// Getter only, so callers can read this int but cannot assign it through the wrapper.
        /// </summary>
        [DispIdAttribute(17)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int Connected
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Connected", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.Connected;
            }
        }

        /// <summary>
        /// Read-only like Connected; each read goes to the control, so the value reflects its
        /// current state rather than a snapshot.
        /// </summary>
        [DispIdAttribute(18)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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

        [DispIdAttribute(19)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int EnableLogging
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("EnableLogging", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.EnableLogging;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("EnableLogging", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.EnableLogging = value;
            }
        }

        [DispIdAttribute(20)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual System.String LogFilePath
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("LogFilePath", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.LogFilePath;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("LogFilePath", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.LogFilePath = value;
            }
        }

        /// <summary>
        /// Forwarded as an int; events reach .NET only through the sink connected in CreateSink.
        /// </summary>
        [DispIdAttribute(21)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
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
                ocx.EnableEvents = value;
            }
        }

        /// <summary>
        /// A change here reaches the control at once; the wrapper enforces no ordering relative to
        /// Connect.
        /// </summary>
        [DispIdAttribute(22)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int SSL
        {
            get
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("SSL", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return ocx.SSL;
            }
            set
            {
                if (ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("SSL", AxHost.ActiveXInvokeKind.PropertySet);
                }
                ocx.SSL = value;
            }
        }


        /// <summary>
        /// Forwards synchronously; a failing HRESULT from the control surfaces to the caller as an
        /// exception through COM interop.
        /// </summary>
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

        /// <summary>
        /// A method here, so every call asks the control again; the result is not stored by the
        /// wrapper.
        /// </summary>
        public virtual string LastCommandResponse()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("LastCommandResponse", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.LastCommandResponse();
        }

        /// <summary>
        /// msgNo goes to the control as given; its numbering and valid range are decided there, not
        /// here.
        /// </summary>
        public virtual void Delete(
            System.Int32 msgNo)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Delete", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.Delete(msgNo);
        }

        /// <summary>
        /// Returns the Message object the control hands back, directly and without further
        /// handling.
        /// </summary>
        public virtual FATHMAILLib.Message Retrieve(
            System.Int32 msgNo)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Retrieve", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.Retrieve(msgNo);
        }

        /// <summary>
        /// Same shape as Retrieve, forwarding msgNo to the control's RetrieveHeader call.
        /// </summary>
        public virtual FATHMAILLib.Message RetrieveHeader(
            System.Int32 msgNo)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RetrieveHeader", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.RetrieveHeader(msgNo);
        }

        public virtual int GetMessageCount()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetMessageCount", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetMessageCount();
        }

        public virtual int GetMessageSize(
            System.Int32 msgNo)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetMessageSize", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetMessageSize(msgNo);
        }

        public virtual string GetMessageID(
            System.Int32 msgNo)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetMessageID", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetMessageID(msgNo);
        }

        /// <summary>
        /// No local state to clear; the call only forwards to the control.
        /// </summary>
        public virtual void Reset()
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Reset", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.Reset();
        }

        /// <summary>
        /// Both numbers are passed through in the same order; neither is checked for zero or
        /// negative values here.
        /// </summary>
        public virtual FATHMAILLib.Message RetrieveTop(
            System.Int32 msgNo,
            System.Int32 lines)
        {
            if (ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RetrieveTop", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.RetrieveTop(msgNo, lines);
        }


        /// <summary>
        /// Relies on ocx having been set by AttachInterfaces. Any exception, including a failed
        /// connection, is swallowed, which leaves cookie null and no events delivered; the property
        /// and method wrappers are unaffected.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                eventMulticaster = new AxPOP3EventMulticaster(this);
                // The connection point is looked up by the _IPOP3Events interface type, so
                // eventMulticaster must implement that interface.
                cookie = new ConnectionPointCookie(ocx, eventMulticaster, typeof(FATHMAILLib._IPOP3Events));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// When CreateSink stored no cookie, the call throws and the catch drops the exception, so
        /// teardown continues.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// GetOcx returns the hosted object and the cast selects IPOP3. If the object does not
        /// support that interface, the exception is dropped and ocx stays null, so later calls
        /// throw InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                ocx = (FATHMAILLib.IPOP3)GetOcx();
            }
            catch (Exception)
            {
            }
        }

    } // AxPOP3 


    /// <summary>
    /// With ClassInterfaceType.None, COM sees only the implemented _IPOP3Events interface, not a
    /// generated class interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxPOP3EventMulticaster : FATHMAILLib._IPOP3Events
    {

        private AxPOP3 parent;

        public AxPOP3EventMulticaster(AxPOP3 parent)
        {
            this.parent = parent;
        }
    }// AxPOP3EventMulticaster

}
