/*
 * Key, Value, DataType and Description strings for parameters. The class stays abstract because
 * GetItemId and GetConfigItemType are still unimplemented.
 */
namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public abstract class Parameter : ConfigCreatedChangedItem, IParameter
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string DataType { get; set; }

        public string Description { get; set; }
    }
}
