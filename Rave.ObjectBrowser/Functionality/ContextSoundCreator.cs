/*
 * Replaces a sound in the object browser with a ContextSound that takes over the sound's name and
 * uses the renamed original as its default. The bank is checked out first if needed. The original
 * is then renamed with a "_default" suffix and a counter until the name is free, and the rename is
 * passed to the mute/solo manager. A ContextSound is then created under the old name, in the same
 * bank and virtual folder. Any exception is reported as info and gives null.
 */
using System;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Instance;
using Rave.Types.Infrastructure.Enums;
using ModelLib;
using ModelLib.Extentions;
using Models;
using ObjectRef = ModelLib.ObjectRef;
using Rave.Utils;
using Rave.MuteSoloManager;
namespace Rave.ObjectBrowser.Functionality
{
    public class ContextSoundCreator
    {
        public IObjectInstance ReplaceWithContextSound(SoundNode soundNode)
        {
            // The sound sits either directly under its bank or one level deeper, as under a
            // virtual folder.
            var parentBank = soundNode.Parent as SoundBankNode ??
                             soundNode.Parent.Parent as SoundBankNode;
            var soundOldName = soundNode.ObjectInstance.Name;

            if (!soundNode.ObjectInstance.Bank.IsCheckedOut)
            {
                // Checkout can leave the old node stale, so the bank found before checkout is used
                // to look the node up again by name.
                soundNode.ObjectInstance.Bank.Checkout(false);
                //refresh sound node
                soundNode = ctrlObjectBrowser.FindSoundNode(parentBank, soundOldName);
            }
       
            
            string virtualFolder = null;
            var virtualParent = soundNode.Parent as VirtualFolderNode;
            if (virtualParent != null)
            {
                // The new object goes into the same virtual folder as the sound it replaces; this
                // stays null at bank level.
                virtualFolder = virtualParent.ObjectName;
            }

            var name = soundOldName + "_default";
            try
            {
                int count = 1;
                // The "_00" format gives "_01", "_02" and so on: "Foo_default" taken becomes
                // "Foo_default_01", then on a further collision the "_01" is swapped for "_02".
                while (ObjectInstance.CheckForNameAndHashCollision(name, parentBank.Episode))
                {
                    if (count == 1)
                    {
                        name += count.ToString("_00");
                    }
                    else
                    {
                        name = name.Replace((count - 1).ToString("_00"), count.ToString("_00"));
                    }
                    count++;
                }
                
                soundNode.ObjectInstance.Rename(name);
                MuteSoloManager.MuteSoloManager.Instance.Rename(soundNode.ObjectName, soundNode.ObjectInstance.TypeName, name);
                soundNode.ObjectName = name;
                parentBank.RecreateSoundNodes();

                var objectListKey = new ObjectLookupId(parentBank.Type, parentBank.Episode);
                // The original has already been renamed here, so this only fails if another object
                // holds the old name or its hash.
                var exists = ObjectInstance.CheckForNameAndHashCollision(soundOldName, parentBank.Episode);
                
                if (exists)
                {
                    ErrorManager.HandleInfo("An object named " + soundOldName + " already exists, or hash is in use.", false);
                    return null;
                }

                var typeDef = soundNode.ObjectInstance.TypeDefinitions.FindTypeDefinition("ContextSound");

   
                var newContext = TypeUtils.GenerateNewObjectInstance(parentBank.ObjectBank,
                 soundOldName, virtualFolder, RaveInstance.ObjectLookupTables[objectListKey], typeDef);
                TypeUtils.ReportNewObjectCreated(newContext);
                var context = newContext.Node.DeserializeToModel<ContextSound>();
                // The default sound points at the renamed original by its new name.
                context.DefaultSound = new ObjectRef() { Reference = name };

                // The edited model is serialized back into the node before marking it dirty, so
                // the reference is kept.
                newContext.Node = context.SerialializeToNode<ContextSound>();
                newContext.MarkAsDirty();
                parentBank.RecreateSoundNodes();


                return newContext;

            }
            catch (Exception e)
            {
                ErrorManager.HandleInfo("Insert Context Sound Failed: " + e.Message, false);
                return null;

            }
           
        }
    }
}
