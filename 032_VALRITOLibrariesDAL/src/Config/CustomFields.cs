/*
 * Reads and writes custom field definitions and their links to repository items through stored
 * procedures called with Dapper, using the connection string and current user held by
 * Base.DataAccess. Every read goes through the private Query, which folds flat rows of field, type
 * and value columns into fields that each carry their own values. Insert and Update run the field
 * procedure and the CustomValues changes inside one TransactionScope, then read the field back
 * after the scope closes. The internal WithoutTransaction_ methods open no scope of their own;
 * they compare old and new value lists by id and call link procedures chosen by repository type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.Interfaces;
using Microsoft.Data.SqlClient;

namespace VALRITO.Libraries.DAL.Config
{
    public class CustomFields : Base.DataAccess
    {
        #region Public Methods

        public CustomFields(string connectionString, string currentUser)
            : base(connectionString, currentUser)
        {
        }

        public List<CustomField> SelectAll(bool includeDeleted)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_CustomFields_SelectAll");
        }

        public List<CustomField> SelectAll(bool includeDeleted,int numberOfItems, int page, string filter = "", int? customFieldTypeId = null, bool basicModel = false, string orderBy = "")
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);
            p.Add("@numberOfItems", numberOfItems);
            p.Add("@page", page);

            // A null customFieldTypeId leaves @customFieldTypeId out of the call entirely rather
            // than sending a null value.
            if (customFieldTypeId.HasValue)
            {
                p.Add("@customFieldTypeId", customFieldTypeId);
            }

            p.Add("@basicModel", basicModel);

            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            if (!String.IsNullOrWhiteSpace(orderBy))
            {
                p.Add("@orderBy", orderBy);
            }

            return Query(p, "cnfg_CustomFields_SelectAll");
        }

        /// <summary>
        /// Each SelectBy...Id method sends one id to the matching "CustomFieldsIn..." procedure and
        /// returns the grouped result of Query, which is an empty list when no rows come back. The
        /// methods are virtual, so a subclass can replace any of them.
        /// </summary>
        public virtual List<CustomField> SelectByIntegrationId(int integrationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@integrationId", integrationId);

            return Query(p, "cnfg_CustomFieldsInIntegrations_SelectByIntegrationId");
        }

        public virtual List<CustomField> SelectByServiceId(int serviceId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@serviceId", serviceId);

            return Query(p, "cnfg_CustomFieldsInServices_SelectByServiceId");
        }

        public virtual List<CustomField> SelectByContractId(int contractId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@contractId", contractId);

            return Query(p, "cnfg_CustomFieldsInContracts_SelectByContractId");
        }

        public virtual List<CustomField> SelectBySystemId(int systemId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@systemId", systemId);

            return Query(p, "cnfg_CustomFieldsInSystems_SelectBySystemId");
        }

        public virtual List<CustomField> SelectByEndPointId(int endPointId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@endPointId", endPointId);

            return Query(p, "cnfg_CustomFieldsInEndPoints_SelectByEndPointId");
        }

        public virtual List<CustomField> SelectByMessageTypeId(int messageTypeId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@messageTypeId", messageTypeId);

            return Query(p, "cnfg_CustomFieldsInMessageTypes_SelectByMessageTypeId");
        }

        public virtual CustomField Insert(CustomField customField, Guid correlationId)
        {
            // The CustomValues helper is built with this instance's connection string and user, so
            // its writes run under the same user.
            CustomValues cvDAL = new CustomValues(connectionString, this.currentUser);
            DynamicParameters p = CreateDefaultParameters(customField, correlationId);

            CustomField cf;
            // With TransactionScopeOption.Required the scope joins an ambient transaction if the
            // caller already has one; otherwise it starts a new one.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // Single throws unless the insert procedure yields exactly one grouped field, and
                // CustomFieldId.Value throws if that field has no id.
                cf = this.Query(p, "cnfg_CustomFields_Insert").Single();
                // The new id is written back onto the caller's object so the value insert below
                // can link the values to the new field; the argument is changed as a side effect.
                customField.CustomFieldId = cf.CustomFieldId.Value;

                cvDAL.WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(customField, correlationId);

                // If an exception skips Complete, disposing the scope rolls back both the field
                // insert and the value insert.
                scope.Complete();
            }
            
            // The result is read again after the scope, with basicModel false and includeDeleted
            // true, so the caller gets a new object rather than the argument it passed in.
            return SelectById(cf.CustomFieldId.Value, false, true);
        }

        public CustomField Update(CustomField customField, Guid correlationId)
        {
            CustomValues cvDAL = new CustomValues(connectionString, this.currentUser);

            // Update sends the shared parameters plus the id and the active and deleted flags,
            // none of which Insert sends.
            DynamicParameters p = CreateDefaultParameters(customField, correlationId);
            p.Add("@customFieldId", customField.CustomFieldId);
            p.Add("@isActive", customField.IsActive);
            p.Add("@isDeleted", customField.IsDeleted);

            // Need to wrap-up in a transaction
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                // The returned row is discarded, but Single still makes the call fail unless
                // exactly one grouped field comes back.
                this.Query(p, "cnfg_CustomFields_Update").Single();
                // The delete runs before the insert-or-update, and both run inside the same scope
                // as the field update, so a failure in either undoes all three calls.
                cvDAL.WithoutTransaction_DeleteCustomValuesForCustomField(customField, correlationId);
                cvDAL.WithoutTransaction_InsertOrUpdateCustomValuesForCustomField(customField, correlationId);
                scope.Complete();
            }

            // CustomFieldId.Value throws InvalidOperationException if the argument has no id.
            return SelectById(customField.CustomFieldId.Value, false, true);
        }

        /// <summary>
        /// Insert and Update both start from this parameter set. customField.ValueType must not be
        /// null, because its CustomFieldTypeId is read directly.
        /// </summary>
        private DynamicParameters CreateDefaultParameters(CustomField customField, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@name", customField.Name);
            p.Add("@description", customField.Description);
            p.Add("@webSite", customField.WebSite);
            p.Add("@valueType", customField.ValueType.CustomFieldTypeId);
            p.Add("@singleValue", customField.SingleValue);
            
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            return p;
        }
        
        /// <summary>
        /// Takes the same filter and type arguments as the paged SelectAll and omits them under the
        /// same rules, but it sends no paging, model or ordering parameters.
        /// </summary>
        public int CountAll(bool includeDeleted, string filter = "", int? customFieldTypeId = null)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@includeDeleted", includeDeleted);

            if (!String.IsNullOrEmpty(filter))
            {
                p.Add("@s", filter);
            }

            if (customFieldTypeId.HasValue)
            {
                p.Add("@customFieldTypeId", customFieldTypeId);
            }

            return this.Count(p, "cnfg_CustomFields_CountAll");
        }

        /// <summary>
        /// Only the id, the user and the correlation id are sent; no other part of customField is
        /// read.
        /// </summary>
        public void Delete(CustomField customField, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@customFieldId", customField.CustomFieldId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            // The scope wraps a single Execute, so it matters mainly when the call joins an
            // ambient transaction opened by the caller.
            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                this.Execute(p, "cnfg_CustomFields_Delete");
                
                scope.Complete();
            }

        }

        /// <summary>
        /// Mirrors Delete: it sends the same three parameters and uses the same scope handling, but
        /// calls the restore procedure.
        /// </summary>
        public void Restore(CustomField customField, Guid correlationId)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@customFieldId", customField.CustomFieldId);
            p.Add("@domainUser", currentUser);
            p.Add("@correlationId", correlationId);

            using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
            {
                this.Execute(p, "cnfg_CustomFields_Restore");
                
                scope.Complete();
            }
        }

        /// <summary>
        /// Because the error flag is true, any call to this method fails at compile time. It
        /// forwards with includeDeleted left false.
        /// </summary>
        [Obsolete("Use SelectById", true)]
        public CustomField SelectByKey(int customFieldId, bool basicModel = false)
        {
            return SelectById(customFieldId, basicModel);
        }

        /// <summary>
        /// When no row matches, SingleOrDefault returns null; if the procedure yields more than one
        /// grouped field, it throws.
        /// </summary>
        public CustomField SelectById(int customFieldId, bool basicModel = false, bool includeDeleted = false)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@customFieldId", customFieldId);
            p.Add("@basicModel", basicModel);
            p.Add("@includeDeleted", includeDeleted);

            return Query(p, "cnfg_CustomFields_SelectByKey")
                     .SingleOrDefault();
        }

        /// <summary>
        /// FirstOrDefault returns null when no row matches; when several fields share the name, the
        /// first one in the procedure's row order is returned.
        /// </summary>
        public CustomField SelectByName(string name)
        {
            DynamicParameters p = new DynamicParameters();

            p.Add("@name", name);

            return Query(p, "cnfg_CustomFields_SelectByName")
                     .FirstOrDefault();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// For each field in the new set, this finds the old field with the same id and passes both
        /// value lists on, so that only values missing from the old field are inserted.
        /// </summary>
        internal void WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomField> oldCustomFields, Guid correlationId)
        {
            // A null new field list means nothing is inserted, while a null old list is treated as
            // empty, so every new value is inserted.
            if (repositoryItem.CustomFields == null) return;
            if (oldCustomFields == null) oldCustomFields = new List<CustomField>();

            foreach (var newCustomField in repositoryItem.CustomFields)
            {
                List<CustomValue> oldCustomValues = null;
                // SingleOrDefault throws if the old list holds two fields with the same id, and
                // .Value throws if any compared id is null.
                var oldCustomField = oldCustomFields.SingleOrDefault(cf=> cf.CustomFieldId.Value == newCustomField.CustomFieldId.Value);
                // For a field that was absent before, oldCustomValues stays null, and the insert
                // method then treats it as an empty list.
                if (oldCustomField != null) oldCustomValues = oldCustomField.CustomValues.ToList();

                WithoutTransaction_InsertCustomValuesForIRepositoryItem(repositoryItem, newCustomField.CustomValues.ToList(), oldCustomValues, correlationId);
            }
        }

        /// <summary>
        /// This is the reverse of the insert pass: for each old field, values that no longer appear
        /// on the matching new field are deleted.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomField> oldCustomFields, Guid correlationId)
        {
            if (oldCustomFields == null) return;
            // A null list on the repository item is replaced with an empty one on the item itself,
            // so after this call the item's CustomFields is no longer null.
            if (repositoryItem.CustomFields == null) repositoryItem.CustomFields = new List<CustomField>();

            foreach (var oldCustomField in oldCustomFields)
            {
                List<CustomValue> oldCustomValues = null;
                var newCustomField = repositoryItem.CustomFields.SingleOrDefault(cf => cf.CustomFieldId.Value == oldCustomField.CustomFieldId.Value);
                // Here oldCustomValues holds the values of the matching new field and is passed in
                // the newCustomValues position below.
                if (newCustomField != null) oldCustomValues = newCustomField.CustomValues.ToList();
                
                WithoutTransaction_DeleteCustomValuesForIRepositoryItem(repositoryItem, oldCustomValues, oldCustomField.CustomValues.ToList(), correlationId);
            }
        }

        /// <summary>
        /// Inserts each new value whose id is missing from the old list. For example, new ids
        /// {1,2,3} against old {2} insert 1 and then 3. Except also drops repeated ids within the
        /// new list.
        /// </summary>
        internal void WithoutTransaction_InsertCustomValuesForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomValue> newCustomValues, List<CustomValue> oldCustomValues, Guid correlationId)
        {
            if (newCustomValues == null) return;
            if (oldCustomValues == null) oldCustomValues = new List<CustomValue>();

            // A single connection serves every insert in the loop. Because no scope is opened
            // here, earlier inserts stay in place if a later one throws, unless the caller holds a
            // transaction.
            using (SqlConnection cn = GetSqlConnection())
            {
                foreach (CustomValue customValue in newCustomValues.Except<IConfigItem>(oldCustomValues, new Model.Config.Comparers.CustomValue_Id_Comparer()))
                {
                    DynamicParameters p = new DynamicParameters();
                    p.Add("@customValueId", customValue.CustomValueId);
                    p.Add("@isActive", customValue.IsActive);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    // The repository type decides both the procedure name and the name of the id
                    // parameter, such as @serviceId for a Service.
                    switch (repositoryItem.GetItemType())
                    {
                        case RepositoryTypes.Integration:
                            p.Add("@integrationId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInIntegrations_Insert", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.Service:
                            p.Add("@serviceId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInServices_Insert", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.System:
                            p.Add("@systemId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInSystems_Insert", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.MessageType:
                            p.Add("@messageTypeId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInMessageTypes_Insert", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.EndPoint:
                            p.Add("@endPointId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInEndPoints_Insert", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.Contract:
                            p.Add("@contractId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInContracts_Insert", p, commandType: CommandType.StoredProcedure);
                            break;
                        default:
                            // Any other repository type throws, and the message reports the item's
                            // CLR type rather than its repository type.
                            throw new NotImplementedException(String.Format("Could not find any implementation for repository type ({0})!!", repositoryItem.GetType()));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each old value whose id is missing from the new list. For example, old ids {1,2}
        /// against new {2} delete only 1. A null old list means nothing is deleted.
        /// </summary>
        internal void WithoutTransaction_DeleteCustomValuesForIRepositoryItem(IRepositoryItem repositoryItem, List<CustomValue> newCustomValues, List<CustomValue> oldCustomValues, Guid correlationId)
        {
            if (oldCustomValues == null) return;
            if (newCustomValues == null) newCustomValues = new List<CustomValue>();

            using (SqlConnection cn = GetSqlConnection())
            {
                foreach (CustomValue customValue in oldCustomValues.Except<IConfigItem>(newCustomValues, new Model.Config.Comparers.CustomValue_Id_Comparer()))
                {
                    DynamicParameters p = new DynamicParameters();
                    // Unlike the insert path, @isActive is not sent here.
                    p.Add("@customValueId", customValue.CustomValueId);
                    p.Add("@domainUser", currentUser);
                    p.Add("@correlationId", correlationId);

                    switch (repositoryItem.GetItemType())
                    {
                        case RepositoryTypes.Integration:
                            p.Add("@integrationId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInIntegrations_Delete", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.Service:
                            p.Add("@serviceId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInServices_Delete", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.System:
                            p.Add("@systemId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInSystems_Delete", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.MessageType:
                            p.Add("@messageTypeId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInMessageTypes_Delete", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.EndPoint:
                            p.Add("@endPointId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInEndPoints_Delete", p, commandType: CommandType.StoredProcedure);
                            break;
                        case RepositoryTypes.Contract:
                            p.Add("@contractId", repositoryItem.GetItemId());
                            cn.Execute("cnfg_CustomValuesInContracts_Delete", p, commandType: CommandType.StoredProcedure);
                            break;
                        default:
                            throw new NotImplementedException(String.Format("Could not find any implementation for repository type ({0})!!", repositoryItem.GetType()));
                    }
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Dapper splits each row into field, type and value objects at the CustomFieldTypeId and
        /// CustomValueId columns. The callback then merges consecutive rows that have the same
        /// field id into one field.
        /// </summary>
        private List<CustomField> Query(DynamicParameters p, string procedureName)
        {
            CustomField current = null;
            List<CustomField> customFields = new List<CustomField>();

            using (SqlConnection cn = GetSqlConnection())
            {
                cn.Query<CustomField, CustomFieldType, CustomValue, CustomField>(procedureName
                    , (cf, ct, cv) =>
                    {
                        // A new field is started whenever the id differs from the previous row's.
                        // Rows of one field must therefore arrive together: ids 5,5,7,5 give three
                        // fields, and the last one is a second object for field 5.
                        if (current == null || current.CustomFieldId != cf.CustomFieldId)
                        {
                            cf.CustomValues = new Collection<CustomValue>();
                            customFields.Add(cf);
                            current = cf;
                            // The type is taken from the first row of each field; type columns on
                            // later rows of the same field are ignored.
                            current.ValueType = ct;
                        }

                        // cv is null for a row that carries no value, which keeps a field with no
                        // values in the list. The id check stops a value from being added twice
                        // when it appears on several rows.
                        if (cv != null && !current.CustomValues.Any(customValue => customValue.CustomValueId == cv.CustomValueId))
                        {
                            // Every value of a field shares the field's type object instead of
                            // keeping the one mapped from its own row.
                            cv.ValueType = current.ValueType;
                            current.CustomValues.Add(cv);
                        }

                        // Dapper's returned sequence is not used; the result is the customFields
                        // list built up by the callback.
                        return cf;
                    }
                    , p
                    , commandType: CommandType.StoredProcedure
                    , splitOn: "CustomFieldTypeId,CustomValueId");
            }

            return customFields;
        }
        #endregion
    }
}
