using System;
using System.Collections.Generic;
using System.Threading;
using XBRLConverter.Instance;
using XBRLConverter.Taxonomy;

namespace XBRLConverter.Model
{
    /// <summary>
    /// Загрузчик данных из экземпляра Xbrl в шаблон таблицы
    /// </summary>
    public interface IXbrlDataLoader
    {
        /// <summary>
        /// Загрузить значения
        /// </summary>
        /// <param name="xbrl">Экземпляр Xbrl</param>
        /// <param name="ip">Поставщик информации для загрузки</param>
        /// <param name="source">Источник загрузки данных Xbrl</param>
        /// <param name="overwriteExistingValues">
        /// true - для перезаписи существующих значений; 
        /// false - для сохранения существующих значений и добавления новых
        /// </param>
        /// <param name="autoCreatePeriods">Разрешить автоматически создавать интервалы, если не удается найти существующие</param>
        void LoadData(Instance.Instance xbrl, IXbrlDataLoaderInformationProvider ip, IXbrlDataLoaderSource source,
            bool overwriteExistingValues = false, bool autoCreatePeriods = false);
    }

    /// <summary>
    /// Информационный сервис загрузки данных Xbrl
    /// </summary>
    public interface IXbrlDataLoaderInformationProvider
    {
        /// <summary>
        /// Таксономия отчета целевого экземпляра
        /// </summary>
        ITaxonomyXBRL Taxonomy { get; }

        /// <summary>
        /// Идентификатор (ссылка) для файла XSD схемы отчета целевого экземпляра
        /// </summary>
        string TargetSchemaReferenceHref { get; }

        /// <summary>
        /// Схема "юридического лица" факта, загружаемого в целевой экземпляр
        /// </summary>
        string TargetEntityScheme { get; }


        /// <summary>
        /// Идентификатор "юридического лица" факта, загружаемого в целевой экземпляр
        /// </summary>
        string TargetEntityIdentifier { get; }

        /// <summary>
        /// Фабрика элементов-доменов
        /// </summary>
        IEnumItemsFactory EnumFactory { get; }

        /// <summary>
        /// Проверка возможности загрузить значения в целевой экземпляр
        /// </summary>
        /// <param name="p">Для проверки интервал</param>
        /// <param name="autoCreatePeriods">Разрешить автоматически создавать интервалы, если не удается найти существующие</param>
        /// <param name="error">Сновение с описанием ошибки</param>
        /// <returns>true - если можно загружать значения; false - если загружать значение не надо</returns>
        bool CheckPeriod(Period p, bool autoCreatePeriods, out string error);

        /// <summary>
        /// Всего значений для загрузки
        /// </summary>
        int TotalVals { get; set; }

        /// <summary>
        /// Загруженные значения
        /// </summary>
        int LoadedVals { get; set; }

        /// <summary>
        /// Отброшенные значения
        /// </summary>
        int RejectedVals { get; set; }

        /// <summary>
        /// Предупреждения
        /// </summary>
        int WarningsCount { get; set; }

        /// <summary>
        /// Регистрация вставляемого значения
        /// </summary>
        /// <param name="value">Загружаемое значение</param>
        /// <param name="context">Имя интервала</param>
        /// <param name="unit">Единица измерения</param>
        void RegisterLoadingValue(string value, string context, string unit);

        /// <summary>
        /// Регистрация ошибки во время загрузки
        /// </summary>
        /// <param name="message">Сообщение о ошибке</param>
        /// <param name="sourceFileRelations">Информации об исходном файле, если была ошибка обработки</param>
        /// <param name="exception">Информации об исключении, если возникло</param>
        void RegisterError(string message, IXbrlDataLoaderSourceFileRelation sourceFileRelations, Exception exception = null);

        /// <summary>
        /// Регистрация загруженного значения
        /// </summary>
        /// <param name="value">Терминальное значение факта</param>
        /// <param name="context">Интервал</param>
        /// <param name="unit">Единица измерения</param>
        /// <param name="message">Сообщение</param>
        void RegisterLoadedValue(string value, string context, string unit, string message = null);

        /// <summary>
        /// Регистрация вставляемого значения
        /// </summary>
        /// <param name="value">Терминальное значение факта</param>
        /// <param name="context">Интервал</param>
        /// <param name="unit">Единица измерения</param>
        /// <param name="message">Сообщение</param>
        /// <param name="sourceFileRelationsException">Информации об исходном файле, если была ошибка обработки</param>
        /// <param name="exception">Информации об исключении, если возникло</param>
        void RegisterRejectedValue(string value, string context, string unit, string message,
            IXbrlDataLoaderSourceFileRelation sourceFileRelationsException, Exception exception = null);

        /// <summary>
        /// The interface exposes a CancellationTokenSource rather than a token, so a holder can
        /// call Cancel() as well as read the token. TotalVals, LoadedVals, RejectedVals and
        /// WarningsCount are independent settable ints, and nothing here keeps loaded plus rejected
        /// equal to total. LoadData's defaults keep existing values and create no periods unless
        /// the flags are passed as true. LineNumber is nullable, and null means the line is not
        /// known.
        /// </summary>
        CancellationTokenSource CurrentAsyncOperationCancellationTokenSource { get; }

        /// <summary>
        /// Проверка на то, что пользователь отменил операцию
        /// </summary>
        void CheckIfUserCancelled();
    }

    /// <summary>
    /// Источник данных Xbrl для загрузки в целевой экземпляр отчета
    /// </summary>
    public interface IXbrlDataLoaderSource
    {
        /// <summary>
        /// Экземпляр отчета
        /// </summary>
        Instance.Instance GetInstance();

        /// <summary>
        /// Коллекция контекстов
        /// </summary>
        IList<Context> GetContexts();

        /// <summary>
        /// Коллекция элементов, определяющих единицы измерения
        /// </summary>
        IList<Unit> GetUnits();

        /// <summary>
        /// Коллекция фактов
        /// </summary>
        IList<Fact> GetFacts();

        /// <summary>
        /// Элемент, содержащий сноски
        /// </summary>
        FootNoteLink GetFootnotes();

        /// <summary>
        /// Информация об источнике файла, содержащем переданный элемент
        /// </summary>
        /// <param name="source">Элемент, для которого надо найти информацию об источнике</param>
        /// <returns>Информация об источнике файла</returns>
        IXbrlDataLoaderSourceFileRelation GetSourceFileRelation(IXbrlSourceObject source);
    }

    /// <summary>
    /// Информация об исходном файле, содержащем определенный объект
    /// </summary>
    public interface IXbrlDataLoaderSourceFileRelation
    {

        /// <summary>
        /// Имя исходного файла в пакете или в каталоге на диске
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Описание условия загрузки
        /// </summary>
        string FileDescription { get; }

        /// <summary>
        /// Номер строки в исходном файле
        /// </summary>
        /// <remarks><b><c>nill</c></b> - не определен</remarks>
        int? LineNumber { get; }
    }
}
