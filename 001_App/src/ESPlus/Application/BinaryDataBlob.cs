/*
 * Collects the fragments of one large block sent from one user to another. Once every index from
 * zero to the last has arrived, it concatenates them into a single Information.
 */
using System;
using System.Collections.Generic;

namespace ESPlus.Application
{
    /// <summary>
    /// 收集一个大块数据的分片，全部到齐后拼成一条信息.
    /// </summary>
    internal class BinaryDataBlob
    {
        /// <summary>
        /// Keyed by fragment index. The sorted order lets AddFragment join the parts in index order
        /// whatever their arrival order, and a repeated index replaces the earlier part instead of
        /// raising the count.
        /// </summary>
        private readonly SortedDictionary<int, byte[]> fragments = new SortedDictionary<int, byte[]>();
        private readonly int blobID;
        private readonly string fromUserID;
        private readonly string toUserID;
        private readonly int informationType;
        /// <summary>
        /// Stays -1 until the fragment flagged IsLast arrives, so the completeness check cannot
        /// pass before then.
        /// </summary>
        private int lastIndex = -1;

        public BinaryDataBlob(int blobID, string fromUserID, string toUserID, int informationType)
        {
            this.blobID = blobID;
            this.fromUserID = fromUserID;
            this.toUserID = toUserID;
            this.informationType = informationType;
        }

        public string GetFromUserID()
        {
            return this.fromUserID;
        }

        /// <summary>
        /// 加入一个分片；分片到齐时返回拼成的信息，否则返回null.
        /// </summary>
        public Information AddFragment(BlobFragmentContract fragment)
        {
            this.fragments[fragment.FragmentIndex] = fragment.Fragment;
            if (fragment.IsLast)
            {
                this.lastIndex = fragment.FragmentIndex;
            }
            // Complete when the count equals the last index plus one. With fragments 0 and 2 in
            // and 2 marked last, the count is 2, not 3, so null is returned until fragment 1
            // arrives.
            if (this.fragments.Count != this.lastIndex + 1)
            {
                return null;
            }

            List<byte> content = new List<byte>();
            foreach (byte[] part in this.fragments.Values)
            {
                content.AddRange(part);
            }
            return new Information(this.fromUserID, this.toUserID, this.informationType, content.ToArray());
        }
    }
}
