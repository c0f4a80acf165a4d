using System;
using System.Threading;
using XbrlTaxonomyNet;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Supplies target taxonomy data and counters to the loader, and receives the outcome of each
    /// value.
    /// </summary>
    public interface IXbrlDataLoaderInformationProvider
    {
        ITaxonomyXBRL Taxonomy { get; }
        string TargetSchemaReferenceHref { get; }
        string TargetEntityScheme { get; }
        string TargetEntityIdentifier { get; }
        IEnumItemsFactory EnumFactory { get; }
        /// <summary>
        /// Returns false with a reason in error; autoCreatePeriods lets a missing period be created
        /// rather than rejected.
        /// </summary>
        bool CheckPeriod(Instance.Period p, bool autoCreatePeriods, out string error);
        /// <summary>
        /// Returns false with a reason in error when the unit cannot be used.
        /// </summary>
        bool CheckUnit(Instance.Unit u, out string error);
        /// <summary>
        /// Counters the loader updates; loaded plus rejected plus skipped values should add up to
        /// the total.
        /// </summary>
        int TotalVals { get; set; }
        int LoadedVals { get; set; }
        int RejectedVals { get; set; }
        int WarningsCount { get; set; }

        /// <summary>
        /// регистрируем факт зачитывания значения в
        /// информационное окно прогресса загрузки данных
        /// </summary>
        void RegisterLoadingValue(string value, string context, string unit);

        /// <summary>
        /// Регистремся ошибка которая является критической для дальнеших действий 
        /// Загрузки всей инфомации как вота
        /// </summary>
        /// <param name="sourceFileRelations">Ссылка на строку с имене файла и номером строки, где содержится текст ошибки</param>
        void RegisterError(string message, IXbrlDataLoaderSourceFileRelation sourceFileRelations = null, Exception exception = null);

        /// <summary>
        /// Пропускаем значение (оно не нужно или не релевантно для данного факта 
        /// или значения) 
        /// и записываем информацию об этом в лог (например, для информации)
        /// </summary>
        /// <param name="value">значение факта</param>
        /// <param name="context">имя контекста</param>
        /// <param name="unit">имя единицы измерения</param>
        /// <param name="message">текст лога о пропуске факта</param>
        /// <param name="sourceFileRelations">данные о строчке в исходном файле</param>
        /// <param name="exception">ошибка запрещающая продолжение выполнения загрузки данных</param>
        void RegisterSkippedValue(string value, string context, string unit, string message, IXbrlDataLoaderSourceFileRelation sourceFileRelations, Exception exception = null);

        /// <summary>
        /// Загружаем значение успешно и отмечаемся что все ок
        /// Добавляя факт или неско в таблицу
        /// </summary>
        /// <param name="value">значения факта</param>
        /// <param name="context">имя контекста</param>
        /// <param name="unit">имя единиц измерения</param>
        /// <param name="message">подпись которая будет использоваться в логе</param>
        void RegisterLoadedValue(string value, string context, string unit, string message = null);

        /// <summary>
        /// Отвергаем значени - не берем его только записыават факта для справки
        /// </summary>
        /// <param name="value">регистрируем об отказе в заполнении ячейки по причине бизнес-логики или недопустимости значения</param>
        /// <param name="context">наименование контекста</param>
        /// <param name="unit">нименование единиц измерения</param>
        /// <param name="message">конекст записи - завгрузке каких фактов данная запись</param>
        /// <param name="sourceFileRelationsException">информация о строке файла отчета нарушающей зачитывание данных</param>
        /// <param name="exception">ошибка завершающая чтенение остальных значений</param>
        void RegisterRejectedValue(string value, string context, string unit, string message,
            IXbrlDataLoaderSourceFileRelation sourceFileRelationsException, Exception exception = null);

        /// <summary>
        /// Токен для отмены асинхронного процесса
        /// </summary>
        CancellationTokenSource CurrentAsyncOperationCancellationTokenSource { get; }

        /// <summary>
        /// проверяет не была ли отменена асинхронная операция
        /// </summary>
        void CheckIfUserCancelled();

    }
}
