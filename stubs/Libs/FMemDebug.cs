// Stand-in for FutileParticle's FMemDebug: the managed memory in use, for the debug page.
namespace FutileParticle
{
	public static class FMemDebug
	{
		public static long GetMemUsage()
		{
			return System.GC.GetTotalMemory(false);
		}
	}
}
