/*
 * Chooses the culture that the pages read their text in: English for an English-only build,
 * otherwise the system's UI language.
 */
using System.Globalization;

namespace MelriZa
{
    public class CLocalize
    {
        private static CLocalize instance;
        private readonly CultureInfo culture;

        private CLocalize()
        {
            culture = Common.englishver ? new CultureInfo("en-US") : CultureInfo.InstalledUICulture;
        }

        public static CLocalize getInstance()
        {
            if (instance == null)
                instance = new CLocalize();
            return instance;
        }

        public CultureInfo getCulture()
        {
            return culture;
        }
    }
}
