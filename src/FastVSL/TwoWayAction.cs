/*
 * Base for an undoable operation: a subclass's UpDo applies changes and adds to CommitedActions a
 * callback that reverts each one.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using UnityEngine;

namespace FastVSL
{
    public abstract class TwoWayAction
    {
        [NotNull]
        protected readonly IList<Action> CommitedActions = new List<Action>();

        protected TwoWayAction()
        {
        }

        public abstract void UpDo();

        public virtual void UnDo()
        {
            // Reverts run in the order they were added, and clearing the list lets a repeated UpDo
            // record afresh.
            foreach (var action in CommitedActions)
                action();

            CommitedActions.Clear();
        }

        public void ProcessError(Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
