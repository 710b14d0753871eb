// Stand-in for the Sentry.Serilog sink, which no registry here serves: it hands events to the Sentry SDK.
using System;
using Sentry;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
	public class SentrySerilogOptions : SentryOptions
	{
		public LogEventLevel MinimumBreadcrumbLevel { get; set; }
		public LogEventLevel MinimumEventLevel { get; set; }
	}

	public static class SentrySinkExtensions
	{
		public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration,
			Action<SentrySerilogOptions> configureOptions)
		{
			var options = new SentrySerilogOptions();
			configureOptions(options);
			return loggerConfiguration.Sink(new SentrySink(options, SentrySdk.Init(options)));
		}
	}

	internal sealed class SentrySink : ILogEventSink, IDisposable
	{
		private readonly SentrySerilogOptions _options;
		private readonly IDisposable _sdk;

		public SentrySink(SentrySerilogOptions options, IDisposable sdk)
		{
			_options = options;
			_sdk = sdk;
		}

		public void Emit(LogEvent logEvent)
		{
			// Serilog's levels sit one above Sentry's and two above its breadcrumbs'; Verbose counts as Debug.
			var level = Math.Max((int)logEvent.Level, 1);
			if (logEvent.Level >= _options.MinimumEventLevel)
			{
				SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception)
				{
					Message = logEvent.RenderMessage(),
					Level = (SentryLevel)(level - 1)
				});
			}
			else if (logEvent.Level >= _options.MinimumBreadcrumbLevel)
			{
				SentrySdk.AddBreadcrumb(logEvent.RenderMessage(), level: (BreadcrumbLevel)(level - 2));
			}
		}

		// Flushes what is queued for Sentry when the logger is closed.
		public void Dispose() => _sdk.Dispose();
	}
}
