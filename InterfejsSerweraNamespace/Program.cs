/*
 * Sets up the Windows Forms application and runs the main form on an STA thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace InterfejsSerweraNamespace
{
    static partial class Program
    {
        [STAThread]
        static void Main(string[] parameters)
        {
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
            // Subscribed before Run, so exceptions on the UI thread reach the message-box handler.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            Application.ThreadExit += new EventHandler(Application_ThreadExit);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form gets the first command-line argument, or null when none is given.
            Application.Run(new OknoGlowneForm(parameters.Length > 0 ? parameters[0] : null));
        }
    }
}
