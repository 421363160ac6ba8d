using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MCall.Services
{
    /// <summary>
    /// Ver- und Entschlüsselung der M-Call-Anlagendatei.
    /// Neue Dateien tragen die Signatur des neuen Formats und werden über
    /// M_Tools.AesKennwortVerschluesselung verschlüsselt; das alte Format
    /// (AES-CBC, Schlüssel per PBKDF2) bleibt lesbar.
    /// </summary>
    internal static class CryptoHelper
    {
        /// <summary>Das alte Dateiformat, weiter entschlüsselbar.</summary>
        private static readonly byte[] SignaturAlt = { 0x4D, 0x43, 0x41, 0x4C };

        /// <summary>Das Format von AesKennwortVerschluesselung.</summary>
        private static readonly byte[] SignaturNeu = { 0x4D, 0x43, 0x41, 0x32 };

        /// <summary>Salt des alten Formats; nur zum Lesen bestehender Dateien nötig.</summary>
        private static readonly byte[] SaltAlt = Encoding.UTF8.GetBytes("<SALT_ALT>");

        /// <summary>
        /// Kennwort, aus dem die Schlüssel abgeleitet werden.
        /// </summary>
        private const string Basiskennwort = "<ANLAGEN_KENNWORT>";

        /// <summary>Iterationen des alten Formats.</summary>
        private const int IterationenAlt = 10000;

        private const int IvLaenge = 16;

        private static byte[] ErzeugeSchluesselAlt()
        {
            // Password, salt, iteration count and the 32-byte length (AES-256) must stay
            // unchanged, or existing old-format files can no longer be decrypted.
            using (Rfc2898DeriveBytes ableitung = new Rfc2898DeriveBytes(Basiskennwort, SaltAlt, IterationenAlt))
            {
                return ableitung.GetBytes(32);
            }
        }

        private static bool BeginntMit(byte[] daten, byte[] kennung)
        {
            // Null or too-short data never matches; kennung itself must not be null.
            if (daten == null || daten.Length < kennung.Length)
            {
                return false;
            }

            for (int i = 0; i < kennung.Length; i++)
            {
                if (daten[i] != kennung[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Erkennt verschlüsselte Anlagendateien im neuen und im alten Format.
        /// </summary>
        /// <remarks>
        /// Eine Datei, die mit den Signaturbytes beginnt, aber kürzer ist als der
        /// Mindestkopf, wird nicht als verschlüsselt gemeldet.
        /// </remarks>
        public static bool IstVerschluesselt(byte[] daten)
        {
            if (daten == null)
            {
                return false;
            }

            // The new format needs at least 36 bytes here (4 signature + 16 + 16); shorter data
            // with the new signature counts as unencrypted, so Entschluesseln rejects it.
            if (BeginntMit(daten, SignaturNeu)
                && daten.Length >= SignaturNeu.Length + IvLaenge + IvLaenge)
            {
                return true;
            }

            if (BeginntMit(daten, SignaturAlt)
                && daten.Length >= SignaturAlt.Length + IvLaenge)
            {
                return true;
            }

            return false;
        }

        public static byte[] Verschluesseln(string klartext)
        {
            // Null is stored as an empty text, so a round trip returns "" rather than null.
            if (klartext == null)
            {
                klartext = string.Empty;
            }

            byte[] kodiert = M_Tools.AesKennwortVerschluesselung.Verschluesseln(klartext, Basiskennwort);
            // Layout is the new signature followed by the encoded bytes unchanged; Entschluesseln
            // strips exactly SignaturNeu.Length bytes, so both sides must agree.
            byte[] ergebnis = new byte[SignaturNeu.Length + kodiert.Length];
            Buffer.BlockCopy(SignaturNeu, 0, ergebnis, 0, SignaturNeu.Length);
            Buffer.BlockCopy(kodiert, 0, ergebnis, SignaturNeu.Length, kodiert.Length);
            return ergebnis;
        }

        public static string Entschluesseln(byte[] daten)
        {
            if (!IstVerschluesselt(daten))
            {
                throw new InvalidDataException("Die Datei liegt nicht im erwarteten verschluesselten Format vor.");
            }

            // IstVerschluesselt has already passed, so anything without the new signature here is
            // a valid-length old-format file.
            if (BeginntMit(daten, SignaturNeu))
            {
                int nutzdatenLaenge = daten.Length - SignaturNeu.Length;
                byte[] kodiert = new byte[nutzdatenLaenge];
                Buffer.BlockCopy(daten, SignaturNeu.Length, kodiert, 0, nutzdatenLaenge);
                return M_Tools.AesKennwortVerschluesselung.Entschluesseln(kodiert, Basiskennwort);
            }

            return EntschluesselnAlt(daten);
        }

        /// <summary>
        /// Altes Format: Signatur, IV, dann AES-CBC ohne MAC mit einem per PBKDF2
        /// abgeleiteten Schlüssel.
        /// </summary>
        private static string EntschluesselnAlt(byte[] daten)
        {
            byte[] iv = new byte[IvLaenge];
            Array.Copy(daten, SignaturAlt.Length, iv, 0, IvLaenge);

            int nutzdatenStart = SignaturAlt.Length + IvLaenge;
            int nutzdatenLaenge = daten.Length - nutzdatenStart;
            // Old files of exactly 20 bytes (4 signature + 16 IV) carry no ciphertext and decrypt
            // to an empty string without touching AES.
            if (nutzdatenLaenge <= 0)
            {
                return string.Empty;
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = ErzeugeSchluesselAlt();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.IV = iv;

                using (ICryptoTransform entschluessler = aes.CreateDecryptor())
                using (MemoryStream ms = new MemoryStream(daten, nutzdatenStart, nutzdatenLaenge))
                using (CryptoStream cs = new CryptoStream(ms, entschluessler, CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(cs, Encoding.UTF8))
                {
                    // A wrong key or corrupted data shows up as a padding error while reading, not
                    // as garbled text.
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
