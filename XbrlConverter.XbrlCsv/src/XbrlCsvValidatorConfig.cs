/*
 * Holds the checker options that GetCmdLine turns into command-line flags, where null means the
 * flag is left out. The nested Builder collects values through chained setters, and build passes
 * them to the constructor. The constructor copies the assertion list into an array and stores a
 * null severity as INFO. Builder defaults differ from plain nulls: draft 7 checking starts as true
 * and severity as INFO. So a config from an untouched builder still emits -draft7 True and -lv
 * INFO.
 */
using System.Collections.Generic;

namespace XbrlConverter.XbrlCsv
{
    public class XbrlCsvValidatorConfig
    {
        private string systemLogFileName;
        private string logFileName;
        private LogLevel? systemLogSeverity;
        private int? numberOfTreads;
        private int? csvRecordsPerThread;
        private string[] valueAssertions;
        private bool? isCheckJsonDraft7;
        private int? maxNumberOfErrors;
        private bool? isUseOuterFormulas;

        public XbrlCsvValidatorConfig(
            string systemLogFileName,
            string logFileName,
            LogLevel? systemLogSeverity,
            int? numberOfTreads,
            int? csvRecordsPerThread,
            List<string> valueAssertions,
            bool? isCheckJsonDraft7,
            int? maxNumberOfErrors,
            bool? isUseOuterFormulas)
        {
            this.systemLogFileName = systemLogFileName;
            this.logFileName = logFileName;
            this.numberOfTreads = numberOfTreads;
            this.csvRecordsPerThread = csvRecordsPerThread;
            // A null list becomes an empty array, so ValueAssertions is never null and GetCmdLine
            // then emits no -va.
            if (valueAssertions == null)
            {
                this.valueAssertions = new string[] { };
            }
            else
            {
                // ToArray copies the list, so later addValueAssertions calls on the same builder
                // leave this config unchanged.
                this.valueAssertions = valueAssertions.ToArray();
            }
            this.isCheckJsonDraft7 = isCheckJsonDraft7;
            // A null severity is stored as INFO, so SystemLogSeverity never returns null after
            // construction.
            if (systemLogSeverity != null)
            {
                this.systemLogSeverity = systemLogSeverity.Value;
            } else {
                this.systemLogSeverity = LogLevel.INFO;
            }
            this.maxNumberOfErrors = maxNumberOfErrors;
            this.isUseOuterFormulas = isUseOuterFormulas;
        }

        public static Builder GetBuilder()
        {
            return new Builder();
        }

        /// <summary>
        /// Each setter changes this builder and returns it for chaining. build can be called more
        /// than once, and each config gets its own copy of the assertions.
        /// </summary>
        public class Builder
        {
            private string systemLogFileName = null;
            private string logFileName = null;
            /// <summary>
            /// Not nullable here and set only through a setter taking a non-null LogLevel, so
            /// configs from a builder always carry a severity.
            /// </summary>
            private LogLevel systemLogSeverity = LogLevel.INFO;
            private int? numberOfTreads = null;
            private int? csvRecordsPerThread = null;
            private List<string> valueAssertions = new List<string>();
            /// <summary>
            /// Starts true, so -draft7 True is emitted unless SetIsCheckJsonDraft7 is given false,
            /// which emits -draft7 False, or null, which leaves the flag out.
            /// </summary>
            private bool? isCheckJsonDraft7 = true;
            private int? maxNumberOfErrors = null;
            private bool? isUseOuterFormulas = null;

            public Builder()
            {

            }

            public Builder setSystemLogFileName(string value)
            {
                this.systemLogFileName = value;
                return this;
            }
            public Builder setLogFileName(string value)
            {
                this.logFileName = value;
                return this;
            }
            public Builder setSystemLogSeverity(LogLevel value)
            {
                this.systemLogSeverity = value;
                return this;
            }
            /// <summary>
            /// Null leaves -t out; no range is checked here, so zero or negative values reach the
            /// command line as they are.
            /// </summary>
            public Builder setNumberOfTreads(int? value)
            {
                this.numberOfTreads = value;
                return this;
            }

            public Builder setCsvRecordsPerThread(int? value)
            {
                this.csvRecordsPerThread = value;
                return this;
            }

            /// <summary>
            /// Appends rather than replaces; a value added twice appears twice inside -va.
            /// </summary>
            public Builder addValueAssertions(string value)
            {
                this.valueAssertions.Add(value);
                return this;
            }

            public Builder SetIsCheckJsonDraft7(bool? value)
            {
                this.isCheckJsonDraft7 = value;
                return this;
            }

            /// <summary>
            /// Null means no -me flag and no error-limit stop in ReceiveLogRecords.
            /// </summary>
            public Builder SetMaxNumberOfErrors(int? value)
            {
                this.maxNumberOfErrors = value;
                return this;
            }

            public Builder SetIsUseOuterFormulas(bool? value)
            {
                this.isUseOuterFormulas = value;
                return this;
            }

            public XbrlCsvValidatorConfig build()
            {
                return new XbrlCsvValidatorConfig
                    (
                    this.systemLogFileName,
                    this.logFileName,
                    this.systemLogSeverity,
                    this.numberOfTreads,
                    this.csvRecordsPerThread,
                    this.valueAssertions,
                    this.isCheckJsonDraft7,
                    this.maxNumberOfErrors,
                    this.isUseOuterFormulas
                    );
            }
        }
        public string SystemLogFileName
        {
            get
            {
                return systemLogFileName;
            }
        }

        public string LogFileName
        {
            get
            {
                return logFileName;
            }
        }

        public LogLevel? SystemLogSeverity
        {
            get
            {
                return systemLogSeverity;
            }
        }

        public int? NumberOfTreads
        {
            get
            {
                return numberOfTreads;
            }
        }

        public int? CsvRecordsPerThread
        {
            get
            {
                return csvRecordsPerThread;
            }
        }

        public string[] ValueAssertions
        {
            get
            {
                return valueAssertions;
            }
        }

        public bool? CheckJsonDraft7
        {
            get
            {
                return isCheckJsonDraft7;
            }
        }

        public int? MaxNumberOfErrors
        {
            get
            {
                return maxNumberOfErrors;
            }
        }

        public bool? UseOuterFormulas
        {
            get
            {
                return isUseOuterFormulas;
            }
        }
    }
    /// <summary>
    /// Written after -lv by name through ToString, e.g. WARN; only the names reach the checker, not
    /// the numeric values.
    /// </summary>
    public enum LogLevel
    {
        DEBUG,
        WARN,
        ERROR,
        INFO,
        TRACE
    }
}
