using System.Collections.Generic;
using System.IO;

namespace DalvaTix
{
	internal static class CsvParser
	{
		public static string[] GetNextRow(TextReader reader)
		{
		    string line = reader.ReadLine();

			// An empty line stops reading just like the end of the stream. The appended ";" lets
			// the last field end with a separator like the others.
			return line != null && line.Length > 0 ? ParseLine(line + ";").ToArray() : null;
		}
		
		private static List<string> ParseLine(string line)
		{
			List<string> values = new List<string>();
			if (line.Length > 0)
			{
				// If the line contains no more separators (;), then it's the last token.
				if (!line.Contains(";"))
				{
					values.Add(TrimCsvField(line));
				}
				// Special case when the token is enclosed in quotes (").
				else if (line.StartsWith("\""))
				{
					// A quoted field ends at a quote followed by a separator, so separators inside
					// the quotes stay part of the value.
					values.Add(TrimCsvField(line.Substring(1, line.IndexOf("\";"))));

					// Recurse with the next token (after the separator (;)).
					values.AddRange(ParseLine(line.Substring(line.IndexOf("\";") + 2)));
				}
				else
				{
					// Get the first token from the string and trim it.
					values.Add(TrimCsvField(line.Substring(0, line.IndexOf(";"))));

					// Recurse with the next token (after the separator (;)).
					values.AddRange(ParseLine(line.Substring(line.IndexOf(";") + 1)));
				}
			}

			return values;
		}
        
        private static string TrimCsvField(string csvValue)
        {
            if(csvValue.StartsWith("\""))
            {			
				csvValue = csvValue.Substring(1);
            }

			if(csvValue.EndsWith("\""))
			{
                csvValue = csvValue.Substring(0, csvValue.Length - 1);
            }

            // A doubled quote inside a field becomes a single quote. For example, say ""hi""
            // becomes say "hi".
            return csvValue.Replace("\"\"", "\"");
        }
	}
}
