namespace VelraVel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Threading.Tasks;

    public static class BlockingCollectionExtensions
    {
        public static void Clear<T>(this BlockingCollection<T> blockingCollection)
        {
            if (blockingCollection == null)
                throw new System.ArgumentNullException("blockingCollection");
            while (blockingCollection.Count > 0)
            {
                T result;
                blockingCollection.TryTake(out result);
            }
        }

        public static bool Remove<T>(this BlockingCollection<T> self, T itemToRemove)
        {
            lock (self)
            {
                T item;
                var tempCollection = new List<T>();

                do
                {
                    if (!self.TryTake(out item))
                    {
                        tempCollection.ForEach(self.Add); // not found: all that was taken goes back, in its order
                        return false;
                    }

                    if (!item.Equals(itemToRemove))
                    {
                        tempCollection.Add(item);
                    }
                }
                while (!item.Equals(itemToRemove));

                // if we reach here, we have already found and removed the item, so we take the items after it too and push all back onto the queue in their order
                while (self.TryTake(out item))
                    tempCollection.Add(item);
                tempCollection.ForEach(self.Add);
            }
            return true;
        }
    }
}
