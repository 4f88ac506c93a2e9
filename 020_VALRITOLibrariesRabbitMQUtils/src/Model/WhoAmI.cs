/*
 * Maps the whoami JSON, the authenticated user's name and tags, from WhoAmIApiResult to the public
 * WhoAmI; tags stay one string as received.
 */
using System;

namespace VALRITO.Libraries.RabbitMQ.Utils.Model
{
    [Serializable]
    public class WhoAmI
    {
        public string Name { get; set; }
        public string Tags { get; set; }
    }

    [Serializable]
    internal class WhoAmIApiResult
    {
        public string name { get; set; }
        public string tags { get; set; }

        internal WhoAmI ConvertToWhoAmI()
        {
            return new WhoAmI()
            {
                Name = name,
                Tags = tags,
            };
        }
    }
}
