using System.Collections.Generic;
using VALRITO.Libraries.Model.Config.Types;
using VALRITO.Libraries.Model.Queries.Interfaces;

namespace VALRITO.Libraries.Model.Queries
{
    /// <summary>
    /// Matches items of one kind by id; no id matches every item.
    /// </summary>
    public class ItemIdWhere : IQueryWhere
    {
        public ItemIdWhere()
        {
        }

        public ItemIdWhere(ConfigItemTypes type, int id)
        {
            Type = type;
            Id = id;
        }

        public ConfigItemTypes Type { get; set; }
        public int? Id { get; set; }
        public List<IQueryWhere> Joins { get; set; }
    }

    /// <summary>
    /// Matches items by id and by parts of their name and description.
    /// </summary>
    public class ItemWhere : ItemIdWhere
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Matches items, such as articles, by id and by part of their title.
    /// </summary>
    public class ItemTitleWhere : ItemIdWhere
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// Matches items whose integer column <see cref="PropertyName"/> equals <see cref="Value"/>.
    /// </summary>
    public class IntItemPropertyWhere : IQueryWhere
    {
        public ConfigItemTypes Type { get; set; }
        public string PropertyName { get; set; }
        public int Value { get; set; }
        public List<IQueryWhere> Joins { get; set; }
    }

    /// <summary>
    /// With Value true, deleted items of the kind are included; otherwise they are left out.
    /// </summary>
    public class IncludeDeletedWhere : IQueryWhere
    {
        public ConfigItemTypes Type { get; set; }
        public bool Value { get; set; }
        public List<IQueryWhere> Joins { get; set; }
    }
}
