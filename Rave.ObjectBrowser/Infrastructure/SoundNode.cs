using System.Collections;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A tree node standing for one object of a bank.
    /// </summary>
    public class SoundNode : BaseNode
    {
        public SoundNode(IObjectInstance objectInstance, Hashtable iconMap)
            : base(objectInstance.Name, objectInstance.Episode, objectInstance.Type, iconMap)
        {
            ObjectInstance = objectInstance;
            SelectedImageIndex = ImageIndex = GetBaseIconIndex();
        }

        public IObjectInstance ObjectInstance { get; private set; }

        /// <summary>
        /// The icon of the object's type.
        /// </summary>
        public override int GetBaseIconIndex()
        {
            return GetIconIndexForTypeName(ObjectInstance.TypeName);
        }

        public override string GetTypeDescription()
        {
            return ObjectInstance.TypeName;
        }
    }
}
