// Ersatz für M_Tools, die gemeinsame Bibliothek des Herstellers: für M-Call aus seinen Aufrufern geschrieben.
using System.Reflection;

namespace M_Tools
{
    public static class Anwendung
    {
        /// <summary>Die Version des laufenden Programms als Text.</summary>
        public static string Programmversion =>
            (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version.ToString();
    }
}
