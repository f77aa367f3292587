/*
 * Reads a name, command, parameters and delimiter from plugin settings, then for a non-empty
 * selection of browser nodes checks out each sound bank's object bank into one new change list.
 * The file paths of the banks that checked out are joined by the delimiter and appended to the
 * parameters passed to an external command. Init must run before Process, since Process reads the
 * fields Init sets.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Diagnostics;
using Rave.Plugins.Infrastructure;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Instance;
using Rave.Types;
using Rave.Types.Infrastructure;
using Rave.Types.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Utils;
using Rave.ObjectBrowser.Infrastructure;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Solvitra.AssetManager.Interfaces;
using rageUsefulCSharpToolClasses;


namespace Rave.ObjectExport
{
	public class ObjectExport : IRAVEObjectBrowserPlugin 
	{
		string m_Name = null;
		string m_Command = null;
        string m_Parameters = null;
        string m_Delimiter = null;

		#region IRAVEPlugin Implementation

		public string GetName()
		{
			return m_Name;
		}

		public bool Init(XmlNode settings)
		{
			foreach(XmlNode node in settings.ChildNodes)
			{
				switch(node.Name)
				{
					case "Name":
					{
						m_Name = node.InnerText;
						break;
					}
					case "Command":
				    {
                        m_Command = node.InnerText;
						break;
                    }
                    case "Parameters":
                    {
                        m_Parameters = node.InnerText;
                        break;
                    }
                    case "Delimiter":
                    {
                        m_Delimiter = node.InnerText;
                        // An empty Delimiter element becomes one space; with no Delimiter element
                        // the field stays null and paths are appended with no separator.
                        if (m_Delimiter == "")
                        {
                            m_Delimiter = " ";
                        }
                        break;
                    }
				}
			}

			return true;
		}

		public void Shutdown()
		{
		}

		#endregion

		#region IRAVEObjectBrowserPlugin Implementation

		public void Process(ArrayList nodes)
		{
			// An empty selection returns before a change list is created or the command runs.
			if (nodes.Count == 0)
			{
				return;
            }

            StringBuilder filePaths = new StringBuilder();
            // A single change list is shared by every checkout in this call.
            IChangeList changeList = RaveInstance.AssetManager.CreateChangeList("Object Export Plugin");

            foreach (BaseNode node in nodes)
            {
                SoundBankNode soundBank = (node as SoundBankNode);
                if (soundBank != null) 
				{
                    // If checkout throws, the path is not appended, the error is reported and the
                    // loop goes on.
                    try
                    {
                        soundBank.ObjectBank.Checkout(changeList.NumberAsString, false);
                        filePaths.Append(soundBank.ObjectBank.FilePath);
                        filePaths.Append(m_Delimiter);
                    }
                    catch (Exception e)
                    {
                        ErrorManager.HandleError(e, false);
                    }
                }
            }
            rageStatus status;
            // Parameters and paths are joined with no separator: "-x " with delimiter " " and
            // banks a.xml, b.xml gives "-x a.xml b.xml ", with a trailing delimiter.
            new rageExecuteCommand(m_Command, m_Parameters + filePaths.ToString(), out status);
            // Only success is reported here.
            if ( status.Success() )
            {
                ErrorManager.HandleInfo("Object Export plugin finished successfully", false);
            }
		}

		#endregion
	}
}
