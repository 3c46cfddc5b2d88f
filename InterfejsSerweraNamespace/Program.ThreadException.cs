/*
 * Shows exceptions left unhandled on Windows Forms UI threads in an error message box.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace InterfejsSerweraNamespace
{
    static partial class Program
    {
        const string errorPrefix = "Wystąpił nieoczekiwany błąd: \n";
        const string errorCaption = "Błąd";
        const string suffix = "Aplikacja zostanie zamknięta.";
        const MessageBoxButtons buttons = MessageBoxButtons.OK;
        const MessageBoxIcon icons = MessageBoxIcon.Error;

        static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // The exception is concatenated through its ToString output, so the box shows its
            // type, message and stack trace between the prefix and suffix.
            MessageBox.Show(errorPrefix + e.Exception + "\n" + suffix, errorCaption, buttons, icons);
        }
    }
}
