namespace Rave.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using global::Rave.Utils;

    /// <summary>
    /// The plug-in list the program's start hands to PluginManager (named by Configuration.PluginList):
    /// <code>
    /// &lt;Plugins&gt;
    ///   &lt;Plugin path="Rave.Plugins.dll" type="Rave.ObjectExport.ObjectExport"&gt;&lt;Name&gt;...&lt;/Name&gt;(the settings its Init reads)&lt;/Plugin&gt;
    /// &lt;/Plugins&gt;
    /// </code>
    /// "{DepotRoot}" in the list stands for the local root of the workspace (Configuration.DepotRoot),
    /// and a relative plug-in path is taken from the program's folder.
    /// </summary>
    public static class PluginList
    {
        /// <summary>
        /// The plug-in nodes of the list file.
        /// </summary>
        public static IEnumerable<XmlNode> Load(string path)
        {
            string text = Regex.Replace(File.ReadAllText(path), "{DepotRoot}", (Configuration.DepotRoot ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
            var document = new XmlDocument();
            document.LoadXml(text);

            List<XmlNode> pluginNodes = document.DocumentElement.SelectNodes("Plugin").Cast<XmlNode>().ToList();
            foreach (XmlNode pluginNode in pluginNodes)
            {
                XmlAttribute pluginPath = pluginNode.Attributes["path"];
                if (!pluginPath.Value.StartsWith("//") && !Path.IsPathRooted(pluginPath.Value))
                {
                    pluginPath.Value = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, pluginPath.Value));
                }
            }
            return pluginNodes;
        }
    }
}
