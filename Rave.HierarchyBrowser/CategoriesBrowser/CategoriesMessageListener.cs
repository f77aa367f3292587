using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using rage.ToolLib;
using rage.ToolLib.Reader;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;

using Rave.HierarchyBrowser.Infrastructure.Interfaces;
using Rave.Instance;
using Rave.RemoteControl.Infrastructure.Enums;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;

namespace Rave.HierarchyBrowser.CategoriesBrowser
{
    #region ICategoriesMessageListener

    /// <summary>
    /// Processes metrics sent from the game.
    /// </summary>
    public class CategoriesMessageListener : ICategoriesMessageListener
    {
        #region Constructors

        public CategoriesMessageListener()
        {
            this.CategoryProperties = new Dictionary<string, IDictionary<string, float>>();
            this.categoryNameHashes = new Dictionary<uint, string>();
            this.propertyNameHashes = new Dictionary<uint, string>();

            // Initialize the lookup.
            var id = new Types.Infrastructure.Structs.ObjectLookupId("CATEGORIES", "BASE");
            // This throws if the lookup table has no CATEGORIES/BASE entry.
            this.lookup = RaveInstance.ObjectLookupTables[id];

            // Create name hashes.
            foreach (var name in this.lookup.Keys)
            {
                // Category names are keyed by their hash because the game sends hashes, not names.
                // If two names share a hash, the later one wins.
                var hash = new Hash { Value = name };
                uint key = hash.Key;
                this.categoryNameHashes[key] = name;
            }

            // Get the base category type.
            var typedBaseCategory = this.lookup.Values.First() as ITypedObjectInstance;
            if (null == typedBaseCategory)
            {
                throw new Exception("Expected object of type ITypedObjectInstance");
            }

            // Create property name hashes.
            foreach (IFieldDefinition field in typedBaseCategory.TypeDefinition.Fields)
            {
                // Only simple fields can appear in messages; other field kinds are never
                // resolvable from a hash.
                var simpleFieldDefinition = field as ISimpleFieldDefinition;
                if (null != simpleFieldDefinition)
                {
                    string name = simpleFieldDefinition.Name;
                    var hash = new Hash { Value = name };
                    this.propertyNameHashes[hash.Key] = name;
                }
            }
        }

        #endregion // Constructors

        #region Events

        public event Action HeaderReceived;

        public event Action UpdateReceived;

        #endregion // Events

        #region Public Properties

        public IDictionary<string, IDictionary<string, float>> CategoryProperties { get; private set; }

        #endregion // Public Properties

        #region Public Methods

        public void ReceiveMessage(RemoteControlCommandEnums command, byte[] payload, bool isBigEndian)
        {
            // Only handle rave category update messages.
            if (command != RemoteControlCommandEnums.RAVECATEGORYUPDATEHEADER &&
                command != RemoteControlCommandEnums.RAVECATEGORYUPDATE)
            {
                return;
            }

            // Gives up after three seconds instead of blocking the network thread; the message is
            // then dropped, not queued.
            if (!Monitor.TryEnter(this, 3000))
            {
                return;
            }

            try
            {
                // Only one message is decoded at a time. Any message arriving while a decode is in
                // progress is discarded, so a burst of updates keeps only the first.
                if (this.isRunning)
                {
                    return;
                }
                this.isRunning = true;
            }
            finally
            {
                Monitor.Exit(this);
            }

            // Copy the data and receive it asynchronously to avoid holding up the network.
            this.buffer = new byte[payload.Length];
            Array.Copy(payload, this.buffer, payload.Length);

            var t = new Thread(() => this.ProcessData(command, isBigEndian));
            t.Start();
        }

        #endregion // Public Methods

        #region Private Methods

        void ProcessData(RemoteControlCommandEnums command, bool isBigEndian)
        {
            // Process the appropriate message type.
            switch (command)
            {
                case RemoteControlCommandEnums.RAVECATEGORYUPDATEHEADER:
                    this.ReceiveHeader(this.buffer, isBigEndian);
                    break;
                case RemoteControlCommandEnums.RAVECATEGORYUPDATE:
                    this.ReceiveUpdate(this.buffer, isBigEndian);
                    break;
            }

            // Reset the semaphore.
            this.isRunning = false;
        }

        /// <summary>
        /// Receives the header packet for rave category updates.
        /// </summary>
        void ReceiveHeader(byte[] payload, bool isBigEndian)
        {
            // Prepare the reader.
            var mem = new MemoryStream(payload);
            var reader = new BinaryReader(mem, isBigEndian);

            // First thing in the payload is the number of static categories that are to be monitored.
            uint categoryCount = reader.ReadUInt();

            // Next, retrieve the number of properties that are to follow the static categories.
            uint count = reader.ReadUInt();

            // Each category and property is sent as a four byte hash, so the counts must fit in the payload.
            ulong remaining = (ulong)Math.Max(0L, mem.Length - mem.Position);
            // Widening to ulong before adding and multiplying keeps a huge count from wrapping
            // past the check. For example, 3 categories and 5 properties need 32 bytes after the
            // two counts.
            if (((ulong)categoryCount + count) * 4UL > remaining)
            {
                return;
            }

            // State is replaced only after the size check passes, so a short header leaves the
            // previous layout in place.
            this.CategoryProperties.Clear();
            this.staticCategoryCount = categoryCount;
            this.propertyCount = count;

            // Prepare arrays.
            this.categoryNames = new string[this.staticCategoryCount];
            this.propertyNames = new string[this.propertyCount];

            // Read property names.
            var map = new Dictionary<string, float>();
            for (int i = 0; i < this.propertyCount; ++i)
            {
                // Use the hash to retrieve the property name.
                uint hash = reader.ReadUInt();
                string name;
                if (!this.propertyNameHashes.TryGetValue(hash, out name))
                {
                    // An unknown property hash abandons the header. The categories have already
                    // been cleared, so the layout is dropped and updates are ignored until the
                    // next header.
                    this.categoryNames = null;
                    this.propertyNames = null;
                    return;
                }

                this.propertyNames[i] = name;
                // Add throws if two hashes resolve to the same name.
                map.Add(name, 0.0f);
            }

            // Then immediately we follow up with the names of the categories.
            for (int i = 0; i < this.staticCategoryCount; ++i)
            {
                // Use the hash to retrieve the category name.
                uint hash = reader.ReadUInt();
                string name;
                if (!this.categoryNameHashes.TryGetValue(hash, out name))
                {
                    // Unknown categories share the single key "(unknown)". Repeats overwrite each
                    // other's map, while categoryNames still keeps one slot per hash.
                    name = "(unknown)";
                }

                this.categoryNames[i] = name;

                // Create the category property map.
                this.CategoryProperties[name] = new Dictionary<string, float>(map, StringComparer.OrdinalIgnoreCase);
            }

            // Raise the event
            this.HeaderReceived.Raise();
        }

        /// <summary>
        /// Receives updated rave category information.
        /// </summary>
        void ReceiveUpdate(byte[] payload, bool isBigEndian)
        {
            // Updates are only meaningful once a header has described their layout.
            if (null == this.categoryNames || null == this.propertyNames ||
                (ulong)this.staticCategoryCount * this.propertyCount * 4UL > (ulong)payload.Length)
            {
                return;
            }

            // Prepare the reader.
            var mem = new MemoryStream(payload);
            var reader = new BinaryReader(mem, isBigEndian);

            // Read the properties for each category.
            for (int i = 0; i < this.staticCategoryCount; ++i)
            {
                string category = this.categoryNames[i];
                // Entries come from the last header. Duplicate "(unknown)" names resolve to the
                // same map.
                var categoryProperties = this.CategoryProperties[category];

                for (int j = 0; j < this.propertyCount; ++j)
                {
                    // The layout is category-major: every property of category 0 comes first, then
                    // every property of category 1, and so on.
                    float val = reader.ReadFloat();
                    string property = this.propertyNames[j];
                    categoryProperties[property] = val;
                }
            }

            // Raise the event.
            this.UpdateReceived.Raise();
        }

        #endregion // Private Methods

        #region Variables

        readonly IDictionary<string, IObjectInstance> lookup;
        readonly IDictionary<uint, string> categoryNameHashes;
        readonly IDictionary<uint, string> propertyNameHashes;
        byte[] buffer;
        string[] categoryNames;
        string[] propertyNames;
        uint staticCategoryCount;
        uint propertyCount;
        bool isRunning;

        #endregion // Variables
    }

    #endregion // ICategoriesMessageListener
} // Rave.HierarchyBrowser.CategoriesBrowser
