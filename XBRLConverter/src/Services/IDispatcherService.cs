/*
 * Wraps delegate dispatch in two calls, Invoke and BeginInvoke, each taking any delegate and
 * returning an object.
 */
using System;

namespace XBRLConverter.Services
{
    public interface IDispatcherService
    {
        object Invoke(Delegate method);

        object BeginInvoke(Delegate method);
    }

}
