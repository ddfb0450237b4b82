/*
 * Wraps a MainWindow for tests. Call, Get and Set reach the window's non-public methods, fields
 * and properties by reflection. Pump and WaitFor process Windows messages so that background work
 * can finish on the UI thread. A background thread started in the constructor polls the open forms
 * every 50 ms, records each message box's text in Boxes and closes the box with Answer, so modal
 * dialogs never block the test thread. Dispose stops that thread before disposing the window, so
 * each Ui belongs in a using block.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Each Ui answers every message box of the process, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelneLix.Tests
{
    /// <summary>
    /// Drives a MainWindow as the program does: reaches its private handlers and fields, and
    /// answers the message boxes it shows (recording their texts) so no test waits on a dialog.
    /// </summary>
    public sealed class Ui : IDisposable
    {
        public readonly MainWindow Window;
        public readonly List<string> Boxes = new List<string>();
        /// <summary>
        /// The closer thread reads this each time it closes a box, so a test can change it just
        /// before the action that shows the next box.
        /// </summary>
        public DialogResult Answer = DialogResult.OK;
        private readonly Thread closer;
        /// <summary>
        /// Volatile so that the closer thread sees the flag that Dispose sets without taking a
        /// lock.
        /// </summary>
        private volatile bool stop;

        public Ui(bool show = false)
        {
            Window = new MainWindow();
            closer = new Thread(CloseDialogs) { IsBackground = true };
            closer.Start();
            if (show)
            {
                Window.Show();
                // Pumping for half a second after Show lets the handlers queued by showing the
                // window run before the test reads what they set.
                Pump(500);
            }
        }

        public object Call(string name, params object[] args)
        {
            // Methods are matched only by name and argument count, and the first match is invoked,
            // so overloads with the same count are not told apart.
            foreach (MethodInfo m in typeof(MainWindow).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (m.Name == name && m.GetParameters().Length == args.Length)
                    try
                    {
                        return m.Invoke(m.IsStatic ? null : Window, args);
                    }
                    catch (TargetInvocationException ex)
                    {
                        // The reflection wrapper is removed so that tests see the window's own
                        // exception.
                        throw ex.InnerException;
                    }
            throw new MissingMethodException(name);
        }

        public void Click(string handler) => Call(handler, Window, EventArgs.Empty);

        public T Get<T>(string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo f = typeof(MainWindow).GetField(name, all);
            // A field is looked up first and then a property. A name that is neither makes
            // GetProperty return null, and the call then throws NullReferenceException.
            return (T)(f != null ? f.GetValue(Window) : typeof(MainWindow).GetProperty(name, all).GetValue(Window));
        }

        public void Set(string name, object value)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo f = typeof(MainWindow).GetField(name, all);
            if (f != null)
                f.SetValue(Window, value);
            else
                typeof(MainWindow).GetProperty(name, all).SetValue(Window, value);
        }

        /// <summary>Lets the window handle its messages for the given time.</summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                // DoEvents handles queued messages, including BackgroundWorker completions and
                // Invoke calls from other threads, between short sleeps.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Pumps messages until the condition holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 60000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                // The condition is tested before the deadline, so a condition that already holds
                // returns true even with zero time allowed.
                if (DateTime.Now > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        private void CloseDialogs()
        {
            while (!stop)
            {
                Thread.Sleep(50);
                Form[] open;
                try
                {
                    // OpenForms is copied into an array because the UI thread can change the
                    // collection. If it changes during the copy, the exception is swallowed and
                    // the next poll tries again.
                    open = new Form[Application.OpenForms.Count];
                    for (int i = 0; i < open.Length; i++)
                        open[i] = Application.OpenForms[i];
                }
                catch
                {
                    continue;
                }
                foreach (Form form in open)
                {
                    // Message boxes are recognised by their form type name. A box whose handle
                    // does not exist yet is left for a later poll, because Invoke needs a handle.
                    if (form == null || form.GetType().Name != "MessageBoxForm" || !form.IsHandleCreated)
                        continue;
                    // If the private msgbox_text field is not found, the form's caption is
                    // recorded instead.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    lock (Boxes)
                        Boxes.Add(text == null ? form.Text : (string)text.GetValue(form));
                    try
                    {
                        // The box is closed on its own thread through Invoke. Any exception, for
                        // example from a form that has already gone, is ignored.
                        form.Invoke(new Action(() => { form.DialogResult = Answer; form.Close(); }));
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            stop = true;
            // Joining before disposal keeps the closer thread from touching a window that has
            // already been disposed.
            closer.Join();
            Window.Dispose();
        }
    }
}
