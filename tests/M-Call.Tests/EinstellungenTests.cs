/*
 * Exercises the settings layer end to end. Each test builds a fresh Arbeitsplatz, which deletes
 * the settings file beside the test assembly and writes the user, CSV and attachment paths into a
 * new one. The test then drives the real forms or SettingsService and checks what a newly
 * constructed SettingsService reads back from disk. Dialog controls are reached through
 * Intern.Feld reflection on private fields, and Intern.Entsorgt hooks each form's ToolTip so a
 * test can confirm it is disposed with its form. Every test rewrites the same settings file, so
 * they depend on the assembly-wide setting that turns off test parallelization.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using M_Tools;
using MCall.Forms;
using MCall.Services;
using MCall.UI;
using Xunit;

namespace MCall.Tests
{
    public class EinstellungenTests
    {
        /// <summary>
        /// A round trip through SettingsForm: values entered in the dialog must survive being read
        /// again by an independent SettingsService.
        /// </summary>
        [Fact]
        public void EinstellungenSpeichern_UeberstehenEinenNeustart()
        {
            using (var platz = new Arbeitsplatz("Anna"))
            {
                // A custom start color is set first so the reset button can prove it clears the
                // stored value; the test later expects an empty string rather than a default
                // color.
                platz.Einstellungen.StartButtonColor = "#123456";
                using (var dialog = new SettingsForm(new SettingsService()))
                {
                    dialog.Show();
                    // The hook is registered while the dialog is alive; the check after Dispose
                    // confirms the ToolTip goes away together with the dialog.
                    var tipps = Intern.Entsorgt(Intern.Feld<ToolTip>(dialog, "_tipps"));
                    // The surrounding spaces are deliberate, because the stored name is expected
                    // to be trimmed to "Bert".
                    Intern.Feld<TextBox>(dialog, "txtUsername").Text = " Bert ";
                    Intern.Feld<CheckBox>(dialog, "chkMinimizeToTray").Checked = false;
                    // The combo box holds display strings such as "115 %". Both the saved
                    // Schriftgroesse and the live Lesehilfe.Prozent are expected to become the
                    // number 115.
                    Intern.Feld<ComboBox>(dialog, "_cmbSchrift").SelectedItem = "115 %";
                    Intern.Feld<ModernButton>(dialog, "btnResetStartColor").PerformClick();
                    Intern.Feld<ModernButton>(dialog, "btnSave").PerformClick();
                    // Saving is expected to close the dialog with DialogResult.OK before any
                    // stored value is checked.
                    Assert.Equal(DialogResult.OK, dialog.DialogResult);
                    dialog.Dispose();
                    Assert.True(tipps());
                }

                // A new instance reads the file again, so these asserts check what was persisted
                // rather than in-memory state.
                var neu = new SettingsService();
                Assert.Equal("Bert", neu.Username);
                Assert.False(neu.MinimizeToTrayOnClose);
                Assert.Equal(115, neu.Schriftgroesse);
                Assert.Equal(115, Lesehilfe.Prozent);
                Assert.Equal(string.Empty, neu.StartButtonColor);
                // A value the dialog never touched, the attachment path written by Arbeitsplatz,
                // must pass through the save unchanged.
                Assert.Equal(platz.AnlagenPfad, neu.AnlagenFilePath);
            }
        }

        /// <summary>
        /// Renders main-window buttons offscreen and compares one sampled pixel per button with the
        /// theme color for its role, or with the custom color from settings for the stop button.
        /// </summary>
        [Fact]
        public void KnopfFarben_ZeigenArtUndEigeneFarbeImHauptfenster()
        {
            using (var platz = new Arbeitsplatz())
            {
                platz.Einstellungen.StopButtonColor = "#123456";
                Intern.MitHauptfenster(fenster =>
                {
                    Func<string, Color> mitte = name =>
                    {
                        ModernButton knopf = Intern.Feld<ModernButton>(fenster, name);
                        // Each button is enabled first so the sampled color does not depend on its
                        // current enabled state.
                        knopf.Enabled = true;
                        using (var bild = new Bitmap(knopf.Width, knopf.Height))
                        {
                            knopf.DrawToBitmap(bild, new Rectangle(Point.Empty, knopf.Size));
                            // The sample is taken at (3, 3), near the top-left corner, so the
                            // asserts compare the button's fill color.
                            return bild.GetPixel(3, 3);
                        }
                    };
                    Assert.Equal(AppTheme.ButtonSuccess.ToArgb(), mitte("btnStart").ToArgb());
                    // The stored "#123456" is expected to map pair by pair to red 0x12, green 0x34
                    // and blue 0x56.
                    Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), mitte("btnStop").ToArgb());
                    Assert.Equal(AppTheme.ButtonPrimary.ToArgb(), mitte("btnSpeichern").ToArgb());
                    Assert.Equal(AppTheme.ButtonSecondary.ToArgb(), mitte("btnNeuerEintrag").ToArgb());
                });
            }
        }

        /// <summary>
        /// Loads a hand-written settings file in an older layout and checks both the migration and
        /// the unescaping of JSON strings.
        /// </summary>
        [Fact]
        public void Einstellungsdatei_AlteDateiWirdUmgestelltUndTexteBleibenErhalten()
        {
            using (new Arbeitsplatz())
            {
                // In this JSON, \" decodes to a quote and \\n decodes to a backslash followed by
                // the letter n, not a line break, which is what the assertion below expects.
                File.WriteAllText(Arbeitsplatz.Einstellungsdatei,
                    "{\n  \"Username\": \"An\\\"na \\\\n\",\n  \"RememberWindowPosition\": false,\n  \"Schriftgroesse\": 130\n}\n");

                var einstellungen = new SettingsService();
                Assert.Equal("An\"na \\n", einstellungen.Username);
                // The file says false, but after the migration the test expects
                // RememberWindowPosition to read as true.
                Assert.True(einstellungen.RememberWindowPosition);
                // The rewritten file must now carry the FensterlageUmgestellt112 marker set to
                // true.
                Assert.Contains("\"FensterlageUmgestellt112\": true", File.ReadAllText(Arbeitsplatz.Einstellungsdatei));
                // Loading once more after the rewrite checks that writing the file kept the quote
                // and backslash in the name intact.
                Assert.Equal("An\"na \\n", new SettingsService().Username);
            }
        }

        /// <summary>
        /// Opens the settings file with FileShare.None so SettingsService cannot read it. It then
        /// checks that the service falls back to defaults and that a later setter leaves the unread
        /// file alone.
        /// </summary>
        [Fact]
        public void Einstellungsdatei_NichtLesbar_WirdNichtUeberschrieben()
        {
            using (var platz = new Arbeitsplatz("Anna"))
            {
                string vorher = File.ReadAllText(Arbeitsplatz.Einstellungsdatei);
                SettingsService einstellungen;
                using (new FileStream(Arbeitsplatz.Einstellungsdatei, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    einstellungen = new SettingsService();
                }
                // With the file unreadable, the name written by Arbeitsplatz is not seen, so an
                // empty name is expected.
                Assert.Equal(string.Empty, einstellungen.Username);
                einstellungen.Username = "Bert";
                // Setting a property after the lock is released must still leave the file exactly
                // as it was before.
                Assert.Equal(vorher, File.ReadAllText(Arbeitsplatz.Einstellungsdatei));
            }
        }

        [Fact]
        public void Info_ZeigtNameVersionUrheberUndLinks()
        {
            using (new Arbeitsplatz())
            using (var info = new InfoForm())
            {
                info.Show();
                var tipps = Intern.Entsorgt(Intern.Feld<ToolTip>(info, "_tipps"));
                Func<Control, System.Collections.Generic.IEnumerable<Control>> alle = null;
                // The delegate is declared as null first so the lambda can call itself; it
                // flattens the control tree depth first, listing each control before its children.
                alle = c => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(alle(k)));
                string[] texte = alle(info).Select(c => c.Text).ToArray();
                foreach (string erwartet in new[] { "M-Call", "Version 5.0.0.0", "Copyright © Erika Muster 2026",
                    "https://www.werkzeugbau.example", "Lösungsanfrage stellen", "OK", "Spenden über PayPal" })
                    Assert.Contains(erwartet, texte);
                info.Dispose();
                Assert.True(tipps());
            }
        }

        [Fact]
        public void Hilfe_IstAlsSeiteImProgrammEingebettet()
        {
            // The help page comes from an embedded resource of the main assembly; if no resource
            // has this name, GetManifestResourceStream returns null and the StreamReader
            // constructor throws.
            using (Stream quelle = typeof(MainForm).Assembly.GetManifestResourceStream("MCall.hilfe.html"))
            using (var leser = new StreamReader(quelle))
            {
                string seite = leser.ReadToEnd();
                Assert.StartsWith("<!DOCTYPE html>", seite);
                foreach (string thema in new[] { "Start", "Neuer Eintrag", "CSV öffnen", "Zeitmesser", "Anlagen verwalten",
                    "Einstellungen", "Schriftgröße", "Infobereich", "Fehlerprotokoll" })
                    Assert.Contains(thema, seite);
            }
        }

        /// <summary>
        /// Writes one handled error and one unexpected error to the log, then checks the recorded
        /// action, the state of the involved file, the exception line and the list of loaded
        /// assemblies.
        /// </summary>
        [Fact]
        public void Fehlerprotokoll_HaeltFehlerUndAbstuerzeFest()
        {
            using (var platz = new Arbeitsplatz())
            {
                // Any earlier log is deleted so the contents checked below come only from this
                // test.
                if (File.Exists(Fehlerprotokoll.Pfad)) File.Delete(Fehlerprotokoll.Pfad);
                try
                {
                    Fehlerprotokoll.Schreibe("Anlagen laden", platz.AnlagenPfad, new IOException("gesperrt"));
                    Assert.Equal(Fehlerprotokoll.Pfad, Fehlerprotokoll.SchreibeUnerwartet("Absturz", new InvalidOperationException("kaputt")));

                    string protokoll = File.ReadAllText(Fehlerprotokoll.Pfad);
                    Assert.Contains("Aktion: Anlagen laden", protokoll);
                    // The attachment file was never created in the fresh temp folder, so its state
                    // is expected to be logged as missing.
                    Assert.Contains("Zustand: nicht vorhanden", protokoll);
                    // The line must match the exception's ToString form: type name, HRESULT in
                    // parentheses, then the message.
                    Assert.Contains("System.InvalidOperationException (0x80131509): kaputt", protokoll);
                    Assert.Contains("Geladen: M_Tools", protokoll);
                }
                finally
                {
                    // Arbeitsplatz.Dispose removes only the settings file and its temp folder, so
                    // the log is deleted explicitly here.
                    File.Delete(Fehlerprotokoll.Pfad);
                }
            }
        }
    }
}
