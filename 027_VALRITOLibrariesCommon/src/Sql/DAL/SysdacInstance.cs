/*
 * Holds one msdb sysdac_instances row; property names match its columns for Dapper mapping.
 */
using System;

namespace VALRITO.Libraries.Common.Sql.DAL
{
    class SysdacInstance
    {
        public string type_name { get; set; }
        public Guid instance_id { get; set; }
        public string instance_name { get; set; }
        public string type_version { get; set; }
        public string description { get; set; }
        public byte[] type_stream { get; set; }
    }
}
