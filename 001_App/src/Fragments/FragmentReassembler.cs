/*
 * Rebuilds Information objects from blob fragments, keeping one partial blob per sender and blob
 * ID. A blob is dropped once it reports completion.
 */
using System.Collections.Generic;
using ESBasic.ObjectManagement.Managers;
using ESPlus.Application;

namespace Fragments
{
    internal class FragmentReassembler
    {
        private ObjectManager<string, BinaryDataBlob> blobs = new ObjectManager<string, BinaryDataBlob>();

        public FragmentReassembler()
        {
        }

        private string GetKey(string fromUserID, int blobID)
        {
            return string.Format(TextCodec.DecodeBase64Unicode("ewAwAH0AIwB7ADEAfQA="), fromUserID, blobID);
        }

        public Information AddFragment(string fromUserID, string toUserID, BlobFragmentContract message)
        {
            // Blob 1, fragment 0 is taken as the start of a new series from this sender, so any
            // partial blobs left from that sender are discarded first.
            if (message.BlobID == 1 && message.FragmentIndex == 0)
            {
                this.RemoveBlobs(fromUserID);
            }

            // A blob made of one fragment needs no buffering: that fragment becomes the
            // Information directly.
            if (message.FragmentIndex == 0 && message.IsLast)
            {
                return new Information(fromUserID, toUserID, message.InformationType, message.Fragment);
            }

            // The key combines sender and blob ID, so two senders may use the same blob ID without
            // clashing.
            string key = this.GetKey(fromUserID, message.BlobID);

            BinaryDataBlob blob = this.blobs.Get(key);
            if (blob == null)
            {
                blob = new BinaryDataBlob(message.BlobID, fromUserID, toUserID, message.InformationType);
                this.blobs.Add(key, blob);
            }

            // Null is returned until the blob is complete; the finished blob is then removed so
            // its key can be reused.
            Information inf = blob.AddFragment(message);
            if (inf != null)
            {
                this.blobs.Remove(key);
            }

            return inf;
        }

        public void RemoveBlobs(string fromUserID)
        {
            this.blobs.RemoveByPredication(delegate(BinaryDataBlob blob) { return blob.GetFromUserID() == fromUserID; });
        }

    }
}
