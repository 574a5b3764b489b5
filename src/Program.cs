using System;
using System.Windows.Forms;

namespace ZenteRex{
    public static class Program {

        /// <summary>
        /// The main window: the control filling a form.
        /// </summary>
        public static Form CreateWindow(FtpControl ftp) {
            Form form = new Form();
            form.Text = "ZenteRex";
            form.ClientSize = ftp.Size;
            ftp.Dock = DockStyle.Fill;
            form.Controls.Add(ftp);
            return form;
        }

        /// <summary>
        /// Without arguments the window is interactive. With "controlfile [host]" it plays the
        /// console host: the control file runs once the window is shown, and the final state of
        /// the run closes it and is the exit code (0 after an "exit" line).
        /// </summary>
        [STAThread]
        public static int Main(string[] args) {
            FtpControl ftp = new FtpControl();
            Form form = CreateWindow(ftp);
            int result = 0;

            if (args.Length > 0) {
                if (args.Length > 1) {
                    ftp.SetHost(args[1]);
                }
                ftp.MyEvent += delegate(object sender, FtpControl.MyEventArgs e) {
                    if (e.State >= 0 || e.State == -3) {
                        result = Math.Max(e.State, 0);
                        form.BeginInvoke(new MethodInvoker(form.Close));
                    }
                };
                form.Shown += delegate { ftp.StartAutoMode(args[0]); };
            }

            Application.Run(form);
            return result;
        }
    }
}
