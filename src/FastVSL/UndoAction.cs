/*
 * Holds the pair of callbacks UndoController stores for one undoable step.
 */
using UnityEngine.Events;

namespace FastVSL
{
    public class UndoAction
    {
        public UnityAction Redo;

        public UnityAction Undo;
    }
}
