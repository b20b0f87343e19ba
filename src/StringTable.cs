/*
 * Holds the user-facing texts in Spanish and English, keyed by TEXTO, and chooses one set when the
 * object is built. The choice uses the current culture's two-letter language: Spanish for "es" and
 * English for everything else. Get looks the key up in the chosen set. Neither set fills MENU1, so
 * asking for it throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Globalization;

namespace RenameSubtitles
{
    public enum TEXTO { PRUEBA, AYUDA, MENU1, CONFIRM, HEADER1, INFORME1, NOFILES}
    public class StringTable
    {
        private Dictionary<TEXTO, string> current;
        private Dictionary<TEXTO, string> Español = new Dictionary<TEXTO, string>();
        private Dictionary<TEXTO, string> Ingles = new Dictionary<TEXTO, string>();

        public StringTable()
        {
            InicializaEspañol();
            InicializaIngles();
            // The culture is read only here, so changing it later does not switch the language of
            // an existing table.
            switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
            {
                case "es": current = Español; break;
                case "en": current = Ingles; break;
                default : current = Ingles; break;
            }
        }

        private void InicializaEspañol()
        {
            Español[TEXTO.PRUEBA] = "Esto es una prueba";
            Español[TEXTO.AYUDA] = "Modo de Uso: RenameSubtitles [-rename][-r] <PATH> \r\n" +
                                   "Deja en un directorio los capitulos DE UNA SOLA SERIE junto con sus subtitulos y RenameSubtitles intentara emparejarlos.\r\n" +
                                   "En el fichero RenameSubtitlesOutput.txt estará el informe de actuación\r\n" +
                                   "-r: se ejecuta de forma recursiva en todos los subdirectorios";
            Español[TEXTO.CONFIRM] = "Pulsa Y para proceder con el renombrado, cualquier otra tecla para cancelar: ";
            Español[TEXTO.HEADER1] = "Procesando ";
            // PrintRenameItems fills {0} with the subtitle's name and {1} with the new name, both
            // relative to the folder.
            Español[TEXTO.INFORME1] = "{0}\trenombrado a \t{1}";
            Español[TEXTO.NOFILES] = "No hay ficheros para renombrar";

        }
        private void InicializaIngles()
        {
            Ingles[TEXTO.PRUEBA] = "This is a test";
            Ingles[TEXTO.AYUDA] = "Usage: RenameSubtitles [-rename] <PATH> \r\n" +
                                   "RenameSubtitles will rename the chapters of a TV show with their captions files.\r\n" +
                                  "-r: process recursively in all the subfolders";
            Ingles[TEXTO.CONFIRM] = "Press Y to proceed, any other key to cancel: ";
            Ingles[TEXTO.HEADER1] = "Processing ";
            Ingles[TEXTO.INFORME1] = "{0}\trenamed to \t{1}";
            Ingles[TEXTO.NOFILES] = "There is no files to rename";
        }

        public string Get(TEXTO texto)
        {
            // Any key missing from the chosen set throws rather than returning a default.
            return current[texto];
        }
    }
}
