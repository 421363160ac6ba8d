using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using M_Tools;
using MCall.Forms;
using MCall.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MCall.Tests
{
    /// <summary>
    /// Ein Arbeitsplatz im bekannten Zustand: die Einstellungsdatei neben der Test-DLL neu
    /// geschrieben, CSV-Protokoll und Anlagendatei in einem eigenen Temp-Ordner.
    /// </summary>
    internal sealed class Arbeitsplatz : IDisposable
    {
        public static string Einstellungsdatei =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", "settings.json");

        public Arbeitsplatz(string benutzer = "Anna")
        {
            Ordner = Path.Combine(Path.GetTempPath(), "mcall-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Ordner);
            // The scale is static and outlives every window, so each test starts from 100.
            Lesehilfe.Setze(100);
            // Deleted before construction, so the service starts from defaults and writes a fresh
            // file.
            if (File.Exists(Einstellungsdatei)) File.Delete(Einstellungsdatei);
            Einstellungen = new SettingsService();
            Einstellungen.Username = benutzer;
            Einstellungen.CsvFilePath = CsvPfad;
            Einstellungen.AnlagenFilePath = AnlagenPfad;

            // Browser und Editor sind hier die Stand-ins aus stubs/bin.
            string stubs = Path.Combine(Projektordner, "stubs", "bin");
            string pfad = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            // PATH belongs to the whole process. stubs/bin is added at the front only once, so its
            // programs are found first without the list growing with every test.
            if (!pfad.Split(Path.PathSeparator).Contains(stubs))
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + pfad);
        }

        public string Ordner { get; }
        public SettingsService Einstellungen { get; }
        public string CsvPfad => Path.Combine(Ordner, "MCall_Log.csv");
        public string AnlagenPfad => Path.Combine(Ordner, "anlagen.dat");

        private static string Projektordner
        {
            get
            {
                var ordner = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(ordner.FullName, "stubs"))) ordner = ordner.Parent;
                return ordner.FullName;
            }
        }

        public void Dispose()
        {
            // Reset the scale and the settings file too, because both live outside the temp
            // folder.
            Lesehilfe.Setze(100);
            if (File.Exists(Einstellungsdatei)) File.Delete(Einstellungsdatei);
            Directory.Delete(Ordner, true);
        }
    }

    /// <summary>Zugriff auf die Bedienelemente und Handler der Fenster, wie der Designer sie verbindet.</summary>
    internal static class Intern
    {
        /// <summary>
        /// Static is included so static fields and methods are found as well.
        /// </summary>
        private const BindingFlags Privat = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Feld<T>(object objekt, string name) =>
            (T)objekt.GetType().GetField(name, Privat).GetValue(objekt);

        public static object Rufe(object objekt, string name, params object[] argumente) =>
            objekt.GetType().GetMethod(name, Privat).Invoke(objekt, argumente);

        /// <summary>Sagt später, ob die Komponente inzwischen entsorgt ist, etwa mit ihrem Fenster.</summary>
        public static Func<bool> Entsorgt(Component komponente)
        {
            bool entsorgt = false;
            // Only disposals after this call are reported.
            komponente.Disposed += (s, e) => entsorgt = true;
            return () => entsorgt;
        }

        /// <summary>Lässt die Fenster arbeiten, bis die Bedingung gilt oder die Zeit um ist.</summary>
        public static bool Warte(Func<bool> bedingung, int millisekunden = 15000)
        {
            // Returns false on timeout instead of throwing. DoEvents lets pending window messages
            // and results arrive between polls.
            var ende = DateTime.Now.AddMilliseconds(millisekunden);
            while (!bedingung())
            {
                if (DateTime.Now > ende) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Zeigt das Hauptfenster, wie es das Programm startet.</summary>
        public static MainForm ZeigeHauptfenster()
        {
            var fenster = new MainForm();
            fenster.Show();
            // DoEvents lets the Load and Shown handlers finish before the window is used.
            Application.DoEvents();
            return fenster;
        }

        /// <summary>Zeigt das Hauptfenster, prüft es und schließt es danach wirklich.</summary>
        public static void MitHauptfenster(Action<MainForm> pruefe)
        {
            MainForm fenster = ZeigeHauptfenster();
            try
            {
                pruefe(fenster);
            }
            finally
            {
                Schliesse(fenster);
            }
        }

        /// <summary>Schließt das Hauptfenster wirklich, statt es in den Infobereich zu legen.</summary>
        public static void Schliesse(MainForm fenster)
        {
            // Both must be set before Close. Otherwise Close would hide the window to the tray or
            // wait for the question about unsaved changes.
            Feld<SettingsService>(fenster, "_settingsService").MinimizeToTrayOnClose = false;
            typeof(MainForm).GetField("_hasUnsavedChanges", Privat).SetValue(fenster, false);
            fenster.Close();
            fenster.Dispose();
        }
    }
}
