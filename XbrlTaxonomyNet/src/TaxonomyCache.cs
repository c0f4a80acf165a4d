using System;
using System.IO;
using System.Web;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Maps web taxonomy addresses onto a local folder named by TaxonomyPath.
    /// </summary>
    public class TaxonomyCache : IAddressChanger
    {
        public string TaxonomyPath { get; set; }

        public TaxonomyCache(string taxonomyPath)
        {
            TaxonomyPath = taxonomyPath;
        }

        /// <summary>
        /// Получить путь к файлу таксономии, загруженной в кеш
        /// </summary>
        /// <param name="xsdPath"></param>
        /// <returns></returns>
        private string GetActualPath(string xsdPath)
        {
            // Декодирование url
            xsdPath = HttpUtility.UrlDecode(xsdPath);

            // Перевод адреса из http в локальный url, если необходимо
            if (xsdPath.StartsWith("http"))
            {
                xsdPath = ChangeHttpAddressesToLocal(xsdPath);
            }


            // Получить позицию пути к таксономии в пути к файлу таксономии
            var pos = xsdPath.IndexOf(TaxonomyPath);

            if ( pos < 0)
                throw new Exception("Невозможно найти файл в загружаемой таксономии" + xsdPath);

            // Keeps the path from TaxonomyPath onward and prefixes the executing assembly's
            // directory with no separator. For example, "/tax/x.xsd" under "C:\app" gives
            // "C:\app/tax/x.xsd".
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + xsdPath.Substring(pos);
        }

        public string ChangeHttpAddressesToLocal(string xsdPath)
        {
            if (xsdPath.StartsWith("https"))
            {
                xsdPath = xsdPath.Replace("https://", TaxonomyPath + "/");
            }
            else if (xsdPath.StartsWith("http"))
            {
                xsdPath = xsdPath.Replace("http://", TaxonomyPath + "/");
            }

            return xsdPath;
        }

        /// <summary>
        /// Получить путь к файлу таксономии, загруженной в кеш
        /// </summary>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        private string GetPathForFile(string relativePath)
        {
            // Web addresses, and any path when TaxonomyPath is null, are returned unchanged.
            if (relativePath.StartsWith("http"))
            {
                return relativePath;
            }

            if (TaxonomyPath == null)
            {
                return relativePath;
            }

            if (TaxonomyPath.StartsWith("http"))
            {
                // A web base yields an absolute URI. A local base yields the file-system path of
                // the resolved file URI; both need an absolute TaxonomyPath.
                var uri = new Uri(new Uri(TaxonomyPath), relativePath);
                return uri.AbsoluteUri;
            }

            var relativeUri = new Uri(new Uri(TaxonomyPath), relativePath);
            return relativeUri.LocalPath;
        }
    }
}
