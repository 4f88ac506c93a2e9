/*
 * Custom metadata field kinds, from text fields to tables and repository items; explicit values 0
 * to 18 keep numbers fixed if members move.
 */
namespace VALRITO.Libraries.Model.Config
{
    public enum CustomMetaDataType
    {
        TextField = 0,
        TextArea = 1,
        Link = 2,
        Select = 3,
        MultiSelect = 4,
        CheckBox = 5,
        Table = 6,
        Attachment = 7,
        DateTime = 8,
        Date = 9,
        Markdown = 10,
        MermaidDiagram = 11,
        RepositoryItem = 12,
        Static = 13,
        Dynamic = 14,
        MultiSelectHeader = 15,
        DefaultTable = 16,
        DefaultTableValue = 17,
        CustomCurrency = 18,
    }
}
