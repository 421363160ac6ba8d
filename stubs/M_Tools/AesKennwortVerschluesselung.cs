// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace M_Tools
{
    /// <summary>
    /// Verschlüsselt Text mit einem Kennwort: Salt (16 Byte), IV (16 Byte), AES-CBC
    /// über UTF-8, zuletzt ein HMAC-SHA256 über alles davor. Ein falsches Kennwort
    /// oder veränderte Bytes lösen eine Ausnahme aus.
    /// </summary>
    public static class AesKennwortVerschluesselung
    {
        private const int SaltLaenge = 16;
        private const int IvLaenge = 16;
        private const int MacLaenge = 32;
        private const int Iterationen = 20000;

        public static byte[] Verschluesseln(string klartext, string kennwort)
        {
            byte[] salt = Zufall(SaltLaenge);
            byte[] iv = Zufall(IvLaenge);
            Schluessel(kennwort, salt, out byte[] aesSchluessel, out byte[] macSchluessel);

            using (var ausgabe = new MemoryStream())
            {
                ausgabe.Write(salt, 0, salt.Length);
                ausgabe.Write(iv, 0, iv.Length);
                using (Aes aes = Aes.Create())
                using (ICryptoTransform verschluessler = aes.CreateEncryptor(aesSchluessel, iv))
                {
                    byte[] daten = Encoding.UTF8.GetBytes(klartext ?? string.Empty);
                    byte[] chiffre = verschluessler.TransformFinalBlock(daten, 0, daten.Length);
                    ausgabe.Write(chiffre, 0, chiffre.Length);
                }
                using (var hmac = new HMACSHA256(macSchluessel))
                {
                    byte[] mac = hmac.ComputeHash(ausgabe.ToArray());
                    ausgabe.Write(mac, 0, mac.Length);
                }
                return ausgabe.ToArray();
            }
        }

        public static string Entschluesseln(byte[] daten, string kennwort)
        {
            if (daten == null || daten.Length < SaltLaenge + IvLaenge + 16 + MacLaenge)
                throw new CryptographicException("Die Daten sind zu kurz für verschlüsselten Inhalt.");

            byte[] salt = new byte[SaltLaenge];
            byte[] iv = new byte[IvLaenge];
            Buffer.BlockCopy(daten, 0, salt, 0, SaltLaenge);
            Buffer.BlockCopy(daten, SaltLaenge, iv, 0, IvLaenge);
            Schluessel(kennwort, salt, out byte[] aesSchluessel, out byte[] macSchluessel);

            int inhalt = daten.Length - MacLaenge;
            using (var hmac = new HMACSHA256(macSchluessel))
            {
                byte[] erwartet = hmac.ComputeHash(daten, 0, inhalt);
                int abweichung = 0;
                for (int i = 0; i < MacLaenge; i++) abweichung |= erwartet[i] ^ daten[inhalt + i];
                if (abweichung != 0)
                    throw new CryptographicException("Falsches Kennwort oder veränderte Daten.");
            }

            using (Aes aes = Aes.Create())
            using (ICryptoTransform entschluessler = aes.CreateDecryptor(aesSchluessel, iv))
            {
                int start = SaltLaenge + IvLaenge;
                byte[] klar = entschluessler.TransformFinalBlock(daten, start, inhalt - start);
                return Encoding.UTF8.GetString(klar);
            }
        }

        private static byte[] Zufall(int laenge)
        {
            byte[] bytes = new byte[laenge];
            using (var zufall = RandomNumberGenerator.Create()) zufall.GetBytes(bytes);
            return bytes;
        }

        private static void Schluessel(string kennwort, byte[] salt, out byte[] aesSchluessel, out byte[] macSchluessel)
        {
            using (var ableitung = new Rfc2898DeriveBytes(kennwort ?? string.Empty, salt, Iterationen))
            {
                aesSchluessel = ableitung.GetBytes(32);
                macSchluessel = ableitung.GetBytes(32);
            }
        }
    }
}
