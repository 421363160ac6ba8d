/*
 * Exercises the plant list end to end: storage in AnlagenRepository, the AnlagenBeobachter that
 * reports a changed file, and the forms that show the list (the main window's plant combo box,
 * AnlagenVerwaltungForm and AnlagenBearbeitenForm). Each test builds its data inside a fresh
 * Arbeitsplatz, writes it with SpeichereAnlagen, then checks either what a form shows or what
 * reading back yields. Zeilen flattens plants to Name=HinweisTyp:HinweisText joined by "|", so one
 * string comparison checks order, content and both hint fields at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using M_Tools;
using MCall.Forms;
using MCall.Models;
using MCall.Services;
using MCall.UI;
using Xunit;

namespace MCall.Tests
{
    public class AnlagenTests
    {
        private static List<Anlage> Liste(params Anlage[] anlagen) => anlagen.ToList();

        /// <summary>
        /// A plant without a hint flattens to "A-1=:", so new Anlage("A-1", "Achtung", "x")
        /// followed by new Anlage("B-2") gives "A-1=Achtung:x|B-2=:".
        /// </summary>
        private static string Zeilen(IEnumerable<Anlage> anlagen) =>
            string.Join("|", anlagen.Select(a => a.Name + "=" + a.HinweisTyp + ":" + a.HinweisText));

        [Fact]
        public void AnlageMitHinweis_ZeigtBannerUndFremderNameDarfStehen()
        {
            using (var platz = new Arbeitsplatz())
            {
                // Saved out of order on purpose, because the combo box is expected to list the
                // plants sorted as A-1, B-2, C-3.
                new AnlagenRepository(platz.Einstellungen).SpeichereAnlagen(Liste(
                    new Anlage("B-2"), new Anlage("A-1", "Ticket erforderlich", "Erst Ticket anlegen."), new Anlage("C-3", "Achtung", "Zwei\r\nZeilen")));
                Intern.MitHauptfenster(fenster =>
                {
                    ComboBox auswahl = Intern.Feld<ComboBox>(fenster, "cmbAnlagenNr");
                    Assert.Equal(new object[] { "A-1", "B-2", "C-3" }, auswahl.Items.Cast<object>().ToArray());

                    // Lower-case text still finds A-1 and shows its hint, so the lookup ignores
                    // case, and the banner joins type and text with a colon.
                    auswahl.Text = "a-1";
                    Assert.True(Intern.Feld<Panel>(fenster, "pnlAnlagenHinweis").Visible);
                    Assert.Equal("Ticket erforderlich: Erst Ticket anlegen.", Intern.Feld<Label>(fenster, "lblAnlagenHinweis").Text);

                    // A name that is not in the list hides the banner but stays as typed, so the
                    // combo box accepts free text.
                    auswahl.Text = "Neukunde 7";
                    Assert.False(Intern.Feld<Panel>(fenster, "pnlAnlagenHinweis").Visible);
                    Assert.Equal("Neukunde 7", auswahl.Text);

                    // Ein zweizeiliger Hinweis schiebt das Formular nach unten und wieder zurück.
                    GroupBox problem = Intern.Feld<GroupBox>(fenster, "groupBoxProblem");
                    // The rectangle is taken while the banner is hidden, and the last assertion
                    // expects exactly this rectangle back, not just the old top.
                    Rectangle vorher = problem.Bounds;
                    auswahl.Text = "C-3";
                    Assert.True(Intern.Feld<Panel>(fenster, "pnlAnlagenHinweis").Visible);
                    Assert.True(problem.Top > vorher.Top);
                    auswahl.Text = "Neukunde 8";
                    Assert.Equal(vorher, problem.Bounds);
                });
            }
        }

        [Fact]
        public void SpeichertEinAndererArbeitsplatz_LadenHauptfensterUndVerwaltungNeu()
        {
            // Two repositories on the same settings share one plant file; "anderer" acts as the
            // second workplace.
            using (var platz = new Arbeitsplatz())
            {
                var anderer = new AnlagenRepository(platz.Einstellungen);
                anderer.SpeichereAnlagen(Liste(new Anlage("A-1")));
                MainForm fenster = Intern.ZeigeHauptfenster();
                var verwaltung = new AnlagenVerwaltungForm(new AnlagenRepository(platz.Einstellungen));
                verwaltung.Show();
                try
                {
                    // This save happens after both windows are open, and the test never tells them
                    // about it, so each must notice the changed file itself; Warte has to return
                    // true once both show two entries.
                    anderer.SpeichereAnlagen(Liste(new Anlage("A-1"), new Anlage("Z-9", "Achtung", "Neu")));
                    ComboBox auswahl = Intern.Feld<ComboBox>(fenster, "cmbAnlagenNr");
                    ListView liste = Intern.Feld<ListView>(verwaltung, "lstAnlagen");
                    Assert.True(Intern.Warte(() => auswahl.Items.Count == 2 && liste.Items.Count == 2));
                    // The new plant is listed second, after A-1.
                    Assert.Equal("Z-9", auswahl.Items[1]);
                }
                finally
                {
                    // Closing happens in finally so that a failed assertion does not leave windows
                    // open for later tests.
                    verwaltung.Close();
                    verwaltung.Dispose();
                    Intern.Schliesse(fenster);
                }
            }
        }

        [Fact]
        public void NachEinerMeldung_LaedtDieVerwaltungWeiterNeu()
        {
            // Meldung.Zeige blocks until its message box is closed, so the timer is started before
            // the call and fires every 300 ms.
            using (var platz = new Arbeitsplatz())
            using (var schliesser = new Timer { Interval = 300 })
            {
                var anderer = new AnlagenRepository(platz.Einstellungen);
                anderer.SpeichereAnlagen(Liste(new Anlage("A-1")));
                using (var verwaltung = new AnlagenVerwaltungForm(new AnlagenRepository(platz.Einstellungen)))
                {
                    verwaltung.Show();
                    // Niemand klickt unter Xvfb: der Zeitgeber schließt die Meldung.
                    schliesser.Tick += (s, e) =>
                    {
                        // ToList copies the matches first, because closing a form changes
                        // Application.OpenForms while it is being enumerated.
                        foreach (Form offen in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Meldung").ToList()) offen.Close();
                    };
                    schliesser.Start();
                    // The message box is owned by the management form; the following save must
                    // still reach its list once the box has closed.
                    Meldung.Zeige(verwaltung, "Gespeichert.", "Meldung", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    anderer.SpeichereAnlagen(Liste(new Anlage("A-1"), new Anlage("Z-9")));
                    Assert.True(Intern.Warte(() => Intern.Feld<ListView>(verwaltung, "lstAnlagen").Items.Count == 2));
                    verwaltung.Close();
                }
            }
        }

        [Fact]
        public void Beobachter_MeldetEineGeaenderteDateiEinmalUndNachVergessenErneut()
        {
            using (var platz = new Arbeitsplatz())
            using (var besitzer = new Form())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                repository.SpeichereAnlagen(Liste(new Anlage("A-1")));
                besitzer.Show();
                int meldungen = 0;
                // The watcher is driven by calling Pruefe directly, so each assertion sees the
                // effect of exactly the calls before it.
                using (var beobachter = new AnlagenBeobachter(repository, besitzer))
                {
                    beobachter.Geaendert += (s, e) => meldungen++;
                    // The file as it stood when the watcher was created counts as known, so the
                    // first check reports nothing.
                    beobachter.Pruefe();
                    Assert.Equal(0, meldungen);

                    repository.SpeichereAnlagen(Liste(new Anlage("A-1"), new Anlage("B-2")));
                    // Two checks after one save raise one event: a change is reported once and
                    // then counts as known.
                    beobachter.Pruefe();
                    beobachter.Pruefe();
                    Assert.Equal(1, meldungen);

                    // After Vergessen the next check reports the current file again, even though
                    // it has not changed since.
                    beobachter.Vergessen();
                    beobachter.Pruefe();
                    Assert.Equal(2, meldungen);

                    // Bekannt takes the current file as seen, and deleting the file afterwards
                    // also counts as a change.
                    beobachter.Bekannt();
                    File.Delete(platz.AnlagenPfad);
                    beobachter.Pruefe();
                    Assert.Equal(3, meldungen);
                }
            }
        }

        [Fact]
        public void Verwaltung_ZeigtListeUndSuchtInNameUndHinweis()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                repository.SpeichereAnlagen(Liste(new Anlage("A-1", "Achtung", "Ticket nötig"), new Anlage("B-2"), new Anlage("C-3")));
                using (var verwaltung = new AnlagenVerwaltungForm(repository))
                {
                    verwaltung.Show();
                    ListView liste = Intern.Feld<ListView>(verwaltung, "lstAnlagen");
                    // Entsorgt gives a check that is called after Dispose to confirm that the tool
                    // tip component was disposed with the form.
                    var tipps = Intern.Entsorgt(Intern.Feld<ToolTip>(verwaltung, "_tipps"));
                    // The menu is kept here so that its disposal can still be checked after the
                    // form is gone.
                    ContextMenuStrip menue = liste.ContextMenuStrip;
                    Assert.Equal(3, liste.Items.Count);

                    // "ticket" matches only the hint text "Ticket nötig" of A-1, and in another
                    // case, so the search covers the hint and ignores case.
                    Intern.Feld<TextBox>(verwaltung, "txtSuche").Text = "ticket";
                    Assert.Equal("A-1", liste.Items.Cast<ListViewItem>().Single().Text);
                    // The counter reports the filtered count against the total: 1 shown of 3
                    // stored.
                    Assert.Equal("1 von 3 Anlagen", Intern.Feld<Label>(verwaltung, "lblAnzahl").Text);
                    // Filtering alone is not a change, so saving stays disabled.
                    Assert.False(Intern.Feld<ModernButton>(verwaltung, "btnSpeichern").Enabled);
                    verwaltung.Close();
                    verwaltung.Dispose();
                    Assert.True(tipps());
                    Assert.True(menue.IsDisposed);
                }
            }
        }

        [Fact]
        public void Bearbeiten_HinweistextOhneArtWirdZuHinweis()
        {
            using (new Arbeitsplatz())
            using (var dialog = new AnlagenBearbeitenForm(null))
            {
                dialog.Show();
                var tipps = Intern.Entsorgt(Intern.Feld<ToolTip>(dialog, "_tipps"));
                // The spaces around the name are expected to be gone in Ergebnis ("A-1").
                Intern.Feld<TextBox>(dialog, "txtName").Text = "  A-1 ";
                TextBox hinweis = Intern.Feld<TextBox>(dialog, "txtHinweisText");
                hinweis.Text = "Nur mit Ticket.";
                // The caret goes to the end so that Return breaks the line after the text.
                hinweis.Select(hinweis.TextLength, 0);
                // Enter wie aus der Nachrichtenschleife: erst die Dialogtasten, dann das Feld selbst.
                var taste = Message.Create(hinweis.Handle, 0x0100, (IntPtr)Keys.Return, IntPtr.Zero);
                // PreProcessMessage returns true if the form used Return for itself; only if it
                // did not are the key down and the character passed to the text box, as the
                // message loop would.
                if (!hinweis.PreProcessMessage(ref taste))
                {
                    Intern.Rufe(hinweis, "WndProc", taste);
                    Intern.Rufe(hinweis, "WndProc", Message.Create(hinweis.Handle, 0x0102, (IntPtr)'\r', IntPtr.Zero));
                }
                Application.DoEvents();
                // Return neither closed the dialog nor set a result; it went into the hint field
                // as a line break.
                Assert.Equal(DialogResult.None, dialog.DialogResult);
                Assert.Contains("\n", hinweis.Text);
                Intern.Feld<ModernButton>(dialog, "btnOk").PerformClick();
                Assert.Equal(DialogResult.OK, dialog.DialogResult);
                // The hint was entered without choosing a type, so Ergebnis gets the type
                // "Hinweis", and the line break typed after the text is not kept.
                Assert.Equal("A-1=Hinweis:Nur mit Ticket.", Zeilen(new[] { dialog.Ergebnis }));
                dialog.Dispose();
                Assert.True(tipps());
            }
        }

        [Fact]
        public void Speichern_SchreibtVerschluesseltUndLiestZurueck()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                // b-2 and B-2 differ only in case, and the result holds only b-2 with its hint, so
                // names collide regardless of case; the list also comes back sorted.
                repository.SpeichereAnlagen(Liste(new Anlage("b-2", "Achtung", "Mit; \"Zeichen\""), new Anlage("A-1"), new Anlage("B-2"),
                    new Anlage("C-3", "Achtung", "Erste Zeile\r\nzweite Zeile")));

                byte[] roh = File.ReadAllBytes(platz.AnlagenPfad);
                // The file starts with the four ASCII bytes "MCA2", and the hint text must not
                // appear in it as readable UTF-8.
                Assert.Equal("MCA2", Encoding.ASCII.GetString(roh, 0, 4));
                Assert.DoesNotContain("Achtung", Encoding.UTF8.GetString(roh));
                // Reading back with a new repository ensures that the result comes from the file.
                Assert.Equal("A-1=:|b-2=Achtung:Mit; \"Zeichen\"|C-3=Achtung:Erste Zeile\r\nzweite Zeile", Zeilen(new AnlagenRepository(platz.Einstellungen).LadeAnlagen()));
            }
        }

        [Fact]
        public void BeschaedigteAnlagendatei_WirftStattUnsinnZuLiefern()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                repository.SpeichereAnlagen(Liste(new Anlage("A-1")));
                byte[] roh = File.ReadAllBytes(platz.AnlagenPfad);
                // Flipping bits 40 bytes before the end damages the stored content; ThrowsAny also
                // accepts types derived from CryptographicException.
                roh[roh.Length - 40] ^= 0x55;
                File.WriteAllBytes(platz.AnlagenPfad, roh);

                Assert.ThrowsAny<CryptographicException>(() => repository.LadeAnlagen());
            }
        }

        [Fact]
        public void ExportAlsCsvUndImport_BehaltenDieAnlagen()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                var anlagen = Liste(new Anlage("A-1", "Achtung", "Zeile; mit Trenner"), new Anlage("B-2"));
                string csv = Path.Combine(platz.Ordner, "export.csv");
                repository.ExportiereAlsCsv(anlagen, csv);

                byte[] roh = File.ReadAllBytes(csv);
                // The export starts with the UTF-8 byte order mark EF BB BF, followed by the
                // header line.
                Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, roh.Take(3).ToArray());
                Assert.StartsWith("Anlage;HinweisTyp;HinweisText", Encoding.UTF8.GetString(roh, 3, roh.Length - 3));

                // The import reports 2 plants; the separator inside the hint text must survive the
                // round trip, checked both through the repository and by reading the plant file by
                // path.
                Assert.Equal(2, repository.ImportiereFremdeDatei(csv));
                Assert.Equal(Zeilen(anlagen), Zeilen(repository.LadeAnlagen()));
                Assert.Equal(Zeilen(anlagen), Zeilen(repository.LadeAnlagenAusDatei(platz.AnlagenPfad)));
            }
        }

        [Fact]
        public void AbgleichBeimSpeichern_NimmtFremdeAenderungenUndBehaeltDieEigenen()
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                // Base A,B,C,D; the file now holds A, B with hint "dort", D and F (C removed, F
                // added); local changes are A's hint "hier" and the new M. No plant was changed on
                // both sides, so all edits merge without asking.
                var basis = Liste(new Anlage("A"), new Anlage("B"), new Anlage("C"), new Anlage("D"));
                repository.SpeichereAnlagen(Liste(new Anlage("A"), new Anlage("B", "Achtung", "dort"), new Anlage("D"), new Anlage("F")));
                var meine = Liste(new Anlage("A", "Achtung", "hier"), new Anlage("B"), new Anlage("C"), new Anlage("D"), new Anlage("M"));
                bool gefragt = false;

                AnlagenAbgleichErgebnis ergebnis = repository.SpeichereAbgeglichen(basis, meine, e => { gefragt = true; return null; });

                Assert.False(gefragt);
                // The three changes from the other side are B's hint, C's removal and F's
                // addition.
                Assert.Equal(3, ergebnis.FremdeAenderungen);
                string erwartet = "A=Achtung:hier|B=Achtung:dort|D=:|F=:|M=:";
                Assert.Equal(erwartet, Zeilen(ergebnis.Anlagen));
                Assert.Equal(erwartet, Zeilen(repository.LadeAnlagen()));
            }
        }

        /// <summary>
        /// Yes keeps the local versions, No takes the other side's versions for the conflicting
        /// plants, and Cancel saves nothing.
        /// </summary>
        [Theory]
        [InlineData(DialogResult.Yes, "A=Achtung:hier")]
        [InlineData(DialogResult.No, "A=Achtung:dort|B=Ticket:dort")]
        [InlineData(DialogResult.Cancel, null)]
        public void AbgleichMitKonflikt_TutWasDieAntwortSagt(DialogResult antwort, string erwartet)
        {
            using (var platz = new Arbeitsplatz())
            {
                var repository = new AnlagenRepository(platz.Einstellungen);
                // Both sides changed A differently, and B was changed there but deleted here, so A
                // and B are both conflicts; for B the local version (Deine) is null.
                var basis = Liste(new Anlage("A"), new Anlage("B"));
                var fremde = Liste(new Anlage("A", "Achtung", "dort"), new Anlage("B", "Ticket", "dort"));
                repository.SpeichereAnlagen(fremde);
                var meine = Liste(new Anlage("A", "Achtung", "hier"));
                AnlagenAbgleichErgebnis gefragt = null;

                // Die Antworten wie in AnlagenVerwaltungForm.FrageBeiKonflikt.
                AnlagenAbgleichErgebnis ergebnis = repository.SpeichereAbgeglichen(basis, meine, e =>
                {
                    gefragt = e;
                    // On Cancel the callback returns null, so SpeichereAbgeglichen also returns
                    // null.
                    return antwort == DialogResult.Yes ? e.Anlagen
                        : antwort == DialogResult.No ? AnlagenAbgleich.MitFremdenFassungen(e.Anlagen, e.Konflikte)
                        : null;
                });

                Assert.Equal("A|B", string.Join("|", gefragt.Konflikte.Select(k => k.Name)));
                Assert.Null(gefragt.Konflikte[1].Deine);
                Assert.Equal(erwartet, ergebnis == null ? null : Zeilen(ergebnis.Anlagen));
                // After Cancel the file still holds the other side's list unchanged.
                Assert.Equal(erwartet ?? Zeilen(fremde), Zeilen(repository.LadeAnlagen()));
            }
        }
    }
}
