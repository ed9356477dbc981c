using System;
using System.Collections;
using System.Collections.Generic;

namespace sessioninterfaces.Filter
{
	/// <summary>
	/// Holds criteria and copies the items of a collection that pass them into one results
	/// collection owned by this filter.
	/// </summary>
	public sealed class ReflectiveFilter<TClass, TCollection> where TCollection : ICollection<TClass>, new()
	{
		// Holds the clause/operands for passing to filter
		private FilterCollection hashclause;

		// Populated with the items left after filtering
		private TCollection collectionresults;

        public ReflectiveFilter()
        {
            // Create a new clause set
            hashclause = new FilterCollection();

            try
            {
                // Set the results to a new collection
                collectionresults = ((default(TCollection) != null) ? default(TCollection) : Activator.CreateInstance<TCollection>());
            }
            catch (System.MemberAccessException)
            {
                throw new System.MemberAccessException(LanguageStorage.De);
            }
        }

        public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
        {
            FilterCriterion RC = new FilterCriterion(property,
                        obj, fc);

            hashclause.AddClause(RC, fo);
        }


        /// <summary>
        /// With no operand given, the criterion is added through AddOrClause.
        /// </summary>
        public void AddFilter(string property, IComparable obj, FilterClause fc)
        {
            FilterCriterion RC = new FilterCriterion(property,
                        obj, fc);

            hashclause.AddOrClause(RC);
        }

        public TCollection Filter(TCollection collection)
        {
            // Check to see if any filters were added
            if ((hashclause.ClauseCount() == 0))
            {
                // No filters - returning original list
                return collection;
            }

            FilterRunner runner = new FilterRunner(hashclause);
            runner.Apply(collection, collectionresults);

            // Return the list
            return collectionresults;
        }

        private sealed class FilterRunner
        {
            private FilterCollection clauses;

            public FilterRunner(FilterCollection clauses)
            {
                this.clauses = clauses;
            }

            public TCollection Apply(TCollection collection, TCollection results)
            {
                try
                {
                    // Loop through the collection
                    foreach (TClass item in collection)
                    {
                        // Set the flag
                        bool flag = false;
                        // An Or clause that matches accepts the item at once. And clauses keep a
                        // running result in previous, so once an And clause fails, every later And
                        // clause stays false. Otherwise the item is kept only when the last clause
                        // evaluated gives true. For example, A(And) true then B(Or) false rejects
                        // the item, while A(And) false then B(Or) true keeps it.
                        bool previous = true;

                        // Loop through the clause operands
                        foreach (KeyValuePair<FilterCriterion, FilterOperand> dictionaryclause in clauses)
                        {
                            flag = FilterEvaluator<TClass>.Matches(item, dictionaryclause.Key);

                            // Last operand was an Or, and last value was true
                            if (flag && dictionaryclause.Value == FilterOperand.Or)
                            {
                                break;
                            }

                            if (dictionaryclause.Value == FilterOperand.And)
                            {
                                flag = (!flag ? false : previous);
                                previous = flag;
                            }
                        }

                        // Filter was true - add to collection
                        if (flag)
                        {
                            results.Add(item);
                        }
                    }
                }
                catch (System.NullReferenceException)
                {
                    // Any NullReferenceException in the loop is reported with the null-collection
                    // message, including one raised while matching an item. The original stack
                    // trace is not kept.
                    throw new System.NullReferenceException(LanguageStorage.The_collection_given_is_null);
                }

                return results;
            }
        }
	}
}
