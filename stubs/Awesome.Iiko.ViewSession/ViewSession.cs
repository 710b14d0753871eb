// Stand-in for the host of the plugin's views inside the front office, which is not rebuilt here.
namespace Awesome.Iiko.ViewSession
{
	public static class ViewSession
	{
		public static void Initialize()
		{
		}

		public static void Shutdown()
		{
		}
	}
}
