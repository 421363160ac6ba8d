using System;
using System.Threading;
using System.Windows.Forms;

namespace MCall.Services
{
    /// <summary>
    /// Bemerkt, wenn ein anderer Arbeitsplatz die gemeinsame Anlagendatei gespeichert
    /// hat: Der Stempel der Datei wird mit dem bekannten verglichen, bei jedem Aufruf von
    /// <see cref="Pruefe"/> und alle paar Sekunden von selbst, solange das Fenster lebt.
    /// </summary>
    public sealed class AnlagenBeobachter : IDisposable
    {
        /// <summary>
        /// This is the pause from the end of one check to the start of the next. The timer is
        /// one-shot and is rescheduled after each tick, so ticks never overlap.
        /// </summary>
        private const int PruefAbstandMs = 3000;

        private readonly AnlagenRepository _anlagenRepository;
        private readonly Control _besitzer;
        private readonly object _sperre = new object();
        private readonly System.Threading.Timer _zeitgeber;
        private string _stempel;
        private bool _stempelBekannt;
        private bool _beendet;

        /// <summary>Die Datei hat sich geändert; gemeldet im Thread des Besitzers.</summary>
        public event EventHandler Geaendert;

        public AnlagenBeobachter(AnlagenRepository anlagenRepository, Control besitzer)
        {
            _anlagenRepository = anlagenRepository ?? throw new ArgumentNullException(nameof(anlagenRepository));
            _besitzer = besitzer ?? throw new ArgumentNullException(nameof(besitzer));
            // The stamp is taken before the timer starts, so the file state at creation is never
            // reported as a change.
            Bekannt();
            // This stops the timer together with the window.
            _besitzer.Disposed += (s, e) => Dispose();
            _zeitgeber = new System.Threading.Timer(s => Zeitgeber_Tick(), null, PruefAbstandMs, Timeout.Infinite);
        }

        /// <summary>Nimmt den jetzigen Stempel als bekannt (vor dem Laden, nach dem Speichern).</summary>
        public void Bekannt()
        {
            string stempel = _anlagenRepository.ErmittleStempel();
            lock (_sperre)
            {
                _stempel = stempel;
                _stempelBekannt = true;
            }
        }

        /// <summary>Vergisst den Stempel, damit die nächste Prüfung die Änderung erneut meldet.</summary>
        public void Vergessen()
        {
            lock (_sperre)
            {
                _stempelBekannt = false;
            }
        }

        /// <summary>Meldet <see cref="Geaendert"/>, wenn sich der Stempel geändert hat, und kennt dann den neuen.</summary>
        public void Pruefe()
        {
            // The stamp is read outside the lock, so file I/O never holds it. A null stamp (file
            // missing or unreadable) is compared like any other value.
            string stempel = _anlagenRepository.ErmittleStempel();
            lock (_sperre)
            {
                if (_beendet || (_stempelBekannt && _stempel == stempel)) return;
            }

            // Ohne Fenster kann nicht gemeldet werden; die Änderung bleibt für später offen.
            if (!_besitzer.IsHandleCreated || _besitzer.IsDisposed) return;
            if (!_besitzer.InvokeRequired)
            {
                Melde(stempel);
                return;
            }
            try
            {
                _besitzer.BeginInvoke(new Action(() => Melde(stempel)));
            }
            catch (InvalidOperationException)
            {
                // Das Fenster wird gerade geschlossen.
            }
        }

        private void Melde(string stempel)
        {
            lock (_sperre)
            {
                // This is checked again on the owner's thread. Between BeginInvoke and now,
                // another check or Bekannt may already have taken this stamp, and the change must
                // be reported only once.
                if (_beendet || (_stempelBekannt && _stempel == stempel)) return;
                _stempel = stempel;
                _stempelBekannt = true;
            }
            // The event is raised outside the lock, so a handler's work does not block the timer
            // thread.
            Geaendert?.Invoke(this, EventArgs.Empty);
        }

        private void Zeitgeber_Tick()
        {
            try
            {
                Pruefe();
            }
            catch (Exception)
            {
                // Eine Prüfung, die scheitert, wird beim nächsten Mal wiederholt.
            }
            // Rescheduling under the lock, with _beendet checked, keeps Change from running on a
            // timer that Dispose has already released.
            lock (_sperre)
            {
                if (!_beendet) _zeitgeber.Change(PruefAbstandMs, Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            lock (_sperre)
            {
                // Dispose can run twice: once from the caller and once from the owner's Disposed
                // event.
                if (_beendet) return;
                _beendet = true;
                _zeitgeber?.Dispose();
            }
        }
    }
}
