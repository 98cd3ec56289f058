using System.Collections.Generic;
using JetBrains.Annotations;

namespace FastVSL.Models.Presentations
{
    /// <summary>
    /// Represents a list of presentations that belongs to the current user
    /// </summary>
    [System.Serializable]
    public class PresentationLibrary
    {
        /// <summary>
        /// List of presentations that belong to a user
        /// </summary>
        public readonly HashSet<string> IdentifierList = new HashSet<string>();

        public void AddUniqueIdentifier([NotNull] string uniqueIdentifier)
        {
            // HashSet.Add returns false on a duplicate; adding an identifier twice is treated as a
            // caller error and throws.
            if (!IdentifierList.Add(uniqueIdentifier))
            {
                throw new System.ArgumentException("Unique object '" + uniqueIdentifier + "' already in the list");
            }
        }

        public void RemoveUniqueIdentifier(string uniqueIdentifier)
        {
            // A missing identifier only logs a warning, so removing twice never throws.
            if (!IdentifierList.Remove(uniqueIdentifier))
            {
                UnityEngine.Debug.LogWarningFormat("Failed to remove item '{0}' 'cause there is no such item in the list.", uniqueIdentifier);
            }
        }

    }
}
