/*
 * Describes a named action by method, query and body; each is a data member, serialized with an
 * empty XML namespace.
 */
using System;
using System.Runtime.Serialization;

namespace VALRITO.Libraries.Model.Api.v2
{
    [Serializable]
    [DataContract(Namespace = "")]
    public class ExecuteAction
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public string Query { get; set; }

        [DataMember]
        public string Body { get; set; }
    }
}
