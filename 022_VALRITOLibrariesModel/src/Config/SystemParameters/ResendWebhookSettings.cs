/*
 * Enabled and EditableURI flags, plus lists of context-extraction rules and webhook targets.
 */
using System.Collections.Generic;

namespace VALRITO.Libraries.Model.Config.SystemParameters
{
    public class ResendWebhookSettings
    {
        public bool Enabled { get; set; }
        public bool EditableURI { get; set; }
        public List<ResubmitContextValuesForActiveMQ> ExtractContextValues { get; set; }
        public List<ResendWebhookSettings_WebHooks> Webhooks { get; set; }
    }
}
