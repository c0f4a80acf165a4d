/*
 * Loads a delimited text file into one new object per data row, using properties marked with
 * CsvColumnAttribute to map header names to property names. The static FromFile creates a reader
 * and builds the type's column map by reflection. It then reads the header to find each column's
 * index and parses each record. For each record it checks required columns, fills the properties
 * and stores the instance with its source line. Line counts, skipped rows and a status stay on the
 * returned reader. Fatal problems and cancellation are logged through ICsvReaderLog, empty the
 * reader and surface as CsvReaderException subclasses.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.VisualBasic.FileIO;
using System.Text;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Класс-ридер
    /// </summary>
    public class CsvReader<C>
    {
        private ICsvReaderLog log;

        /// <summary>
        /// Маркер завершения процесса ридера
        /// </summary>
        private CancellationTokenSource cancellationToken = null;
        /// <summary>
        /// Created lazily, so the getter never returns null; assigning null just makes the next
        /// read create a fresh source.
        /// </summary>
        public CancellationTokenSource CancellationToken
        {
            get
            {
                if (cancellationToken == null)
                    cancellationToken = new CancellationTokenSource();
                return cancellationToken;
            }
            set
            {
                cancellationToken = value;
            }
        }

        /// <summary>
        /// Делиметр для разбития строки в csv
        /// </summary>
        public string DelimiterCSV { get; set; } = ",";
        
        /// <summary>
        /// Описание сущности, используемое в случае их отсутствия
        /// в значении аннотации CsvFile
        /// </summary>
        public string FileDescription { get; set; } = "csv";
        

        /// <summary>
        /// Закружненные значения объекта C, для которого задана аннотация CsvColumn
        /// </summary>
        public List<C> loadedValues = new List<C>();

        /// <summary>
        /// Репрезентация отношений между c и его происхождением
        /// и строкой в исходном файле
        /// </summary>
        private Dictionary<C, CsvReaderSourceRelation> sourceRelations = new Dictionary<C, CsvReaderSourceRelation>();
        private CsvReader(ICsvReaderLog log)
        {
            this.log = log;
        }

        /// <summary>
        /// Maps each column name to the CsvColumnAttribute of a public property, skipping
        /// properties without one. An empty Column or Property is filled with the property name on
        /// the attribute object itself. Two properties declaring the same column make
        /// Dictionary.Add throw. FromFile calls this before its try block, so that
        /// ArgumentException reaches the caller unwrapped.
        /// </summary>
        private Dictionary<string, CsvColumnAttribute> GetFieldsFromType(Type tp)
        {
            Dictionary<String,CsvColumnAttribute> typeFields = new Dictionary<string, CsvColumnAttribute>();

            foreach (PropertyInfo m in tp.GetProperties())
            {
                var attrs = m.GetCustomAttributes(typeof(CsvColumnAttribute), true);
                CsvColumnAttribute column = attrs.FirstOrDefault() as CsvColumnAttribute;

                if (column == null)
                    continue;

                if (string.IsNullOrEmpty(column.Column))
                    column.Column = m.Name;
                if (string.IsNullOrEmpty(column.Property))
                    column.Property = m.Name;

                if (column != null)
                    typeFields.Add(column.Column ?? m.Name, column);
            }

            return typeFields;
        }

        /// <summary>
        /// Counts line-feed characters in all fields of one record. Quoted fields can hold line
        /// breaks, so this gives how many physical lines the record used beyond its first.
        /// </summary>
        private int CountNewLines(string[] str)
        {
            int count = 0;
            foreach(string s in str)
            {
                count += new Regex("\n").Matches(s).Count;
            }
            return count;
        }

        /// <summary>
        /// Статус чтения файла
        /// </summary>
        private CsvReaderLogStatusEnum status;
        public CsvReaderLogStatusEnum Status { get { return status; } }
        public List<C> LoadedValues { get { return loadedValues; } }

        /// <summary>
        /// Количество считанных строк
        /// </summary>
        public int totalLines;
        public int TotalLines
        {
            get { return totalLines; }
            private set { totalLines = value; }
        }

        /// <summary>
        /// Количество отброшенных строк
        /// </summary>
        public int rejectedLines;
        public int RejectedLines
        {
            get { return rejectedLines; }
            private set { rejectedLines = value; }
        }

        /// <summary>
        /// Resets both counters and empties the loaded list and the source map. It runs before
        /// reading and before every fatal exit, so a failed reader holds no partial rows.
        /// </summary>
        private void Clear()
        {
            TotalLines = 0;
            RejectedLines = 0;
            loadedValues.Clear();
            SourceRelations.Clear();
        }

        public Dictionary<C, CsvReaderSourceRelation> SourceRelations { get {  return sourceRelations;  } }
        /// <summary>
        /// Typed by its own T rather than the class parameter, so a call names both, e.g.
        /// CsvReader&lt;X&gt;.FromFile&lt;X&gt;(...). T needs a parameterless constructor because
        /// each accepted row becomes new T().
        /// </summary>
        public static CsvReader<T> FromFile<T>(String path, ICsvReaderLog log) where T : new()
        {
            CsvReader<T> r = new CsvReader<T>(log);
            r.status = CsvReaderLogStatusEnum.ReadSuccesfully;
            r.Clear();

            Type tp = typeof(T);
            Dictionary<string, CsvColumnAttribute> typeFields = r.GetFieldsFromType(tp);

            CsvFileAttribute fileAttibute = tp.GetCustomAttributes(typeof(CsvFileAttribute), true).FirstOrDefault() as CsvFileAttribute;
            if (fileAttibute != null)
                r.FileDescription = fileAttibute.FileDescription;

            // The attribute's value replaces the default even when empty. An empty description
            // then falls back to the path, or to an empty string when the path is null.
            string description = !string.IsNullOrEmpty(r.FileDescription) ? r.FileDescription : path ?? "";

            int currentLine = 0;
            try
            {

                Dictionary<string, int> fieldsFromFile = new Dictionary<string, int>();
                List<string> fieldsRequired = typeFields.Keys
                                                        .Where(p => typeFields[p].Required)
                                                        .ToList();
                String[] targetFileFields;
                // Reads with code page 1251. Quoted fields may contain the delimiter or line
                // breaks, lines starting with # are skipped as comments, and surrounding spaces
                // stay part of values.
                using (TextFieldParser parser = new TextFieldParser(path, Encoding.GetEncoding(1251)))
                {
                    
                    parser.CommentTokens = new string[] { "#" };
                    parser.SetDelimiters(new string[] { r.DelimiterCSV });
                    parser.HasFieldsEnclosedInQuotes = true;
                    parser.TrimWhiteSpace = false;

                    targetFileFields = parser.ReadFields();
                    // Only the count is compared, not the names. A mapped column absent from the
                    // header fails later, at its first lookup, with a KeyNotFoundException that
                    // the catch turns into a fatal error.
                    if (targetFileFields.Length < typeFields.Count)
                    {
                        String message = "Недостаточное количество полей в файле " + description + " ";
                        log.RegisterError(message, new CsvReaderSourceRelation(path, description, currentLine));
                        r.Clear();
                        throw new CsvReaderFatalErrorException(message);
                    }

                    // Maps header text to its zero-based position, reusing currentLine as the
                    // counter. A repeated header name makes Add throw, which also ends as a fatal
                    // error.
                    foreach (String f in targetFileFields)
                    {
                        fieldsFromFile.Add(f, currentLine++);
                    }

                    currentLine = 1;
                    int addToLineNumber = 1; // Учитываю, что в csv есть строки, в которых содержится символ перевода строки
                    while (!parser.EndOfData)
                    {
                        currentLine += addToLineNumber;
                        // Checked before each record; cancelling discards everything read so far.
                        if (r.CancellationToken.Token.IsCancellationRequested)
                        {
                            String message = "Операция чтения файла " + description + " прервана пользователем";
                            log.RegisterError(message, new CsvReaderSourceRelation(path, description, currentLine));
                            r.Clear();
                            throw new CsvReaderUserCancelledException(message);
                        }

                        targetFileFields = parser.ReadFields();
                        addToLineNumber = 1 + r.CountNewLines(targetFileFields);

                        // Counts every record, including ones rejected below.
                        r.totalLines++;

                        
                        // Проверяю, что все обязательные поля заполнены

                        bool skipThisLine = false;
                        // Each empty required field is logged before the row is rejected, so one
                        // row can log several errors but adds only one to rejectedLines. A record
                        // too short for a mapped index throws IndexOutOfRangeException, which is
                        // fatal.
                        foreach (String requiredField in fieldsRequired)
                        {
                            if (string.IsNullOrEmpty(targetFileFields[fieldsFromFile[requiredField]]))
                            {
                                skipThisLine = true;
                                log.RegisterError($"Пропущен обязательный атрибут «{requiredField}» в файле {description} по строке «{currentLine}»",
                                        new CsvReaderSourceRelation(path, description, currentLine));

                            }
                        }

                        if (skipThisLine)
                        {
                            // Rejected rows do not stop reading; the status only records that some
                            // were dropped.
                            r.status = CsvReaderLogStatusEnum.RowsWereSkipped;
                            r.rejectedLines++;
                            continue;
                        }



                        // Группирую поля класса по их названиям
                        Dictionary<string, List<PropertyInfo>> classProps = tp.GetProperties()
                                                                                .GroupBy(x => x.Name)
                                                                                .ToDictionary(x => x.Key, x => x.ToList());


                        // В файле могут быть поля, которые не требуются классом
                        T instance = new T();

                        // Values are assigned as raw strings, so a mapped property of another type
                        // makes SetValue throw and the whole read fails. A Property name with no
                        // matching class property throws KeyNotFoundException at the dictionary
                        // lookup.
                        foreach (String field in typeFields.Keys)
                        {
                            String param = targetFileFields[fieldsFromFile[field]];

                            PropertyInfo prop;

                            prop = classProps[typeFields[field].Property]?.FirstOrDefault();

                            if(prop != null)
                                prop.SetValue(instance, param, null);

                            
                        }


                        r.LoadedValues.Add(instance);
                        // Keys the map by the instance itself, so callers can find the file and
                        // line a loaded object came from.
                        r.SourceRelations.Add(instance, new CsvReaderSourceRelation(path, description, currentLine));

                    }
                }
                
            }
            catch (Exception e)
            {

                // The reader's own exceptions were already logged and the reader cleared, so they
                // are rethrown unchanged. Anything else is logged once with no line number and
                // wrapped as fatal.
                if (e is CsvReaderUserCancelledException || e is CsvReaderFatalErrorException)
                    throw;
                String message = "Ошибка при чтении файла " + description + ": " + e.Message;
                log.RegisterError(message, new CsvReaderSourceRelation(path, description, null), e);
                r.Clear();
                throw new CsvReaderFatalErrorException(message, e);
            }

            return r;

        }


    }

    /// <summary>
    /// Base of both reader exceptions, so one handler can catch either cancellation or a fatal
    /// failure.
    /// </summary>
    public class CsvReaderException : Exception
    {
        public CsvReaderException(String message) : base(message)
        {

        }
        public CsvReaderException(String message, Exception innerException) : base(message, innerException)
        {

        }
    }

    public class CsvReaderUserCancelledException : CsvReaderException
    {
        public CsvReaderUserCancelledException(String message) : base(message)
        {

        }
        public CsvReaderUserCancelledException(String message, Exception innerException) : base(message, innerException)
        {

        }
    }

    public class CsvReaderFatalErrorException : CsvReaderException
    {
        public CsvReaderFatalErrorException(String message) : base(message)
        {

        }
        public CsvReaderFatalErrorException(String message, Exception innerException) : base(message, innerException)
        {

        }
    }
}
