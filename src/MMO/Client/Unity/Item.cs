/*
 * Holds one replicated battle object's state, copied from the server's snapshot, and notifies its
 * listeners of changes. NetGame calls the internal Apply methods for each server event. Each one
 * stores what the event carries, if anything, then raises the matching delegate when one is set.
 * The Request methods only send operations with the item's id; local state changes only through
 * the Apply methods. Properties live in a Hashtable by name and are read through typed accessors
 * that fall back to 0, false or null.
 */
using System;
using System.Collections;
using UnityEngine;
using MMO.Common;
using MMO.Common.NetData;
using MMO.Client.Unity.Operations;

namespace MMO.Client.Unity
{
    // An object of the battle world as the battle server replicates it. The level's view of it (an ItemView) listens to
    // its events; NetGame applies the server's events to it.
    public class Item
    {
        protected NetGame m_netGame;

        public Item(NetGame netGame, ItemReplicationSnapshot snapshot)
        {
            m_netGame = netGame;
            Id = snapshot.m_itemId;
            Type = snapshot.m_type;
            IsMine = snapshot.m_isMine;
            // The snapshot's state arrives as a number and is cast to EItemStates.
            State = (EItemStates)snapshot.m_state;
            Position = NetGame.ToVector3(snapshot.m_position);
            Rotation = snapshot.m_rotation;
            Property = PropertyValue.ToTable(snapshot.m_properties);
        }

        public int Id { get; private set; }
        public EItemType Type { get; private set; }
        public bool IsMine { get; private set; }
        public EItemStates State { get; private set; }
        public Vector3 Position { get; private set; }
        // Yaw in radians.
        public float Rotation { get; private set; }
        // What the game keeps with the item: its view (Core.ItemUserData).
        public object UserData { get; set; }
        // The properties by name; a property the server has not sent reads as null.
        public Hashtable Property { get; private set; }

        public int Team { get { return IntProperty(ItemPropertiesName.Team); } }
        public string Name { get { return Property[ItemPropertiesName.Name] as string; } }
        public bool IsAiUser { get { return BoolProperty(ItemPropertiesName.Ai); } }
        public bool IsServerAiUser { get { return BoolProperty(ItemPropertiesName.ServerAi); } }
        public bool IsStaticPos { get { return BoolProperty(ItemPropertiesName.StaticPos); } }

        /// <summary>
        /// These are public delegate fields: assigning one replaces its listeners, and += adds one;
        /// a null field is skipped when raised.
        /// </summary>
        public Action<Item, ItemMoved> Moved;
        public Action<Item, Vector3> LookingTo;
        // The new state, then the old one.
        public Action<EItemStates, EItemStates> StateChanged;
        public Action<Item> Teleported;
        // All the properties were (re)set.
        public Action<Item> SetProperty;
        public Action<Item, bool> VisibilityChanged;
        public Action<Item, string, object> PropertyChanged;
        public Action<string> OnShowEmoji;
        public Action onJump;
        public Action<ItemSynchPos> onItemSynchPos;
        // The interactor's id, then the id of this instance of it.
        public Action<Item, int, int> AddInteractor;
        public Action<Item, int> RemoveInteractor;
        public Action<Item> OnDestroy;

        public void RequestMove(float fMove, float fRotate, Vector3 vPos)
        {
            Cl2Sv_MoveItem.SendRequest(m_netGame, Id, fMove, fRotate, vPos, null);
        }

        public void RequestLookToPoint(Vector3 vPoint)
        {
            Cl2Sv_LookToPoint.SendRequest(m_netGame, Id, vPoint, null);
        }

        public void RequestJump()
        {
            Cl2Sv_Jump.SendRequest(m_netGame, Id, null);
        }

        protected int IntProperty(string strName)
        {
            // A missing key or a value of another type gives null here, so the property reads 0; a
            // boxed long, for example, is not an int.
            int? value = Property[strName] as int?;
            return value.HasValue ? value.Value : 0;
        }

        bool BoolProperty(string strName)
        {
            bool? value = Property[strName] as bool?;
            // A missing or non-bool value reads as false.
            return value.HasValue && value.Value;
        }

        // The server's events, applied by NetGame.

        internal void ApplyMoved(ItemMoved moved)
        {
            // Position and rotation are stored before Moved is raised, so handlers read the new
            // pose.
            Position = NetGame.ToVector3(moved.m_position);
            Rotation = moved.m_rotation;
            if (Moved != null)
            {
                Moved(this, moved);
            }
        }

        internal void ApplyLookingTo(Vector3 vPoint)
        {
            // The point is passed on to listeners but not stored.
            if (LookingTo != null)
            {
                LookingTo(this, vPoint);
            }
        }

        internal virtual void ApplyState(EItemStates newState)
        {
            // Captured before the overwrite, since State already holds the new value when the
            // handlers run.
            EItemStates oldState = State;
            State = newState;
            if (StateChanged != null)
            {
                StateChanged(newState, oldState);
            }
        }

        internal void ApplyTeleported(Vector3 vPos, float fRotation)
        {
            // A teleport sets the pose directly and passes no ItemMoved to handlers.
            Position = vPos;
            Rotation = fRotation;
            if (Teleported != null)
            {
                Teleported(this);
            }
        }

        // Tells the view that all the properties are there; the game calls it once the view is attached.
        internal void ApplySetProperty()
        {
            if (SetProperty != null)
            {
                SetProperty(this);
            }
        }

        internal void ApplyProperty(string strName, object value)
        {
            // The value is stored before handlers run, and a name not yet present is added.
            Property[strName] = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, strName, value);
            }
        }

        internal void ApplyVisibility(bool bVisible)
        {
            // Visibility is not stored on the item.
            if (VisibilityChanged != null)
            {
                VisibilityChanged(this, bVisible);
            }
        }

        internal void ApplyEmoji(string strEmoji)
        {
            if (OnShowEmoji != null)
            {
                OnShowEmoji(strEmoji);
            }
        }

        internal void ApplyJump()
        {
            if (onJump != null)
            {
                onJump();
            }
        }

        internal void ApplySynchPos(ItemSynchPos synchPos)
        {
            if (onItemSynchPos != null)
            {
                onItemSynchPos(synchPos);
            }
        }

        internal void ApplyAddInteractor(int iInteractorId, int iInstanceId)
        {
            if (AddInteractor != null)
            {
                AddInteractor(this, iInteractorId, iInstanceId);
            }
        }

        internal void ApplyRemoveInteractor(int iInstanceId)
        {
            if (RemoveInteractor != null)
            {
                RemoveInteractor(this, iInstanceId);
            }
        }

        internal void ApplyDestroy()
        {
            // Only notifies listeners; the item's delegates stay set afterwards.
            if (OnDestroy != null)
            {
                OnDestroy(this);
            }
        }
    }
}
