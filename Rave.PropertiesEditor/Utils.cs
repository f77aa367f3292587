using System.Collections.Generic;
using System.IO;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
namespace Rave.PropertiesEditor
{
    public class Utils
    {
        /// <summary>
        /// Builds a map from object type name to icon path: the type's own icon, else the nearest
        /// ancestor's icon, else default.ico. A duplicate type name, or a type literally named
        /// "TemplateInstance", makes Dictionary.Add throw. If ObjectTypes is null the map comes
        /// back empty, with no TemplateInstance entry.
        /// </summary>
        public static Dictionary<string,  string> CreateTypeIconList(string baseIconPath, ITypeDefinitions typeDefs)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Used as the fallback without checking that default.ico exists.
            string text = baseIconPath + "default.ico";
            if (typeDefs.ObjectTypes != null)
            {
                ITypeDefinition[] objectTypes = typeDefs.ObjectTypes;
                for (int i = 0; i < objectTypes.Length; i++)
                {
                    ITypeDefinition typeDefinition = objectTypes[i];
                    // Paths are joined by plain concatenation, so baseIconPath must end with a
                    // separator.
                    if (File.Exists(baseIconPath + typeDefinition.Name + ".ico"))
                    {
                        string value = baseIconPath + typeDefinition.Name + ".ico";
                        dictionary.Add(typeDefinition.Name, value);
                    }
                    else
                    {
                        bool flag = false;
                        if (typeDefinition.InheritsFrom != null)
                        {
                            // Walks up the InheritsFrom chain until a lookup returns null. The
                            // loop has no cycle guard, so the chain must end.
                            for (ITypeDefinition typeDefinition2 = typeDefinition.TypeDefinitions.FindTypeDefinition(typeDefinition.InheritsFrom); typeDefinition2 != null; typeDefinition2 = typeDefinition2.TypeDefinitions.FindTypeDefinition(typeDefinition2.InheritsFrom))
                            {
                                string text2 = baseIconPath + typeDefinition2.Name + ".ico";
                                if (File.Exists(text2))
                                {
                                    flag = true;
                                    dictionary.Add(typeDefinition.Name, text2);
                                    // Stop at the nearest ancestor that has an icon, so closer
                                    // ancestors win over more distant ones.
                                    break;
                                }
                            }
                        }
                        if (!flag)
                        {
                            dictionary.Add(typeDefinition.Name, text);
                        }
                    }
                }
                // TemplateInstance is not among ObjectTypes, so it gets its own entry, with the
                // same default fallback.
                if (File.Exists(baseIconPath + "TemplateInstance.ico"))
                {
                    string value = baseIconPath + "TemplateInstance.ico";
                    dictionary.Add("TemplateInstance", value);
                }
                else
                {
                    dictionary.Add("TemplateInstance", text);
                }
            }
            return dictionary;
        }
    }
}
