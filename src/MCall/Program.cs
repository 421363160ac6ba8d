/*
 * Starts the M-Call main window and sends any exception nothing else catches, on the window thread
 * or elsewhere, to one handler that logs it and tells the user where the details were written.
 */
using System;
using System.Windows.Forms;
using M_Tools;
using MCall.Forms;
using MCall.Services;

namespace MCall
{
    internal static class Program
    {
        /// <summary>
        /// Der Einstiegspunkt von M-Call.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Was nirgends gefangen wurde, landet im Fehlerprotokoll.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            // Because of CatchException, window-thread exceptions arrive here and the application
            // keeps running.
            Application.ThreadException += (s, e) => Unerwartet("Unbehandelter Fehler im Fenster", e.Exception);
            // The thrown object need not be an Exception, so the cast may give null, which the
            // message shows as "ohne Angabe".
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                Unerwartet("Unbehandelter Fehler", e.ExceptionObject as Exception);

            Application.Run(new MainForm());
        }

        private static void Unerwartet(string aktion, Exception fehler)
        {
            // A null path means the log could not be written, and the message then says so instead
            // of naming a file.
            string pfad = Fehlerprotokoll.SchreibeUnerwartet(aktion, fehler);
            Meldung.Zeige(
                "In M-Call ist ein unerwarteter Fehler aufgetreten:\n" + (fehler != null ? fehler.Message : "ohne Angabe") +
                "\n\n" + (pfad != null
                    ? "Die Einzelheiten stehen in " + pfad + "."
                    : "Die Einzelheiten ließen sich nicht aufschreiben."),
                "M-Call", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
