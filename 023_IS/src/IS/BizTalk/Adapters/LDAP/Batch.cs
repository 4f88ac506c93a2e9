/*
 * Holds one batch's transaction scope option, continue-on-error flag and identifier, plus optional
 * sections for users, groups, organizational units, schema and AD queries.
 */
namespace IS.BizTalk.Adapters.LDAP
{
	using System;

	public class Batch
	{
		public System.Transactions.TransactionScopeOption transactionScopeOption { get; set; }
		public bool continueOnError { get; set; }
		public Guid guid { get; set; }
		public User User { get; set; }
		public Group Group { get; set; }
		public OrganizationalUnit OrganizationalUnit { get; set; }
		public Schema Schema { get; set; }
		public AD AD { get; set; }
	}
}
