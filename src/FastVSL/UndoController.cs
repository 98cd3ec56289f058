/*
 * Process-wide undo history made of action groups, each a list of UndoAction with its own pointer;
 * CurrentPointer counts the groups currently applied. ExecuteAction runs an action and records its
 * undo and redo only if it doesn't throw, and an Add outside an open group becomes a one-action
 * group at once. Undo and Redo move through groups until some non-null callback has run, while
 * _changesCountAfterSave tracks the net steps since DidSaveChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FastVSL.Internationalization;
using JetBrains.Annotations;
using UnityEngine.Events;

namespace FastVSL
{
    public class UndoController
    {
        private static readonly UndoController _instance = new UndoController();

        private readonly List<ActionGroup> _history = new List<ActionGroup>();

        /// <summary>
        /// When positive, recording is off: Add, BeginGroup and FinishGroup return at once.
        /// SetEnabled sets it to 1 or -1, and ClearActions sets it to 0.
        /// </summary>
        private int _disableConter;

        private ActionGroup _currentGroup;

        /// <summary>
        /// Rises for each recorded or redone step and falls for each undone one, so it can go
        /// negative: saving, then undoing once, leaves -1 and HasUnsavedChanges true.
        /// </summary>
        private int _changesCountAfterSave;

        public UndoController()
        {
        }

        public static UndoController Singleton
        {
            get { return _instance; }
        }

        private int CurrentPointer { get; set; }

        public bool HasUnsavedChanges
        {
            get { return _changesCountAfterSave != 0; }
        }

        public void SetEnabled(bool value)
        {
            _disableConter = value ? -1 : 1;
        }

        public void Add(UnityAction undoAction, UnityAction redoAction)
        {
            if (_disableConter > 0) return;

            var action = new UndoAction
            {
                Undo = undoAction,
                Redo = redoAction
            };
            // Without an open group the action gets its own group, which FinishGroup appends after
            // dropping any undone groups.
            if (_currentGroup == null)
            {
                BeginGroup();
                _currentGroup.Add(action);

                FinishGroup();
            }
            else
            {
                _currentGroup.Add(action);
            }

            _changesCountAfterSave++;
        }

        public void ExecuteAction(UnityAction action, UnityAction revertAction, UnityAction<Exception> errorAction = null)
        {
            try
            {
                action();
                // The revert becomes the undo and the action itself the redo, so a redo runs the
                // same delegate again. An exception skips recording and goes to errorAction, or is
                // swallowed when there is none.
                Add(revertAction, action);
            }
            catch (Exception exception)
            {
                if (errorAction != null) errorAction.Invoke(exception);
            }
        }

        public void Execute([NotNull] TwoWayAction action)
        {
            ExecuteAction(action.UpDo, action.UnDo, action.ProcessError);
        }

        public void Undo()
        {
            var rerenderTimelineIsNeeded = false;
            // Passes over groups whose undo callbacks are all null and stops once any callback has
            // run.
            while ((CurrentPointer > 0 || _currentGroup != null) && !rerenderTimelineIsNeeded)
                if (_currentGroup == null)
                {
                    _currentGroup = _history[--CurrentPointer];

                    var currentGroup = _currentGroup;
                    // The whole group is undone in one call, even after its first callback has
                    // run.
                    while (currentGroup.ActionPointer > 0)
                    {
                        rerenderTimelineIsNeeded |= currentGroup.Undo();

                        _changesCountAfterSave--;
                    }

                    _currentGroup = null;
                }
                else if (_currentGroup.ActionPointer == 0)
                {
                    // An open group with nothing left to undo is dropped; it was never added to
                    // _history.
                    _currentGroup = null;
                }
                else
                {
                    var currentGroup = _currentGroup;
                    rerenderTimelineIsNeeded |= currentGroup.Undo();

                    _changesCountAfterSave--;
                }
        }

        public void Redo()
        {
            var rerenderTimelineIsNeeded = false;
            while ((CurrentPointer < _history.Count || _currentGroup != null) && !rerenderTimelineIsNeeded)
                if (_currentGroup == null)
                {
                    _currentGroup = _history[CurrentPointer];

                    var item = _currentGroup;
                    // The pointer moves past the group before its actions are redone.
                    CurrentPointer++;
                    while (item.ActionPointer < item.Count)
                    {
                        rerenderTimelineIsNeeded |= item.Redo();

                        _changesCountAfterSave++;
                    }

                    _currentGroup = null;
                }
                else if (_currentGroup.ActionPointer == _currentGroup.Count)
                {
                    _currentGroup = null;
                }
                else
                {
                    var currentGroup = _currentGroup;
                    rerenderTimelineIsNeeded |= currentGroup.Redo();

                    _changesCountAfterSave++;
                }
        }

        public void DidSaveChanges()
        {
            _changesCountAfterSave = 0;
        }

        public void ClearActions()
        {
            _history.Clear();
            _disableConter = 0;
            _currentGroup = null;
            _changesCountAfterSave = 0;
            CurrentPointer = 0;
        }

        internal void BeginGroup()
        {
            if (_disableConter > 0) return;

            if (_currentGroup == null)
                _currentGroup = new ActionGroup();
            else
                throw new Exception(
                    Localization.Localize("You can not create a new history group while the current history group is open"));
        }

        internal void FinishGroup()
        {
            if (_disableConter > 0) return;

            // Recording after undoing discards the undone groups: with 5 groups and CurrentPointer
            // 3, groups 3 and 4 are removed and the new one becomes index 3, leaving
            // CurrentPointer 4.
            if (_history.Count > CurrentPointer) _history.RemoveRange(CurrentPointer, _history.Count - CurrentPointer);
            _history.Add(_currentGroup);
            _currentGroup = null;
            CurrentPointer = _history.Count;
        }

        /// <summary>
        /// ActionPointer counts the group's applied actions, from 0 to Count.
        /// </summary>
        private class ActionGroup : List<UndoAction>
        {
            internal int ActionPointer { get; private set; }

            internal new void Add(UndoAction item)
            {
                // Adding after an in-group undo drops the undone actions, then the pointer moves
                // to the end.
                if (Count > ActionPointer) RemoveRange(ActionPointer, Count - ActionPointer);
                base.Add(item);

                ActionPointer = Count;
            }

            internal bool Undo()
            {
                var undoAction = this[ActionPointer - 1];
                ActionPointer--;
                // The pointer moves even when the callback is null; the return value tells whether
                // anything ran.
                if (undoAction == null || undoAction.Undo == null) return false;

                undoAction.Undo();
                return true;
            }

            internal bool Redo()
            {
                var redoAction = this[ActionPointer];
                ActionPointer++;
                if (redoAction == null || redoAction.Redo == null) return false;

                redoAction.Redo();
                return true;
            }
        }
    }
}
