/*
 * Loads ResourceDynamicValue rows together with their linked resources, categories and
 * applications from one joined result set. Dapper splits each row into four objects. The mapping
 * callback then folds consecutive rows with the same ResourceDynamicValueId into one object that
 * collects its children. SelectById takes the first folded value, or null.
 */
using Dapper;
using VALRITO.Libraries.DAL.Base;
using VALRITO.Libraries.Model.Config;
using VALRITO.Libraries.Model.Config.ControlDynamicValues;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace VALRITO.Libraries.DAL.Config
{
    public class ResourceDynamicValues : DataAccess
    {
        public ResourceDynamicValues(string connectionString, string currentUser) : base(connectionString, currentUser)
        {

        }

        public ResourceDynamicValue SelectById(int resourceDynamicValueId)
        {
            DynamicParameters p = new DynamicParameters();
            p.Add("@resourceDynamicValueId", resourceDynamicValueId);

            return Query(p, "cnfg_ResourceDynamicValues_SelectById").FirstOrDefault();
        }

        /// <summary>
        /// The current* variables carry state from one row to the next inside the callback. The
        /// callback's return value is discarded, and the result is the separately built list.
        /// </summary>
        private List<ResourceDynamicValue> Query(DynamicParameters p, string procedureName)
        {
            ResourceDynamicValue currentResourceDynamicValue = null;
            List<ResourceDynamicValue> resourceDynamicValues = new List<ResourceDynamicValue>();
            ControlDynamicValueResource currentResource = null;
            ControlDynamicValueCategory currentCategory = null;
            ControlDynamicValueApplication currentApplication = null;

            using (SqlConnection conn = GetSqlConnection())
            {
                conn.Query<ResourceDynamicValue, ControlDynamicValueResource, ControlDynamicValueCategory, ControlDynamicValueApplication, ResourceDynamicValue>(procedureName,
                (rdv, r, c, a) =>
                    {
                        // A new parent starts only when the id differs from the previous row's, so
                        // rows for one ResourceDynamicValueId must arrive next to each other, or
                        // that value is split into several entries. Its child lists and the
                        // trackers reset here.
                        if (currentResourceDynamicValue == null || currentResourceDynamicValue.ResourceDynamicValueId != rdv.ResourceDynamicValueId)
                        {
                            rdv.Resources = new List<ControlDynamicValueResource>();
                            rdv.Categories = new List<ControlDynamicValueCategory>();
                            rdv.Applications = new List<ControlDynamicValueApplication>();
                            resourceDynamicValues.Add(rdv);

                            currentResourceDynamicValue = rdv;
                            currentResource = null;
                            currentCategory = null;
                            currentApplication = null;
                        }
                        // A null part is skipped. Resources are compared only with the previous
                        // row's resource, so a repeat is dropped only when it is consecutive.
                        // Categories and applications below are checked against the whole list.
                        if (r != null)
                        {
                            if (currentResource == null || currentResource.ResourceId!= r.ResourceId)
                            {
                                currentResource = r;
                                currentResourceDynamicValue.Resources.Add(currentResource);
                            }
                        }
                        if (c != null)
                        {
                            // For example, the rows (1,R5,C2,A7), (1,R5,C3,A7) and (1,R6,C2,A7)
                            // give one value with resources 5 and 6, categories 2 and 3, and
                            // application 7.
                            if (!currentResourceDynamicValue.Categories.Any(x => x.CategoryId == c.CategoryId))
                            {
                                currentCategory = c;
                                currentResourceDynamicValue.Categories.Add(currentCategory);
                            }
                        }
                        if (a != null)
                        {
                            if (!currentResourceDynamicValue.Applications.Any(x => x.ApplicationId == a.ApplicationId))
                            {
                                currentApplication = a;
                                currentResourceDynamicValue.Applications.Add(currentApplication);
                            }
                        }
                        return currentResourceDynamicValue;
                    },
                    p, splitOn: "ResourceId,CategoryId,ApplicationId", commandType: CommandType.StoredProcedure);
                return resourceDynamicValues;
            }
        }
    }
}
