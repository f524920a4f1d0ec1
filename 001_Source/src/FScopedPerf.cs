/*
 * Named scope object for a using block; disposing it takes no action.
 */
using System;

public class FScopedPerf : IDisposable
{
	protected string mName;
	
	public FScopedPerf(string name)
	{
		this.mName = name;
	}
	
	public void Dispose()
	{
	}
}
