/*
 * Exercises the plugin through its console output and HTTP traffic: loading and unloading an
 * EntryPoint must log start and stop lines, IikoSink must map Serilog levels onto the console log,
 * and a warning must reach local listeners on the Elasticsearch and Sentry addresses.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Plugin;
using Plugin.Extensions;
using Serilog;
using Xunit;

// One class, since Serilog's global logger and the console are shared.
public class PluginTests
{
	/// <summary>
	/// Redirects Console.Out while the action runs and restores it in the finally, even when the
	/// action throws; blank lines are dropped from the result.
	/// </summary>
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
		// The stop line must be the last thing written to the console.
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

		// Debug comes out as Warn and Fatal as Error; an exception that was never thrown prints as
		// one line after its message.
		Assert.Equal(new[]
		{
			"[Error] with exception", "System.Exception: kept", "[Error] without exception",
			"[Info] information", "[Warn] debug", "[Error] fatal"
		}, lines);
	}

	[Fact]
	public async Task LogsReachElasticsearchAndSentry()
	{
		// Both listeners start here, before the plugin loads, so its first request finds them.
		var elasticsearch = new Receiver("http://localhost:8080/");
		var sentry = new Receiver("http://localhost:9000/api/1/envelope/");

		CaptureConsole(() =>
		{
			using (new EntryPoint())
			{
				Log.Warning("Table {Table} waits", 7);
			}
		});

		var batch = await elasticsearch.Received();
		Assert.Contains("Table 7 waits", batch);
		Assert.Contains("\"ProjectName\":\"iiko-sailplay\"", batch);
		Assert.Contains("\"SourceName\":\"plugin\"", batch);
		Assert.Contains("\"ReleaseVersion\":\"2.0.0.656076563\"", batch);
		Assert.Contains("\"ReleaseType\":\"dev\"", batch);
		var envelope = await sentry.Received();
		Assert.Contains("Table 7 waits", envelope);
		Assert.Contains("\"environment\":\"dev\"", envelope);
		Assert.Contains("\"release\":\"2.0.0.656076563\"", envelope);
		Assert.Contains("\"ProjectName\":\"iiko-sailplay\"", envelope);
	}

	// Answers every request on one prefix and keeps the bodies, unzipped where Sentry compressed them.
	private sealed class Receiver
	{
		/// <summary>
		/// Locked because the listener loop appends while Received reads.
		/// </summary>
		private readonly StringBuilder _bodies = new StringBuilder();
		/// <summary>
		/// Completed by the first request; TrySetResult keeps later requests from throwing.
		/// </summary>
		private readonly TaskCompletionSource _first = new TaskCompletionSource();

		public Receiver(string prefix)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			_ = Task.Run(async () =>
			{
				while (true)
				{
					var context = await listener.GetContextAsync();
					var body = context.Request.InputStream;
					if (context.Request.Headers["Content-Encoding"] == "gzip")
					{
						body = new GZipStream(body, CompressionMode.Decompress);
					}
					lock (_bodies)
					{
						_bodies.Append(new StreamReader(body).ReadToEnd());
					}
					// Closing the response answers the sender, with the default 200 status.
					context.Response.Close();
					_first.TrySetResult();
				}
			});
		}

		public async Task<string> Received()
		{
			// Throws TimeoutException if no request arrives within 30 seconds; otherwise returns
			// every body stored so far.
			await _first.Task.WaitAsync(TimeSpan.FromSeconds(30));
			lock (_bodies)
			{
				return _bodies.ToString();
			}
		}
	}
}
