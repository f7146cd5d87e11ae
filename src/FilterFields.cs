/*
 * Constant query-parameter keys, each with the "query." prefix, for building filtered request URLs
 * that HttpHelper.GetPagedData then pages through.
 */
namespace ConnectorProjectWorks
{
	public class FilterFields
	{
		public const string CONTACT_EMAIL = "query.email";
		public const string USER_ID = "query.userID";
		public const string BILLING_CONTACT_ID = "query.billingContactID";
		public const string COMPANY_NAME = "query.name";
		public const string CLIENT_ID = "query.clientID";
		public const string PROJECT_NUMBER = "query.projectNumber";
	}
}
