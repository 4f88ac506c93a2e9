using VALRITO.Libraries.DAL;
using VALRITO.Libraries.Model.Config;
using System.Collections.Generic;

namespace VALRITO.Libraries.Core
{
  /// <summary>
  /// Thin wrapper over the display field data context. It adds no caching, retry or validation, so
  /// every call goes straight to the data layer.
  /// </summary>
  public class DisplayFieldManager
  {
    readonly DAL.Config.DisplayFields displayFieldContext;

    /// <summary>
    /// The connection string and domain user are passed unchanged to the data context, which does
    /// all the reads.
    /// </summary>
    public DisplayFieldManager(string connectionString, string domainUser)
    {
      displayFieldContext = new DAL.Config.DisplayFields(connectionString, domainUser);
    }
    /// <summary>
    /// Select the display field by id
    /// </summary>
    /// <param name="displayFieldId">The display field identifier.</param>
    /// <returns>Display field</returns>
    public DisplayField GetById(int displayFieldId)
    {
      // The result comes straight from the data context, and so does its behaviour when the id
      // does not exist.
      return displayFieldContext.SelectById(displayFieldId);
    }

    /// <summary>
    /// Select all display fields for message view
    /// </summary>
    /// <param name="logviewId">The message view identifier.</param>
    /// <returns>List of display fields</returns>
    public List<DisplayField> GetByMessageViewId(int logviewId)
    {
      return displayFieldContext.SelectForMessageView(logviewId);
    }

    /// <summary>
    /// Select the available display fields for message view
    /// </summary>
    /// <param name="logviewId">The message view identifier.</param>
    /// <returns>List of display fields</returns>
    public List<DisplayField> GetLogViewAvailableDisplayFields(int logviewId)
    {
      // This calls a different data-context query from GetByMessageViewId. Keep the two apart when
      // changing either one.
      return displayFieldContext.SelectFieldsForLogView(logviewId);
    }

    /// <summary>
    /// Select all display fields for message view group by
    /// </summary>
    /// <param name="logviewId">The message view identifier.</param>
    /// <returns>List of display fields</returns>
    public List<DisplayField> GetLogViewGroupBy(int logviewId)
    {
      return displayFieldContext.SelectLogViewGroupBy(logviewId);
    }

    /// <summary>
    /// Select all display fields for display field configuration
    /// </summary>
    /// <param name="displayFieldConfigurationId">The display field configuration identifier.</param>
    /// <returns>List of display fields</returns>
    public List<DisplayField> GetByDisplayFieldConfigurationId(int displayFieldConfigurationId)
    {
      return displayFieldContext.SelectForDisplayFieldConfiguration(displayFieldConfigurationId);
    }


    /// <summary>
    /// Select all the display fields.
    /// </summary>
    /// <param name="numberOfItems">The number of items to fetch.</param>
    /// <param name="page">The page number.</param>
    /// <param name="filter">Filter the information</param>
    /// <param name="displayFieldTypes">The display fields to filter</param>
    /// <param name="orderBy">Property that will be used to order by</param>
    /// <returns>List of all display fields</returns>
    public List<DisplayField> GetAll(int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy)
    {
      // Passing true as the first argument includes inactive display fields. GetAllActive differs
      // only by passing false.
      return displayFieldContext.SelectAll(true, numberOfItems, page, filter, displayFieldTypes, orderBy);
    }

    /// <summary>
    /// Select all the active display fields.
    /// </summary>
    /// <param name="numberOfItems">The number of items to fetch.</param>
    /// <param name="page">The page number.</param>
    /// <param name="filter">Filter the information</param>
    /// <param name="displayFieldTypes">The display fields to filter</param>
    /// <param name="orderBy">Property that will be used to order by</param>
    /// <returns>List of all active display fields</returns>
    public List<DisplayField> GetAllActive(int numberOfItems, int page, string filter, List<DisplayFieldType> displayFieldTypes, string orderBy)
    {
      // Passing false excludes inactive display fields. Use the same filter and types in
      // CountAllActive so the page counts match.
      return displayFieldContext.SelectAll(false, numberOfItems, page, filter, displayFieldTypes, orderBy);
    }

    /// <summary>
    /// Gets count of all items.
    /// </summary>
    /// <param name="filter">Filter the information</param>
    /// <param name="displayFieldTypes">The display fields to filter</param>
    /// <returns>Number of display fields</returns>
    public int CountAll(string filter, List<DisplayFieldType> displayFieldTypes)
    {
      // Passing true matches GetAll. A paged view built on GetAll must count with this method, not
      // CountAllActive.
      return displayFieldContext.CountAll(true, filter, displayFieldTypes);
    }

    /// <summary>
    /// Gets count of all active items.
    /// </summary>
    /// <param name="filter">Filter the information</param>
    /// <param name="displayFieldTypes">The display fields to filter</param>
    /// <returns>Number of active display fields</returns>
    public int CountAllActive(string filter, List<DisplayFieldType> displayFieldTypes)
    {
      // Passing false matches GetAllActive, so its page counts line up with that list.
      return displayFieldContext.CountAll(false, filter, displayFieldTypes);
    }

  }
}
