using System.Collections.Generic;
using XBRLConverter.Model;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Взаимодействует с XML-файлом пакета
    /// </summary>
    public interface IPackageService
    {
        /// <summary>
        /// Format of the package currently open.
        /// </summary>
        PackageFormatEnum PackageFormat { get; }

        /// <summary>
        /// Открыть пакет для доступа к информации о таксономии
        /// </summary>
        void LoadPackage(string path);

        /// <summary>
        /// Закрыть открытый пакет
        /// </summary>
        void ClosePackage(bool savePackage = false);

        /// <summary>
        /// Сохранить открытый пакет
        /// </summary>
        void SavePackage();

        /// <summary>
        /// ver identifies the taxonomy version to check for.
        /// </summary>
        bool IsTaxonomyLoaded(string ver);

        /// <summary>
        /// Settings of the open package.
        /// </summary>
        SettingInfo Settings { get; }

        /// <summary>
        /// Сохранить инстанс в указанном месте.
        /// В случае null, мы должны сохранить инстанс в месте пакета.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string SaveInstance(string path = null);

        /// <summary>
        /// Метод для создания недостающих элементов структуры OpenDimension на основание данных из Instance
        /// </summary>
        void CreateOpenDimensionsInPackage();

        /// <summary>
        /// Instance data is the source here, so load the instance before calling this and the next
        /// method.
        /// </summary>
        void SetOpenDimensionMembersByInstance();

        /// <summary>
        /// Fills the package periods from the periods used in the loaded instance.
        /// </summary>
        void SetPeriodsByInstance();

        #region Methods for attachments storage

        /// <summary>
        /// Lists the attachments recorded in the package.
        /// </summary>
        List<PackageAttachment> GetAttachments();

        /// <summary>
        /// Attachments are looked up by file name, so file names act as their keys.
        /// </summary>
        PackageAttachment GetAttachment(string fileName);

        /// <summary>
        /// Обновить комментарий для заданного файла
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="comment"></param>
        void UpdateAttachmentComment(string fileName, string comment);

        /// <summary>
        /// Удалить файл по указанному пути и связанный с ним комментарий
        /// </summary>
        /// <param name="fileName"></param>
        void DeleteAttachment(string fileName);

        /// <summary>
        /// Сделать копию файла в папку вложений и добавить в xml
        /// </summary>
        /// <param name="attachmentFilePath">предполагается папка c:\temp</param>
        /// <param name="name"></param>
        void PutAttachmentFromFile(string attachmentFilePath, string name = "");

        /// <summary>
        /// Переместить (переименовать е, если перемещение в пределах одного диска) папку пакета с dbcDbo файлами
        /// </summary>
        /// <param name="oldDir"></param>
        /// <param name="newDir"></param>
        void MovePackageFiles(string oldDir, string newDir);

        /// <summary>
        /// Переименовать пакет, т.е переименовать папку и файлы в этой папке
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        void RenamePackage(string oldName, string newName);

        /// <summary>
        /// Сделать копию текущего пакета (xml-файл). Инстанс не стоит.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="overwrite"></param>
        void ExportPackageFile(string path, bool overwrite = false);
        #endregion
    }
}
