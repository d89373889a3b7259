/*
 * Collection helpers that wrap a sequence in an ObservableCollection and copy a list by cloning
 * each element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenneRio.Helpers
{
	public static class Extensions
	{
		public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// The items are copied now, so later changes to the source do not appear.
			return new ObservableCollection<T>(source);
		}

		public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
		{
			// Returns a new List, and each element's Clone result is cast back to T.
			return listToClone.Select(item => (T)item.Clone()).ToList();
		}
	}
}
