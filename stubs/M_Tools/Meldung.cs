// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System.Linq;
using System.Windows.Forms;

namespace M_Tools
{
    /// <summary>Meldungen an den Benutzer, gebunden an ein Fenster.</summary>
    public static class Meldung
    {
        /// <summary>Zeigt die Meldung über dem aktiven Fenster.</summary>
        public static DialogResult Zeige(string text, string titel, MessageBoxButtons knoepfe, MessageBoxIcon symbol)
        {
            return Zeige(Form.ActiveForm, text, titel, knoepfe, symbol);
        }

        /// <summary>Zeigt die Meldung über dem Fenster <paramref name="besitzer"/>.</summary>
        public static DialogResult Zeige(IWin32Window besitzer, string text, string titel,
            MessageBoxButtons knoepfe, MessageBoxIcon symbol)
        {
            if (besitzer == null) return MessageBox.Show(text, titel, knoepfe, symbol);
            Form fenster = Control.FromHandle(besitzer.Handle) as Form;
            Form[] vorher = fenster?.OwnedForms;
            DialogResult antwort = MessageBox.Show(besitzer, text, titel, knoepfe, symbol);
            // Mono führt die geschlossene Meldung weiter unter den OwnedForms des Besitzers, Windows nicht.
            foreach (Form meldung in fenster?.OwnedForms.Except(vorher) ?? Enumerable.Empty<Form>())
                fenster.RemoveOwnedForm(meldung);
            return antwort;
        }
    }
}
