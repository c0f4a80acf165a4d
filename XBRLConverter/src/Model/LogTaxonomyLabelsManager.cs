using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using TaxonomyReader;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Класс для работы с информациейо подробных описаниях тегов таксономий.
    /// </summary>
    public class LogTaxonomyLabelsManager
    {
        /// <summary>
        /// Полный путь к файлу, в котором хранится список баз описаний.
        /// </summary>
        public string IndexFileName { get; internal set; }


        /// <summary>
        /// Список со списками описаний тегов таксономий.
        /// </summary>
        public SerializableDictionary<string, LogLabelbaseInfo> Bases { get; internal set; }

        /// <summary>
        /// Конструктор. Создаёт пустой список баз описаний.
        /// </summary>
        public LogTaxonomyLabelsManager()
        {
            Bases = new SerializableDictionary<string, LogLabelbaseInfo>();
        }
        /// <summary>
        /// Конструктор. Создаёт список баз описаний и загружает его из указанного файла.
        /// </summary>
        /// <param name="indexFileName">
        /// Полный путь к файлу, в котором хранится список баз описаний.
        /// </param>
        public LogTaxonomyLabelsManager(string indexFileName)
        {
            // Bases is created before loading, so it is never null even when no index file exists.
            Bases = new SerializableDictionary<string, LogLabelbaseInfo>();
            this.IndexFileName = indexFileName;
            LoadLabelbasesList(IndexFileName);
        }     
        
        #region Методы
        /// <summary>
        /// Загрузить список баз описаний тегов.
        /// </summary>
        void LoadLabelbasesList(string fileName)
        {
            // A missing index file leaves an empty list rather than failing.
            if (File.Exists(this.IndexFileName))
            {
                Bases.Clear();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // A null resolver keeps the loader from fetching external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.Load(IndexFileName);
                    string data = doc.OuterXml;
                    using (StringReader sr = new StringReader(data))
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(SerializableDictionary<string, LogLabelbaseInfo>));
                        using (XmlReader xr = new XmlTextReader(sr) { XmlResolver = null })
                            Bases = (SerializableDictionary<string, LogLabelbaseInfo>)xs.Deserialize(xr);
                    }
                }
                catch (Exception ex)
                {
                    // Any load or deserialize error is rethrown with the file name, keeping the
                    // original as the inner exception.
                    throw new Exception("Ошибка загрузки списка баз меток из файла \""
                                + this.IndexFileName + "\"", ex);
                }
            }
            else
            {
                Bases.Clear();
            }
        }

        /// <summary>
        /// Сохранить список баз описаний тегов.
        /// </summary>
        public void SaveLabelbasesList()
        {
            if (IndexFileName == "")
            {
                throw new Exception("Не задано название файла, в котором должен храниться список известных баз меток");
            }
            // Serializing into memory first means the index file is overwritten only after
            // serialization and reparsing succeed.
            XmlDocument doc = new XmlDocument();
            XmlSerializer xs = new XmlSerializer(typeof(SerializableDictionary<string, LogLabelbaseInfo>));
            using (MemoryStream ms = new MemoryStream())
            {
                xs.Serialize(ms, this.Bases);
                ms.Position = 0;
                doc.Load(ms);
                doc.Save(IndexFileName);
            }
        }

        /// <summary>
        /// Проверяет существует ли в списке баз описаний база таксономии с заданным адресом.
        /// </summary>
        public bool BaseExists(string entryPointHRef)
        {
            // Bases is keyed by the taxonomy entry point href.
            return Bases.ContainsKey(entryPointHRef);
        }      
        /// <summary>
        /// Возвращает имя файла в которое должна записаться новая база описаний тегов.
        /// </summary>
        string GetNextBaseFileName()
        {
            // Numbering starts after the current count and skips numbers whose file already
            // exists. With 3 bases it tries 4, then 5, and so on. Once number 1000 is taken as
            // well, it throws.
            int baseNo = Bases.Count + 1;
            string basePath = Path.Combine(Path.GetDirectoryName(IndexFileName), "LabelBases");
            string baseFileName = basePath + "base" + baseNo.ToString() + ".xml";
            while ((baseNo < 1000) && File.Exists(baseFileName))
            {
                baseNo++;
                baseFileName = basePath + "base" + baseNo.ToString() + ".xml";
            }
            if (File.Exists(baseFileName))
            {
                throw new Exception("Достигнут предел количества сохранённых баз меток");
            }
            return baseFileName;
        }

        /// <summary>
        /// Обрезает базовый путь до степени уровня текущего пути.
        /// </summary>
        public static string GetRelativePath(string absolutePath, string mainDir)
        {
            if (absolutePath.StartsWith("file://"))
            {
                absolutePath = absolutePath.Remove(0, 7);
            }
            if (mainDir.StartsWith("file://"))
            {
                mainDir = mainDir.Remove(0, 7);
            }
            string[] absoluteParts = absolutePath.Split(new char[] { Path.DirectorySeparatorChar });
            string[] mainDirParts = mainDir.Split(new char[] { Path.DirectorySeparatorChar });

            int minLength = absoluteParts.Length < mainDirParts.Length ? absoluteParts.Length : mainDirParts.Length;

            int lastCommonDir = -1;
            for (int i = 0; i < minLength; ++i)
            {
                if (absoluteParts[i] == mainDirParts[i])
                    lastCommonDir = i;
                else
                    break;
            }
            if (lastCommonDir == -1)
            {
                throw new ArgumentException("Paths do not have a common base");
            }
            StringBuilder relativePath = new StringBuilder();
            for (int i = lastCommonDir + 1; i < absoluteParts.Length; ++i)
            {
                if (absoluteParts[i].Length > 0)
                    relativePath.Append(".." + Path.DirectorySeparatorChar.ToString());
            }
            for (int i = lastCommonDir + 1; i < mainDirParts.Length - 1; ++i)
                relativePath.Append(mainDirParts[i] + Path.DirectorySeparatorChar.ToString());
            relativePath.Append(mainDirParts[mainDirParts.Length - 1]);
            return relativePath.ToString();
        }

        /// <summary>
        /// Обрабатывает относительный путь. Вычленяет следы конечного основного пути. 
        /// </summary>
        public static string GetAbsolutePath(string basePath, string relativePath)
        {
            //разделитель пути в файле таксономии
            string addr = "";
            char sep = Path.DirectorySeparatorChar;

            string bPath = basePath;
            string rPath = relativePath;
            //если базовый адрес интернетный и ОС использует символ слеша в качестве разделителя
            //пути, то слеша, как разделитель пути, представляем в родном виде
            //т.е. заменяем слеш на обратную косую черту
            if (bPath.StartsWith("http://", System.StringComparison.CurrentCultureIgnoreCase))
            {
                addr = "http://";
                bPath = bPath.Remove(0, 7);

                if (Path.DirectorySeparatorChar != '/')
                {
                    bPath = bPath.Replace('/', Path.DirectorySeparatorChar);
                    rPath = rPath.Replace('/', Path.DirectorySeparatorChar);
                }

                // For http bases, segments are split on the OS separator but joined back with '/',
                // so the result keeps URL form.
                sep = '/';
            }
            else if (bPath.StartsWith(@"file:/", System.StringComparison.CurrentCultureIgnoreCase))
            {
                addr = @"file:/";
                bPath = bPath.Remove(0, 7);
            }

            // Base and relative segments are joined into one list. Empty segments from doubled or
            // leading separators are skipped below.
            string[] url = bPath.Split(new char[] { Path.DirectorySeparatorChar });
            string[] path = rPath.Split(new char[] { Path.DirectorySeparatorChar });
            string[] full_path = new string[url.Length + path.Length];
            url.CopyTo(full_path, 0);
            path.CopyTo(full_path, url.Length);
            List<string> result_path = new List<string>();
            int done = 0;
            // Walks segments from the end, and each ".." skips the next non-empty segment to its
            // left. With '\' as separator, "a\b\c" plus "..\d" gives "a\b\d", while "a\b\c" plus
            // "d" gives "a\b\c\d".
            for (int i = full_path.Length - 1; i >= 0; i--)
            {
                if (full_path[i] != "")
                {
                    if (full_path[i].Equals(".."))
                    {
                        done++;  //следующий отрицательный шаг будет игнорироваться
                    }
                    else if (done > 0)
                    {
                        done--; //не будет добавлен к result_path
                    }
                    else
                    {
                        result_path.Add(full_path[i]);
                    }
                }
            }
            //Если done >0, значит нужные маркеры удалённого пути уже были удалены из url.
            if ((done > 0) || (result_path.Count == 0))
                throw new Exception("Невозможно построить абсолютный путь из базы \"" + basePath + "\" и относительного пути \"" + relativePath + "\"");
            StringBuilder res = new StringBuilder();
            res.Append(addr);
            for (int i = result_path.Count - 1; i >= 1; i--)
            {
                res.Append(result_path[i] + sep.ToString());
            }
            res.Append(result_path[0]);
            // A trailing separator on the relative path is restored here, since empty segments
            // were dropped.
            if (rPath.EndsWith(Path.DirectorySeparatorChar.ToString())) res.Append(sep);

            return res.ToString();
        }

        /// <summary>
        /// Загрузить из файла описания тегов заданной таксономии.
        /// </summary>
        /// <param name="entryPointHRef">
        /// Адрес точки входа таксономии.
        /// </param>
        /// <returns>
        /// null, если описания не найдены.
        /// </returns>
        public SerializableDictionary<string, List<LogConceptLabelInfo>> LoadLabelBase(string entryPointHRef)
        {
            SerializableDictionary<string, List<LogConceptLabelInfo>> list = null;
            LogLabelbaseInfo bi;
            if (Bases.TryGetValue(entryPointHRef, out bi))
            {
                // Stored file names are relative to the directory of the index file.
                string fullFileName = Path.Combine(
                                        Path.GetDirectoryName(this.IndexFileName),
                                        bi.RelativeFileName
                                    );
                if (File.Exists(fullFileName))
                {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(
                            "Ошибка загрузки списка меток из файла \""
                            + fullFileName + "\"", ex
                        );
                    }
                }
            }
            return list;
        }        
        #endregion
    }
}
