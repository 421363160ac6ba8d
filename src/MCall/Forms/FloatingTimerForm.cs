/*
 * A small always-on-top window shows the time elapsed since a given start, refreshed once a second
 * by a WinForms timer. It passes clicks and a confirmed stop back to the caller through two
 * callbacks. The constructor sets up the timer, theme, handlers and saved position in that order,
 * and only then sets the initialized flag, so the position change during setup is not written back
 * to the settings. A user's attempt to close the window is refused; ForceClose lets the close
 * through, which saves the position and disposes the timer.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using M_Tools;
using MCall.UI;
using MCall.Services;

namespace MCall.Forms
{
    public class FloatingTimerForm : Form
    {
        private DateTime _startTime;
        private Timer _updateTimer;
        private Action _onStopRequested;
        private Action _onFormClicked;
        private SettingsService _settingsService;
        /// <summary>
        /// Stays false until the constructor finishes, so SaveWindowPosition ignores the
        /// LocationChanged raised by RestoreWindowPosition.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Set only by ForceClose; while false, OnFormClosing cancels closes that the user starts.
        /// </summary>
        private bool _allowClose;
        private System.ComponentModel.IContainer components;
        private Label lblTimer;
        private ModernButton btnStop;
        /// <summary>
        /// This tooltip is not part of components, so the Disposed handler in SetupFormBehavior
        /// releases it.
        /// </summary>
        private readonly ToolTip _tipps = new ToolTip
        {
            AutoPopDelay = 20000,
            InitialDelay = 500,
            ReshowDelay = 200
        };

        public FloatingTimerForm(DateTime startTime, Action onStopRequested, Action onFormClicked, SettingsService settingsService = null)
        {
            InitializeComponent();
            Programmsymbol.Setzen(this);
            btnStop.Symbol = "stop";
            LesehilfeFenster.Anmelden(this);

            _startTime = startTime;
            _onStopRequested = onStopRequested;
            _onFormClicked = onFormClicked;
            _settingsService = settingsService;

            InitializeTimer();
            ApplyTheme();
            SetupFormBehavior();
            RestoreWindowPosition();
            _isInitialized = true;
        }

        private void InitializeTimer()
        {
            _updateTimer = new Timer();
            _updateTimer.Interval = 1000;
            _updateTimer.Tick += UpdateTimer_Tick;
            _updateTimer.Start();
            UpdateTimerDisplay();
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateTimerDisplay();
        }

        private void UpdateTimerDisplay()
        {
            TimeSpan diff = DateTime.Now - _startTime;
            // A start time later than now shows 00:00 instead of a negative duration.
            if (diff < TimeSpan.Zero) diff = TimeSpan.Zero;
            // Ab einer Stunde erscheinen zusätzlich die Stunden: ab 100 Stunden die
            // volle Stundenzahl ohne Sekunden, davor zweistellig mit führender Null
            // ("01:23:45").
            if (diff.TotalHours >= 1.0)
            {
                // Example: 1 h 5 min 9 s gives "01:05:09", and 125 h 30 min gives "125:30". The
                // minute part from diff.ToString stays in the range 0–59 because whole hours come
                // from TotalHours.
                lblTimer.Text = diff.TotalHours >= 100.0
                    ? ((int)diff.TotalHours).ToString() + diff.ToString(@"\:mm")
                    : ((int)diff.TotalHours).ToString("00") + diff.ToString(@"\:mm\:ss");
            }
            else
            {
                lblTimer.Text = diff.ToString(@"mm\:ss");
            }
        }

        private void SetupFormBehavior()
        {
            // Ein Klick auf die Form oder auf das Zeit-Label wird an den Aufrufer
            // weitergegeben. Der Stop-Knopf löst dabei nicht aus.
            Click += (s, e) => OnFormClicked();
            // A click on a child label does not reach the form's Click event, so the label needs
            // its own handler.
            lblTimer.Click += (s, e) => OnFormClicked();

            // Position bei Bewegung speichern
            LocationChanged += (s, e) => SaveWindowPosition();

            // Tooltips an der Zeitanzeige und am Stop-Knopf.
            _tipps.SetToolTip(lblTimer, "Dauer des laufenden Anrufs. Klick holt das Hauptfenster nach vorn.");
            _tipps.SetToolTip(btnStop, "Beendet die Zeitmessung und öffnet das Hauptfenster zum Speichern.");
            Disposed += (s, e) => _tipps.Dispose();
        }

        private void RestoreWindowPosition()
        {
            // The position is restored only if both coordinates are positive. A saved 0 or a
            // negative value, as on a monitor left of the primary one, keeps the CenterScreen
            // start.
            if (_settingsService != null &&
                _settingsService.FloatingTimerX > 0 &&
                _settingsService.FloatingTimerY > 0)
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(_settingsService.FloatingTimerX, _settingsService.FloatingTimerY);
            }
        }

        private void SaveWindowPosition()
        {
            // A maximized or minimized window would save coordinates that are not its normal
            // position, so only the Normal state is stored.
            if (_isInitialized && _settingsService != null && WindowState == FormWindowState.Normal)
            {
                _settingsService.FloatingTimerX = Location.X;
                _settingsService.FloatingTimerY = Location.Y;
            }
        }

        private void OnFormClicked()
        {
            _onFormClicked?.Invoke();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            if (Meldung.Zeige("Timer wirklich stoppen?", "Timer stoppen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The timer stops before the callback, so the display freezes at the confirmed
                // duration.
                _updateTimer.Stop();
                _onStopRequested?.Invoke();
            }
        }

        private void ApplyTheme()
        {
            BackColor = AppTheme.BackgroundVeryLightBlue;
            lblTimer.BackColor = AppTheme.BackgroundVeryLightBlue;
            lblTimer.ForeColor = AppTheme.ButtonPrimary;
            lblTimer.Font = new Font("Segoe UI", 14f, FontStyle.Bold);

            btnStop.Art = Knopfart.Gefahr;
            // The stop button shows only its symbol. AccessibleName keeps a name for screen
            // readers.
            btnStop.Text = "";
            btnStop.AccessibleName = "Stop";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only UserClosing is blocked. Other reasons, such as application exit or Windows
            // shutdown, close the window normally.
            if (!_allowClose && e.CloseReason == CloseReason.UserClosing)
            {
                // Der Benutzer kann das Fenster nicht direkt schließen; nur ForceClose
                // schließt es wirklich.
                e.Cancel = true;
                return;
            }
            SaveWindowPosition();
            _updateTimer?.Stop();
            _updateTimer?.Dispose();
            base.OnFormClosing(e);
        }

        public void ForceClose()
        {
            _allowClose = true;
            Close();
        }

        public void StartzeitSetzen(DateTime start)
        {
            // The display updates at once, without waiting for the next tick. A stopped timer is
            // not restarted.
            _startTime = start;
            UpdateTimerDisplay();
        }

        public void StopTimer()
        {
            _updateTimer?.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblTimer = new Label();
            this.btnStop = new ModernButton();
            this.SuspendLayout();
            // 
            // lblTimer
            // 
            this.lblTimer.Font = new Font("Segoe UI", 14f, FontStyle.Bold);
            this.lblTimer.Location = new Point(5, 5);
            this.lblTimer.Name = "lblTimer";
            this.lblTimer.Size = new Size(90, 30);
            this.lblTimer.TabIndex = 0;
            this.lblTimer.Text = "00:00";
            this.lblTimer.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnStop
            // 
            this.btnStop.Location = new Point(100, 5);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(50, 30);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // FloatingTimerForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(160, 40);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblTimer);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FloatingTimerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Timer";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
