/*
 * Backs a dialog that adds open-aspect values to a table in the loaded package, either as one
 * picked or typed value (tab 0) or as many rows read from a delimited file (tab 1). Setting
 * ParentHeader sets Axistype, and setting AspectName resolves the axis qname, decides whether the
 * axis is typed and loads its typed domain, opened dimension and label. ListElements is built from
 * Filter on first read and cached until AspectName changes, so Filter and AspectName must be set
 * before it is read. OKPressed validates input, then CreateTuple or LoadFromFile finds or creates
 * the TableTuples set for TableUri, Axistype and AxisZ, adds TableTuple links to it and announces
 * them with TableTupleCreatedMessage.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using TaxonomyReader;
using XbrlConverter.App.Messages;
using XbrlConverter.App.ViewModels;
using XbrlConverter.Model;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Table;

namespace XbrlConverter.App.UIDialogs.AddOpenAspectDlg
{
  public class AddOpenAspectControlViewModel : XbrlConverterBaseViewModel, System.ComponentModel.IDataErrorInfo
  {
    public override string HelpKey { get => "#_Toc8653350"; set => base.HelpKey = value; }

    /// <summary>
    /// Пустой элемент справочника, означающий ввод нового значения
    /// </summary>
    private DomainElement _emptyListElement = new DomainElement() { Label = "", Qname = "" };

    /// <summary>
    /// Новая открытая ось для типизированной оси, которой нет в коллекции
    /// </summary>
    private string _newMember = string.Empty;

    /// <summary>
    /// Имя измерения (один из вариантов: qname, имя или уникальный ключ элемента
    /// </summary>
    private string _aspectName = string.Empty;
    /// <summary>
    /// Название измерения
    /// </summary>
    private string _axisDisplayName = string.Empty;

    /// <summary>
    /// Описание фасетов типизированной оси
    /// </summary>
    private string _facetsInfo = string.Empty;

    /// <summary>
    /// Имя файла для загрузки данных
    /// </summary>
    private string _fileName = string.Empty;

    /// <summary>
    /// Строк ошибки
    /// </summary>
    private string _error = string.Empty;

    /// <summary>
    /// Key for the package's tuple list and the role context for label lookups, so it must be set
    /// before AspectName.
    /// </summary>
    public string TableUri { get; set; }

    /// <summary>
    /// Together with Axistype, picks which TableTuples set of the table receives new tuples; null
    /// means no Z combination.
    /// </summary>
    public AxisZHeaderCombination AxisZ { get; set; }

    /// <summary>
    /// Тип оси, на которую добавлены открытые значения из файла
    /// </summary>
    public XbrlTaxonomyNet.Table.Axis Axistype { get; set; }

    /// <summary>
    /// Backing field set only through ParentHeader, so Axistype is always recomputed when the
    /// header changes.
    /// </summary>
    private ITableCellHeader _parentHeader;
    /// <summary>
    /// Ячейка заголовка, в дочерние ячейки которого должны добавляться открытые значения
    /// </summary>
    public ITableCellHeader ParentHeader
    {
      get => _parentHeader;
      set
      {
        _parentHeader = value;
        // If the header is null or not an X, Y or Z header, Axistype keeps whatever value it held
        // before.
        GetAxisByHeader();
      }
    }

    private AsyncRelayCommand _cancelCommand;
    /// <summary>
    /// Закрыть диалог
    /// </summary>
    public AsyncRelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelPressed));

    private async Task CancelPressed()
    {
      // Closes with a false result, so nothing is added to the package.
      CloseDialog(false);
    }

    private AsyncRelayCommand _okCommand;
    public AsyncRelayCommand OKCommand => _okCommand ?? (_okCommand = new AsyncRelayCommand(() => _uex.Invoke(OKPressed)));

    private bool _isBusy;
    public bool IsBusy
    {
      get => _isBusy;
      set
      {
        _isBusy = value;
        OnPropertyChanged(nameof(IsBusy));
      }
    }

    private string _busyContent = string.Empty;
    public string BusyContent
    {
      get => _busyContent;
      set
      {
        _busyContent = value;
        OnPropertyChanged(nameof(BusyContent));
      }
    }

    /// <summary>
    /// Each failed check sets Error and returns, leaving the dialog open; CloseDialog(true) runs
    /// only after a tuple or file load has succeeded, and any exception is also shown through Error
    /// instead of closing.
    /// </summary>
    private async Task OKPressed()
    {
      try
      {
        if (SelectedTabIndex == 0)
        {
          // Compares by reference against the sentinel, so any real list entry, even one with an
          // empty label, counts as an existing member.
          if (SelectedElement != _emptyListElement)
          {
            string errorSelected = "";
            if (!CreateTuple(SelectedElement, out errorSelected))
            {
              Error = errorSelected;
              return;
            }
          }
          else if (SelectedElement == _emptyListElement && NewMember != string.Empty)
          {
            if (NewMember.Length > 4000)
            {
              Error = "Значение открытой оси превышает допустимую длину 4000 символов";
              return;
            }

            if (TypedDomain.Restrictions != null)
            {
              if (!TypedDomain.Restrictions.Check(NewMember))
              {
                Error = TypedDomain.Restrictions.ErrorInfo;
                return;
              }
            }

            // int.TryParse rejects fractions and values outside the Int32 range, so "12" passes
            // while "1.5" or "3000000000" fail.
            if ("integer".Equals(TypedDomain?.Type?.Name))
            {
              if (!int.TryParse(NewMember, out int iVal))
              {
                Error = "Значение должно быть целочисленным";
                return;
              }
            }

            if ("date".Equals(TypedDomain?.Type?.Name))
            {
              // Only the exact yyyy-MM-dd layout with invariant culture passes; any other order,
              // separator or missing leading zero fails.
              if (!DateTime.TryParseExact(NewMember, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
              {
                Error = "Значение должно быть датой";
                return;
              }
            }

            // Reuses an existing member whose label matches regardless of case; the sentinel's
            // empty label cannot match because NewMember is non-empty here.
            var domainElement = ListElements.FirstOrDefault(p => p.Label.Equals(NewMember, StringComparison.InvariantCultureIgnoreCase));
            if (domainElement == null)
            {
              // A new typed member is registered on Axis.Domains, and the wrapper keeps only its
              // label, which is the only field CreateTuple reads for typed axes.
              var m = AddNewMember(NewMember);
              domainElement = new DomainElement() { Label = m.DisplayName };
            }

            string errorTuple = "";
            if (!CreateTuple(domainElement, out errorTuple))
            {
              Error = errorTuple;
              return;
            }
          }
          else
          {
            Error = "Выберите или введите элемент";
            return;
          }
        }
        else if (SelectedTabIndex == 1)
        {
          // Checked before parsing so a missing path gives a readable message instead of a parser
          // exception.
          if (!File.Exists(FileName))
          {
            Error = $"Файл не существует:{FileName}";
            return;
          }

          LoadFromFile();
        }

        CloseDialog(true);
      }
      catch (Exception ex)
      {
        Error = ex.Message;
      }
    }

    /// <summary>
    /// Вспомогательная функция для получения цепочки открытых узлов, стоящих после заданного
    /// </summary>
    /// <param name="startAn"></param>
    /// <returns></returns>
    private List<AspectNode> GetOpenAspectNodeChildrenInt(AspectNode startAn)
    {
      // Collects the AspectNode children of startAn and then, depth-first, their descendants;
      // Union drops repeats, and foreach keeps enumerating the list captured at loop start even
      // though results is reassigned.
      var results = startAn.Children.Where(p => p is AspectNode).Select(p => p as AspectNode).ToList();
      if (results.Any())
      {
        foreach (var lan in results)
        {
          var lanch = GetOpenAspectNodeChildrenInt(lan);
          results = results.Union(lanch).ToList();
        }
      }
      return results;
    }

    /// <summary>
    /// Функция вычисляет дочернии открытые узлы для измерений, начыная с AspectName
    /// </summary>
    /// <param name="lan">Список всех открытых узлов в оси</param>
    /// <param name="aspectName">Имя измерения, с которого надо начать поиск</param>
    /// <returns></returns>
    private List<AspectNode> GetOpenAspectNodeChildren(Dictionary<AspectNode, List<AspectNode>> lan, string aspectName)
    {
      var results = new List<AspectNode>();
      // Keeps only the first node seen for each AspectName, so later nodes with the same name
      // never become start points.
      var anDict = new Dictionary<string, AspectNode>(); // Словарь на корневые открытые измерения
      foreach (var an in lan)
      {
        if (!anDict.Keys.Contains(an.Key.AspectName))
        {
          anDict.Add(an.Key.AspectName, an.Key);
        }
      }

      // Если в именить измерения перепдано узнаем с этого измерения получаем все открытые измерения
      if (!string.IsNullOrEmpty(aspectName))
      {
        // An unknown aspectName yields an empty list rather than an error.
        if (anDict.TryGetValue(aspectName, out AspectNode an))
        {
          // Добавляем последующие и текущее
          results.Add(an);
          results.AddRange(GetOpenAspectNodeChildrenInt(an));
          // The start node, its descendants, then each node linked to it in lan with their
          // descendants; AddRange does not remove repeats between these groups.
          foreach (var lanch in lan[an])
          {
            results.Add(lanch);
            results.AddRange(GetOpenAspectNodeChildrenInt(lanch));
          }
        }
      }
      else // Если не передано добавляем первое измерением из всех открытых измерений
      {
        // With no name given, the first value the dictionary enumerates is used; an empty lan
        // gives an empty list.
        var an = anDict.Values.FirstOrDefault();
        if (an != null)
        {
          results.Add(an);
          results.AddRange(GetOpenAspectNodeChildrenInt(an));
          foreach (var lanch in lan[an])
          {
            results.Add(lanch);
            results.AddRange(GetOpenAspectNodeChildrenInt(lanch));
          }
        }
      }
      return results;
    }

    /// <summary>
    /// Делаем заключение по заголовку, на какую область относятся вводимые данные
    /// </summary>
    private void GetAxisByHeader()
    {
      // Maps the header's item type to the table axis whose tuples the dialog edits.
      if (ParentHeader != null)
      {
        if (ParentHeader.ItemType == TableCellItemTypeEnum.HeaderX)
        {
          Axistype = XbrlTaxonomyNet.Table.Axis.X;
        }
        else if (ParentHeader.ItemType == TableCellItemTypeEnum.HeaderY)
        {
          Axistype = XbrlTaxonomyNet.Table.Axis.Y;
        }
        else if (ParentHeader.ItemType == TableCellItemTypeEnum.HeaderZ)
        {
          Axistype = XbrlTaxonomyNet.Table.Axis.Z;
        }
      }
    }

    private int _selectedTabIndex;
    public int SelectedTabIndex
    {
      get => _selectedTabIndex;
      set
      {
        _selectedTabIndex = value;
        Error = string.Empty;
        OnPropertyChanged(nameof(SelectedTabIndex));
      }
    }

    /// <summary>
    /// Reads the file into a grid of members, one column per open aspect, then links each cell to
    /// its parent member and reuses links that already exist.
    /// </summary>
    private void LoadFromFile()
    {
      // Все открытые измерения в таблице
      var allOpenAspectNodes = _data.StructuralTableModel.GetListOpenAspectNodes(Axistype);

      // Если в диалоге задан родительский заголовок, то будем искать дочернии непосредственного родителя по имени
      List<AspectNode> openAspectNodeList;
      if (ParentHeader != null)
      {
        ITableCellHeader pch = ParentHeader;
        // Climbs to the topmost header in an unbroken chain of parents that name a child open
        // aspect; for header C whose parents B and A both have a name and A has no parent, pch
        // ends at A.
        while (pch.Parent != null && !string.IsNullOrEmpty(pch.Parent.ChildNodeOpenAspectName))
        {
          pch = pch.Parent;
        }

        openAspectNodeList = GetOpenAspectNodeChildren(allOpenAspectNodes, pch.ChildNodeOpenAspectName);
      }
      else // Если диалог был запущен не из заголовка, то берем первый открытый узел
      {
        openAspectNodeList = GetOpenAspectNodeChildren(allOpenAspectNodes, null);
      }

      // The parser receives the ordered aspect nodes so its columns follow the open-aspect chain
      // chosen above.
      var aspectTupleFileParser = new AspectTupleFileParser(FileName, openAspectNodeList, Filter, TableUri); // Читаем файл

      // Получаем все кортеж выбранной таблицы
      var tupleList = _data.Package.GetTuplesForTable(TableUri);
      // Same Axistype is required; for X and Y the Z combination must also match (both null or
      // equal), while on Z any set of that axis type is taken.
      var tuple = tupleList.FirstOrDefault(p =>
      {
        if (p.Axistype == Axistype)
        {
          if (p.Axistype != XbrlTaxonomyNet.Table.Axis.Z)
          {
            // && binds tighter than ||, so this reads as (both null) or (ours non-null and equal).
            return p.AxisZ == null && AxisZ == null || p.AxisZ != null && (p.AxisZ?.Equals(AxisZ) ?? false);
          }
          else
          {
            return true;
          }
        }
        return false;
      });
      // A table without a matching set gets a new one added to the package list, so later calls
      // find it.
      if (tuple == null)
      {
        tuple = new TableTuples()
        {
          AxisZ = AxisZ,
          Axistype = Axistype
        };
        tupleList.Add(tuple);
      }

      // Processes column by column across all rows; the parent of a cell is the root (or the
      // header's root member) in column 0 and the cell to its left otherwise.
      TupleMember m1 = TupleMember.RootTupleMember;
      for (int i = 0; i < aspectTupleFileParser.NumAspects; i++)
      {
        for (int j = 0; j < aspectTupleFileParser.Tuples.GetLength(0); j++)
        {
          if (i == 0)
          {
            if (ParentHeader == null)
            {// Проверяем первое измерение карты
              m1 = TupleMember.RootTupleMember;
            }
            else
            {
              m1 = TupleMember.GetRootTupleMember(ParentHeader.IdOpenAspectNode);
            }
          }
          else
          {
            // Because earlier columns may have been swapped for existing members at the else
            // branch below, this parent is the member already stored in the package.
            m1 = aspectTupleFileParser.Tuples[j, i - 1];
          }

          var m2 = aspectTupleFileParser.Tuples[j, i];
          TableTuple sameTuple = null;
          if (i == 0)
          {// Проверяем первое измерение карты
            if (ParentHeader == null)
            {
              // Without a header the first column hangs from the global root member.
              sameTuple = tuple.GetTuplesByMember1Id(TupleMember.RootTupleMember.Id).GetTuplesByTupleMember2(m2).FirstOrDefault();
            }
            else
            {
              // With a header the first column is matched under the header's root member by an
              // equal Member2.
              sameTuple = tuple.GetTuplesByMember1Id(m1.Id).Where(p => p.Member2.Equals(m2)).FirstOrDefault();
            }
          }
          else
          {
            sameTuple = tuple.GetTuplesByMember1Id(m1.Id).Where(p => p.Member2.Equals(m2)).FirstOrDefault();
          }

          if (sameTuple == null)
          {
            tuple.AddTuple(new TableTuple(m1, m2));
          }
          else
          {
            // Replaces the parsed cell with the stored member so the next column links to it; for
            // rows "A,X" and "A,Y", A is linked once under the root and both X and Y hang from
            // that same A.
            aspectTupleFileParser.Tuples[j, i] = sameTuple.Member2;
          }
        }
      }

      // Посылаем уведомление об создании
      WeakReferenceMessenger.Default.Send(new TableTupleCreatedMessage());
    }

    /// <summary>
    /// Cache for ListElements, cleared to null by the AspectName setter.
    /// </summary>
    private ObservableCollection<DomainElement> _listElements;
    public ObservableCollection<DomainElement> ListElements
    {
      get
      {
        // Built on first read from the dimension Filter finds for AxisQname, keeping only selected
        // members.
        if (_listElements == null)
        {
          // На основании Qname оси получим справочные таблицы в квиде домена, которые будем использовать как пример открытой оси
          var member = Filter.FindDimensionByQname(AxisQname);
          if (member != null)
          {
            // Typed members are sorted by display name; explicit members keep the order Filter
            // gives.
            if (member.IsTyped)
            {
              _listElements = new ObservableCollection<DomainElement>(member.Members.Where(m => m.IsSelected).OrderBy(m => m.DisplayName).Select(m => new DomainElement()
              {
                TargetRole = m.TargetRole,
                Label = m.DisplayName,
                Qname = m.Qname?.ToString() ?? m.DisplayName // Иногда генерятся данные без qname
              }));
            }
            else
            {
              _listElements = new ObservableCollection<DomainElement>(member.Members.Where(m => m.IsSelected).Select(m => new DomainElement()
              {
                TargetRole = m.TargetRole,
                Label = m.DisplayName,
                Qname = m.Qname?.ToString() ?? m.DisplayName // Иногда генерятся данные без qname
              }));
            }
          }
          else
          {
            _listElements = new ObservableCollection<DomainElement>();
          }
          // The sentinel always sits at index 0, also when no dimension is found, so "enter a new
          // value" is always offered.
          _listElements.Insert(0, _emptyListElement); // Добавляем пустой элемент, значит будем добавлять новый открытый элемент
        }
        return _listElements;
      }
    }

    private DomainElement _selectedElement;
    public DomainElement SelectedElement
    {
      // Falls back to the sentinel, so a fresh dialog starts in new-value mode.
      get => _selectedElement ?? (_selectedElement = _emptyListElement);
      set
      {
        _selectedElement = value;
        // IsEditableNewMember depends on the selection, so its change is raised here as well.
        OnPropertyChanged(nameof(IsEditableNewMember));
        OnPropertyChanged(nameof(SelectedElement));
      }
    }

    /// <summary>
    /// Признак таго, что выбран пустой элемент и можно редактировать новую открытую ось для типизированной оси
    /// </summary>
    public bool IsEditableNewMember
    {
      // Typing a new value is allowed only for a typed axis with the sentinel selected.
      get => SelectedElement == _emptyListElement && IsTypedAxis;
    }

    public string NewMember
    {
      get => _newMember;
      set
      {
        _newMember = value;
        OnPropertyChanged(nameof(NewMember));
      }
    }
    /// <summary>
    /// Each assignment recomputes the whole axis context; the old list, typed value, domain and
    /// typed flag are reset first so nothing carries over from the previous axis.
    /// </summary>
    public string AspectName
    {
      get => _aspectName;
      set
      {
        _aspectName = value;
        _listElements = null;
        NewMember = string.Empty;
        TypedDomain = null;
        IsTypedAxis = false;

        // Вычисляем qname оси
        AxisQname = GetQname(AspectName);

        // Проверим, что имя оси - типизирванная ось
        var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(AxisQname);

        // Reduces the concept href to file name plus fragment, e.g. "dir/sub/file.xsd#el" becomes
        // "file.xsd#el"; the href is expected to contain '#'.
        var href = Path.GetFileName(concept.href.Split('#')[0]) + "#" + concept.href.Split('#')[1];
        // A non-empty TypedDomainRef marks a typed axis.
        if (concept.TypedDomainRef != null && !concept.TypedDomainRef.Equals(String.Empty))
        {
          IsTypedAxis = true;

          // Takes the first Concept among the elements the reference points to as the typed
          // domain, which supplies restrictions and type name.
          foreach (var o in _data.TaxonomyInfo.Taxonomy.GetElementByHref(concept.TypedDomainRef))
          {
            if (o is Concept dom)
            {
              TypedDomain = dom;
              break;
            }
          }

          // Typed axes need a matching opened dimension, because AddNewMember stores new values on
          // it; without one the setter throws.
          Axis = _data.Package.OpenedDimensions.FirstOrDefault(p => p.Href == href);
          if (Axis == null)
            throw new Exception($"Не найдена открытая ось {concept.TypedDomainRef}");

          AxisDisplayName = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(concept.href, TableUri, "ru")?.FirstOrDefault();

          // ListElements is raised only in this branch, after the cache was cleared above.
          OnPropertyChanged(nameof(AspectName));
          OnPropertyChanged(nameof(ListElements));
          return;
        }

        // Explicit axis: only the label is loaded; TypedDomain and Axis stay as reset or
        // unchanged.
        IsTypedAxis = false;
        AxisDisplayName = _data.TaxonomyInfo.Taxonomy.GetConceptLabelByHrefForRole(concept.href, TableUri, "ru")?.FirstOrDefault();

        OnPropertyChanged(nameof(AspectName));
      }
    }

    /// <summary>
    /// Source of dimension members for ListElements and passed to the file parser.
    /// </summary>
    public TableFilter Filter { get; set; }

    private bool _isTypedAxis;
    public bool IsTypedAxis
    {
      get => _isTypedAxis;
      set
      {
        _isTypedAxis = value;
        OnPropertyChanged(nameof(IsTypedAxis));
        OnPropertyChanged("IsEditableListElements");
      }
    }

    private HycDimensionExt _axis;
    public HycDimensionExt Axis
    {
      get => _axis;
      set
      {
        _axis = value;
        OnPropertyChanged(nameof(Axis));
      }
    }

    private System.Xml.XmlQualifiedName _axisQname;
    public System.Xml.XmlQualifiedName AxisQname
    {
      get => _axisQname;
      set
      {
        _axisQname = value;
        OnPropertyChanged(nameof(AxisQname));
      }
    }
    public string AxisDisplayName
    {
      get => _axisDisplayName;
      set
      {
        _axisDisplayName = value;
        OnPropertyChanged(nameof(AxisDisplayName));
      }
    }
    private Concept _typedDomain;
    public Concept TypedDomain
    {
      get => _typedDomain;
      set
      {
        _typedDomain = value;
        // Restriction info of the typed domain is copied to FacetInfo, or null when there is no
        // domain or restrictions.
        FacetInfo = _typedDomain?.Restrictions?.Info;
        OnPropertyChanged(nameof(TypedDomain));
      }
    }
    public string FacetInfo
    {
      get => _facetsInfo;
      set
      {
        _facetsInfo = value;
        OnPropertyChanged(nameof(FacetInfo));
      }
    }

    /// <summary>
    /// Returns null for a non-typed axis; otherwise reuses a domain with exactly the same display
    /// name (case-sensitive) or creates one, adds it to Axis.Domains and announces it.
    /// </summary>
    private HycDomain AddNewMember(string newMember)
    {
      HycDomain newDomainMember = null;
      if (IsTypedAxis) // Для типизированной оси можно добавить новый элемент
      {
        if (Axis.Domains == null)
        {
          Axis.Domains = new List<HycDomain>();
        }

        newDomainMember = Axis.Domains.FirstOrDefault(d => d.DisplayName == newMember);
        if (newDomainMember == null)
        {
          newDomainMember = new HycDomain()
          {
            DisplayName = newMember,
            IsTyped = true
          };
          Axis.Domains.Add(newDomainMember);
          // Посылаем уведомление об создании
          WeakReferenceMessenger.Default.Send(new OpenDimensionMemberCreatedMessage());
        }
      }
      return newDomainMember;
    }

    private bool _isEnabledLoadFromFile;
    public bool IsEnabledLoadFromFile
    {
      // The getter ignores the stored value and returns true, so OpenFileCommand can always
      // execute.
      get => true;
      set
      {
        _isEnabledLoadFromFile = value;
        OnPropertyChanged(nameof(IsEnabledLoadFromFile));
      }
    }

    public string FileName
    {
      get => _fileName;
      set
      {
        _fileName = value;
        OnPropertyChanged(nameof(FileName));
      }
    }

    private AsyncRelayCommand _openFileCommand;
    public AsyncRelayCommand OpenFileCommand => _openFileCommand ?? (_openFileCommand = new AsyncRelayCommand(async () =>
    {
      string res = FileName;
      // A cancelled or empty result leaves FileName and Error as they were.
      res = await SingletonDialogService.FileOpen(res, "Файлы c разделителями (*.csv)|.csv|Все файлы (*.*)|.*", false);
      if (!string.IsNullOrEmpty(res))
      {
        FileName = res;
        Error = string.Empty;
      }
    }, () => IsEnabledLoadFromFile));

    /// <summary>
    /// Создать кортеж для вставки в отчет
    /// </summary>
    /// <param name="domainMember">Выбранный элемент</param>
    /// <returns></returns>
    private bool CreateTuple(DomainElement domainMember, out string Error)
    {
      // Adds one link from a parent member to a new member for domainMember, failing with a
      // message when the same value already exists under that parent.
      Error = "";

      // Получаем все кортеж выбранной таблицы
      var tupleList = _data.Package.GetTuplesForTable(TableUri);
      var tuple = tupleList.FirstOrDefault(p =>
      {
        if (p.Axistype == Axistype)
        {
          if (p.Axistype != XbrlTaxonomyNet.Table.Axis.Z)
          {
            return p.AxisZ == null && AxisZ == null || p.AxisZ != null && (p.AxisZ?.Equals(AxisZ) ?? false);
          }
          else
          {
            return true;
          }
        }
        return false;
      });
      if (tuple == null)
      {
        tuple = new TableTuples()
        {
          AxisZ = AxisZ,
          Axistype = Axistype
        };
        tupleList.Add(tuple);
      }

      TupleMember tnm1;
      // Under a header, reuses the member already stored as Member2 with the header's open-node
      // id, else makes a root member keyed by that id.
      if (ParentHeader != null && !string.IsNullOrEmpty(ParentHeader.IdOpenAspectNode))
      {
        var tuple1 = tuple.GetTuplesByMember2Id(ParentHeader.IdOpenAspectNode).FirstOrDefault();
        if (tuple1 == null)
        {
          tnm1 = TupleMember.GetRootTupleMember(ParentHeader.IdOpenAspectNode);
        }
        else
        {
          tnm1 = tuple1.Member2;
        }
      }
      else
      {
        tnm1 = TupleMember.RootTupleMember;
      }
      TupleMember tnm2 = null;
      // Typed axes store the label as the value; explicit axes store the member qname.
      if (IsTypedAxis)
      {
        tnm2 = new TupleMemberTyped(AxisQname.ToString(), domainMember.Label, null, true);
      }
      else
      {
        tnm2 = new TupleMemberExplicit(AxisQname.ToString(), domainMember.Qname, null, true, null);
      }
      // Duplicate check: same parent (the root without a header, the header's node id with one)
      // and an equal Member2.
      if (tuple.GetTuplesList().Where(p => (ParentHeader == null && p.Member1.Equals(TupleMember.RootTupleMember) || ParentHeader != null && p.Member1.Id == ParentHeader?.IdOpenAspectNode) && p.Member2.Equals(tnm2)).Any())
      {
        Error = "Кортеж с таким значением уже существует";
        return false;
      }

      tuple.AddTuple(new TableTuple(tnm1, tnm2));
      // Посылаем уведомление об создании
      WeakReferenceMessenger.Default.Send(new TableTupleCreatedMessage());
      return true;
    }

    public string Error
    {
      get => _error;
      private set {
        _error = value;
        OnPropertyChanged(nameof(Error));
      }
    }
    /// <summary>
    /// Every IDataErrorInfo lookup clears Error and reports no column error, so a message set by OK
    /// stays visible only until the binding queries a column again.
    /// </summary>
    public string this[string columnName] 
	{ 
	  get
      {
        Error = string.Empty;
        return Error;
      } 
	}

    /// <summary>
    /// Получить xmlqualifiedname из строки
    /// </summary>
    /// <param name="aspectNameString"></param>
    /// <returns></returns>
    private XmlQualifiedName GetQname(string aspectNameString)
    {
      XmlQualifiedName result = null;

      // Splits at the last colon: "abc:def:Item" gives local name "Item" and namespace "abc:def";
      // the prefix text becomes the namespace unresolved.
      if (aspectNameString.Contains(":"))
      {
        string localName = aspectNameString.Split(':').Last();
        string nameSpace = aspectNameString.Substring(0, aspectNameString.Length - localName.Length - 1);
        result = new XmlQualifiedName(localName, nameSpace);
      }
      else
      {
        // Without a colon the name gets an empty namespace.
        result = new XmlQualifiedName(aspectNameString);
      }

      return result;
    }
  }
}
