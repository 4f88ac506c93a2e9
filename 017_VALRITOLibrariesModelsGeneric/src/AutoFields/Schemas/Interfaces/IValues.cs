namespace VALRITO.Libraries.Models.Generic.AutoFields.Schemas.Interfaces
{
    /// <summary>
    /// The values that fill a generated form; serialised by their runtime type.
    /// </summary>
    public interface IValues
    {
    }
}
