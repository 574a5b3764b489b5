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
    /// The program's window on a UI thread of its own. Message boxes are answered with their first
    /// button (OK) and their texts collected; other dialogs are handed to Answer.
    /// </summary>
    public sealed class Window : IDisposable
    {
        public FtpControl Ftp;
        public Form Form;
        public readonly List<string> Messages = new List<string>();
        public Action<Form> Answer;
        private readonly Thread ui;

        public Window()
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Ftp = new FtpControl();
                Form = Program.CreateWindow(Ftp);
                Form.Shown += delegate { shown.Set(); };
                System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer();
                dialogs.Interval = 50;
                dialogs.Tick += delegate { AnswerDialogs(); };
                dialogs.Start();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(20000), "window not shown");
        }

        private void AnswerDialogs()
        {
            foreach (Form f in Application.OpenForms.OfType<Form>().ToList())
            {
                if (f == Form || !f.Modal || !f.Visible)
                {
                    continue;
                }
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Messages.Add(f.Text + ": " + text.GetValue(f));
                    ((Button[])f.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f))[0].PerformClick();
                }
                else if (Answer != null)
                {
                    Answer(f);
                }
            }
        }

        public T Do<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public void Do(Action a)
        {
            Form.Invoke(a);
        }

        /// <summary>
        /// A private member of the control (a child control or a field).
        /// </summary>
        public T Get<T>(string name)
        {
            return Do(() => (T)typeof(FtpControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Ftp));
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
            ui.Join(20000);
        }
    }
}
