namespace XBRLConverter.Services
{
    /// <summary>
    /// The filter service of the predefined filters (FilterServicePrDef), asked for by this name from the
    /// service locator and used as an IFilterService.
    /// </summary>
    public interface IFilterServicePrDef : XbrlConverter.Services.IFilterService
    {
    }
}
