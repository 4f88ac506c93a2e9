namespace VALRITO.Libraries.Common.Sql.DAL
{
    /// <summary>
    /// One file of a backup, as RESTORE FILELISTONLY lists it. Type is "D" for data and "L" for
    /// log.
    /// </summary>
    class FileListTable
    {
        public string LogicalName { get; set; }
        public string PhysicalName { get; set; }
        public string Type { get; set; }
    }
}
