// Stand-in for the front office's API, which no registry serves: only the members the plugin calls.
// The log writes to the console; the licence check behind the attribute is the front office's own.
using System;

namespace Resto.Front.Api
{
	public interface IFrontPlugin : IDisposable
	{
	}

	public interface ILog
	{
		void Info(string message);
		void Warn(string message);
		void Error(string message);
		void Error(string message, Exception exception);
	}

	public static class PluginContext
	{
		public static ILog Log { get; } = new ConsoleLog();

		private sealed class ConsoleLog : ILog
		{
			public void Info(string message) => Write("Info", message, null);
			public void Warn(string message) => Write("Warn", message, null);
			public void Error(string message) => Write("Error", message, null);
			public void Error(string message, Exception exception) => Write("Error", message, exception);

			private static void Write(string level, string message, Exception exception)
			{
				Console.WriteLine($"[{level}] {message}");
				if (exception != null)
				{
					Console.WriteLine(exception);
				}
			}
		}
	}
}

namespace Resto.Front.Api.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginLicenseModuleIdAttribute : Attribute
	{
		public PluginLicenseModuleIdAttribute(int moduleId)
		{
			ModuleId = moduleId;
		}

		public int ModuleId { get; }
	}
}
