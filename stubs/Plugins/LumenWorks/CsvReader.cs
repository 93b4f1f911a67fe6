// Stand-in for LumenWorks' CsvReader: reads delimited records with quotes, escapes, comments and trimming.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
	public class CsvReader
	{
		readonly TextReader reader;
		readonly bool hasHeaders;
		readonly char delimiter, quote, escape, comment;
		readonly ValueTrimmingOptions trimming;
		string text;
		int pos;
		List<string> record = new List<string>();

		public CsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, ValueTrimmingOptions trimmingOptions)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			this.reader = reader;
			this.hasHeaders = hasHeaders;
			this.delimiter = delimiter;
			this.quote = quote;
			this.escape = escape;
			this.comment = comment;
			trimming = trimmingOptions;
		}

		public string this[int field]
		{
			get
			{
				if (field < 0 || field >= record.Count)
					throw new ArgumentOutOfRangeException("field", field, "No field " + field + " in this record.");
				return record[field];
			}
		}

		public bool ReadNextRecord()
		{
			if (text == null)
			{
				text = reader.ReadToEnd();
				if (hasHeaders && !ReadRecord())
					return false;
			}
			return ReadRecord();
		}

		bool ReadRecord()
		{
			record = new List<string>();
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == '\r' || c == '\n')
				{
					pos++;
					continue;
				}
				if (c == comment)
				{
					while (pos < text.Length && text[pos] != '\r' && text[pos] != '\n')
						pos++;
					continue;
				}
				while (true)
				{
					// Records may have different field counts here; LumenWorks by default throws a
					// MalformedCsvException when a record's count differs from the first record's.
					record.Add(ReadField());
					if (pos < text.Length && text[pos] == delimiter)
					{
						pos++;
						continue;
					}
					return true;
				}
			}
			return false;
		}

		// Reads one field and leaves pos on the delimiter, the line break or the end.
		string ReadField()
		{
			bool trimUnquoted = (trimming & ValueTrimmingOptions.UnquotedOnly) != 0;
			int start = pos;
			while (trimUnquoted && pos < text.Length && IsSpace(text[pos]))
				pos++;
			if (pos >= text.Length || text[pos] != quote)
			{
				pos = start;
				while (pos < text.Length && text[pos] != delimiter && text[pos] != '\r' && text[pos] != '\n')
					pos++;
				string value = text.Substring(start, pos - start);
				return trimUnquoted ? value.Trim(' ', '\t') : value;
			}
			StringBuilder sb = new StringBuilder();
			pos++;
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == escape && pos + 1 < text.Length && (text[pos + 1] == quote || (escape != quote && text[pos + 1] == escape)))
				{
					sb.Append(text[pos + 1]);
					pos += 2;
				}
				else if (c == quote)
				{
					pos++;
					break;
				}
				else
				{
					sb.Append(c);
					pos++;
				}
			}
			// Text after the closing quote is kept with its spaces dropped, where LumenWorks by
			// default throws a MalformedCsvException.
			while (pos < text.Length && text[pos] != delimiter && text[pos] != '\r' && text[pos] != '\n')
			{
				if (!IsSpace(text[pos]))
					sb.Append(text[pos]);
				pos++;
			}
			string quoted = sb.ToString();
			return (trimming & ValueTrimmingOptions.QuotedOnly) != 0 ? quoted.Trim(' ', '\t') : quoted;
		}

		static bool IsSpace(char c)
		{
			return c == ' ' || c == '\t';
		}
	}
}
