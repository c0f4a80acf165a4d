/*
 * Backs a dialog that lists the members of the package's opened typed dimensions and lets the user
 * add, rename, delete and import them, then writes the result into the package and its report.
 * Init builds one DimensionAxis per opened dimension, with members taken from that dimension's
 * domains. The member commands edit only this dialog model, and they record renames and removals
 * per axis in two dictionaries. OK runs ApplyChanges, which applies all removals, then all
 * renames, to facts, contexts, tuple tables and package dimensions, and then adds package domains
 * for members that exist only in the dialog. Other views learn of the changes through
 * WeakReferenceMessenger messages, and the dialog closes only when ApplyChanges completes.
 */
using static XbrlConverter.App.UIDialogs.SingletonLoggingDlg.SingletonLoggingService;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;
using System.Threading.Tasks;
using System.Collections.Generic;
using XbrlConverter.Model;
using XbrlConverter.Instance;
using System.Globalization;

using HanumanInstitute.MvvmDialogs;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using TaxonomyReader;
using XbrlConverter.App.ViewModels;
using XbrlTaxonomyNet;
using System.ComponentModel;
using XbrlConverter.App.Messages;

namespace XbrlConverter.App.UIDialogs.OpenDimensionsDlg
{
    public partial class OpenDimensionsControlViewModel : XbrlConverterBaseViewModel
    {
        /// <summary>
        /// The getter always returns the same fixed help anchor. A value given to the setter goes
        /// to the base property and is not read back here.
        /// </summary>
        public override string HelpKey { 
			get { return "#_Toc8653349"; }
			set => base.HelpKey = value; 
		}

		public bool ChangesWereMade { get; set; }
		private bool _isBusy;
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				// Only a real change raises PropertyChanged. Turning busy on also sets BusyContent
				// to the fixed saving text, replacing whatever it held.
				if (_isBusy != value)
				{
					_isBusy = value;
					if (_isBusy)
					{
						BusyContent = "Сохранение";
					}
					OnPropertyChanged();
				}
			}
		}

		private string _busyContent;
		public string BusyContent
		{
			get { return _busyContent; }
			set
			{
				if (_busyContent != value)
				{
					_busyContent = value;
					OnPropertyChanged();
				}
			}
		}

		private AxisBase _selectedItem;
		public AxisBase SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				// IsMemberActionEnabled and IsAddEnabled are computed from the selection and have
				// no setters, so their change is announced here by name whenever the selection
				// changes.
				if (_selectedItem != value)
				{
					_selectedItem = value;
					this.OnPropertyChanged();
					OnPropertyChanged("IsMemberActionEnabled");
					OnPropertyChanged("IsAddEnabled");
				}
			}
		}

		public bool IsMemberActionEnabled
		{
			// True only when the selection is an AxisMember; an axis or no selection gives false.
			get { return (SelectedItem != null && SelectedItem is AxisMember) ? true : false; }
		}

		public bool IsAddEnabled
		{
			// Adding works on an axis, or on a member whose parent axis is then used, so any
			// selection enables it.
			get { return SelectedItem != null ? true : false; }
		}

		/// <summary>
		/// The toolkit generates a public Axises property with change notification from this field.
		/// Init can therefore replace the whole collection and the view follows.
		/// </summary>
		[ObservableProperty]
		ObservableCollection<DimensionAxis> axises;

		HashSet<XmlQualifiedName> currentDimsQnames;
		/// <summary>
		/// Limits which opened dimensions Init lists, matched by qualified name. Left null, every
		/// opened dimension of the package is listed. It has to be set before OnLoaded runs.
		/// </summary>
		public HashSet<XmlQualifiedName> CurrentDimsQnames
		{
			get { return currentDimsQnames; }
			set
			{
				currentDimsQnames = value;
			}
		}

		XmlQualifiedName GetDimQnameByHycDimension(HycDimensionExt dim)
		{
			return dim.Qname;
		}

		public OpenDimensionsControlViewModel()
		{
			Axises = new ObservableCollection<DimensionAxis>();
		}

		public override void OnLoaded()
		{
			// Each load rebuilds the dialog model from the package, filtered by CurrentDimsQnames.
			Init(CurrentDimsQnames);
		}

		void Init(HashSet<XmlQualifiedName> currentDimsQnames = null)
		{
			try
			{
				Axises = new ObservableCollection<DimensionAxis>();

				// A null filter lets every dimension through; otherwise only dimensions whose
				// Qname is in the set are listed.
				foreach (var dim in _data.Package.OpenedDimensions.Where(p => currentDimsQnames == null || currentDimsQnames.Contains(p.Qname)))
				{
					string dimLabel = "";
					var axis = new DimensionAxis(dim){Href = dim.Href};
					var dimensionQname = dim.Qname;
					if (dimensionQname == null)
					{
						dimensionQname = GetDimQnameByHycDimension(dim);
					}

					// The axis label prefers the taxonomy's first Russian label in the standard
					// label role. When the concept is not found or has no such label, dimLabel
					// stays empty and the package's Dimension_Label is used instead.
					var tax = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(dimensionQname);
					if (tax != null)
					{
						dimLabel = _data.TaxonomyInfo.Taxonomy
							.GetConceptLabelByHref(tax.href, "ru", "http://www.xbrl.org/2003/role/label")
							.FirstOrDefault() ?? "";
					}

					// The Href also becomes the axis Id, the key under which the rename and
					// removal dictionaries group their entries.
					axis.Id = dim.Href;
					axis.Label = string.IsNullOrEmpty(dimLabel) ? dim.Dimension_Label : dimLabel;
					axis.IsTyped = dim.IsTyped;
					Axises.Add(axis);
					if (dim.Domains != null)
					{
						var members = new List<AxisMember>();
						foreach (var dom in dim.Domains)
						{
							// Each package domain becomes one member whose Id and Label are both
							// the domain's display name, so the label is the typed value itself.
							// The selection flag is copied to both the new domain and the member.
							var dom1 = AxisMember.GetNewTypeHycDomain(dom.DisplayName);
							dom1.IsSelected = dom.IsSelected;
							var mem = new AxisMember(axis, dom1){Id = dom.DisplayName, Label = dom.DisplayName, IsSelected = dom.IsSelected};
							members.Add(mem);
						}

						axis.Members = members;
					}
				}

				// Sorting produces a new collection assigned to Axises, so axes appear in label
				// order rather than package order.
				Axises = new ObservableCollection<DimensionAxis>(Axises.OrderBy(p => p.Label));

			}
			catch (Exception ex)
			{
				// The failure is logged and rethrown, leaving Axises with whatever was built
				// before the error.
				_logger.Error("Ошибка при инициализации формы открытых осей", ex);
				throw;
			}
		}

		AsyncRelayCommand _okCommand;
		/// <summary>
		/// Normal OK.
		/// </summary>
		public AsyncRelayCommand OKCommand
		{
			// Created on first read and then reused; OKPressed runs inside _uex.Invoke.
			get { return _okCommand ?? (_okCommand = new AsyncRelayCommand(() => _uex.Invoke(OKPressed))); }
		}

		AsyncRelayCommand _cancelCommand;
		/// <summary>
		/// Cancel.
		/// </summary>
		public AsyncRelayCommand CancelCommand
		{
			// Cancel closes with a false result without calling ApplyChanges, and it is not
			// wrapped in _uex.Invoke.
			get { return _cancelCommand ?? (_cancelCommand = new AsyncRelayCommand(CancelPressed)); }
		}

		async Task CancelPressed()
		{
			CloseDialog(false);
		}

		/// <summary>
		/// Set by ApplyChanges only after every step succeeded; OKPressed reads it to decide
		/// whether to close.
		/// </summary>
		private bool changesApplied;

		async Task OKPressed()
		{
			// If ApplyChanges throws, the exception leaves OKPressed before this check and the
			// dialog stays open.
			await ApplyChanges();
			if (changesApplied)
			{
				CloseDialog(true);
			}
		}

		/// <summary>
		/// Finds every context of the report, not only those used by facts, that carries this
		/// dimension's typed member with the given value. The scenario is searched when present;
		/// the segment is searched only for contexts without a scenario.
		/// </summary>
		IEnumerable<Context> GetContextsWithAxisAndMember(HycDimensionExt dim, string member)
		{
			var dimName = dim.Qname;
			var prefix = _data.TaxonomyInfo.Taxonomy.NamespaceManager.LookupPrefix(dimName.Namespace);
			var nm = dimName.Name;
			var nmspace = dimName.Namespace;
			// The compared name is prefix:local in the dimension's namespace. For example,
			// namespace N, local name Axis1 and prefix p give "p:Axis1" in N.
			var dimQname = new XmlQualifiedName($"{prefix}:{nm}", nmspace);
			return _data.Package.XBRLInstance.Contexts.Where(c =>
				c.Scenario != null && c.Scenario.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(member))
			 || c.Scenario == null && c.Entity != null && c.Entity.Segment != null &&
						 c.Entity.Segment.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(member))
			);
		}

		/// <summary>
		/// Renames one typed member value in every context that carries it. Facts keep their
		/// contexts, which now hold memberNew.
		/// </summary>
		public void RenameFactsOfRenamedTypedMember(HycDimensionExt dim, string memberOld, string memberNew)
		{

			try
			{
				//The search for the required value of the typed domain is performed in the scenario or the segment.
				var listMem = GetContextsWithAxisAndMember(dim, memberOld).ToList();

				var dimName = dim.Qname;
				var prefix = _data.TaxonomyInfo.Taxonomy.NamespaceManager.LookupPrefix(dimName.Namespace);
				var nm = dimName.Name;
				var nmspace = dimName.Namespace;
				var dimQname = new XmlQualifiedName($"{prefix}:{nm}", nmspace);

				foreach (var lm in listMem)
				{
					// The typed member is looked up in the same part of the context that was
					// matched: the scenario when present, the segment otherwise.
					var mem = (lm.Scenario == null ? lm.Entity.Segment.TypedMembers : lm.Scenario.TypedMembers).FirstOrDefault(p => p.Dimension.Equals(dimQname) && p.Value.Equals(memberOld));

					if (mem != null)
					{

						// The value is changed in place on the existing typed member, and the
						// context is then handed to UpdateDictContext on the contexts collection.
						mem.Value = memberNew;

						_data.Package.XBRLInstance.Contexts.UpdateDictContext(lm);
					}
					else
					{
						// A matched context that lacks the member aborts the rename with an
						// exception, after earlier contexts were already changed. The catch below
						// logs the exception and rethrows it.
						throw new Exception($"RenameFactsOfRenamedTypedMember Не найден элемент открытого измерения {dimQname} {memberOld}");
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Ошибка изменения контекстов фактов после переименования домена", ex);
				throw;
			}

		}

		/// <summary>
		/// Collects the facts whose context carries the given typed value for the dimension. Only
		/// contexts used by at least one fact are examined, each once, with the same
		/// scenario-or-segment rule as GetContextsWithAxisAndMember.
		/// </summary>
		List<Fact> GetFactsFactsForTypedDim(HycDimensionExt dim, string mem)
		{
			//Поиск контекста по измерению
			var contextList = _data.Package.XBRLInstance.Facts.Select(f => f.Context).Distinct();
			var dimName = dim.Qname;

			var prefix = _data.TaxonomyInfo.Taxonomy.NamespaceManager.LookupPrefix(dimName.Namespace);
			var localPart = dimName.Name;
			var namespaceURI = dimName.Namespace;
			var dimQname = new XmlQualifiedName($"{prefix}:{localPart}", namespaceURI);
			var contextWithTypedDim = new HashSet<Context>();
			foreach (var context in contextList)
			{

				//Проверяем как значения типизированных измерений в сценарии, так и в сегменте.
				if ((context.Scenario == null || !context.Scenario.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(mem)))
					&& (context.Scenario != null
					|| context.Entity == null
					|| context.Entity.Segment == null
					|| !context.Entity.Segment.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(mem))))
				{
					// Skip the context unless its scenario matches or, when it has no scenario,
					// its entity segment matches.
					continue;
				}

				if (!contextWithTypedDim.Contains(context))
				{
					contextWithTypedDim.Add(context);
				}
			}

			// The set of matching contexts lets each fact be tested by its context reference.
			return _data.Package.XBRLInstance.Facts.Where(p => contextWithTypedDim.Contains(p.Context)).ToList();
		}

		/// <summary>
		/// Deletes the facts bound to a removed typed member, along with any context left without
		/// facts.
		/// </summary>
		public void RemoveFactsOfRemovedTypedMember(HycDimensionExt axis, string member)
		{
			try
			{
				var listFacts = GetFactsFactsForTypedDim(axis, member);

				// Finding any fact marks the package changed before removal starts.
				if (listFacts.Count > 0 && _data.Package != null)
				{
					_data.Package.IsChanged = true;
				}

				foreach (var fact in listFacts)
				{

					var i = _data.Package.XBRLInstance.Facts.IndexOf(fact);
					_data.Package.XBRLInstance.Facts.RemoveAt(i);
					// Example: a context C shared by facts F1 and F2 survives the removal of F1
					// because F2 still refers to it. C is removed from Contexts once F2 is gone.
					var cont = fact.Context;
					//Удаление контекста, если на него больше не ссылаются факты
					if (_data.Package.XBRLInstance.Facts.Where(f => f.Context == cont).Count() == 0)
					{
						_data.Package.XBRLInstance.Contexts.Remove(cont);
					}

				}
			}
			catch (Exception ex)
			{
				_logger.Error("Ошибка при удалении фактов удаляемых элементов осей", ex);
				throw;
			}
		}

		/// <summary>
		/// Applies the recorded edits to the package in a set order: all removals first, then all
		/// renames, then one reload of table rows. removedDomains and changedFilter hold one
		/// dimension copy per edited axis, each carrying its recorded domains. Those copies are
		/// matched by Href to the package's openedDimensions.
		/// </summary>
		public void ModifyTypedDomainsInDefinition(List<HycDimensionExt> removedDomains, List<HycDimensionExt> changedFilter, List<HycDimensionExt> openedDimensions)
		{
			bool membersRemovedOrRenamed = false;
			foreach (var dim in removedDomains)
			{

				var openedDimension = openedDimensions.FirstOrDefault(d => d.Href == dim.Href);

				foreach (var dom in dim.Domains)
				{

					// Only a domain still present in the package under that name is removed. A
					// recorded name that is not found there leaves facts and tuples untouched.
					var delDom = openedDimension.Domains.FirstOrDefault(d => d.DisplayName == dom.DisplayName);
					if (delDom != null)
					{
						// Facts and their emptied contexts go first, then tuple entries, and last
						// the package domain itself.
						RemoveFactsOfRemovedTypedMember(dim, dom.DisplayName);
						RemoveTupleTypedMember(dim, dom.DisplayName);
						openedDimension.Domains.Remove(delDom);
						membersRemovedOrRenamed = true;
					}
				}
			}

			var sendFilterMessageForDimensionUpdate = false;
			foreach (var dim in changedFilter)
			{

				var openedDimension = openedDimensions.FirstOrDefault(d => d.Href == dim.Href);

				foreach (var dom in dim.Domains)
				{

					// The domain in the package is looked up by its old name. Facts, contexts and
					// tuples are renamed even when no such domain is found, which can happen for a
					// member added or removed in the dialog.
					var chgDom = openedDimension.Domains.FirstOrDefault(d => d.DisplayName == dom.OldName);
					if (chgDom != null)
					{
						chgDom.DisplayName = dom.DisplayName;
					}

					// Example: a member renamed A to B and then B to C yields two steps. The first
					// turns contexts holding A into B, and the second finds B and turns it into C.
					RenameFactsOfRenamedTypedMember(dim, dom.OldName, dom.DisplayName);
					RenameTupleTypedMember(dim, dom.OldName, dom.DisplayName);
					sendFilterMessageForDimensionUpdate = true;
					membersRemovedOrRenamed = true;
					// Each rename step is announced on its own with the element id, dimension
					// name, and old and new value. The single collection-level message follows
					// after all renames.
					WeakReferenceMessenger.Default.Send(new OpenDimensionMemberChangedMessage(new OpenDimensionMemberChangedInfo(dim.ElementId, dim.Qname.ToString(), dom.OldName, dom.DisplayName)));
				}
			}

			if (sendFilterMessageForDimensionUpdate)
			{
				WeakReferenceMessenger.Default.Send(new OpenDimensionMembersChangedMessage());
			}

			// The table's open-axis rows are read again from the changed report once, after all
			// removals and renames, so a slice built afterwards shows the new members.
			if (membersRemovedOrRenamed)
				_data.Package.AspectTupleInstanceCreator.LoadFromInstance();
		}

		/// <summary>
		/// Removes a typed member from the package's table tuples. The aspect key is
		/// namespace:local built from the namespace URI, not the prefix form used for contexts.
		/// </summary>
		public void RemoveTupleTypedMember(HycDimensionExt axis, string member)
		{
			try
			{
				var dimName = axis.Qname;
				string nmsp = dimName.Namespace;
				string localPart = dimName.Name;

				var delMember = TupleMember.GetTupleMemberDimension(_data, $"{nmsp}:{localPart}", member);

				var dictValues = _data.Package.TableTuples.Values;
				foreach (var listTuple in dictValues)
				{
					// ToArray snapshots each list so entries can be changed or removed while it is
					// walked. This pass deletes every tuple whose second member equals the removed
					// member, by that member's Id.
					foreach (var te in listTuple.ToArray())
					{
						foreach (var id in te.GetTuplesList().Where(ts => ts.Member2.Equals(delMember)).Select(ts => ts.Member2.Id).ToArray())
						{
							te.DelTuplesById(id);
						}
					}
				}

				// This second pass drops whole table entries whose Z-axis header is constrained on
				// this dimension and labelled with the removed value.
				foreach (var listTuple in dictValues)
				{
					foreach (var te in listTuple.ToArray())
					{
						if (te.AxisZ != null)
						{

							foreach (var azh in te.AxisZ.AxisZHeaders)
							{
								if (azh.Headercell.constraint.Where(p => p.aspect == $"{nmsp}:{localPart}").Any()
									&& azh.Label == member)
								{
									listTuple.Remove(te);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error("Ошибка при удалении элементов кортежей", ex);
				throw;
			}
		}

		/// <summary>
		/// Replaces a typed member value in the table tuples. It handles tuples holding the value
		/// as second member, then as first member, and finally Z-axis header labels and constraint
		/// values.
		/// </summary>
		public void RenameTupleTypedMember(HycDimensionExt axis, string memberOld, string memberNew)
		{
			try
			{
				//Description of changed dimension
				var dimName = axis.Qname;
				string nmsp = dimName.Namespace;
				string localPart = dimName.Name;

				var dimAspect = $"{nmsp}:{localPart}";

				var chgMember = TupleMember.GetTupleMemberDimension(_data, dimAspect, memberOld);

				var dictValues = _data.Package.TableTuples.Values;

				foreach (var listTuple in dictValues)
				{
					foreach (var lt in listTuple.ToArray())
					{

						// Matching tuples are copied to a list first because DelTuple and AddTuple
						// change the collection being read. The replacement member keeps the old
						// Id and ForDataEntry flag with only its value changed, and the other
						// member of the pair is reused.
						foreach (var te in lt.GetTuplesList().Where(ts => ts.Member2.Equals(chgMember)).ToList())
						{
							var member2New = TupleMember.GetTupleMemberDimension(_data, dimAspect, memberNew, te.Member2.Id, te.Member2.ForDataEntry);
							var newTuple = new TableTuple(te.Member1, member2New);
							lt.DelTuple(te);
							lt.AddTuple(newTuple);
						}
					}
				}

				foreach (var listTuple in dictValues)
				{
					foreach (var lt in listTuple.ToArray())
					{

						// The same replacement, for tuples whose first member is the renamed one.
						foreach (var te in lt.GetTuplesList().Where(ts => ts.Member1.Equals(chgMember)).ToList())
						{
							var member1New = TupleMember.GetTupleMemberDimension(_data, dimAspect, memberNew, te.Member1.Id, te.Member1.ForDataEntry);
							var newTuple = new TableTuple(member1New, te.Member2);
							lt.DelTuple(te);
							lt.AddTuple(newTuple);
						}
					}
				}

				// This pass only changes labels and values in place, so the lists are walked
				// without snapshots.
				foreach(var lt in dictValues)
				{
					foreach(var te in lt)
					{
						if(te.AxisZ != null)
						{
							foreach(var azh in te.AxisZ.AxisZHeaders)
							{
								var constraint = azh.Headercell.constraint.Where(p => p.aspect == dimAspect);
								if(constraint.Any())
								{
									if(azh.Label == memberOld) azh.Label = memberNew;
									foreach(var cnstr in constraint)
									{
										// The constraint value is the text of the first child of
										// its first node. Only a value equal to the old name is
										// replaced, and a missing node or child is passed over.
										if(cnstr.value?.Any[0]?.ChildNodes[0] != null && cnstr.value.Any[0].ChildNodes[0].Value == memberOld)
										{
											cnstr.value.Any[0].ChildNodes[0].Value = memberNew;
										}
									}
								}
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				_logger.Error("Ошибка при переименовании элементов кортежей", ex);
				throw;
			}
		}

		/// <summary>
		/// Runs the whole apply inside a task started with Task.Factory.StartNew. IsBusy stays true
		/// for its duration and is reset in finally, even on failure.
		/// </summary>
		async Task ApplyChanges()
		{
			changesApplied = false;
			await Task.Factory.StartNew(() =>
			{
				BusyContent = "Выполняется установка значений";
				IsBusy = true;
				try
				{
					// Both lists come from the dictionaries filled by the delete and rename
					// commands.
					var deletedTypedAxis = GetDeletedTypedMembers();
					var changedFilter = GetChangedTypedMembers();

					ModifyTypedDomainsInDefinition(deletedTypedAxis, changedFilter, _data.Package.OpenedDimensions);

					// UpdateDimensions runs after renames reach the package, so a renamed member
					// already matches its domain by name. Only members new to the package get a
					// domain added.
					UpdateDimensions();

					if ((deletedTypedAxis != null && deletedTypedAxis.Count > 0) || (changedFilter != null && changedFilter.Count > 0))
					{

						// These two messages are sent through _dispatcher, so receivers run on its
						// thread. They go out whenever any removal or rename was recorded.
						_dispatcher.Invoke(new Action(() =>
						{
							WeakReferenceMessenger.Default.Send(new TreeFilterResetMessage());

							WeakReferenceMessenger.Default.Send(new OpenDimensionMemberDeletedMessage());

						}));
					}

					if (ChangesWereMade)
					{
						_data.Package.IsChanged = true;
					}

					// Reached only when no step threw. Otherwise the exception passes through
					// finally to OKPressed and the dialog stays open.
					changesApplied = true;
				}
				finally
				{
					IsBusy = false;
				}

			});

		}

		AsyncRelayCommand _addTypedMemberCommand;
		public AsyncRelayCommand AddTypedMemberCommand
		{
			// Each member command is created on first read, cached, and runs its handler through
			// _uex.Invoke.
			get { return _addTypedMemberCommand ?? (_addTypedMemberCommand = new AsyncRelayCommand(() => _uex.Invoke(AddTypedMemberCommandExecute))); }
		}

		AsyncRelayCommand _changeTypedMemberCommand;
		public AsyncRelayCommand ChangeTypedMemberCommand
		{
			get { return _changeTypedMemberCommand ?? (_changeTypedMemberCommand = new AsyncRelayCommand(() => _uex.Invoke(ChangeTypedMemberCommandExecute))); }
		}

		AsyncRelayCommand _deleteTypedMemberCommand;
		public AsyncRelayCommand DeleteTypedMemberCommand
		{
			get { return _deleteTypedMemberCommand ?? (_deleteTypedMemberCommand = new AsyncRelayCommand(() => _uex.Invoke(DeleteTypedMemberCommandExecute))); }
		}

		AsyncRelayCommand _importTypedMembersCommand;
		public AsyncRelayCommand ImportTypedMembersCommand
		{
			get { return _importTypedMembersCommand ?? (_importTypedMembersCommand = new AsyncRelayCommand(() => _uex.Invoke(ImportTypedMembersCommandExecute))); }
		}

		/// <summary>
		/// Adds a typed domain to each package dimension for every label in the matching axis that
		/// the dimension lacks; nothing is removed here. Example: dialog labels {A, B, C} against
		/// package names {A, B} add C only.
		/// </summary>
		public void UpdateDimensions()
		{
			var dimensionsAddedAndChanged = false;
			//Change all dimensions in the package
			foreach (var dim in _data.Package.OpenedDimensions)
			{

				var axis = Axises.FirstOrDefault(d => d.Href == dim.Href);
				if (axis != null)
				{
					var membersLabels = axis.Members
							.Select(p => p.Label)
							.ToHashSet();

					var membersLabelsInPackageDimension = dim.Domains
						.Select(p => p.DisplayName)
						.ToHashSet();

					foreach (var label in membersLabels.Except(membersLabelsInPackageDimension))
					{
						UpdateDomain(dim, label);
						dimensionsAddedAndChanged = true;
					}
				}
			}

			if (dimensionsAddedAndChanged)
			{
				// One created message covers the whole pass and is sent only if at least one
				// domain was added.
				WeakReferenceMessenger.Default.Send(new OpenDimensionMemberCreatedMessage());
			}
		}

		/// <summary>
		/// Appends a typed domain named labelToUpdate, creating the domain list if the dimension
		/// had none. UpdateDimensions passes only names the dimension lacks.
		/// </summary>
		private void UpdateDomain(HycDimensionExt dimension,
			string labelToUpdate) // The domain attribute whose value needs to be updated..
		{
			if (dimension.Domains == null)
			{
				dimension.Domains = new List<HycDomain>();
			}

			HycDomain newDomain = new HycDomain()
			{
				DisplayName = labelToUpdate,
				IsTyped = true
			};

			dimension.Domains.Add(newDomain);
		}

		/// <summary>
		/// Holds the renames and removals made in the dialog, grouped by axis Id. Each value is a
		/// copy of the axis dimension without its domains, to which one domain is added per
		/// recorded step, in the order the steps were made. ApplyChanges reads them when OK is
		/// pressed.
		/// </summary>
		Dictionary<string, HycDimensionExt> deletedTypedAxisMembersDictionary = new Dictionary<string, HycDimensionExt>();
		Dictionary<string, HycDimensionExt> changedTypedAxisMembersDictionary = new Dictionary<string, HycDimensionExt>();

		public List<HycDimensionExt> GetDeletedTypedMembers()
		{
			return deletedTypedAxisMembersDictionary.Values.ToList();
		}

		public List<HycDimensionExt> GetChangedTypedMembers()
		{
			return changedTypedAxisMembersDictionary.Values.ToList();
		}

		/// <summary>
		/// Validates a proposed typed value against the typed domain element of the axis dimension,
		/// throwing with a message at the first failed rule. With no typed domain reference, or an
		/// element that is not an IConcept, nothing is checked. For an integer type, text such as
		/// 12a fails, as does a number beyond the Int32 range. For a date type, the value must
		/// parse exactly as yyyy-MM-dd in the invariant culture.
		/// </summary>
		void CheckTypedMember(DimensionAxis axis, string label)
		{
			//check restriction
			var concept = _data.TaxonomyInfo.Taxonomy.GetConceptByQname(axis.Dimension.Qname);
			if (!string.IsNullOrEmpty(concept.TypedDomainRef))
			{
				var elements = _data.TaxonomyInfo.Taxonomy.GetElementByHref(concept.TypedDomainRef);

				var element = elements?.FirstOrDefault();
				if (element != null)
				{
					var conceptTD = element as IConcept;
					if (conceptTD != null)
					{
						if (conceptTD.Restrictions != null && !conceptTD.Restrictions.Check(label))
						{
							throw new Exception(conceptTD.Restrictions.ErrorInfo);
						}

						if ("integer".Equals(conceptTD?.Type?.Name) && !int.TryParse(label, out _))
						{
							throw new Exception("Значение должно быть целочисленным");
						}

						if ("date".Equals(conceptTD?.Type?.Name) && !DateTime.TryParseExact(label, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
						{
							throw new Exception("Значение должно быть датой");
						}
					}
				}
			}
		}

		/// <summary>
		/// Prompts for a new member value and adds it to the selected axis, or to the parent axis
		/// of a selected member.
		/// </summary>
		async Task AddTypedMemberCommandExecute()
		{

			try
			{
				var dialog = SingletonDialogService.CreateDialogWindow<InputBoxViewModel>();
				dialog.Prompt = "Введите название элемента оси";

				if ((await SingletonDialogService.ShowDialogWindow<InputBoxViewModel>(this, dialog)).GetValueOrDefault())
				{
					string? rez = dialog.Text;
					if (!string.IsNullOrEmpty(rez))
					{
						// Values up to 4000 characters are accepted; a 4001-character value is
						// refused with an error.
						if(rez.Length > 4000)
						{
							await SingletonDialogService.ShowError("Значение элемента открытой оси превышает допустимую длину 4000 символов");
							return;

						}
						DimensionAxis? axis;
						if (SelectedItem is AxisMember selMem)
						{
							axis = selMem.GetAxis();
						}
						else
						{
							axis = SelectedItem as DimensionAxis;
						}
						if (axis != null)
						{

							// Duplicates are found by exact, case-sensitive comparison of labels.
							var member = axis.Members.FirstOrDefault(m => string.Equals(m.Label, rez, StringComparison.Ordinal));
							if (member == null)
							{

								//check restriction
								CheckTypedMember(axis, rez);
								var domainEx = AxisMember.GetNewTypeHycDomain(rez);
								// The new member is marked IsNew and selected. No rename or
								// removal entry is recorded; on OK, UpdateDimensions gives the
								// package a domain for any label it lacks.
								var member2 = new AxisMember(axis, domainEx){Id = rez, Label = rez, IsSelected = true, IsNew = true};
								axis.MembersPage.AddElement(member2);
								ChangesWereMade = true;
							}
							else
							{
								await SingletonDialogService.ShowError("Элемент с таким именем уже существует");
								return;
							}

						}

					}

				}
			}
			catch (Exception ex)
			{

				// Any failure, including a rule broken in CheckTypedMember, is logged and shown,
				// and the command then ends normally.
				var msg = "Ошибка при добавлении домена типизированной оси";
				_logger.Error(msg, ex);
				await SingletonDialogService.ShowError(msg + ": " + ex.Message);

			}

		}

		/// <summary>
		/// Renames the selected member in the dialog and records the step for ApplyChanges.
		/// </summary>
		async Task ChangeTypedMemberCommandExecute()
		{
			try
			{
				var member = SelectedItem as AxisMember;
				if (member != null)
				{
					var dialog = SingletonDialogService.CreateDialogWindow<InputBoxViewModel>();
					dialog.Prompt = "Введите новое название элемента оси";
					dialog.Text = member.Label;

					if ((await SingletonDialogService.ShowDialogWindow<InputBoxViewModel>(this, dialog)).GetValueOrDefault())
					{
						// The entered value is trimmed. An empty result, or one equal to the
						// current label, changes nothing.
						string? rez = dialog.Text?.Trim();
						if (!string.IsNullOrEmpty(rez) && rez != member.Label)
						{
							if(rez.Length > 4000)
							{
								await SingletonDialogService.ShowError("Значение элемента открытой оси превышает допустимую длину 4000 символов");
								return;

							}

							var axis = member.GetAxis();

							var mem = axis.Members.FirstOrDefault(m => string.Equals(m.Label, rez, StringComparison.Ordinal));
							if (mem != null)
							{
								await SingletonDialogService.ShowError("Элемент с таким именем уже существует");
								return;
							}

							CheckTypedMember(axis, rez);

							//update member
							var oldLabel = member.Label;
							member.Label = rez;

							//update dimensions
							HycDimensionExt oldDimension;
							// The first rename on an axis creates its entry; later renames on the
							// same axis add steps to it.
							if (!changedTypedAxisMembersDictionary.TryGetValue(axis.Id, out oldDimension))
							{
								oldDimension = axis.CopyDimensionWithoutDomains(axis.Dimension);
								changedTypedAxisMembersDictionary.Add(axis.Id, oldDimension);
							}

							if (oldDimension.Domains == null)
							{
								oldDimension.Domains = new List<HycDomain>();
							}

							// Each step is recorded from the name before it, so a member renamed
							// twice is followed from name to name when the renames are applied in order.
							var domEx = AxisMember.GetNewTypeHycDomain(member.Domain.Domain_Label);
							domEx.DisplayName = member.Label;
							domEx.OldName = oldLabel;
							oldDimension.Domains.Add(domEx);

							ChangesWereMade = true;
						}
					}
				}
			}
			catch (Exception ex)
			{

				var msg = "Ошибка при изменении домена типизированной оси";
				_logger.Error(msg, ex);
				await SingletonDialogService.ShowError(msg + ": " + ex.Message);
			}

		}

		bool IsAnyFactExistForTypedDim(HycDimensionExt dim, string mem)
		{
			// Returns true at the first context used by facts whose scenario holds the value for
			// this dimension, or whose segment does when it has no scenario. The compared name
			// comes from Utility.GetQnameWithPrefixForInstance.
			var dimQname = Utility.GetQnameWithPrefixForInstance(_data.TaxonomyInfo.Taxonomy.NamespaceManager, dim.Qname);

			//Поиск контекста по измерению
			var contextList = _data.Package.XBRLInstance.Facts.Select(f => f.Context).Distinct();

			foreach (var context in contextList)
			{
				//Проверяем как значения типизированных измерений в сценарии, так и в сегменте.
				if (context.Scenario != null)
				{
					if (context.Scenario.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(mem)))
					{
						return true;
					}
				}

				if (context.Scenario == null && context.Entity != null && context.Entity.Segment != null)
				{
					if (context.Entity.Segment.TypedMembers.Any(p => p.Dimension.Equals(dimQname) && p.Value.Equals(mem)))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Removes the selected member from the dialog after confirmation. For a member that came
		/// from the package, the removal is also recorded for ApplyChanges.
		/// </summary>
		async Task DeleteTypedMemberCommandExecute()
		{
			try
			{
				var member = SelectedItem as AxisMember;
				if (member != null)
				{
					var axis = member.GetAxis();

					//Проверим наличие фактов для удаляемого элемента типизированного измерения.
					//Если факты есть, то спросим пользователя, действительно ли нужно удалять.
					if (IsAnyFactExistForTypedDim(axis.Dimension, member.Domain.Domain_Label))
					{
						// The confirmation text depends on whether facts already use the value.
						// Declining either question leaves everything unchanged.
						if (!(await SingletonDialogService.AskUser("Удаляемый домен имеет заполненные показатели, удалить?")))
						{
							return;
						}
					}
					else
					{
						if (!(await SingletonDialogService.AskUser("Вы уверены, что хотите удалить данный элемент оси?")))
						{
							return;
						}
					}

					if (axis != null)
					{

						// After removal the selection moves to the previous member, or to the axis
						// itself when the returned index is 0 or less. Example: deleting the
						// member at index 2 selects Members[1].
						var indexDel = axis.MembersPage.DelElement(member);
						if (indexDel > 0)
						{
							SelectedItem = axis.Members[indexDel - 1];
						}
						else
						{
							SelectedItem = axis;
						}

						//Elements that have just been added but not yet saved in the filter can simply be deleted from the collection without further action.
						if (member.IsNew)
						{
							return;
						}

						HycDimensionExt oldDimension;
						// ChangesWereMade is set when the axis first gets a removal entry and
						// stays set for later removals on it.
						if (!deletedTypedAxisMembersDictionary.TryGetValue(axis.Id, out oldDimension))
						{
							oldDimension = axis.CopyDimensionWithoutDomains(axis.Dimension);
							deletedTypedAxisMembersDictionary.Add(axis.Id, oldDimension);

							ChangesWereMade = true;
						}

						if (oldDimension.Domains == null)
						{
							oldDimension.Domains = new List<HycDomain>();
						}

						// Removals are applied before renames, so the member is removed under the
						// name it was loaded with, not one it was renamed to in this dialog.
						var domEx = AxisMember.GetNewTypeHycDomain(member.Domain.Domain_Label);
						oldDimension.Domains.Add(domEx);
					}
				}
			}
			catch (Exception ex)
			{
				var msg = "Ошибка при удалении элемента типизированной оси";
				_logger.Error(msg, ex);
				await SingletonDialogService.ShowError(msg + ": " + ex.Message);

				// Unlike the add and rename handlers, this one rethrows the error after showing
				// it.
				throw;
			}

		}

		/// <summary>
		/// Reads member values from a text file, one per line, and adds each acceptable new value
		/// to the selected axis, or to the parent axis of a selected member.
		/// </summary>
		async Task ImportTypedMembersCommandExecute()
		{
			var member = SelectedItem as AxisMember;
			DimensionAxis? axis;
			if (member != null)
			{
				axis = member.GetAxis();
			}
			else
			{
				axis = SelectedItem as DimensionAxis;
			}

			if (axis != null)
			{
				var fileName = await SingletonDialogService.FileOpen("", "Текстовые файлы (*.txt)|.txt|Все файлы (*.*)|.*", false);
				if (!string.IsNullOrEmpty(fileName))
				{
					// The file is read as code page 1251 unless a byte order mark selects another
					// encoding.
					using (StreamReader sr = new StreamReader(fileName, Encoding.GetEncoding(1251), true))
					{
						String lineOfText;

						while ((lineOfText = sr.ReadLine()) != null)
						{
							//Замена запрещенных символов
							string regex = @"[^a-zA-Zа-яА-Я0-9_.,!@#$%^&*()-+=\|/><]+ ";
							string replacement = "";

							string only_lat_in_generator;

							// Text matching the pattern is removed. When that changes the line, a
							// warning with the original text is logged and the cleaned text is
							// used.
							only_lat_in_generator = Regex.Replace(lineOfText, regex, replacement,
								RegexOptions.Compiled);

							if (only_lat_in_generator != lineOfText)
							{

								_logger.Warn("Элемент с именем " + lineOfText +
											 " содержит запрещенные символы. Запрещенные символы удалены. ");
								lineOfText = only_lat_in_generator;
							}

							// Only lines of 1 to 3999 characters are added; other lines are logged
							// and skipped.
							if (lineOfText.Length > 0 && lineOfText.Length < 4000)
							{

								// Here duplicates are compared ignoring case.
								if (axis.Members.FirstOrDefault(m => string.Equals(m.Label, lineOfText, StringComparison.OrdinalIgnoreCase)) == null)
								{
									var domEx = AxisMember.GetNewTypeHycDomain(lineOfText);
									// Imported members are marked IsNew, so deleting one later
									// only removes it from the dialog.
									var m2 = new AxisMember(axis, domEx){Id = lineOfText, Label = lineOfText, IsNew = true};
									axis.MembersPage.AddElement(m2);

									ChangesWereMade = true;
								}
							}
							else
							{
								_logger.Warn("Элемент с именем " + lineOfText +
											 " не загружен, так как имеет слишком большую длину или пустой.  ");
							}
						}
					}
				}
			}
		}
	}
}
