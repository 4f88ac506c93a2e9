namespace VALRITO.Libraries.Models.Generic.AutoFields.Containers.Interfaces
{
    /// <summary>
    /// A tab or accordion that holds child schemas in a SchemaContainers.
    /// </summary>
    public interface ISchemaContainer
    {
    }
}
