namespace VALRITO.Libraries.Model.Config.Interfaces
{
    public interface IParameter
    {
        string Key { get; set; }
        string Value { get; set; }
        /// <summary>
        /// DataType is text, not an enum.
        /// </summary>
        string DataType { get; set; }
        string Description { get; set; }
    }
}
