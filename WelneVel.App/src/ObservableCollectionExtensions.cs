/*
 * Removes every item matching a predicate from an ObservableCollection and returns how many were
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace WelneVel.App
{
    public static class ObservableCollectionExtensions
    {
        public static int RemoveAll<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            // The ToList snapshot keeps the collection from changing while it is enumerated. Each
            // Remove then raises its own change notification and removes one equal item.
            List<T> itemsToRemove = coll.Where(condition).ToList();

            foreach (var itemToRemove in itemsToRemove)
            {
                coll.Remove(itemToRemove);
            }

            return itemsToRemove.Count;
        }
    }
}
