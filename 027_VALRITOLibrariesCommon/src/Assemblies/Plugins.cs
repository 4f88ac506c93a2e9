using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VALRITO.Libraries.Common.Assemblies
{
    /// <summary>
    /// A plugin that could not be loaded: the file, the type (or the file name when the file itself
    /// could not be read) and what went wrong.
    /// </summary>
    public class PluginLoadingError
    {
        public string Filename { get; set; }
        public string Instance { get; set; }
        public Exception Exception { get; set; }
    }

    public static class Plugins
    {
        /// <summary>
        /// Loads every file in the folder that matches the pattern and makes one instance of each
        /// non-abstract class in it that is a T. A file or type that fails is left out and
        /// told in errors, so one broken plugin does not stop the others.
        /// </summary>
        public static List<T> GetPluginsSafe<T>(string folder, out List<PluginLoadingError> errors, string searchPattern = "*.dll")
        {
            var plugins = new List<T>();
            errors = new List<PluginLoadingError>();

            foreach (var file in Directory.GetFiles(folder, searchPattern))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception e)
                {
                    errors.Add(new PluginLoadingError { Filename = file, Instance = Path.GetFileName(file), Exception = e });
                    continue;
                }

                foreach (var type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)))
                {
                    try
                    {
                        plugins.Add((T)Activator.CreateInstance(type));
                    }
                    catch (Exception e)
                    {
                        errors.Add(new PluginLoadingError { Filename = file, Instance = type.FullName, Exception = e });
                    }
                }
            }

            return plugins;
        }
    }

    public static class EmbeddedResources
    {
        /// <summary>
        /// The text of the named manifest resource of the assembly, or null when it has none.
        /// </summary>
        public static string GetString(string resourceName, Assembly assembly)
        {
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
