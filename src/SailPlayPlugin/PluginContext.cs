using Serilog;
using Serilog.Core;

namespace SailPlayPlugin
{
	public static class PluginContext
	{
		// Silent until Initialize, so Stop after a failed load logs nothing.
		public static ILogger Log { get; private set; } = Logger.None;

		public static void Initialize()
		{
			Log = Serilog.Log.ForContext(typeof(Plugin));
		}
	}
}
