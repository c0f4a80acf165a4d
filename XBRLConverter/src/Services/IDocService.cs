using System.Collections.Generic;

namespace XBRLConverter.Services
{
    /// <summary>
    /// Values are set explicitly, so stored or compared numbers stay fixed if members are
    /// reordered.
    /// </summary>
    public enum DocInfoType
    {
        Table = 0,
        TreeRole = 1,
        Concept = 2,
        Axis = 3,
        Member = 4
    }

    /// <summary>
    /// Сервис для получения информации о документации для UI
    /// </summary>
    public interface IDocService
    {
        /// <summary>
        /// Entries are typed by DocInfoType.
        /// </summary>
        IList<DocInfo> GetDocs();
    }
}
