// Stand-in for CamBam's application log and translations: the log goes to standard output.
using System;

namespace CamBam
{
    public static class ThisApplication
    {
        public static void AddLogMessage(string message)
        {
            Console.WriteLine(message.TrimEnd());
        }
    }
}

namespace CamBam.Util
{
    public static class TextTranslation
    {
        /// <summary>
        /// No translations here: gives the text back.
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }
    }
}
