namespace Server.Remote.FileSystem
{
    using System;

    /// <summary>The base of ItemBase: a store item's path and dates.</summary>
    public abstract class HierarchyItemBase
    {
        protected HierarchyItemBase(HierarchyItemBase parent, string path)
        {
        }

        public abstract string FullPath { get; }

        public abstract DateTime CreationDate { get; }

        public abstract DateTime ModificationDate { get; }
    }
}
