/*
 * Wraps one static LocalizationAccessor shared by every instance, exposing string lookup by id,
 * the locale, a culture and the names of supported locales. The static constructor creates the
 * accessor and builds the culture from its "defaultCountry" string. Each instance subscribes to
 * the accessor's PropertyChanged. On a change it rebuilds the shared culture and raises its own
 * PropertyChanged, so bindings to its indexer refresh.
 */
using DalvaTix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Markup;

namespace Jalmebex.Util
{
    public class Localizer : INotifyPropertyChanged
    {
        /// <summary>
        /// Static and public, so it is shared by all instances and rewritten on each locale change.
        /// </summary>
        public static CultureInfo culture;
        private static LocalizationAccessor accessor;

        /// <summary>
        /// Starts as an empty delegate, so it can be invoked without a null check.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedHandler = (s, e) => { };

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChangedHandler += value; }
            remove { propertyChangedHandler -= value; }
        }

        static Localizer()
        {
            try
            {
                Localizer.accessor = new LocalizationAccessor();
                Localizer.culture = new CultureInfo(accessor["defaultCountry"]);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public Localizer()
        {
            // Every instance subscribes, so one locale change rebuilds the culture once per
            // instance created.
            accessor.PropertyChanged += delegate { this.RaiseLocaleChanged(); };
        }

        public Dictionary<string,string> GetAllStringsIdContaining(string matcher)
        {
            return accessor.GetAllStringsIdContaining(matcher);
        }

        public Dictionary<string, string> GetAllStringsIdContaining(string matcher, string locale)
        {
            return accessor.GetAllStringsIdContaining(matcher, locale);
        }

        private void RaiseLocaleChanged()
        {
            Localizer.culture = new CultureInfo(accessor["defaultCountry"]);
            // An empty property name tells WPF bindings that all properties changed, including
            // indexer lookups.
            this.propertyChangedHandler(this, new PropertyChangedEventArgs(string.Empty));
        }

        public String this[string id]
        {
            get { return accessor[id]; }
        }

        public String Locale
        {
            get { return accessor.Locale; }
            set { accessor.Locale = value; }
        }

        public CultureInfo CultureInfo
        {
            get { return Localizer.culture; }
        }

        public LocalizationAccessor Accessor
        {
            get { return accessor; }
        }

        public XmlLanguage Language
        {
            get { return XmlLanguage.GetLanguage(Locale); }
        }

        public KeyValuePair<String, String> GetDefaultLocale()
        {
            // The key is the current locale code, and the value is the string found by using that
            // code as an id.
            return new KeyValuePair<String, String>(accessor.Locale, accessor[accessor.Locale]);
        }

        public Dictionary<String, String> CreateLocaleNames()
        {
            Dictionary<String, String> names = new Dictionary<String, String>();

            foreach (String s in accessor.SupportedLocales)
            {
                // Dictionary.Add throws if SupportedLocales lists the same code twice.
                names.Add(s, accessor[s]);
            }

            return names;
        }
    }
}
