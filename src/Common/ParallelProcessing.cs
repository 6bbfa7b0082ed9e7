using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Runs the action it was created with on every item of a list in parallel.
    /// </summary>
    public class ParallelProcessing<T>
    {
        private Action<T> _action;

        public ParallelProcessing(Action<T> action)
        {
            this._action = action;
        }

        public void ForEach(IEnumerable<T> items)
        {
            Parallel.ForEach(items, this._action);
        }
    }
}
