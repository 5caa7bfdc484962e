/*
 * Defines the string keys used as property names for base log fields, and builds once, in the
 * static constructor, the subset of those keys that RequiredFields exposes. Other constants here,
 * such as ApiMethod, the context job, session, tenant and user keys, FacetsIncluded and the
 * extended keys, are valid names but are not in that list.
 */
namespace Autodesk.Dorvanex.Diagnostics
{
	using System.Collections.Generic;

	/// <summary>
	/// BaseFacet provides definitions for common constants used in the logging spec.
	/// </summary>
	public static class BaseFacet
	{
		static BaseFacet()
		{
			// The array is filled from const fields, which are compile-time constants, so their
			// declaration order below does not matter. Listing a key here is what adds it to
			// RequiredFields.
			_requiredFields = new[]
			{
				ApiCategory,
				ApiLevel,
				ApiScope,
				ConsumerSource,
				ContextCall,
				ContextIdentity,
				Duration,
				OriginServer,
				SourceService,
				StartTime,
				Status,
				Version
			};

		}

		/// <summary>
		/// Gets a collection of fields that <see cref="ApplicationLogItem"/> expects to be set.
		/// </summary>
		/// <value>All required fields.</value>
		public static IEnumerable<string> RequiredFields => _requiredFields;



		public const string ApiCategory = "api_category";
		public const string ApiLevel = "api_level";
		public const string ApiMethod = "api_method";
		public const string ApiScope = "api_scope";
		public const string ConsumerSource = "consumer_src";
		public const string ContextCall = "context_call";
		public const string ContextIdentity = "context_identity";
		public const string ContextJob = "context_job";
		public const string ContextSession = "context_session";
		public const string ContextTenant = "context_tenant";
		public const string ContextUser = "context_user";
		public const string Duration = "duration";
		public const string FacetsIncluded = "facets_included";
		/// <summary>
		/// Unlike its neighbours, this constant is not shaped like a snake_case key, and it is not
		/// in the required list.
		/// </summary>
		public const string NotApplicable = "N.A";
		public const string OriginServer = "origin_server";
		public const string SourceService = "source_service";
		public const string StartTime = "start_time";
		public const string Status = "status";
		public const string Version = "version";

		// Extended
		public const string CorrelationId = "correlation_id";

		public const string Region = "region";
		public const string ServerType = "server_type";
		

		/// <summary>
		/// Exposed only as IEnumerable&lt;string&gt; through RequiredFields, which returns this
		/// same array instance on every call.
		/// </summary>
		private static readonly string[] _requiredFields;
	}
}
