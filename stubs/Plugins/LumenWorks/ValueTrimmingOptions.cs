// Stand-in for LumenWorks' ValueTrimmingOptions: which fields CsvReader trims.
using System;

namespace LumenWorks.Framework.IO.Csv
{
	[Flags]
	public enum ValueTrimmingOptions
	{
		None = 0,
		UnquotedOnly = 1,
		QuotedOnly = 2,
		All = UnquotedOnly | QuotedOnly
	}
}
