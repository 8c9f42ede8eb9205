/*
 * Wraps a companion value with a delegate that produces its display text. The text is split around
 * the current search text into a before part, a matched part and an after part for highlighting.
 * The match is found ignoring case but keeps the text's own casing. Setting Underlined, or the
 * PropertyChanged handler, raises change notices for the derived parts.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalmebex.View.Controls
{
    public class FilterListBoxItem<T> : Jalmebex.DomainExt.DomainExt
    {
        private FuncGetText getText;
        private string underlined;

        public string Text
        {
            get
            {
                // A null or empty result from the delegate becomes an empty string, so the other
                // parts can call string methods on it.
                if (string.IsNullOrEmpty(getText(Companion)))
                {
                    return "";
                }
                return getText(Companion);
            }
        }

        public string BeforeUnderlined
        {
            get
            {
                if (string.IsNullOrEmpty(Underlined))
                {
                    return Text;
                }
                // Underlined is empty when Text does not contain the search text, so all three
                // parts are safe. For "Anna Berg" and "be" the parts are "Anna ", "Be" and "rg".
                return Text.Substring(0, Text.ToLower().IndexOf(Underlined.ToLower()));
            }
        }

        public string AfterUnderlined
        {
            get
            {
                if (string.IsNullOrEmpty(Underlined))
                {
                    return "";
                }
                // This skips past the match: for "Anna Berg" and "be" the index is 5, plus a
                // length of 2 gives 7, which leaves "rg".
                return Text.Substring(Text.ToLower().IndexOf(Underlined.ToLower()) + Underlined.Length);
            }
        }

        public string Underlined
        {
            get
            {
                // The first case-insensitive match wins, and the substring takes the search text's
                // length from Text, so the result keeps Text's casing.
                int index = string.IsNullOrEmpty(underlined) ? -1 : Text.ToLower().IndexOf(underlined.ToLower());
                if (index < 0)
                {
                    return "";
                }
                return Text.Substring(index, underlined.Length);
            }
            set
            {
                underlined = value;
                OnPropertyChanged("BeforeUnderlined");
                OnPropertyChanged("Underlined");
                OnPropertyChanged("AfterUnderlined");
            }
        }

        public T Companion { get; set; }

        /// <summary>
        /// Text calls the delegate on every read, so a changed companion shows its new text at the
        /// next notice.
        /// </summary>
        public FilterListBoxItem(T companion, FuncGetText getText)
        {
            Companion = companion;
            this.getText = getText;
        }

        /// <summary>
        /// This overload matches the PropertyChangedEventHandler signature, so it can be subscribed
        /// to a companion's change event, and it re-announces Text and all three parts.
        /// </summary>
        public void OnPropertyChanged(Object sender, PropertyChangedEventArgs args)
        {
            OnPropertyChanged("Text");
            OnPropertyChanged("BeforeUnderlined");
            OnPropertyChanged("Underlined");
            OnPropertyChanged("AfterUnderlined");
        }
    }
}
