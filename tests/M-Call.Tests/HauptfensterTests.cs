/*
 * Drives the main window and its helper windows the way a user would. Buttons are clicked through
 * PerformClick, keys are sent by invoking the protected OnKeyDown, and state is read back from
 * private fields through Intern.Feld. Most tests wrap the window in Intern.MitHauptfenster, whose
 * cleanup turns off minimize-to-tray and clears the unsaved flag so that Close really disposes the
 * form. Results are checked where they end up: the CSV log in the Arbeitsplatz temp folder, the
 * settings file reread through a new SettingsService, rendered pixels of the date pickers, and the
 * status strip.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using M_Tools;
using MCall.Forms;
using MCall.Services;
using MCall.UI;
using Xunit;

namespace MCall.Tests
{
    public class HauptfensterTests
    {
        /// <summary>
        /// Checks the initial state right after Show: a title with the version, the user name from
        /// settings, a visible tray icon and the ready status text.
        /// </summary>
        [Fact]
        public void Start_OeffnetHauptfensterMitTitelBenutzerUndInfobereich()
        {
            using (new Arbeitsplatz("Anna"))
            {
                Intern.MitHauptfenster(fenster =>
                {
                    // The two spaces before the version are part of the expected title.
                    Assert.Equal("M-Call - Support Protokollierung  v5.0.0.0", fenster.Text);
                    Assert.Equal("Anna", Intern.Feld<TextBox>(fenster, "txtWerHatSupportBegonnen").Text);
                    Assert.True(Intern.Feld<NotifyIcon>(fenster, "_notifyIcon").Visible);
                    Assert.Equal("Bereit", Intern.Feld<ToolStripStatusLabel>(fenster, "lblStatus").Text);
                });
            }
        }

        /// <summary>
        /// Runs one complete call. Start opens the floating timer, Stop closes it and unlocks the
        /// end time, and Save appends a CSV row and resets the form.
        /// </summary>
        [Fact]
        public void StartStopSpeichern_SchreibtAnrufAlsZeileInsProtokollUndLeertDasFormular()
        {
            using (var platz = new Arbeitsplatz("Anna"))
            {
                Intern.MitHauptfenster(fenster =>
                {
                    Intern.Feld<ModernButton>(fenster, "btnStart").PerformClick();
                    Assert.True(Intern.Feld<FloatingTimerForm>(fenster, "_floatingTimer").Visible);
                    Intern.Feld<ComboBox>(fenster, "cmbAnlagenNr").Text = "A-100";
                    Intern.Feld<TextBox>(fenster, "txtProblemBeschreibung").Text = "Drucker\r\ndruckt \"nichts\"; leer";
                    Intern.Feld<ModernButton>(fenster, "btnStop").PerformClick();
                    // Stop is expected to drop the timer reference entirely, not just hide the
                    // timer form.
                    Assert.Null(Intern.Feld<FloatingTimerForm>(fenster, "_floatingTimer"));
                    Assert.True(Intern.Feld<DateTimePicker>(fenster, "dtpUhrzeitBis").Enabled);

                    Intern.Feld<ModernButton>(fenster, "btnSpeichern").PerformClick();

                    // The CSV file did not exist before, so exactly one header line and one data
                    // line are expected.
                    string[] zeilen = File.ReadAllLines(platz.CsvPfad);
                    Assert.Equal(2, zeilen.Length);
                    Assert.StartsWith("AnlagenNr.;Datum;Uhrzeit Von;Bis;", zeilen[0]);
                    // The date column uses the dd.MM.yyyy format taken from the current clock.
                    Assert.StartsWith("A-100;" + DateTime.Now.ToString("dd.MM.yyyy") + ";", zeilen[1]);
                    // The line break in the description becomes a space and the inner quotes are
                    // doubled. The whole field is enclosed in quotes, which keeps its semicolon
                    // from splitting the column. The last columns hold empty values and then Nein.
                    Assert.EndsWith(";Anna;;;;\"Drucker druckt \"\"nichts\"\"; leer\";;;;Nein", zeilen[1]);
                    Assert.Equal(string.Empty, Intern.Feld<TextBox>(fenster, "txtProblemBeschreibung").Text);
                    Assert.Equal(string.Empty, Intern.Feld<ComboBox>(fenster, "cmbAnlagenNr").Text);
                    Assert.True(Intern.Feld<ModernButton>(fenster, "btnStart").Enabled);
                });
            }
        }

        /// <summary>
        /// Fills two fields during a running call, then checks that Neuer Eintrag clears them and
        /// also removes the timer.
        /// </summary>
        [Fact]
        public void NeuerEintrag_LeertDieFelder()
        {
            using (new Arbeitsplatz())
            {
                Intern.MitHauptfenster(fenster =>
                {
                    Intern.Feld<ModernButton>(fenster, "btnStart").PerformClick();
                    Intern.Feld<TextBox>(fenster, "txtZusaetzlicheMA").Text = "Bert";
                    Intern.Feld<TextBox>(fenster, "txtUrsache").Text = "Kabel";
                    // Ohne die Rückfrage, die unter Xvfb niemand beantwortet: weiter wie nach „Ja“.
                    typeof(MainForm).GetField("_hasUnsavedChanges", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fenster, false);
                    Intern.Feld<ModernButton>(fenster, "btnNeuerEintrag").PerformClick();
                    Assert.Equal(string.Empty, Intern.Feld<TextBox>(fenster, "txtZusaetzlicheMA").Text);
                    Assert.Equal(string.Empty, Intern.Feld<TextBox>(fenster, "txtUrsache").Text);
                    // Der Zeitmesser des verworfenen Anrufs geht mit, wie bei Stop und Speichern.
                    Assert.Null(Intern.Feld<FloatingTimerForm>(fenster, "_floatingTimer"));
                });
            }
        }

        /// <summary>
        /// Drives FloatingTimerForm directly with a start time 65 seconds in the past, then checks
        /// its time format, its click callback and its saved position.
        /// </summary>
        [Fact]
        public void Zeitmesser_ZeigtDauerHoltHauptfensterUndMerktSichDenPlatz()
        {
            using (new Arbeitsplatz())
            {
                bool geklickt = false;
                var einstellungen = new SettingsService();
                // A start 65 seconds ago should display as 01:05. The click action only sets a
                // flag, so the test can see that clicking the label calls back.
                using (var zeitmesser = new FloatingTimerForm(DateTime.Now.AddSeconds(-65), null, () => geklickt = true, einstellungen))
                {
                    zeitmesser.Show();
                    var tipps = Intern.Entsorgt(Intern.Feld<ToolTip>(zeitmesser, "_tipps"));
                    Label zeit = zeitmesser.Controls.OfType<Label>().Single();
                    Assert.Equal("01:05", zeit.Text);
                    // At 1 h 2 min 3 s the display is expected in hh:mm:ss form. Only the prefix
                    // 01:02:0 is compared, so a second passing between setting and reading does
                    // not break the test.
                    zeitmesser.StartzeitSetzen(DateTime.Now.AddHours(-1).AddMinutes(-2).AddSeconds(-3));
                    Assert.StartsWith("01:02:0", zeit.Text);

                    // Control.OnClick is protected, so it is invoked through reflection to raise
                    // the label's Click event.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(zeit, new object[] { EventArgs.Empty });
                    Assert.True(geklickt);

                    zeitmesser.Location = new Point(300, 200);
                    // After ForceClose and Dispose, a new SettingsService is expected to report
                    // the last location, X 300 and Y 200.
                    zeitmesser.ForceClose();
                    zeitmesser.Dispose();
                    Assert.True(tipps());
                }
                var neu = new SettingsService();
                Assert.Equal(300, neu.FloatingTimerX);
                Assert.Equal(200, neu.FloatingTimerY);
            }
        }

        /// <summary>
        /// Minimize-to-tray is still on here, because MitHauptfenster turns it off only at cleanup.
        /// Closing therefore hides the window instead of disposing it, and the first tray menu item
        /// shows it again.
        /// </summary>
        [Fact]
        public void SchliessenKreuz_LegtInDenInfobereichUndOeffnenHoltZurueck()
        {
            using (new Arbeitsplatz())
            {
                Intern.MitHauptfenster(fenster =>
                {
                    fenster.Close();
                    // DoEvents processes pending messages before the window state is checked.
                    Application.DoEvents();
                    Assert.False(fenster.IsDisposed);
                    Assert.False(fenster.Visible);

                    ContextMenuStrip menue = Intern.Feld<NotifyIcon>(fenster, "_notifyIcon").ContextMenuStrip;
                    // The empty entry stands at the separator position; a null Text is read as
                    // empty.
                    Assert.Equal(new[] { "Öffnen", "Neuer Eintrag", "Einstellungen", "Hilfe", "", "Beenden" },
                        menue.Items.Cast<ToolStripItem>().Select(e => e.Text ?? string.Empty).ToArray());
                    menue.Items[0].PerformClick();
                    Assert.True(fenster.Visible);
                });
            }
        }

        /// <summary>
        /// Fensterlage holds X, Y, width and height separated by semicolons, followed by a fifth
        /// field that stays 0 here. The window opens at 120,90 with size 1000x700, is moved, and
        /// the new location is expected in settings after closing.
        /// </summary>
        [Fact]
        public void Fensterlage_KommtBeimNaechstenStartWiederUndWirdBeimSchliessenGemerkt()
        {
            using (var platz = new Arbeitsplatz())
            {
                platz.Einstellungen.Fensterlage = "120;90;1000;700;0";
                Intern.MitHauptfenster(fenster =>
                {
                    Assert.Equal(new Rectangle(120, 90, 1000, 700), fenster.Bounds);
                    fenster.Location = new Point(200, 150);
                    fenster.Close();
                    // Settings are reread right after Close, inside the callback, so the location
                    // must already be stored before MitHauptfenster disposes the form.
                    Assert.Equal("200;150;1000;700;0", new SettingsService().Fensterlage);
                });

                // Bei einer anderen Schriftstufe kommt die gemerkte Lage unverändert wieder.
                new SettingsService().Schriftgroesse = 115;
                // On a second start at font level 115, the stored bounds must come back unscaled
                // and be saved again unchanged.
                Intern.MitHauptfenster(fenster =>
                {
                    Assert.Equal(new Rectangle(200, 150, 1000, 700), fenster.Bounds);
                    fenster.Close();
                    Assert.Equal("200;150;1000;700;0", new SettingsService().Fensterlage);
                });
            }
        }

        /// <summary>
        /// A saved location of 5000,5000 is expected to be off-screen, so the window must keep its
        /// default place inside the primary working area.
        /// </summary>
        [Fact]
        public void Fensterlage_AufEinemBildschirmDerFehlt_BleibtDieVorgabe()
        {
            using (var platz = new Arbeitsplatz())
            {
                platz.Einstellungen.Fensterlage = "5000;5000;800;600;0";
                Intern.MitHauptfenster(fenster =>
                {
                    Assert.True(Screen.PrimaryScreen.WorkingArea.Contains(fenster.Location));
                });
            }
        }

        /// <summary>
        /// Sends Ctrl+Plus and Ctrl+0 to the main window. It checks that the fonts grow, the layout
        /// widens and the level is saved, and that returning to 100 restores the original bounds
        /// within 2 pixels.
        /// </summary>
        [Fact]
        public void Schriftgroesse_AendertOffeneFensterUndWirdGemerkt()
        {
            using (new Arbeitsplatz())
            {
                Intern.MitHauptfenster(fenster =>
                {
                    TextBox feld = Intern.Feld<TextBox>(fenster, "txtProblemBeschreibung");
                    float vorher = feld.Font.Size;
                    int breite = feld.Width;
                    Control[] teile = new[] { "groupBoxProblem", "cmbAnlageInGarantie", "chkVerrechenbar", "dtpUhrzeitBis" }
                        .Select(name => Intern.Feld<Control>(fenster, name)).ToArray();
                    Rectangle[] lage = teile.Select(t => t.Bounds).ToArray();
                    DateTimePicker[] zeiten = new[] { "dtpDatum", "dtpUhrzeitVon", "dtpUhrzeitBis" }
                        .Select(name => Intern.Feld<DateTimePicker>(fenster, name)).ToArray();
                    // Before any scaling, every date picker must render visible text; the same
                    // check after scaling catches pickers drawn empty at the larger font.
                    Assert.All(zeiten, z => Assert.True(ZeigtText(z), z.Name));

                    // Two steps from 100 lead to 130, so the font size is expected to be 1.3 times
                    // the original, compared to three decimals.
                    Intern.Rufe(fenster, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Oemplus));
                    Intern.Rufe(fenster, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Oemplus));
                    Assert.Equal(vorher * 1.3f, feld.Font.Size, 3);
                    Assert.True(feld.Width > breite);
                    Assert.Equal(130, new SettingsService().Schriftgroesse);
                    Assert.All(zeiten, z => Assert.True(ZeigtText(z), z.Name));

                    // A third step reaches 150, not 145, so the steps do not grow by a constant
                    // amount.
                    Intern.Rufe(fenster, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.Oemplus));
                    Assert.Equal(150, Lesehilfe.Prozent);
                    // Ctrl+0 returns to 100. The font must regain its original size and the four
                    // sampled controls their original bounds, give or take 2 pixels of rounding.
                    Intern.Rufe(fenster, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.D0));
                    Assert.Equal(vorher, feld.Font.Size, 2);
                    for (int i = 0; i < teile.Length; i++)
                        Assert.True(Math.Abs(teile[i].Left - lage[i].Left) <= 2 && Math.Abs(teile[i].Top - lage[i].Top) <= 2
                            && Math.Abs(teile[i].Width - lage[i].Width) <= 2 && Math.Abs(teile[i].Height - lage[i].Height) <= 2,
                            teile[i].Name + ": " + lage[i] + " wurde " + teile[i].Bounds);
                });
            }
        }

        /// <summary>Zeichnet die Auswahl wie auf dem Bildschirm und sucht Schrift in ihrem Textfeld.</summary>
        private static bool ZeigtText(DateTimePicker auswahl)
        {
            // Scans the left half of the picker, inside a 4-pixel margin, for any pixel darker
            // than brightness 0.4 and counts that as drawn text.
            using (var bild = new Bitmap(auswahl.Width, auswahl.Height))
            {
                auswahl.DrawToBitmap(bild, new Rectangle(Point.Empty, auswahl.Size));
                for (int x = 4; x < auswahl.Width / 2; x++)
                    for (int y = 4; y < auswahl.Height - 4; y++)
                        if (bild.GetPixel(x, y).GetBrightness() < 0.4f) return true;
                return false;
            }
        }

        /// <summary>
        /// Writes a version file announcing 5.1.0 beside the test assembly, then expects a visible
        /// update entry and the Hilfe, Spenden and Info links in the status strip.
        /// </summary>
        [Fact]
        public void Fusszeile_ZeigtLinksUndEineNeuereVersion()
        {
            string datei = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "versionsabgleich.txt");
            using (new Arbeitsplatz())
            {
                File.WriteAllText(datei, "Version=5.1.0\nProduktseite=https://www.herstellerseite.example/m-call\n");
                MainForm fenster = Intern.ZeigeHauptfenster();
                try
                {
                    ToolStripItemCollection eintraege = Intern.Feld<StatusStrip>(fenster, "statusStrip1").Items;
                    // The update entry can appear later, so Intern.Warte pumps messages until it
                    // is visible or the 15-second default expires.
                    Assert.True(Intern.Warte(() => eintraege.Cast<ToolStripItem>().Any(e => e.Text == "Neue Version 5.1.0" && e.Visible)));
                    foreach (string link in new[] { "Hilfe", "Spenden", "Info" })
                        Assert.Contains(eintraege.Cast<ToolStripItem>(), e => e.Text == link);
                }
                finally
                {
                    Intern.Schliesse(fenster);
                    // The version file lies in the assembly folder, not in the Arbeitsplatz temp
                    // folder, so Arbeitsplatz.Dispose would not remove it.
                    File.Delete(datei);
                }
            }
        }
    }
}
