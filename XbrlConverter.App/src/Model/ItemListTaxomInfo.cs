/*
 * Row model for a taxonomy list, holding a version, an optional date range, a comment and two
 * flags; each setter raises PropertyChanged under its own name. MetaInfVer turns the version into
 * a display string by reading META-INF/taxonomyPackage.xml from the taxonomy package through
 * ZipStreamExt, and caches the result until Ver changes. The path and log services are resolved
 * from Ioc.Default when an instance is created.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.DependencyInjection;
using Newtonsoft.Json.Linq;
using XbrlConverter.Services;
using XbrlConverter.Config;

namespace XbrlConverter.Model
{
    [Serializable]
    public class ItemListTaxomInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds "c &lt;start&gt; по &lt;end&gt; " with a trailing space and culture-dependent
        /// date format; each part is omitted when its date is null, giving an empty string when
        /// both are. Changing the dates raises no notification for this property.
        /// </summary>
        public string DispalyDateInterval
        {
            get
            {
                string strStartDate = StartDate.HasValue ? $"c {StartDate.Value.ToShortDateString()} " : string.Empty;
                string strEndDate = EndDate.HasValue ? $"по {EndDate.Value.ToShortDateString()} " : string.Empty;
                return strStartDate + strEndDate;
            }
        }

		/// <summary>
		/// Resolved once per instance; GetService returns null when the service is not registered
		/// in the container.
		/// </summary>
		protected IPathService _path = Ioc.Default.GetService<IPathService>();
		protected ILogService _log = Ioc.Default.GetService<ILogService>();

		/// <summary>
		/// Deserializes the package manifest found under the folder that
		/// path.GetPathToTaxonomy(ver) returns; any failure to open or parse it propagates to the
		/// caller.
		/// </summary>
		public static string GetTaxonomyMetaInfVersion(IPathService path, string ver)
		{
			string taxonomyRootFolderPath = path.GetPathToTaxonomy(ver);
			string taxonomyPackageFilePath = Path.Combine(taxonomyRootFolderPath, "META-INF", "taxonomyPackage.xml");
			XmlSerializer xmlSerializerType = new XmlSerializer(typeof(taxonomyPackage));

			taxonomyPackage tp;

            using (ZipStreamExt input = new ZipStreamExt())
			{
				using (Stream taxonomyPackageStream = input.Open(taxonomyPackageFilePath))
				{
					using (StreamReader sw = new StreamReader(taxonomyPackageStream))
					{
						tp = (taxonomyPackage)xmlSerializerType.Deserialize(sw);
					}
				}
            }

            // Example: name "Taxonomy 5.2 final" with version "5.2" gives iPos 9 and returns "5.2
            // final"; if the version is absent (-1) or starts the name (0), only the version is
            // returned.
            int iPos = tp.name.IndexOf(tp.version);
            if (iPos > 0)
            {
                return tp.name.Substring(iPos);
            }
            return tp.version;

		}

		public string MetaInfVer
        {
            get
            {
                // Cached result; a failed lookup leaves the cache null, so the manifest is read
                // again on the next get.
                if (metaInfVer != null)
                {
                    return metaInfVer;
                }
                if (string.IsNullOrEmpty(Ver) == false)
                {
                    try
                    {
                        metaInfVer = GetTaxonomyMetaInfVersion(_path, ver);
                        return metaInfVer;
                    }
                    catch (Exception ex)
                    {
                        _log.Write("Ошибка получения версии таксономии из META-INF", LogLevelEnum.Error, ex);
                    }
                }
                // Fallback when Ver is empty or the manifest could not be read; this raw version
                // is not cached.
                return ver;
            }
        }


		/// <summary>
		/// Версия таксономии, из которой брать типы для измерений
		/// </summary>
		private string ver;
        private DateTime? startDate;
        private DateTime? endDate;
        private string comment;
        private bool loadArhiv;
        private bool delivered;

		static public string GetTaxonomyMetaInfVersion2(string ver)
		{
			// Matches a configured description whose Version string equals ver exactly; e.g. "5.2"
			// with Comments "x" gives "5.2 (x)", while no match or a null list returns ver
			// unchanged.
			var taksonomyDescription = TaxonomiesConfig.Instance.Taxonomies.TaxonomyDescriptions?.FirstOrDefault(p => p.Version.ToString().Equals(ver));
			if (taksonomyDescription != null)
				return ver + " (" + taksonomyDescription.Comments + ")";
			return ver;
		}


		string metaInfVer;

		/// <summary>
		/// Версия таксономии, из которой брать типы для измерений
		/// </summary>
		public string Ver
        {
            get
            {
                return ver;
            }
            set
            {
                if (ver != value)
                {
                    // Clearing the cache makes MetaInfVer re-read the manifest for the new
                    // version; no change notification is raised for MetaInfVer itself.
                    metaInfVer = null;
                    ver = value;
                    OnPropertyChanged("Ver");
                }
            }
        }

        
        /// <summary>
        /// Like the other setters, it compares before assigning, so setting the same value raises
        /// no PropertyChanged.
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                return startDate;
            }
            set
            {
                if (startDate != value)
                {
                    startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }

      
        public DateTime? EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                if (endDate != value)
                {
                    endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }

       
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        
        public bool LoadArhiv
        {
            get
            {
                return loadArhiv;
            }
            set
            {
                if (loadArhiv != value)
                {
                    loadArhiv = value;
                    OnPropertyChanged("LoadArhiv");
                }
            }
        }

       
        public bool Delivered
        {
            get
            {
                return delivered;
            }
            set
            {
                if (delivered != value)
                {
                    delivered = value;
                    OnPropertyChanged("Delivered");
                }
            }
        }

	}
}
