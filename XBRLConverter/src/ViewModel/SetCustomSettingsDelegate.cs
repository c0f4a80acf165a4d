/*
 * Delegate type with no parameters and a void return, so its handlers take no input and return
 * nothing.
 */
namespace XBRLConverter.ViewModel
{
    public delegate void SetCustomSettingsDelegate();
}
