/*
 * Runs the program window for tests on a single background STA thread, with a hidden pump form
 * that lets other threads reach it. Do marshals each delegate onto that thread with Invoke and
 * blocks until it returns. The test thread uses WaitFor to poll conditions, and the UI keeps
 * running meanwhile. A 50 ms WinForms timer on the same thread answers modal dialogs for the
 * static current Window. The constructor sets current and Dispose clears it, so only one Window at
 * a time gets its dialogs answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZenteRex;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenteRex.Tests
{
    /// <summary>
    /// The program's window, shown on the one UI thread that all tests share. Message boxes are
    /// answered with their first button (OK) and their texts collected; other dialogs are handed
    /// to Answer.
    /// </summary>
    public sealed class Window : IDisposable
    {
        private static readonly Form pump = StartUi();
        /// <summary>
        /// Set by the constructor and cleared by Dispose; read by the dialog timer on the UI
        /// thread.
        /// </summary>
        private static Window current;

        public FtpControl Ftp;
        public Form Form;
        public readonly List<string> Messages = new List<string>();
        public Action<Form> Answer;

        private static Form StartUi()
        {
            Form form = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = new Form();
                // Reading Handle creates the window handle on this thread, which pump.Invoke needs
                // before any call from another thread.
                IntPtr handle = form.Handle;
                System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
                dialogs.Interval = 50;
                dialogs.Tick += delegate
                {
                    if (current != null)
                    {
                        current.AnswerDialogs();
                    }
                };
                dialogs.Start();
                // Signalled only after the handle and timer exist, so StartUi returns a usable
                // pump.
                ready.Set();
                // Runs the message loop with no main form; the background flag keeps it from
                // holding the process open.
                Application.Run(new ApplicationContext());
            });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();
            return form;
        }

        public Window()
        {
            current = this;
            Do(() =>
            {
                Ftp = new FtpControl();
                Form = Program.CreateWindow(Ftp);
                Form.Show();
            });
            // Polls every 50 ms for up to the 15-second default of WaitFor.
            Assert.True(WaitFor(() => Do(() => Form.Visible)), "window not shown");
        }

        private void AnswerDialogs()
        {
            // Copied to a list because closing a dialog changes OpenForms during the loop.
            foreach (Form f in Application.OpenForms.OfType<Form>().ToList())
            {
                if (f == Form || f == pump || !f.Modal || !f.Visible)
                {
                    continue;
                }
                // A message box is recognized by a private instance field msgbox_text; a dialog
                // entry reads "title: text", and setting DialogResult closes the modal form.
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add(f.Text + ": " + text.GetValue(f));
                    f.DialogResult = DialogResult.OK;
                }
                else if (Answer != null)
                {
                    Answer(f);
                }
            }
        }

        public T Do<T>(Func<T> f)
        {
            // Invoke returns the delegate's result as object, which is cast back to T.
            return (T)pump.Invoke(f);
        }

        public void Do(Action a)
        {
            pump.Invoke(a);
        }

        /// <summary>
        /// A private member of the control (a child control or a field).
        /// </summary>
        public T Get<T>(string name)
        {
            // If no field has this name, GetField returns null and the call throws.
            return Do(() => (T)typeof(FtpControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Ftp));
        }

        /// <summary>
        /// Calls a handler of the control, as the event it is wired to does.
        /// </summary>
        public void Call(string handler, params object[] args)
        {
            Do(() => typeof(FtpControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Ftp, args));
        }

        public int State
        {
            get { return Get<int>("StateMachine"); }
        }

        /// <summary>
        /// Clicks a button of the control once its state machine is idle.
        /// </summary>
        public void Click(string button)
        {
            // The state check and the click run in one Invoke, so the state cannot change between
            // them.
            Assert.True(WaitFor(() => Do(() =>
            {
                if (Get<int>("StateMachine") != 0)
                {
                    return false;
                }
                Get<Button>(button).PerformClick();
                return true;
            })), button + " not clicked");
        }

        public bool WaitFor(Func<bool> condition, int ms = 15000)
        {
            // The condition runs on the calling thread, and this must not be the UI thread. If ms
            // is zero or less, the condition is never checked and the result is false.
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        public void Dispose()
        {
            Do(() => Form.Close());
            // Cleared after Close, so dialogs opened while the window closes are still answered.
            current = null;
        }
    }
}
