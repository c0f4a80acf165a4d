/*
 * Holds a table URI and a tuple list, both private, behind an empty constructor.
 */
using System.Collections.Generic;

namespace XBRLConverter.Model
{
	public class TableSettings
	{
		string TableUri { get; set; }
		List<TableTuples> Tuples { get; set; }

		public TableSettings()
		{
			
		}
	}
}
