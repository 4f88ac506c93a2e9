/*
 * Describes servers returned in a Data list, bound by property name since no property carries an
 * attribute. Json.NET matches names case-insensitively when reading, so a data key fills Data. A
 * Server nests its addresses and a RuntimeInformation, which holds JVM runtime and specification
 * details and OS details. Properties typed object, such as the time and expiry fields, take
 * whatever JSON value arrives, so a reader must check its runtime type.
 */
using System;
using System.Collections.Generic;

namespace VALRITO.Libraries.CloudHub.Model
{
    [Serializable]
    public class ServerResponse
    {
        public List<Server> Data { get; set; }
    }

    public class Address
    {
        public string ip { get; set; }
        public string networkInterface { get; set; }
    }

    public class Runtime
    {
        public string name { get; set; }
        public string version { get; set; }
    }

    public class Specification
    {
        public string vendor { get; set; }
        public string name { get; set; }
        public string version { get; set; }
    }

    public class JvmInformation
    {
        public Runtime runtime { get; set; }
        public Specification specification { get; set; }
    }

    public class OsInformation
    {
        public string name { get; set; }
        public string version { get; set; }
        public string architecture { get; set; }
    }

    public class RuntimeInformation
    {
        public JvmInformation jvmInformation { get; set; }
        public OsInformation osInformation { get; set; }
        public object muleLicenseExpirationDate { get; set; }
    }

    public class Server
    {
        /// <summary>
        /// id, clusterId and the two ports are non-nullable ints, so a missing key reads as 0.
        /// </summary>
        public int id { get; set; }
        public object timeCreated { get; set; }
        public object timeUpdated { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string serverType { get; set; }
        public string muleVersion { get; set; }
        public string gatewayVersion { get; set; }
        public string agentVersion { get; set; }
        public object licenseExpirationDate { get; set; }
        public object certificateExpirationDate { get; set; }
        public string status { get; set; }
        public List<Address> addresses { get; set; }
        public int clusterId { get; set; }
        public string clusterName { get; set; }
        public string serverIp { get; set; }
        public string currentClusteringIp { get; set; }
        public int serverPort { get; set; }
        public int currentClusteringPort { get; set; }
        public RuntimeInformation runtimeInformation { get; set; }
    }
}
