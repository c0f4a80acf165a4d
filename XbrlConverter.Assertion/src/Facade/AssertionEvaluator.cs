/*
 * Front end that loads an XBRL taxonomy (DTS) and an instance document, then runs the formula
 * assertions and collects their results. Loading goes through a caching URL resolver built around
 * an address changer, and progress messages are passed to subscribers of OnEvaluateAssertion. A
 * full run sets the invariant culture on the current thread, reloads the taxonomy only when its
 * entry point differs from the one already loaded, checks for cancellation between steps, and
 * restores the culture afterwards. Clear and Dispose reset the shared taxonomy, instance and
 * expression caches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using XbrlConverter.Assertion.Formula;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.Utilities.Constants;

namespace XbrlConverter.Assertion.Facade
{
    public class AssertionEvaluator : IDisposable, IAssertionEvaluator
    {       
        /// <summary>
        /// Created on demand by its property, so cancellation checks always have a source to read.
        /// </summary>
        private CancellationTokenSource _currentAsyncOperationCancellationTokenSource;        
        private IAddressChanger _addressChanger;
        public delegate void EvaluateAssertionDelegate(string message);

        public event EvaluateAssertionDelegate OnEvaluateAssertion;

        public AssertionEvaluator() { }

        public AssertionEvaluator(IAddressChanger addressChanger)
        {
            this.AddressChanger = addressChanger;
        }

		public AssertionEvaluator(IAddressChanger addressChanger, CancellationTokenSource token) {
			this.AddressChanger = addressChanger;
			this.CurrentAsyncOperationCancellationTokenSource = token;
		}

		public AssertionEvaluator(IAddressChanger addressChanger, CancellationTokenSource token, EvaluateAssertionDelegate eaDelegate) {
			this.AddressChanger = addressChanger;
			this.CurrentAsyncOperationCancellationTokenSource = token;
			OnEvaluateAssertion += eaDelegate;
		}

        /// <summary>
        /// Forwards a progress message to subscribers; with no subscribers it does nothing.
        /// </summary>
        public void OperationStartHandler(string message)
        {
            if (OnEvaluateAssertion != null)
            {
                OnEvaluateAssertion(message);
            }
        }

        public CancellationTokenSource CurrentAsyncOperationCancellationTokenSource
		{
			get
			{
				if (_currentAsyncOperationCancellationTokenSource == null)
				{
					_currentAsyncOperationCancellationTokenSource = new CancellationTokenSource();
				}
				return _currentAsyncOperationCancellationTokenSource;
			}
			set
			{
				_currentAsyncOperationCancellationTokenSource = value;
			}
		}
		/// <summary>
		/// The getter falls back to DummyAddressChanger and also creates a new resolver on every
		/// read. Both getter and setter keep _urlResolver built around the current changer.
		/// </summary>
		public IAddressChanger AddressChanger
		{
			get
			{
				if (_addressChanger == null)
				{
					_addressChanger = new DummyAddressChanger();
				}
				_urlResolver = new XmlCachingResolver(cacheCurrentDocument: true, addressChanger: _addressChanger);
				return _addressChanger;
			}
			set
			{
				// A null changer is rejected with ArgumentNullException, so the resolver always
				// has one.
				if (value == null)
				{
					throw new ArgumentNullException("Значение AddressChanger не может быть null.");
				}
				else
				{
					_addressChanger = value;
					_urlResolver = new XmlCachingResolver(cacheCurrentDocument: true, addressChanger: _addressChanger);
				}
			}
		}

		public HashSet<string> SelectedFormulaItems { get { return _selectedFormulaItems; } set { _selectedFormulaItems = value; } }
		private HashSet<string> _selectedFormulaItems;


		/// <summary>
		/// A negative value is stored as null, and null is passed on as the timeout. Zero and
		/// positive values are kept as given.
		/// </summary>
		public int? TimeoutMin
		{
			get
			{
				return _timeoutMin;
			}
			set
			{
				if (value.HasValue)
				{
					if (value.Value < 0)
					{
						_timeoutMin = null;
						return;
					}
				}
				_timeoutMin = value;
			}
		}
		private int? _timeoutMin;

		public ITaxonomyInfo TaxonomyInfo { get; set; }

		private System.Xml.XmlUrlResolver _urlResolver;
		/// <summary>
		/// Normally returns the resolver built by AddressChanger. If none exists yet, it reads
		/// AddressChanger, which also stores a resolver, and returns a separate new one.
		/// </summary>
		public System.Xml.XmlUrlResolver UrlResolver
		{
			get
			{
				if (_urlResolver != null)
				{
					return _urlResolver;
				}
				else
				{
					return new XmlCachingResolver(cacheCurrentDocument: true, addressChanger: AddressChanger);
				}
			}
		}

		/// <summary>
		/// Builds the taxonomy through DTS.CreateDts. The DTS.Instance that the later steps use is
		/// the one this call prepares.
		/// </summary>
		public IDts ReadDts(string fileName, ITaxonomyInfo taxonomyInfo = null)
        {
            OperationStartHandler("Подготовка таксономии");
            return Taxonomy.DTS.CreateDts(fileName, this.UrlResolver, this.AddressChanger, taxonomyInfo);
        }

        public IInstance ReadInstance(string fileName)
        {            
            // A missing file is reported with ArgumentException before any progress message is
            // sent.
            if (!System.IO.File.Exists(fileName))
            {
                throw new ArgumentException("Файл не существует:" + fileName);
            }

            OperationStartHandler("Загрузка файла XBRL");

            string currentInstanceFileName = Taxonomy.DTS.Instance.BaseUri;
            return InstanceDocument.CreateInstanceDocument(fileName, this.UrlResolver, this.AddressChanger);
            
        }

        /// <summary>
        /// Выполняет проверку контрольных соотношений (assertion) по указанной схеме (таксономии) XBRL-документа и указанному экземпляру XBRL-документа.
        /// </summary>
        /// <param name="dtsEntryPointFileName">Полный путь до файла таксономии (схемы) формата XBRL.</param>
        /// <param name="instanceFileName">Полный путь до файла экземпляра формата XBRL.</param>
        /// <returns>Результаты выполнения проверки контрольных соотношений, объявленных во всех ссылочных технических спецификациях указанной таксономии.</returns>
        public List<AssertionEvaluationResult> EvaluateAssertions(string dtsEntryPointFileName, string instanceFileName, ITaxonomyInfo taxonomyInfo = null)
        {
            var assertionResults = new List<AssertionEvaluationResult>();
            TaxonomyInfo = taxonomyInfo;
			EvaluateAssertions(dtsEntryPointFileName, instanceFileName, taxonomyInfo, assertionResults);
			return assertionResults;
        }

        /// <summary>
        /// The thread culture is set to invariant for the whole run and restored in finally, so
        /// numbers and dates are parsed the same way whatever the user's locale.
        /// </summary>
        public void EvaluateAssertions(string dtsEntryPointFileName, string instanceFileName, ITaxonomyInfo taxonomyInfo, List<AssertionEvaluationResult> assertionResults)
		{

			var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			try
			{
				string currentDtsBaseUri = string.Empty;
				// If DTS.Instance cannot return a base URI, an empty string is used, so the
				// taxonomy is loaded.
				try
				{
					currentDtsBaseUri = Taxonomy.DTS.Instance.BaseUri;
				}
				catch {
				}
				// Cancellation is checked before loading the taxonomy and again before the
				// instance. In either case the method returns with assertionResults left as it is.
				if (CurrentAsyncOperationCancellationTokenSource.IsCancellationRequested)
				{
					return;
				}

				// The taxonomy is reloaded only when the entry-point path differs from the loaded
				// DTS base URI. Otherwise only its TaxonomyInfo is replaced.
				if (dtsEntryPointFileName != currentDtsBaseUri)
				{
					var dts = ReadDts(dtsEntryPointFileName, taxonomyInfo);
				}
				else
				{
					DTS.Instance.TaxonomyInfo = taxonomyInfo;
				}
				if (CurrentAsyncOperationCancellationTokenSource.IsCancellationRequested)
				{
					return;
				}
				ReadInstance(instanceFileName);
				EvaluateAssertions(assertionResults);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
			}
		}

		[Obsolete(message: "Сигнатура метода будет изменена, не пользуйтесь!", error: true)]
		public List<AssertionEvaluationResult> EvaluateAssertions()
		{
			return new List<AssertionEvaluationResult>();
		}

		/// <summary>
		/// Runs the formula processing on DTS.Instance through the FormulaProcessor constructor,
		/// which receives the results list, progress callback, timeout, cancellation source and
		/// selected items.
		/// </summary>
		public void EvaluateAssertions(List<AssertionEvaluationResult> assertionResults)
		{
			OperationStartHandler("Проверка контрольных соотношений");
			new FormulaProcessor(DTS.Instance, false, OperationStartHandler, TimeoutMin, CurrentAsyncOperationCancellationTokenSource, assertionResults, SelectedFormulaItems);
		}

		/// <summary>
		/// Each of the three shared caches is cleared in its own try block, so a failure in one is
		/// swallowed and does not stop the others.
		/// </summary>
		public void Clear()
		{
			try
			{
				Taxonomy.DTS.Instance.Clear();
			}
			catch (Exception) { }
			try
			{
				Instance.InstanceDocument.Instance.Clear();
			}
			catch (Exception) { }
			try
			{
				Expression.XPath2ExpressionContextFactory.Instance.Clear();
			}
			catch (Exception) { }
		}


		/// <summary>
		/// Освобождение ресурсов, занятых объектом.
		/// По сути, мы задаем контрольную точку, до которой освободятся ресурсы языка (после нее начнется заново их использование).
		/// </summary>
		public void Dispose()
		{
			Clear();
		}

	}
}
