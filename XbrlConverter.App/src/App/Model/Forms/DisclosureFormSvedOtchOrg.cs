/*
 * Disclosure form for accompanying information that is compatible only alongside some other form.
 */
using System.Collections.Generic;
using System.Linq;

namespace XbrlConverter.App.Model.Forms
{
  public class DisclosureFormSvedOtchOrg : DisclosureForm
  {
    public override string Label => "Сопроводительная информация";
    public override string Code => "sved_otch_org";

    public override bool IsCompatible(ICollection<DisclosureForm> forms)
    {
      // An empty collection, or one holding only this instance, is incompatible.
      return forms.Where(p => p != this).Any();
    }
  }
}
