/*
 * Pairs an object name with the bank it came from, so the name can be looked up again later in
 * that bank. The bank is held as an IXmlBank and cast at each call to an object bank or a template
 * bank. Lookups return null when the cast fails.
 */
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.HierarchyBrowser
{
    public class HistoryObject
    {
        #region Fields (2) 

        private string _name;
        private Rave.Types.Infrastructure.Interfaces.ObjectBanks.IXmlBank _xmlBank;

        #endregion Fields 

        #region Constructors

        public HistoryObject(string objectName, Rave.Types.Infrastructure.Interfaces.ObjectBanks.IXmlBank objectBank)
        {
            Name = objectName;
            Bank = objectBank;
        }

        #endregion 

        #region Properties (2) 

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        public IXmlBank Bank
        {
            get { return _xmlBank; }
            set { _xmlBank = value; }
        } 

        #endregion Properties 

        #region Methods (5)

        // Public Methods (5) 



        public ITemplateBank GetTemplateBank()
        {
            return Bank as ITemplateBank;
        }

        public IObjectBank GetObjectBank()
        {
            return Bank as IObjectBank;
        }

        /// <summary>
        /// The object-bank interface is tried first, so a bank that implements both interfaces
        /// gives an object instance, not a template. A null result from that lookup is returned as
        /// it is, with no fallback to the template bank. Null is returned if neither cast works.
        /// </summary>
        public object GetObject()
        {
            IObjectBank objectBank = GetObjectBank();
            if (null != objectBank)
            {
                return objectBank.FindObjectInstance(Name);
            }

            ITemplateBank templateBank = GetTemplateBank();
            if (null != templateBank)
            {
                return templateBank.FindTemplate(Name);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the bank is not an object bank. Unlike GetObject, it does not fall
        /// back to templates.
        /// </summary>
        public IObjectInstance GetObjectInstance()
        {
            IObjectBank objectBank = GetObjectBank();            
            return objectBank==null?null:objectBank.FindObjectInstance(Name);
        }

        public ITemplate GetTemplate()
        {
            ITemplateBank templateBank = GetTemplateBank();
            return templateBank == null ? null : templateBank.FindTemplate(Name);
        }  

        #endregion Methods 
    }
}
