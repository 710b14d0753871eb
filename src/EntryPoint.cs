/*
 * Plugin entry point for the host. The constructor builds the Serilog logger, initializes the view
 * session and plugin context, then starts the SailPlay plugin. Dispose undoes this in reverse: it
 * stops the plugin, disposes the registered subscriptions, shuts down the view session and flushes
 * Serilog. Failures in either phase are logged to the host log and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Awesome.Iiko.ViewSession;
using Plugin.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Plugin
{
	[PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
	public sealed class EntryPoint : IFrontPlugin
	{
		public EntryPoint()
		{
			// The stack is created outside the try block, so Dispose can drain it even if startup
			// failed partway.
			subscriptions = new Stack<IDisposable>();

			try
			{
				InitializeComponents();
				ViewSession.Initialize();
				// Run receives the stack to fill with its subscriptions. Dispose pops them, so
				// they are released in reverse order of registration.
				SailPlayPlugin.Plugin.Run(subscriptions, Consts.ProjectName, Consts.ReleaseType, Consts.ReleaseVersion);
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.Message, e);
			}
		}

		public void Dispose()
		{
			try
			{
				SailPlayPlugin.Plugin.Stop();
			}
			catch (InvalidComObjectException)
			{
				// do nothing on disconnect
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.Message, e);
			}

			// Each disposal has its own try block, so one failing subscription does not keep the
			// rest from being disposed.
			while (subscriptions.Any())
			{
				try
				{
					subscriptions.Pop().Dispose();
				}
				catch (InvalidComObjectException)
				{
					// do nothing on disconnect
				}
				catch (Exception e)
				{
					PluginContext.Log.Error(e.Message, e);
				}
			}

			try
			{
				ViewSession.Shutdown();
			}
			catch (Exception e)
			{
				PluginContext.Log.Error(e.Message, e);
			}

			// Flushes pending Serilog events before shutdown. The final message below goes
			// straight to the host log because Serilog is already closed.
			Log.CloseAndFlush();

			PluginContext.Log.Info("Plugin stopped.");
		}

		private void InitializeComponents()
		{
			InitializeLogger();

			SailPlayPlugin.PluginContext.Initialize();
		}

		private static void InitializeLogger()
		{
			// Sentry only records Warning and above, while the HTTP and host sinks get every event
			// the logger emits.
			Log.Logger = new LoggerConfiguration()
				.Enrich
				.WithProperty("ProjectName", Consts.ProjectName)
				.Enrich
				.WithProperty("SourceName", Consts.SourceName)
				.Enrich
				.WithProperty("ReleaseVersion", Consts.ReleaseVersion)
				.Enrich
				.WithProperty("ReleaseType", Consts.ReleaseType)
				.WriteTo
				.Http(requestUri: Consts.ElkUrl, queueLimitBytes: null)
				.WriteTo
				.Sentry(o =>
				{
					o.Dsn = Consts.SentryDsn;
					o.SendDefaultPii = true;
					o.StackTraceMode = Sentry.StackTraceMode.Enhanced;
					o.Environment = Consts.ReleaseType;
					o.Release = Consts.ReleaseVersion;
					o.MinimumBreadcrumbLevel = LogEventLevel.Warning;
					o.MinimumEventLevel = LogEventLevel.Warning;
					o.DefaultTags.Add("ProjectName", Consts.ProjectName);
					o.DefaultTags.Add("SourceName", Consts.SourceName);
					o.DefaultTags.Add("ReleaseVersion", Consts.ReleaseVersion);
					o.DefaultTags.Add("ReleaseType", Consts.ReleaseType);
				})
				.WriteTo
				.IikoSink()
				.CreateLogger();
		}

		private readonly Stack<IDisposable> subscriptions;
	}
}
