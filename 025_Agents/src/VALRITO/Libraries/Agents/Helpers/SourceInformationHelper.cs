/*
 * Builds a description of the running agent and its API connections, and writes it as README.txt
 * and README.html into the executable's folder. `GenerateModel` gathers the settings, machine
 * name, start time, version and one entry per endpoint connection. The text builder and the HTML
 * builder each render that same model. The HTML version fills placeholders in an embedded
 * template, while the text version pads labels into aligned columns.
 */
using VALRITO.Libraries.Agents.Models;
using VALRITO.Libraries.Api;
using VALRITO.Libraries.Common.Assemblies;
using VALRITO.Libraries.Models.Generic.Artifacts;
using VALRITO.Libraries.Service.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;

namespace VALRITO.Libraries.Agents.Helpers
{
    internal class SourceInformationHelper
    {
        internal static void WriteSourceInformation(IServiceSettings _settings, string _version, List<ApiConnection> _apiConnections)
        {
            // The folder is that of the process's main executable, not of this library, so both
            // files land next to the host program.
            string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            SourceInformationModel SIM = GenerateModel(_settings, _version, _apiConnections, path);
            string textContent = GenerateTextFileContent(SIM);
            // Both files are overwritten on every call.
            WriteToFile(Path.Combine(path, "README.txt"), textContent);

            string htmlContent = SourceInformationHelper.GenerateHtmlFileContent(SIM);
            WriteToFile(Path.Combine(path, "README.html"), htmlContent);
        }

        internal static SourceInformationModel GenerateModel(IServiceSettings _settings, string _version, List<ApiConnection> _apiConnections, string _path)
        {
            SourceInformationModel SIM = new SourceInformationModel()
            {
                AgentType = _settings.ServiceName,
                MachineName = Environment.MachineName,
                LastStarted = DateTime.Now.ToString(),
                Folder = _path,
                Environment = _settings.Environment,
                DebugFlag = _settings.EnableDebugOutput,
                Version = _version.ToString(),
            };

            // Each connection gets the same name, "ServiceName on MachineName", and a fixed
            // polling interval of 60. `Description` is left null.
            foreach (var api in _apiConnections)
            {
                SourceInformationConnection sic = new SourceInformationConnection()
                {
                    Name = _settings.ServiceName + " on " + Environment.MachineName,
                    PollingInterval = 60,
                    Uri = api.Uri,
                    XApiKey = api.XApiKey
                };
                SIM.Connections.Add(sic);
            }

            return SIM;
        }

        internal static void WriteToFile(string filePath, string content)
        {
            System.IO.File.WriteAllText(filePath, content);
        }

        internal static string GenerateHtmlFileContent(SourceInformationModel sim)
        {
            // The template is read from a resource embedded in this library's assembly. Each
            // `{{Name}}` placeholder is then replaced case-insensitively; braces that do not form
            // a quantifier are matched literally.
            var html = EmbeddedResources.GetString($"VALRITO.Libraries.Agents.Templates.SourceInformationTemplate.cshtml", Assembly.GetAssembly(typeof(SourceInformationHelper)));

            int run = 1;
            StringBuilder stringBuilder = new StringBuilder();

            html = Regex.Replace(html, "{{AgentType}}", sim.AgentType ?? string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "{{MachineName}}", sim.MachineName ?? string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "{{LastStarted}}", sim.LastStarted ?? string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "{{Folder}}", sim.Folder ?? string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "{{Environment}}", sim.Environment ?? string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "{{Version}}", sim.Version ?? string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);

            // Connections are numbered from 1 in list order. With two connections, the output has
            // blocks headed "Connection #1" and "Connection #2".
            foreach (SourceInformationConnection sc in sim.Connections)
            {
                string qa = sc.GenerateQuickAdd();
                stringBuilder.AppendLine($@"<h3>Connection #{run}</h3>
    <table>
        <tr>
            <td>Quick Add</td>
            <td><pre><code>{qa}</code></pre></td>
        </tr>
        <tr>
            <td>Service URI</td>
            <td>{sc.Uri}</td>
        </tr>
        <tr>
            <td>Authentication Key</td>
            <td>{sc.XApiKey}</td>
        </tr>
    </table>");
                run++;
            }

            // All connection blocks replace a single placeholder. With no connections it becomes
            // an empty string.
            html = Regex.Replace(html, "{{%Connections%}}", stringBuilder.ToString(), RegexOptions.Multiline | RegexOptions.IgnoreCase);

            string checkedValue = sim.DebugFlag ? "checked" : string.Empty;
            // Shows a disabled checkbox, checked only when the flag is true, followed by the text
            // True or False.
            html = Regex.Replace(html, "{{%DebugFlag%}}", $@"<input type=""checkbox"" {checkedValue} disabled> {sim.DebugFlag}", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            return html;
        }

        internal static string GetEmbeddedResource(string ns, string res)
        {
            // The resource name is the two parts joined with a dot. For example, ns "A.B" and res
            // "T.cshtml" give "A.B.T.cshtml". Unlike the HTML template lookup, this uses the
            // executing assembly.
            using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(ns + "." + res)))
            {
                return reader.ReadToEnd();
            }
        }

        internal static string GenerateTextFileContent(SourceInformationModel sim)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("# This file is auto generated on startup");
            // Header values are wrapped in single quotes and aligned to a 20-character column.
            // Connection lines below use 21 characters and no quotes.
            stringBuilder.AppendLine(PadString("Agent Type", sim.AgentType, 20, "'"));
            stringBuilder.AppendLine(PadString("Machine Name", sim.MachineName, 20, "'"));
            stringBuilder.AppendLine(PadString("Last Started", sim.LastStarted, 20, "'"));
            stringBuilder.AppendLine(PadString("Folder", sim.Folder, 20, "'"));
            stringBuilder.AppendLine(PadString("Environment", sim.Environment, 20, "'"));
            stringBuilder.AppendLine(PadString("Debug flag", sim.DebugFlag.ToString(), 20, "'"));
            stringBuilder.AppendLine(PadString("Version", sim.Version, 20, "'"));
           
            int run = 1;
            foreach (SourceInformationConnection sc in sim.Connections)
            {
                stringBuilder.AppendLine("");
                // The post-increment makes the first heading #1.
                stringBuilder.AppendLine($"-- API Connection: #{run++} --");
                stringBuilder.AppendLine(PadString("Service URI", sc.Uri, 21));
                stringBuilder.AppendLine(PadString("Authentication Key", sc.XApiKey, 21));
                // This is the same JSON that `GenerateQuickAdd` produces for the connection.
                stringBuilder.AppendLine(PadString("Quick Add", Newtonsoft.Json.JsonConvert.SerializeObject(sc), 21));
            }

            stringBuilder.AppendLine("");
            stringBuilder.Append(
@"










# In order to use this Monitoring agent from Gallerel Web Client you must create a Monitor Agent Configuration that points to one of the API Connections listed above:
1. Add/Modify a Monitoring Agent Configuration: https://docs.vendor.example/Documentation/Administration?doc=/2.%20Monitor%20Management/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent
    1.1 Use the Quick Add information to get you started with ease or add it from the Gallerel Install and Update tool
2.  Enter a polling interval for this source. A short poll interval might affect performance, tune this setting according to your needs and resources.
3.  Save
4. Use the Remote Configuration to configure the Monitoring Agent: https://docs.vendor.example/Documentation/Administration?doc=/2.%20Monitor%20Management/2.%20Monitor%20Agents/Features/Add%20or%20manage%20Monitor%20Agent
5. Create Monitor Views for your business/stakeholders: https://docs.vendor.example/Documentation/Administration?doc=/2.%20Monitor%20Management/1.%20Monitor%20Views/Features/Add%20or%20manage%20Monitor%20View
6. Stay secure and efficient, make sure to update to the latest version of the Monitoring Agent at all times


Send feedback and bug reports to:
support@vendor.example");

            return stringBuilder.ToString();
        }

        private static string PadString(string title, string value, int spaceLength, string fnuttValue = "")
        {
            // Pads the title to `spaceLength` characters after the colon. For example, "Agent
            // Type" (10 characters) with 20 gets 10 spaces, giving "Agent Type:           'x'". A
            // title longer than `spaceLength` makes the count negative, and the string constructor
            // throws.
            return $"{title}: {new string(' ', spaceLength - title.Length)}{fnuttValue}{value}{fnuttValue}";
        }
    }
}
