using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Rave.MuteSoloManager.Model;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Objects;

namespace Rave.MuteSoloManager
{
	/// <summary>
	/// The Mute/Solo Manager class.
	/// </summary>
	public class MuteSoloManager
	{
		#region Singleton
		private static MuteSoloManager instance;

		/// <summary>
		/// The current instance of the <see cref="MuteSoloManager"/>.
		/// </summary>
		public static MuteSoloManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MuteSoloManager();
				}
				return instance;
			}
			set
			{
				instance = value;
			}
		}
		#endregion Singleton

		#region Properties
		private rage.ToolLib.ObservableHashSet<MuteSoloObject> _mutedObjects;
		/// <summary>
		/// The list of all objects muted.
		/// </summary>
		public rage.ToolLib.ObservableHashSet<MuteSoloObject> MutedObjects
		{
			get { return _mutedObjects; }
			private set { _mutedObjects = value; }
		}
		/// <summary>
		/// Current Solo mode in action.
		/// </summary>
		public SoloMode SelectedSoloMode { get; set; }

		private rage.ToolLib.ObservableHashSet<MuteSoloObject> _soloedObjects;
        /// <summary>
        /// The list of all objects soloed.
        /// </summary>
        public rage.ToolLib.ObservableHashSet<MuteSoloObject> SoloedObjects
		{
			get { return _soloedObjects; }
			private set { _soloedObjects = value; }
		}
		#endregion Properties

		#region Members

		private Action<NotifyCollectionChangedEventArgs> MutedObjectsChangedMethodNew;
		private Action<NotifyCollectionChangedEventArgs> SoloedObjectsChangedMethodNew;

        /// <summary>
        /// While false, collection changes neither reach listeners nor go to the game. Batch
        /// methods clear it, make all their changes, then raise one Replace event and one remote
        /// send before setting it back.
        /// </summary>
        bool _sendAutoRemote = true;
		#endregion Members

		#region Constructors
		private MuteSoloManager()
		{
			SoloedObjects = new rage.ToolLib.ObservableHashSet<MuteSoloObject>();
			MutedObjects = new rage.ToolLib.ObservableHashSet<MuteSoloObject>();
			SoloedObjects.CollectionChanged += SoloedObjects_CollectionChanged;
			MutedObjects.CollectionChanged += MutedObjects_CollectionChanged;
		}
		#endregion Constructors

		#region Events
		/// <summary>
		/// Event raised when the <see cref="MutedObjects"/> collection changes.
		/// </summary>
		public event Action<NotifyCollectionChangedEventArgs> MutedObjectsChanged
		{
			add { MutedObjectsChangedMethodNew += value; }
			remove { MutedObjectsChangedMethodNew -= value; }
		}

		/// <summary>
		/// Event raised when the <see cref="SoloedObjects"/> collection changes.
		/// </summary>
		public event Action<NotifyCollectionChangedEventArgs> SoloedObjectsChanged
		{
			add { SoloedObjectsChangedMethodNew += value; }
			remove { SoloedObjectsChangedMethodNew -= value; }
		}
		#endregion Events

		#region Methods
		#region Public Methods

		#region Mute Manipulations
		/// <summary>
		/// Toggles the muting of a <paramref name="soundObject"/>.
		/// </summary>
		/// <param name="soundObject">Sound object to toggle muting.</param>
		public void MuteToggle(IObjectInstance soundObject)
		{
			// The choice follows the instance's own IsMuted flag, not membership in MutedObjects.
			if (!soundObject.IsMuted)
			{
				Mute(new MuteSoloObject(soundObject.Name, soundObject.TypeName));
			}
			else
			{
				RemoveMute(new MuteSoloObject(soundObject.Name, soundObject.TypeName));
			}
		}

		/// <summary>
		/// Mute wrapper that uses selection.
		/// </summary>
		/// <param name="listOfSoundObjects">Objects to add to the <see cref="MutedObjects"/> list.</param>
		public void MuteSelection(IEnumerable<IObjectInstance> listOfSoundObjects)
		{
            _sendAutoRemote = false;
			MuteSoloObject[] oldMutedObjects = new MuteSoloObject[MutedObjects.Count];
			MutedObjects.CopyTo(oldMutedObjects, 0);

			// This stays true only when every selected object is already muted. An empty selection
			// leaves it true, so nothing changes but the send and the event still happen.
			bool areAllMuted = true;
			// The selection is enumerated twice, so a lazy sequence must yield the same objects
			// both times.
			foreach (IObjectInstance objectInstance in listOfSoundObjects)
            {
				if (!objectInstance.IsMuted)
                {
                    areAllMuted = false;
                }
            }

			//We unmute the selection if all of them are muted, otherwise we mute all of them.
			if (areAllMuted)
			{
				foreach (IObjectInstance objectInstance in listOfSoundObjects)
				{
					RemoveMute(new MuteSoloObject(objectInstance.Name, objectInstance.TypeName));
				}
			}
			else
			{
				foreach (IObjectInstance obj in listOfSoundObjects)
				{
					Mute(new MuteSoloObject(obj.Name, obj.TypeName));
				}
			}

			// Remote Control

            // This method is not optimized for individual sends.
            // The send is manually done after all objects are processed.

			SendRemoteMuteList();

			MuteSoloObject[] newMutedObjects = new MuteSoloObject[MutedObjects.Count];
			MutedObjects.CopyTo(newMutedObjects, 0);
			// Reports the whole new set and the whole old set rather than per-item changes. For
			// example, old [A] and new [A, B] give NewItems [A, B] and OldItems [A]. The delegate
			// is invoked directly, so a handler must be subscribed first.
			MutedObjectsChangedMethodNew(new NotifyCollectionChangedEventArgs(
							NotifyCollectionChangedAction.Replace,
							new ArrayList(newMutedObjects),
							new ArrayList(oldMutedObjects)));
            _sendAutoRemote = true;
		}

		/// <summary>
		/// Mute method that should be called from the outside to mute an <paramref name="muteSoloObject"/>. Adds the <see cref="MuteSoloObject"/> to the <see cref="MutedObjects"/>.
		/// </summary>
		/// <param name="muteSoloObject"><see cref="MuteSoloObject"/> to mute.</param>
		public void Mute(MuteSoloObject muteSoloObject)
		{
			int mutedvalue = 0;
			foreach (IObjectInstance objectInstance in ObjectInstance.GetObjectsMatchingName(muteSoloObject.Name))
			{
				if (objectInstance.TypeName == muteSoloObject.TypeName)
				{
					if (objectInstance.TypeName == muteSoloObject.TypeName)
					{
						if (objectInstance.Mute())
						{
							mutedvalue++;
						}
					}
				}
			}
			// The set changes only when at least one matching instance reports a change. If the
			// instances are already muted or none match, there is no add and no event.
			if (mutedvalue > 0)
			{
				MutedObjects.Add(muteSoloObject);
			}
		}

		/// <summary>
		/// Mute method that should be called from the outside to mute a list of <paramref name="listOfSoundObjects"/>. Adds the ones not muted to the <see cref="MutedObjects"/>.
		/// </summary>
		/// <param name="listOfSoundObjects">List of <see cref="MuteSoloObject"/> to mute.</param>
		public void Mute(IEnumerable<MuteSoloObject> listOfSoundObjects)
		{
            foreach (MuteSoloObject muteSoloObject in listOfSoundObjects)
            {
                Mute(muteSoloObject);
            }
        }

		/// <summary>
		/// Removes a <paramref name="muteSoloObject"/> from the <see cref="MutedObjects"/> list.
		/// </summary>
		/// <param name="muteSoloObject">Object to remove from the <see cref="MutedObjects"/> list.</param>
		public void RemoveMute(MuteSoloObject muteSoloObject)
		{
			int removedvalue = 0;
			foreach (IObjectInstance objectInstance in ObjectInstance.GetObjectsMatchingName(muteSoloObject.Name))
			{
				if (objectInstance.TypeName == muteSoloObject.TypeName)
				{
					if (objectInstance.Mute(false))
					{
						removedvalue++;
					}
				}
			}
			// The entry stays in the set unless at least one matching instance reports being
			// unmuted.
			if (removedvalue > 0)
			{
				MutedObjects.Remove(muteSoloObject);
			}
		}

		/// <summary>
		/// Removes all muted objects from the <see cref="MutedObjects"/> list.
		/// </summary>
		public void RemoveMuteAll()
		{
			// A copy is taken first because RemoveMute removes from MutedObjects, which would
			// otherwise change during enumeration.
			List<MuteSoloObject> mutedObjects = new List<MuteSoloObject>();
			foreach (MuteSoloObject muteSoloObject in MutedObjects)
			{
				mutedObjects.Add(muteSoloObject);
			}
			foreach (MuteSoloObject muteSoloObject in mutedObjects)
			{
				RemoveMute(muteSoloObject);
			}
		}
		#endregion Mute Manipulations

		#region Solo Manipulation
		/// <summary>
		/// Wrapper method that calls different methods according to the current <see cref="SoloMode"/>. 
		/// <para><seealso cref="SoloXOR(MuteSoloObject)"/></para>
		/// <para><seealso cref="SoloLatch(MuteSoloObject)"/></para>
		/// </summary>
		/// <param name="muteSoloObject"><see cref="MuteSoloObject"/> to solo.</param>
		public void Solo(MuteSoloObject muteSoloObject)
		{

			// Shift swaps the mode. In XOR, Shift latches, and in Latch, Shift clears the others.
			// Any other mode value always uses XOR.
			switch (SelectedSoloMode)
			{
				case SoloMode.XOR:
					if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
					{
						SoloXOR(muteSoloObject);
					}
					else
					{
						SoloLatch(muteSoloObject);
					}
					break;
				case SoloMode.Latch:
					if (!Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
					{
						SoloLatch(muteSoloObject);
					}
					else
					{
						SoloXOR(muteSoloObject);
					}
					break;
				default:
					SoloXOR(muteSoloObject);
					break;
			}
		}

		/// <summary>
		/// Wrapper Solo method that should be called from the outside to solo an enumerator of <paramref name="listOfSoundObjects"/>. Adds the ones not soloed to the <see cref="SoloedObjects"/>.
		/// </summary>
		/// <param name="listOfSoundObjects">Enumerator of objects to add to the <see cref="SoloedObjects"/> list.</param>
		public void Solo(IEnumerable<MuteSoloObject> listOfSoundObjects)
		{
            // This always latches, whatever the mode or Shift state.
            foreach (MuteSoloObject muteSoloObject in listOfSoundObjects)
            {
                SoloLatch(muteSoloObject);
            }
        }

		/// <summary>
		/// Solo wrapper that uses selection.
		/// </summary>
		/// <param name="listOfSoundObjects">Enumerator of objects to add to the <see cref="SoloedObjects"/> list.</param>
		public void SoloSelection(IEnumerable<IObjectInstance> listOfSoundObjects)
		{
            _sendAutoRemote = false;
			bool isAllSoloed = true;
			MuteSoloObject[] oldSoloedObjects = new MuteSoloObject[SoloedObjects.Count];
			SoloedObjects.CopyTo(oldSoloedObjects, 0);

			foreach (IObjectInstance objectInstance in listOfSoundObjects)
            {
                if (!objectInstance.IsSoloed)
                {
                    isAllSoloed = false;
                }
            }

			//We unsolo the selection if all of them are soloed, otherwise we solo all of them,
			//clearing the other soloed objects first when in XOR mode.
			if (isAllSoloed)		//	revert selected if isAllSoloed
			{
				foreach (IObjectInstance objectInstance in listOfSoundObjects)
                {
                    RemoveSolo(new MuteSoloObject(objectInstance.Name, objectInstance.TypeName));
				}
            }
            else                    //	soloLatched instead if !isAllSoloed
			{
				// The old snapshot was taken above, so the removals made while clearing are
				// covered by the single Replace event.
				if (SelectedSoloMode == SoloMode.XOR)
				{
					RemoveSoloAll();
				}
				foreach (IObjectInstance objectInstance in listOfSoundObjects)
                {
                    SoloLatch(new MuteSoloObject(objectInstance.Name, objectInstance.TypeName));
                }
			}

			MuteSoloObject[] newSoloObjects = new MuteSoloObject[SoloedObjects.Count];
			SoloedObjects.CopyTo(newSoloObjects, 0);
			SoloedObjectsChangedMethodNew(new NotifyCollectionChangedEventArgs(
							NotifyCollectionChangedAction.Replace,
							new ArrayList(newSoloObjects),
							new ArrayList(oldSoloedObjects)));

			// Remote Control

            // This method is not optimized for individual sends.
            // The send is manually done after all objects are processed.

            SendRemoteSoloList();
            _sendAutoRemote = true;
        }		

		/// <summary>
		/// Toggles the soloing of a <paramref name="soundObject"/>.
		/// </summary>
		/// <param name="soundObject">Sound object to toggle soloing.</param>
		public void SoloToggle(IObjectInstance soundObject)
		{
			// Soloing goes through Solo, so the mode and Shift state decide whether other objects
			// are cleared.
			if (!soundObject.IsSoloed)
			{
				Solo(new MuteSoloObject(soundObject.Name, soundObject.TypeName));
			}
			else
			{
				RemoveSolo(new MuteSoloObject(soundObject.Name, soundObject.TypeName));
			}
		}

        /// <summary>
        /// Removes a <paramref name="soloedObject"/> from the <see cref="SoloedObjects"/> list.
        /// </summary>
        /// <param name="soloedObject">Object to remove from the <see cref="SoloedObjects"/> list.</param>
        public void RemoveSolo(MuteSoloObject soloedObject)
        {
            int removedvalue = 0;
            foreach (IObjectInstance objectInstance in ObjectInstance.GetObjectsMatchingName(soloedObject.Name))
            {
                if (soloedObject.TypeName == objectInstance.TypeName)
                {
                    if (objectInstance.Solo(false))
                    {
                        removedvalue++;
                    }
                }
            }
            if (removedvalue > 0)
            {
                SoloedObjects.Remove(soloedObject);
            }
        }

        /// <summary>
        /// Removes all soloed objects from the <see cref="SoloedObjects"/> list.
        /// </summary>
        public void RemoveSoloAll()
        {
            // A copy is taken first because RemoveSolo removes from SoloedObjects during the loop.
            List<MuteSoloObject> soloedObjects = new List<MuteSoloObject>();
            foreach (MuteSoloObject muteSoloObject in SoloedObjects)
            {
                soloedObjects.Add(muteSoloObject);
            }
            foreach (MuteSoloObject muteSoloObject in soloedObjects)
            {
                RemoveSolo(muteSoloObject);
            }
        }

        /// <summary>
        /// Solo method that adds the <paramref name="muteSoloObject"/> to the objects already soloed. ("Latch" explained)
        /// </summary>
        /// <param name="muteSoloObject">Object to solo.</param>
        public void SoloLatch(MuteSoloObject muteSoloObject)
        {
            int soloedvalue = 0;
            foreach (IObjectInstance objectInstance in ObjectInstance.GetObjectsMatchingName(muteSoloObject.Name))
            {
                if (objectInstance.TypeName == muteSoloObject.TypeName)
                {
                    if (objectInstance.TypeName == muteSoloObject.TypeName)
                    {
                        if (objectInstance.Solo())
                        {
                            soloedvalue++;
                        }
                    }
                }
            }
            if (soloedvalue > 0)
            {
                SoloedObjects.Add(muteSoloObject);
            }
        }

		/// <summary>
		/// Solo method that ensures the <paramref name="muteSoloObject"/> should be the only object soloed at all times. ("XOR" explained)
		/// </summary>
		/// <param name="muteSoloObject">Object to solo.</param>
		public void SoloXOR(MuteSoloObject muteSoloObject)
		{
			int soloedvalue = 0;
			// As in SoloLatch, instances are matched by name and type, so only the tracked entry's
			// instances are soloed.
			foreach (IObjectInstance sobj in ObjectInstance.GetObjectsMatchingName(muteSoloObject.Name))
			{
				if (sobj.TypeName == muteSoloObject.TypeName && sobj.Solo())
				{
					soloedvalue++;
				}
			}
			// When no instance was newly soloed, for example because the object was already
			// soloed, the other soloed objects stay as they are and no event is raised.
			if (soloedvalue > 0)
			{
				_sendAutoRemote = false;
				MuteSoloObject[] soloedOldObjects = new MuteSoloObject[SoloedObjects.Count];
				SoloedObjects.CopyTo(soloedOldObjects, 0);

				// Clearing the set unsolos every listed object, including earlier instances with
				// this name. The loop below solos them again, and its return values are ignored
				// because the entry is added directly.
				RemoveSoloAll();
				foreach (IObjectInstance sobj in ObjectInstance.GetObjectsMatchingName(muteSoloObject.Name))
				{
					if (sobj.TypeName == muteSoloObject.TypeName)
					{
						sobj.Solo();
					}
				}
				// The flag is false, so this add raises no event of its own. The Replace event
				// below covers it.
				SoloedObjects.Add(muteSoloObject);

				//Remote send
				SendRemoteSoloList();

				MuteSoloObject[] soloedNewObjects = new MuteSoloObject[SoloedObjects.Count];
				SoloedObjects.CopyTo(soloedNewObjects, 0);
				SoloedObjectsChangedMethodNew(new NotifyCollectionChangedEventArgs(
								NotifyCollectionChangedAction.Replace,
								new ArrayList(soloedNewObjects),
								new ArrayList(soloedOldObjects)));
				_sendAutoRemote = true;
			}
		}
		#endregion Solo Manipulation
		#endregion Public Methods

		#region Private Methods

		#region Event Listeners
		/// <summary>
		/// Callback method for the <see cref="MutedObjects"/> collection change.
		/// </summary>
		/// <param name="sender">Collection that called the callback.</param>
		/// <param name="e">Change triggered.</param>
		private void MutedObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only single changes made outside a batch pass through here.
			if (_sendAutoRemote)
			{
				MutedObjectsChangedMethodNew(e);
				// Remote Control
				SendRemoteMuteList();
			}
		}

		/// <summary>
		/// Callback method for the <see cref="SoloedObjects"/> collection change.
		/// </summary>
		/// <param name="sender">Collection that called the callback.</param>
		/// <param name="e">Change triggered.</param>
		private void SoloedObjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_sendAutoRemote)
			{
				SoloedObjectsChangedMethodNew(e);
				// Remote Control
				SendRemoteSoloList();
			}
		}
		#endregion Event Listeners

		private void SendRemoteSoloList()
		{
			List<KeyValuePair<string, string>> soloList = new List<KeyValuePair<string, string>>();
			foreach (MuteSoloObject soundObject in SoloedObjects)
			{
				// The type is the key and the name is the value. An object "X" of type "T" is sent
				// as ("T", "X").
				soloList.Add(new KeyValuePair<string, string>(soundObject.TypeName, soundObject.Name));
			}
			// The complete current set is sent on every change, not a delta.
			Rave.Instance.RaveInstance.RemoteControl.SetSoloList(soloList);
		}

		private void SendRemoteMuteList()
		{
			List<KeyValuePair<string, string>> muteList = new List<KeyValuePair<string, string>>();
			foreach (MuteSoloObject soundObject in MutedObjects)
			{
				muteList.Add(new KeyValuePair<string, string>(soundObject.TypeName, soundObject.Name));
			}
			Rave.Instance.RaveInstance.RemoteControl.SetMuteList(muteList);
		}

		/// <summary>
		/// Rename method that should be called from the outside. Has to be validated in the view already.
		/// </summary>
		public void Rename(string objectName, string typeName, string newName)
		{
			// The lookup ignores letter case, while MuteSoloObject equality does not. The entry
			// found may therefore differ in case from objectName.
			MuteSoloObject muteObj = MutedObjects.FirstOrDefault(p => p.Name.Equals(objectName, StringComparison.InvariantCultureIgnoreCase) && p.TypeName.Equals(typeName, StringComparison.InvariantCultureIgnoreCase));
			MuteSoloObject soloObj = SoloedObjects.FirstOrDefault(p => p.Name.Equals(objectName, StringComparison.InvariantCultureIgnoreCase) && p.TypeName.Equals(typeName, StringComparison.InvariantCultureIgnoreCase));

            if (muteObj != null)
            {
                // The flag is true here, so this removal alone notifies listeners and sends the
                // list. The entry is then added again under newName, since the instance stays muted.
                MutedObjects.Remove(muteObj);
                MutedObjects.Add(new MuteSoloObject(newName, typeName));
            }

			if(soloObj != null)
			{
				SoloedObjects.Remove(soloObj);
				// The instance stays soloed, so the entry is added again under newName and the
				// other soloed objects stay as they are.
				SoloedObjects.Add(new MuteSoloObject(newName, typeName));
			}
		}
		#endregion Private Methods

		/// <summary>
		/// Revert callback method for reverting an object bank, so we don't leak muted or soloed objects that no longer exist.
		/// </summary>
		/// <param name="objectBank">Object bank that's being reverted.</param>
		public void OnRevert(IObjectBank objectBank)
		{
			foreach (var objectInstance in objectBank.ObjectInstances)
			{
				// Here the match is case-sensitive, unlike in Rename.
				MuteSoloObject mutedObj = MutedObjects.FirstOrDefault(p => (p.Name == objectInstance.Name && p.TypeName == objectInstance.TypeName));
				if (mutedObj != null)
				{
					RemoveMute(mutedObj);
				}

				MuteSoloObject soloedObj = SoloedObjects.FirstOrDefault(p => (p.Name == objectInstance.Name && p.TypeName == objectInstance.TypeName));
				if (soloedObj != null)
				{
					RemoveSolo(soloedObj);
				}
			}
		}
		#endregion Methods
	}
}
