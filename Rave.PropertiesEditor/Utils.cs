/*
 * Maps each object type name to an icon file path: the type's own icon, else the nearest
 * ancestor's icon found by walking InheritsFrom, else default.ico, plus a "TemplateInstance"
 * entry. Paths are built by plain string concatenation, so baseIconPath must already end with a
 * separator, e.g. "Icons\" + "Sound" + ".ico" gives "Icons\Sound.ico".
 */
using System.Collections.Generic;
using System.IO;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
namespace Rave.PropertiesEditor
{
    public class Utils
    {
        public static Dictionary<string,  string> CreateTypeIconList(string baseIconPath, ITypeDefinitions typeDefs)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            string defaultIconPath = baseIconPath + "default.ico";
            // With no object types the dictionary comes back empty, without even the
            // TemplateInstance entry.
            if (typeDefs.ObjectTypes != null)
            {
                ITypeDefinition[] objectTypes = typeDefs.ObjectTypes;
                for (int i = 0; i < objectTypes.Length; i++)
                {
                    ITypeDefinition typeDefinition = objectTypes[i];
                    // Dictionary.Add throws on a repeated key, so duplicate type names in
                    // ObjectTypes raise an exception.
                    if (File.Exists(baseIconPath + typeDefinition.Name + ".ico"))
                    {
                        dictionary.Add(typeDefinition.Name, baseIconPath + typeDefinition.Name + ".ico");
                    }
                    else
                    {
                        bool foundAncestorIcon = false;
                        if (typeDefinition.InheritsFrom != null)
                        {
                            // Climbs one parent at a time, resolving each through its own
                            // TypeDefinitions, until a lookup returns null; the first ancestor
                            // with an existing icon wins, so a parent's icon beats a
                            // grandparent's.
                            for (ITypeDefinition ancestor = typeDefinition.TypeDefinitions.FindTypeDefinition(typeDefinition.InheritsFrom); ancestor != null; ancestor = ancestor.TypeDefinitions.FindTypeDefinition(ancestor.InheritsFrom))
                            {
                                string ancestorIconPath = baseIconPath + ancestor.Name + ".ico";
                                if (File.Exists(ancestorIconPath))
                                {
                                    foundAncestorIcon = true;
                                    dictionary.Add(typeDefinition.Name, ancestorIconPath);
                                    break;
                                }
                            }
                        }
                        if (!foundAncestorIcon)
                        {
                            dictionary.Add(typeDefinition.Name, defaultIconPath);
                        }
                    }
                }
                // If an object type is already named TemplateInstance, that key exists and this
                // Add throws.
                if (File.Exists(baseIconPath + "TemplateInstance.ico"))
                {
                    dictionary.Add("TemplateInstance", baseIconPath + "TemplateInstance.ico");
                }
                else
                {
                    dictionary.Add("TemplateInstance", defaultIconPath);
                }
            }
            return dictionary;
        }
    }
}
