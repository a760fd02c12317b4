/*
 * Holds an entry count and a word ID list, with AddWordId adding each ID at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.DMS.ObjectLibrary
{
    public class DocInfo
    {
        public void AddWordId(int wordid)
        {
            if (!WordIDs.Contains(wordid))
                WordIDs.Add(wordid);
        }
        public int EntryCount = 0;
        public List<int> WordIDs = new List<int>();
    }
}
