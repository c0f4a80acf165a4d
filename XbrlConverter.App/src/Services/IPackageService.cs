using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using XbrlConverter.Model;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Сервис загрузки и сохранения пакета отчетности
    /// </summary>
    public interface IPackageService
	{
        /// <summary>
        /// Формат открытого/создаваемого пакета
        /// </summary>
		PackageFormatEnum PackageFormat { get; }

        /// <summary>
        /// Открывает пакет
        /// </summary>
        /// <param name="path">Путь для к пакету</param>
		Task LoadPackage(string path);

        /// <summary>
        /// Открывает xbrl документ, предварительно создав для него пакет
        /// </summary>
        /// <param name="path">Путь к xbrl документу</param>
		Task LoadXbrl(string path, INotifyPropertyChanged owner);

        /// <summary>
        /// The package is not saved unless savePackage is true.
        /// </summary>
        void ClosePackage(bool savePackage = false);

        /// <summary>
        /// Сохраняет пакет
        /// </summary>
        void SavePackage(bool saveInstance = true);

        /// <summary>
        /// Проверяет была ли загружена таксономия определенного года из пакета
        /// </summary>
        /// <param name="ver">Год версии таксономии</param>
        bool IsTaxonomyLoaded(string ver);

        SettingInfo Settings { get; }

        /// <summary>
        /// Сохраняет xbrl документ в пакет
        /// </summary>
        /// <param name="path">Путь для сохранения документа (если null - то сохраняется с текущим именем)</param>
        string SaveInstance(string path = null);

        /// <summary>
        /// создаёт измерения по данным instance
        /// </summary>
        void CreateOpenDimensionsInPackage();

        /// <summary>
        /// Обновляет действующие значения в иерархии данных
        /// </summary>
        void SetOpenDimensionMembersByInstance();
        
        /// <summary>
        /// Обновляет список периодов до которых удалось обработать печатаемую форму
        /// по загруженным в программу данным.
        /// </summary>
        void SetPeriodsByInstance();

        /// <summary>
        /// Список файлов во вложении пакета
        /// </summary>
        List<PackageAttachment> GetAttachments();

        /// <summary>
        /// Выгружать файл
        /// </summary>
        PackageAttachment GetAttachment(string fileName);

        /// <summary>
        /// Устанвливает комментарий к файлу
        /// </summary>
        void UpdateAttachmentComment(string fileName, string comment);

        /// <summary>
        /// Удалить файл вложения
        /// </summary>
        void DeleteAttachment(string fileName);

        /// <summary>
        /// добавляет файл
        /// </summary>
        void PutAttachmentFromFile(string attachmentFilePath, string name = "");

        /// <summary>
        /// Moves files kept for a package when its folder changes.
        /// </summary>
        void MovePackageFiles(string oldDir, string newDir);

        /// <summary>
        /// Renames the files kept for a package.
        /// </summary>
        void RenamePackage(string oldName, string newName);

        /// <summary>
        /// Fails if the file exists and overwrite is false.
        /// </summary>
        void ExportPackageFile(string path, bool overwrite = false);
    }
}
