/*
 * A tree node for a file under a bank or bank folder, typed by its file extension when it is
 * built. Paths come from the parent: the object path joins the parent's object path with the file
 * name, and the built path joins the parent's built path with the name minus its extension.
 * LockForEditing and TryToLock are passed to the enclosing bank node that FindParentBankNode
 * returns, while the node itself reports that it is not lockable.
 */
using System.IO;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using System;

namespace Rave.WaveBrowser.Infrastructure.Nodes
{
    #region WaveNodeType Enum

    public enum WaveNodeType
    {
        Wave,
        Midi,
        Text,
        Grn
    }

    #endregion

    public class WaveNode : EditorTreeNode
    {
        #region Constants

        /// <summary>
        /// Returned by GetBaseIconIndex whatever the Type or browser is.
        /// </summary>
        private const int BASE_IMAGE_INDEX = 16;

        #endregion

        #region Private Variables

        private WaveNodeType _type;

        #endregion

        #region Constructors

        public WaveNode( IActionLog actionLog, string strDisplayName,
            IWaveBrowser waveBrowser ) :
            base( actionLog, strDisplayName, waveBrowser )
        {
            // Upper-casing first makes the match ignore case, so "kick.wav" and "KICK.Wav" both
            // give ".WAV".
            string strUpperCase = Path.GetExtension(GetObjectName().ToUpper());

            switch (strUpperCase)
            {
                case ".WAV":
                    Type = WaveNodeType.Wave;
                    break;
                case ".MID":
                    Type = WaveNodeType.Midi;
                    break;
                case ".TXT":
                    Type = WaveNodeType.Text;
                    break;
                case ".GRN":
                    Type = WaveNodeType.Grn;
                    break;
                // Any other extension, including none, is treated as Wave.
                default:
                    Type = WaveNodeType.Wave;
                    break;
            }
        }

        #endregion

        #region Properties

        public WaveNodeType Type
        {
            get { return _type; }
            private set { _type = value; }
        }

        #endregion

        #region Methods

        
        /// <summary>
        /// Throws rather than returning null when there is no bank ancestor, so callers get either
        /// a path or an exception.
        /// </summary>
        public string GetBankPath()
        {
            BankNode bankNode = FindParentBankNode(this);
            if (null == bankNode)
            {
                throw new Exception("Failed to find parent bank node for wave node: " + Name);
                
            }
            else
            {
                return bankNode.GetBankPath();
            }            
        }

        public override int GetBaseIconIndex(IWaveBrowser waveBrowser)
        {
            return BASE_IMAGE_INDEX;
        }
        
        /// <summary>
        /// For example, a parent built path of "sfx\guns" and an object name of "shot.wav" give
        /// "sfx\guns\shot". An empty parent result, or a parent that is not an EditorTreeNode,
        /// gives just "shot".
        /// </summary>
        public override string GetBuiltPath()
        {
            EditorTreeNode parentNode = Parent as EditorTreeNode;
            if (null != parentNode)
            {
                // try and get the built name
                string strBuiltName = parentNode.GetBuiltPath();

                // if none is specified then we've hit a top bank node or a preset folder node
                if (string.IsNullOrEmpty(strBuiltName))
                {
                    return Path.GetFileNameWithoutExtension(GetObjectName());
                }
                else
                {
                    return strBuiltName + @"\" + Path.GetFileNameWithoutExtension(GetObjectName());
                }
            }
            return Path.GetFileNameWithoutExtension(GetObjectName());
        }
        
        /// <summary>
        /// Only BankNode and BankFolderNode parents are accepted. Any other parent, or no parent at
        /// all, throws.
        /// </summary>
        public override string GetObjectPath()
        {
            BankNode bankNode = Parent as BankNode;
            if (null != bankNode)
            {
                return Path.Combine(bankNode.GetObjectPath(), GetObjectName());
            }
            else
            {
                BankFolderNode bankFolderNode = Parent as BankFolderNode;
                if (null != bankFolderNode)
                {
                    return Path.Combine(bankFolderNode.GetObjectPath(), GetObjectName());
                }
                
                throw new Exception("Unknown parent node type");
            }
        }
        
        public override string GetTypeDescription()
        {
            return @"Wave";
        }

        public string GetWaveName()
        {
            // The name without its extension is passed through the browser's FormatGameString.
            return m_waveBrowser.FormatGameString( Path.GetFileNameWithoutExtension(GetObjectName()));
        }
        
        public override bool IsNodeTypeLockable()
        {
            return false;
        }
                
        public override bool LockForEditing()
        {
            // With no bank ancestor this returns false. Otherwise it returns the bank's own lock
            // result.
            BankNode bankNode = FindParentBankNode(this);
            if (null != bankNode)
            {
                return bankNode.LockForEditing();
            }
            return false;
        }
        
        public override string ToString()
        {
            // Inherits GetObjectPath's behaviour, so it throws when the parent is of an
            // unsupported type.
            return GetObjectPath();
        }
        
        public override bool TryToLock()
        {
            BankNode bankNode = FindParentBankNode(this);
            // Short-circuiting keeps TryToLock from being called on null when there is no bank
            // ancestor.
            return null != bankNode && bankNode.TryToLock();
        }

        /// <summary>
        /// Does nothing, so any lock taken on the parent bank through this node stays held.
        /// </summary>
        public override void Unlock()
        {
        }
        #endregion
    }
}
