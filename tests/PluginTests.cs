using System;
using System.IO;
using Plugin;
using Plugin.Extensions;
using Serilog;
using Xunit;

// One class, since Serilog's global logger and the console are shared.
public class PluginTests
{
	private static string[] CaptureConsole(Action action)
	{
		var output = new StringWriter();
		var previous = Console.Out;
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(previous);
		}
		return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
	}

	[Fact]
	public void LoadAndUnloadLogStartAndStop()
	{
		var lines = CaptureConsole(() => new EntryPoint().Dispose());

		Assert.Contains("[Info] Plugin iiko-sailplay 2.0.0.656076563 (dev) started.", lines);
		Assert.Equal("[Info] Plugin stopped.", lines[^1]);
		Assert.DoesNotContain(lines, line => line.StartsWith("[Error]"));
	}

	[Fact]
	public void IikoSinkMapsLevels()
	{
		var lines = CaptureConsole(() =>
		{
			using var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.IikoSink().CreateLogger();
			logger.Error(new Exception("kept"), "with exception");
			logger.Error("without exception");
			logger.Information("information");
			logger.Debug("debug");
			logger.Fatal("fatal");
		});

		Assert.Equal(new[]
		{
			"[Error] with exception", "System.Exception: kept", "[Error] without exception",
			"[Info] information", "[Warn] debug", "[Warn] fatal"
		}, lines);
	}
}
