/*
 * Loads every embedded localization resource from an assembly into one in-memory XML tree of
 * locale elements, picks the starting locale from a machine registry value, and serves translated
 * strings by id. Initialize builds that tree and then resolves the current locale element, so
 * lookups only work after it runs. Setting Locale resolves the element again through the fallback
 * chain and raises PropertyChanged so bound views refresh their strings.
 */
namespace DalvaTix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using Microsoft.Win32;

    public class LocalizationAccessor : INotifyPropertyChanged
    {
        /// <summary>
        /// Root element "locales" holds one "locale" child per loaded locale value, each carrying
        /// "string" children with an "id" attribute.
        /// </summary>
        private XDocument localizations;
        /// <summary>
        /// Cached element for currentLocaleStr; Initialize and the Locale setter update both fields
        /// together so the indexer never searches again.
        /// </summary>
        private XElement currentLocale;
        private string currentLocaleStr;

        public string numberDecimalSeparator;

        public LocalizationAccessor()
        {
            // Uses the assembly that contains this class as the resource source.
            this.Initialize(Assembly.GetAssembly(typeof(LocalizationAccessor)));
        }

        public LocalizationAccessor(Assembly resourceAssembly)
        {
            this.Initialize(resourceAssembly);
        }

        protected void Initialize(Assembly resourceAssembly)
        {
            this.localizations = new XDocument();
            this.localizations.Add(new XElement("locales"));

            var resourceNames = resourceAssembly.GetManifestResourceNames();
            foreach (string resourceName in resourceNames)
            {
                // Embedded resource names are dotted paths, so this picks resources stored under a
                // Localizations folder.
                if (resourceName.Contains(".Localizations."))
                {
                    using (Stream stream = resourceAssembly.GetManifestResourceStream(resourceName))
                    {
                        this.LoadLocalizationStream(stream);
                    }
                }
            }

            // Initialiaze default locale with the install lang from registry
            this.currentLocaleStr = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Jalmebex\ILink", "InstallLang", null);
            // Only a value of exactly two characters is kept: "fr" stays, while "fr-FR" or a
            // missing value becomes "en".
            if (this.currentLocaleStr == null || this.currentLocaleStr.Length != 2)
            {
                this.currentLocaleStr = "en";
            }

            // Must come after loading, since the lookup searches the tree filled above.
            this.currentLocale = this.FindLocaleElement();
        }

        #region Public methods accessors
        public string Locale
        {
            get
            {
                return this.currentLocaleStr;
            }

            set
            {
                this.currentLocaleStr = value;
                this.currentLocale = this.FindLocaleElement();

                if (PropertyChanged != null)
                {
                    // An empty property name tells bindings that every property changed, including
                    // the indexer, so all displayed strings refresh.
                    PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
                }
            }
        }

        public string this[string id]
        {
            get
            {
                // Reads only the cached locale with no fallback; returns null for an unknown id,
                // and SingleOrDefault throws if the locale holds that id twice.
                return currentLocale.Elements("string").Where(strElem => strElem.Attribute("id").Value == id)
                    .Select(strElem => strElem.Value)
                    .SingleOrDefault();
            }
        }

        public Dictionary<string, string> GetAllStringsIdContaining(string matcher)
        {
            return GetAllStringsIdContaining(matcher, this.currentLocaleStr);
        }

        public Dictionary<string, string> GetAllStringsIdContaining(string matcher, string locale)
        {
            // Get default locale from parameter
            XElement defaultLocaleElem = this.FindLocaleElementWithDefault(locale);

            // Create result dictionary
            Dictionary<string, string> result = new Dictionary<string, string>();

            // Get string with matching id
            foreach (XElement s in defaultLocaleElem.Elements("string"))
            {
                // Contains is case-sensitive: matcher "Menu." picks "Main.Menu.Open" but not
                // "main.menu.open".
                if (s.Attribute("id").Value.Contains(matcher))
                {
                    // Dictionary.Add throws ArgumentException if two matching strings share an id.
                    result.Add(s.Attribute("id").Value, s.Value);
                }
            }

            return result;
        }

        public List<string> SupportedLocales
        {
            get
            {
                var strings = localizations.Root.Elements("locale").Select(localeElem => localeElem.Attribute("value").Value);
                return strings.ToList();
            }
        }
        #endregion

        #region Protected methods
        protected XElement FindLocaleElement()
        {
            return this.FindLocaleElementWithDefault(currentLocaleStr);
        }

        /// <summary>
        /// Tries the requested locale, then "en", then the requested language without its region,
        /// then the single locale marked isDefault="true".
        /// FindDefaultLocaleElement throws if none or several are marked, so this loop ends or
        /// throws rather than spinning.
        /// </summary>
        protected XElement FindLocaleElementWithDefault(string localeStr)
        {
            string tmpLocale = localeStr;
            XElement localeElement = this.FindLocaleElement(tmpLocale);

            // Retry with "en" locale
            if (localeElement == null)
            {
                // Because "en" is tried before the region is stripped, "fr-CA" resolves to "en"
                // even when "fr" is loaded; stripping is reached only when "en" is absent, e.g.
                // "pt-BR" then becomes "pt".
                localeElement = this.FindLocaleElement("en");
            }

            // While no locale found
            while (localeElement == null)
            {
                // Remove culture
                if (tmpLocale.Contains("-"))
                {
                    tmpLocale = tmpLocale.Substring(0, tmpLocale.IndexOf('-'));
                    localeElement = this.FindLocaleElement(tmpLocale);
                }
                else
                {
                    // If we haven't found a correct locale try to find default one
                    localeElement = this.FindDefaultLocaleElement();
                }
            }

            return localeElement;
        }

        protected XElement FindLocaleElement(string localeStr)
        {
            return localizations.Root.Elements("locale").Where(l => l.Attribute("value").Value == localeStr).SingleOrDefault();
        }

        protected XElement FindDefaultLocaleElement()
        {
            // Locales with no isDefault attribute are skipped, and only the exact lowercase text
            // "true" counts.
            return localizations.Root.Elements("locale").Where(l => l.Attribute("isDefault") != null && l.Attribute("isDefault").Value == "true").Single();
        }

        protected void LoadLocalizationStream(Stream inputStream)
        {
            var loadedDocument = LocalizationLoader.Load(inputStream);

            var loadedLocales = loadedDocument.Root.Elements("locale");
            foreach (var loadedLocale in loadedLocales)
            {
                // Locales are matched by their value attribute, so a value already loaded from an
                // earlier resource reaches the throw below; each locale may come from only one
                // resource.
                XElement locale = localizations.Root.Elements("locale").Where(el => el.Attribute("value").Value == loadedLocale.Attribute("value").Value).SingleOrDefault();
                if (locale == null)
                {
                    // The copy constructor detaches the element from the loaded document before
                    // adding it to the shared tree.
                    locale = new XElement(loadedLocale);
                    localizations.Root.Add(locale);
                }
                else
                {
                    throw new System.NotImplementedException("Merging localization files have not been implemented");
                }
            }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
