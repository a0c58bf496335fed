using System;
using System.Linq;

namespace TE
{
    /// <summary>
    /// Sends trigger calls to every entity in the current scene that implements ITriggable and
    /// whose TriggableGroupName matches the given name. The methods differ only in what they call:
    /// OnTriggerTrue, OnTriggerFalse, OnTriggerTrue with a caller's message, or OnTriggerTrue with
    /// a new AnimatedSkeletonStart message. A null or empty group name returns without touching the
    /// scene.
    /// </summary>
    public static class TriggerHelper
    {
        ///<summary>
        /// Triggers TriggerTrue on all the ITriggables in CurrentScene's with given TriggerGroupName.
        ///</summary>
        public static void TriggerTrueOnTriggerGroup(string groupName)
        {
            // An empty group name never matches, even entities with empty group names.
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            // Reads the entity list again on every call, so the scene that is current at the time
            // of the call is used.
            var ents = SceneManager.CurrentScene.GetEntityList();

            // The count is read once before the loop, so entities added by a trigger callback are
            // not visited in this pass.
            for (int i = ents.Count, x = 0; x < i; x++)
            {
                // Entities that don't implement ITriggable become null here and are skipped.
                ITriggable triggable = ents[x] as ITriggable;

                // String.Equals compares ordinally and is case-sensitive, so "Door" and "door" are
                // different groups.
                if (triggable != null && String.Equals(triggable.TriggableGroupName, groupName))
                {
                    triggable.OnTriggerTrue();
                }
            } // for
        }

        ///<summary>
        /// Triggers TriggerFalse on all the ITriggables in CurrentScene's with given TriggerGroupName.
        ///</summary>
        public static void TriggerFalseOnTriggerGroup(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var ents = SceneManager.CurrentScene.GetEntityList();

            for (int i = ents.Count, x = 0; x < i; x++)
            {
                ITriggable triggable = ents[x] as ITriggable;

                if (triggable != null && String.Equals(triggable.TriggableGroupName, groupName))
                {
                    triggable.OnTriggerFalse();
                }
            } // for
        }

        ///<summary>
        /// Triggers TriggerTrue on all the ITriggables in CurrentScene's with given TriggerGroupName.
        ///</summary>
        public static void TriggerTrueOnTriggerGroup(string groupName, TriggerMessage msg)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var ents = SceneManager.CurrentScene.GetEntityList();

            for (int i = ents.Count, x = 0; x < i; x++)
            {
                ITriggable triggable = ents[x] as ITriggable;

                if (triggable != null && String.Equals(triggable.TriggableGroupName, groupName))
                {
                    // The same message instance goes to every matching entity.
                    triggable.OnTriggerTrue(msg);
                }
            } // for
        }

        ///<summary>
        /// Triggers TriggerTrue on all the ITriggables in CurrentScene's with given TriggerGroupName.
        ///</summary>
        public static void TriggerAnimatedSkeleton(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return;
            }

            var ents = SceneManager.CurrentScene.GetEntityList();

            for (int i = ents.Count, x = 0; x < i; x++)
            {
                var triggable = ents[x] as ITriggable;

                if (triggable != null && String.Equals(triggable.TriggableGroupName, groupName))
                {
                    // A new message is made for each matching entity, so no two entities share
                    // one.
                    var msg = new TriggerMessage(TriggerMessageType.AnimatedSkeletonStart);
                    triggable.OnTriggerTrue(msg);
                }
            } // for
        }
    }
}
