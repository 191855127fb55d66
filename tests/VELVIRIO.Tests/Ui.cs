/*
 * Runs one Windows Forms thread with a message loop that every test shares. Test code reaches that
 * thread through a hidden control: Do waits for the call and returns its result, while Post queues
 * it and returns at once. Reflection helpers read and write non-public fields and call non-public
 * methods, and Window polls for a window by its title.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace VELVIRIO.Tests
{
    /// <summary>
    /// One Windows Forms thread for the tests (under Xvfb). Forms are made and used on it through
    /// Do, or Post where the call opens a modal window.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// The static initializer runs once, on first use of Ui, so all tests share this thread.
        /// </summary>
        private static readonly Control Host = Start();

        private static Control Start()
        {
            Control host = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                host = new Control();
                host.CreateControl();
                // Signals only after the handle exists, because Invoke and BeginInvoke need a
                // created handle.
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment on its UI thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return host;
        }

        public static T Do<T>(Func<T> function) { return (T)Host.Invoke(function); }

        public static void Do(Action action) { Host.Invoke(action); }

        /// <summary>
        /// Does not wait, so a call that opens a modal dialog does not block the test thread; use
        /// Window afterward to reach the dialog.
        /// </summary>
        public static void Post(Action action) { Host.BeginInvoke(action); }

        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches nested controls too; Single throws when the name matches no control or more
            // than one.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static string Status(Form form, string name = "toolStripStatusLabel")
        {
            return Do(() => Find<StatusStrip>(form, "statusStrip1").Items[name].Text);
        }

        public static object Field(object target, string name)
        {
            // Looks up only non-public instance fields on the target's runtime type.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        public static void Call(object target, string name, params object[] arguments)
        {
            target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        /// <summary>
        /// Waits for an open window with the title; returns it, or null.
        /// </summary>
        public static Form Window(string title)
        {
            Form found = null;
            // Each poll reads OpenForms on the UI thread through Do, for up to ten seconds.
            StandIn.Until(() => (found = Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title))) != null);
            return found;
        }
    }
}
