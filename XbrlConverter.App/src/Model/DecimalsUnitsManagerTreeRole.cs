using Avalonia.Controls;
using XbrlConverter.Instance;
using XbrlConverter.App;
using XbrlConverter.Model.Tree;
using System.Collections.Generic;
using XbrlConverter.Services;

namespace XbrlConverter.Model;

/// <summary>
/// Изменение единиц измерения и округления для роли ведомости
/// </summary>
public class DecimalsUnitsManagerTreeRole : DecimalsUnitsManager
{
    IDataService data;
    TreeItemHypercube hypercube;

    /// <summary>
    /// Создание задачи на изменение и пересчет единиц изменения и округлений
    /// </summary>
    /// <param name="data">Интерфейс с редактируемым отчетом</param>
    /// <param name="hypercube">Ведомость для которой производится изменение</param>
    public DecimalsUnitsManagerTreeRole(IDataService data, TreeItemHypercube hypercube)
    {
        this.data = data;
        this.hypercube = hypercube;
    }

    /// <summary>
    /// Возвращает список фактов ведомости
    /// </summary>
    List<Instance.Fact> GetFactsOfReport()
    {
        return Utility.GetFactsOfHypercube(data.TaxonomyInfo.Taxonomy, data.Package.XBRLInstance, hypercube.Hypercube.Hypercube);
        
    }

    /// <summary>
    /// The parameters are saved on the package. The unit is computed once and applied, together
    /// with the decimals, to every fact of this statement's hypercube.
    /// </summary>
    public override void ChangeDecimalsAndUnit(DecimalsUnitsParameters parameters)
    {
        data.Package.SetDecimalsUnitsParameters(parameters);

        var unit = GetUnit(this.data, parameters);

        foreach (var fact in GetFactsOfReport())
        {
            ChangeFactDecimalsAndUnit(data, fact, parameters, unit);
        }
    }
}
