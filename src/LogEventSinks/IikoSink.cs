using System;
using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;
using static Resto.Front.Api.PluginContext;

namespace Plugin.LogEventSinks
{
	public class IikoSink : ILogEventSink
	{
		private readonly IFormatProvider _formatProvider;

		public IikoSink(IFormatProvider formatProvider)
		{
			_formatProvider = formatProvider;
		}

		public void Emit(LogEvent logEvent)
		{
			var message = logEvent.RenderMessage(_formatProvider);

			// Error and Fatal keep the exception; Information maps to Info; every other level,
			// including Debug, becomes Warn.
			if (logEvent.Level >= LogEventLevel.Error)
			{
				if (logEvent.Exception != null)
				{
					Log.Error(message, logEvent.Exception);
				}
				else
				{
					Log.Error(message);
				}
			}
			else if (logEvent.Level == LogEventLevel.Information)
			{
				Log.Info(message);
			}
			else
			{
				Log.Warn(message);
			}
		}
	}
}
