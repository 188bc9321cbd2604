/*
 * Creates a new application domain with the current domain's setup, builds one T inside it and
 * exposes the proxy through Value; Dispose unloads that domain only once.
 */
namespace DORRENO.Common.Excel
{
    using System;


    public sealed class DomainIsolator<T> :
    IDisposable
    where T : MarshalByRefObject
    {
    	AppDomain _domain;

    	public DomainIsolator()
    	{
    		_domain = AppDomain.CreateDomain("Isolated:" + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
    		Type type = typeof(T);
            Value = (T)_domain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);
    	}

            public T Value { get; }

            public void Dispose()
            {
    		if (_domain == null)
                return;

            AppDomain.Unload(_domain);
            _domain = null;
        }
    }
}
