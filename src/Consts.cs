/*
 * Compile-time constants shared by the plugin: the license module id for the entry-point
 * attribute, the log sink endpoints, and release labels attached to logs.
 */
using Resto.Front.Api.Attributes;

namespace Plugin
{
	public static class Consts
	{
		public const int PluginLicenseModuleId = 21016318;

		// Sentry.io
		public const string SentryDsn = "http://public@localhost:9000/1";

		// Elasticsearch
		public const string ElkUrl = "http://localhost:8080";

		public const string ReleaseVersion = "2.0.0.656076563";
		public const string ReleaseType = "dev";
		public const string ProjectName = "iiko-sailplay";
		public const string SourceName = "plugin";
		public const string PluginName = "SailPlayPlugin";
	}
}
