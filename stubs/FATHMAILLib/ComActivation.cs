// Stands in for Windows COM activation, which Mono's AxHost lacks (see README): it does for an
// AxFATHMAILLib control what AxHost and a connection point do on Windows, with this replacement's
// classes in place of the COM objects.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace FATHMAILLib
{
    public static class ComActivation
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// AxHost's field that GetOcx() reads.
        /// </summary>
        private static readonly FieldInfo Instance = typeof(AxHost).GetField("instance", Members);

        /// <summary>
        /// Creates the class whose Guid is the control's CLSID, stores it where GetOcx() reads it,
        /// runs the control's own AttachInterfaces() and CreateSink(), and advises the sink that
        /// CreateSink() made.
        /// </summary>
        public static void Activate(AxHost control)
        {
            var clsid = new Guid(control.GetType().GetCustomAttribute<AxHost.ClsidAttribute>().Value);
            var type = typeof(LineConnection).Assembly.GetTypes().First(t => t.IsClass && t.GUID == clsid);
            var ocx = (LineConnection)Activator.CreateInstance(type);
            Instance.SetValue(control, ocx);
            Call(control, "AttachInterfaces");
            Call(control, "CreateSink");
            ocx.Sink = control.GetType().GetFields(Members)
                .Where(f => f.FieldType.IsClass && f.FieldType.GetInterfaces().Any(i => i.Assembly == type.Assembly))
                .Select(f => f.GetValue(control))
                .FirstOrDefault();
        }

        /// <summary>
        /// Runs the control's DetachSink() and clears the field GetOcx() reads, so that Dispose()
        /// works.
        /// </summary>
        public static void Release(AxHost control)
        {
            Call(control, "DetachSink");
            var ocx = (LineConnection)Instance.GetValue(control);
            if (ocx != null)
            {
                ocx.Sink = null;
            }
            Instance.SetValue(control, null);
        }

        private static void Call(AxHost control, string method)
        {
            typeof(AxHost).GetMethod(method, Members).Invoke(control, null);
        }
    }
}
