using System.Collections.Generic;

namespace XbrlConverter.Services
{
    /// <summary>
    /// Инрефейс сервиса работы с документацией
    /// </summary>
    public interface IDocService
	{
		public IList<DocInfo> GetDocs();
	}
}
