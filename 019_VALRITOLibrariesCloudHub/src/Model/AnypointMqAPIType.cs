/*
 * Lists the server kinds and the Anypoint MQ API areas a call can target.
 */
namespace VALRITO.Libraries.CloudHub.Model
{
    public enum ServerType
    {
        Hybrid
        ,
        CloudHub
    }

    public enum AnypointMqAPIType
    { 
        Admin,
        Stats,
        Api
    }
}
