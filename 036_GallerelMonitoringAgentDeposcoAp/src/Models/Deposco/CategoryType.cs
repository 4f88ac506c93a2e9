/*
 * Defines three fixed monitoring categories as shared CategoryType instances, with ids 1, 2 and 3.
 * Other code tells categories apart by comparing a CategoryId with these instances.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.MonitoringAgent.Pull;

namespace Gallerel.MonitoringAgent.Deposco.App.Models.Deposco
{
    public static class CategoryTypes
    {
        public static readonly Category DEPOSCO = new CategoryType(1, "Deposco", "Deposco in Remote Configuration");
        public static readonly Category SLASALESORDERS = new CategoryType(2, "Sales Orders - New - SLA", "Partner new sales orders");
        public static readonly Category NEWSALESORDERS = new CategoryType(3, "Sales Orders - New", "Partner new sales orders");

        public static List<Category> GetCategories()
        {
            // Each call builds a new list, so a caller can change the list without touching the
            // shared fields. The order is not id order: 3, 1, 2.
            return new List<Category> { NEWSALESORDERS, DEPOSCO, SLASALESORDERS};
        }
    }

    public class CategoryType : Category
    {
        public CategoryType() {}
        public CategoryType(int categoryId, string name, string description)
        {
            this.CategoryId = categoryId;
            this.Name = name;
            this.Description = description;
        }
    }
}
