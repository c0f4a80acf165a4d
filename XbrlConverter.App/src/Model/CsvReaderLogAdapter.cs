/*
 * Forwards CsvReader errors to IXbrlDataLoaderInformationProvider, converting the source relation
 * into an XbrlDataLoaderSourceFileRelation with the same file, description and line.
 */
using System;

namespace XbrlConverter.Model
{
    public class CsvReaderLogAdapter : ICsvReaderLog
    {
        IXbrlDataLoaderInformationProvider ip;
        public CsvReaderLogAdapter(IXbrlDataLoaderInformationProvider ip)
        {
            this.ip = ip;
        }

        public void RegisterError(string message, CsvReaderSourceRelation sourceRelation, Exception exception = null)
        {

            if (sourceRelation != null)
            {

                // File and line are also appended to the message text; a null line number leaves
                // nothing after the line label.
                ip.RegisterError(message + " (файл " + sourceRelation.FileName + ", строка " + sourceRelation.LineNumber + ")",
                    new XbrlDataLoaderSourceFileRelation(sourceRelation.FileName, sourceRelation.FileDescription, sourceRelation.LineNumber),
                    exception
                    );

            }
            else
            {

                ip.RegisterError(message, null, exception);
            }
            
            
        }


    }
}
