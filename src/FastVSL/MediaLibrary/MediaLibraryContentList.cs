/*
 * Serializable holder for a list of library elements; Initilize discards any current entries by
 * assigning a new empty list.
 */
using System.Collections.Generic;
using System;

namespace FastVSL.MediaLibrary
{
    [Serializable]
    public class MediaLibraryContentList
    {
        public List<LibraryElement> mediaLibraryLocalList = new List<LibraryElement>();

        public void Initilize()
        {
            mediaLibraryLocalList = new List<LibraryElement>();
        }
    }
}
