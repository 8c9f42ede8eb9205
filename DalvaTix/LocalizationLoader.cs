/*
 * Turns a seekable UTF-16 stream of localized strings into an XDocument whose locales root holds
 * one locale element per language, each with string children keyed by id. Load checks the first
 * line to choose between parsing XML directly and converting semicolon CSV row by row through
 * CsvParser.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DalvaTix
{	
	internal class LocalizationLoader
	{
        public static XDocument Load(Stream inputStream)
        {
            try
            {
                StreamReader reader = new StreamReader(inputStream, Encoding.Unicode);
                string firstLine = reader.ReadLine();
                // The first reader has already consumed input, so the stream is rewound and a
                // fresh reader starts from the beginning; this needs a seekable stream.
                inputStream.Seek(0, SeekOrigin.Begin);
                if (firstLine.StartsWith("<?xml"))
                {
                    StreamReader xmlReader = new StreamReader(inputStream, Encoding.Unicode);
                    string doc = xmlReader.ReadToEnd();
                    return XDocument.Parse(doc);
                }
                if (firstLine.StartsWith("Identifier;"))
                {
                    return ParseCsv(new StreamReader(inputStream, Encoding.Unicode));
                }
            }
            catch(Exception)
            {
                throw;
            }

            // Reached when the first line is neither an XML declaration nor a CSV header starting
            // with Identifier.
            throw new InvalidDataException();
        }

	    protected static XDocument ParseCsv(StreamReader reader)
		{
			string[] headerFields = CsvParser.GetNextRow(reader);
			
			XDocument doc = new XDocument();
			doc.Add(new XElement("locales"));

			// Column 0 holds the ids; each other header cell is overwritten with its bare locale
			// name so the row loop can match columns to locale elements.
			for (int i = 1; i < headerFields.Count(); i++)
			{
				string h = headerFields[i];
				if (!h.Equals("Identifier"))
				{
                    XElement locale = CreateLocaleFromCsvHeader(h);
					headerFields[i] = locale.Attribute("value").Value;
					doc.Root.Add(locale);
				}
			}

			string[] fields = CsvParser.GetNextRow(reader);
			// Rows end at end of stream or at the first empty line, where GetNextRow returns null.
			while (fields != null)
			{
				for (int i = 1; i < headerFields.Count(); i++)
				{
					// Single throws if two columns name the same locale, and each row needs at
					// least as many fields as the header.
					XElement locale = doc.Root.Elements("locale").Where(l => l.Attribute("value").Value == headerFields[i]).Single();
					locale.Add(CreateLocaleString(fields[0], fields[i]));
				}

				fields = CsvParser.GetNextRow(reader);
			}

			return doc;
		}

		protected static XElement CreateLocaleString(string id, string value)
		{
			XElement localeString = new XElement("string");
			localeString.SetAttributeValue("id", id);
			localeString.SetValue(value);

			return localeString;
		}

		protected static XElement CreateLocaleFromCsvHeader(string headerField)
		{
			bool isDefault = headerField.Contains("(default)");
			if (isDefault)
			{
				// For example, "fr(default)" becomes "fr", and any space before the parenthesis is
				// kept.
				headerField = headerField.Substring(0, headerField.IndexOf("("));
			}

			return CreateLocaleElement(headerField, isDefault);
		}

		protected static XElement CreateLocaleElement(string locale, bool isDefault)
		{
			XElement localeElement = new XElement("locale");
			localeElement.SetAttributeValue("value", locale);

			if (isDefault)
			{
				localeElement.SetAttributeValue("isDefault", true);
			}

			return localeElement;
		}
	}
}
