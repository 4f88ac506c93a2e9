/*
 * Holds one batch's transaction scope, continue-on-error flag and id, plus optional sections for
 * users, groups, organizational units, schema and AD.
 */
using System.Transactions;

namespace Gallerel.LDAP.Libraries
{
	public class Batch
	{
		public TransactionScopeOption transactionScopeOption { get; set; }
		public bool continueOnError { get; set; }
		public System.Guid guid { get; set; }

		public User User { get; set; }
		public Group Group { get; set; }
		public OrganizationalUnit OrganizationalUnit { get; set; }
		public Schema Schema { get; set; }
		public AD AD { get; set; }
	}
}
