/*
 * Builds a registry of eleven disclosure forms keyed by their codes and hands report roles to
 * them. The constructor registers every form and then calls FillForms, which gives each form the
 * roles whose Role text contains its code; Forms exposes only the forms that received a role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XbrlConverter.Model.Xlsx;

namespace XbrlConverter.App.Model.Forms
{
  public class DisclosureForms
  {
    private Dictionary<string, DisclosureForm> formsByCode = new Dictionary<string, DisclosureForm>();

    public DisclosureForms(IList<XbrlReportRole> tables)
    {
      // Dictionary.Add throws on a repeated key, so each form's Code must be unique.
      var item_0420502 = new DisclosureForm0420502();
      formsByCode.Add(item_0420502.Code, item_0420502);

      var item_0420503 = new DisclosureForm0420503();
      formsByCode.Add(item_0420503.Code, item_0420503);

      var item_0420505 = new DisclosureForm0420505();
      formsByCode.Add(item_0420505.Code, item_0420505);

      var item_0420508 = new DisclosureForm0420508();
      formsByCode.Add(item_0420508.Code, item_0420508);

      var item_0420509 = new DisclosureForm0420509();
      formsByCode.Add(item_0420509.Code, item_0420509);

      var item_0420512 = new DisclosureForm0420512();
      formsByCode.Add(item_0420512.Code, item_0420512);

      var item_0420513 = new DisclosureForm0420513();
      formsByCode.Add(item_0420513.Code, item_0420513);

      var item_0420514 = new DisclosureForm0420514();
      formsByCode.Add(item_0420514.Code, item_0420514);

      var item_0420525 = new DisclosureForm0420525();
      formsByCode.Add(item_0420525.Code, item_0420525);

      var item_0420526 = new DisclosureForm0420526();
      formsByCode.Add(item_0420526.Code, item_0420526);

      var item_svedOtchOrg = new DisclosureFormSvedOtchOrg();
      formsByCode.Add(item_svedOtchOrg.Code, item_svedOtchOrg);

      FillForms(tables);
    }

    /// <summary>
    /// Список форм, которые имеют в своем составе какие-либо таблицы раскрытий
    /// </summary>
    public List<DisclosureForm> Forms
    {
      // Builds a new list on each read, skipping forms with no roles.
      get { return formsByCode.Values.Where(p => p.Roles.Any()).ToList(); }
    }

    /// <summary>
    /// Создать все формы раскрытия и присвоить им соответствующие таблицы раскрытий
    /// </summary>
    private void FillForms(IList<XbrlReportRole> tables)
    {
      foreach (var code in formsByCode.Keys)
      {
        // Matching is by substring; code 0420514 also requires the role to end in sr_0420514_R1 or
        // sr_0420514_R2, so a role ending in _R3 is skipped.
        var roles = tables.Where(p => p.Role.Contains(code) &&
                                      (code != "0420514" || (p.Role.EndsWith("sr_0420514_R1") || p.Role.EndsWith("sr_0420514_R2"))));

        // A form with no matching role gets no AddRoles call.
        if (roles.Any()) formsByCode[code].AddRoles(roles);
      }
    }
  }
}
