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
		private FilterCollection clauses;

		// Populated with the items left after filtering
		private TCollection results;

        public ReflectiveFilter()
        {
            // Create a new clause set
            clauses = new FilterCollection();

            try
            {
                // Set the results to a new collection
                results = ((default(TCollection) != null) ? default(TCollection) : Activator.CreateInstance<TCollection>());
            }
            catch (System.MemberAccessException)
            {
                throw new System.MemberAccessException(LanguageStorage.The_collection_type_must_have_a_default_constructor);
            }
        }

        public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
        {
            FilterCriterion criterion = new FilterCriterion(property,
                        obj, fc);

            clauses.AddClause(criterion, fo);
        }


        /// <summary>
        /// With no operand given, the criterion is added through AddOrClause.
        /// </summary>
        public void AddFilter(string property, IComparable obj, FilterClause fc)
        {
            FilterCriterion criterion = new FilterCriterion(property,
                        obj, fc);

            clauses.AddOrClause(criterion);
        }

        public TCollection Filter(TCollection collection)
        {
            // Check to see if any filters were added
            if ((clauses.ClauseCount() == 0))
            {
                // No filters - returning original list
                return collection;
            }

            FilterRunner runner = new FilterRunner(clauses);
            runner.Apply(collection, results);

            // Return the list
            return results;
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
                        foreach (KeyValuePair<FilterCriterion, FilterOperand> clause in clauses)
                        {
                            flag = FilterEvaluator<TClass>.Matches(item, clause.Key);

                            // Last operand was an Or, and last value was true
                            if (flag && clause.Value == FilterOperand.Or)
                            {
                                break;
                            }

                            if (clause.Value == FilterOperand.And)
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
