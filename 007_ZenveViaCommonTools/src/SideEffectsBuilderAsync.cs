/*
 * Composes async wrappers around an action, middleware style: each side effect receives a function
 * that runs the rest of the chain and passes its result back. The first effect added is outermost,
 * so with effects A then B, Execute(f) runs A(() => B(f)). The generic and non-generic variants
 * behave the same, with and without a result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenveVia.Common.Tools
{
    public class SideEffectsBuilderAsync<T>
    {
        private readonly IList<Func<Func<Task<T>>, Task<T>>> _sideEffects = new List<Func<Func<Task<T>>, Task<T>>>();

        /// <summary>
        /// Instances come only from Create or from a subclass.
        /// </summary>
        protected SideEffectsBuilderAsync()
        {
        }

        public static SideEffectsBuilderAsync<T> Create()
        {
            return new SideEffectsBuilderAsync<T>();
        }

        public SideEffectsBuilderAsync<T> AddSideEffect(Func<Func<Task<T>>, Task<T>> action)
        {
            _sideEffects.Add(action);
            return this;
        }

        public async Task<T> Execute(Func<Task<T>> action)
        {
            // Wrap(i + 1) runs only when effect i calls its continuation, so the chain is built
            // lazily. An effect that never calls its continuation skips the action and all later
            // effects. At least one effect is required; with none, index 0 is read and throws.
            Func<Task<T>> Wrap(int i)
            {
                if (i == _sideEffects.Count - 1) return async () => await _sideEffects[i].Invoke(action);
                return async () => await _sideEffects[i].Invoke(Wrap(i + 1));
            }

            return await Wrap(0).Invoke();
        }
    }

    public class SideEffectsBuilderAsync
    {
        private readonly IList<Func<Func<Task>, Task>> _sideEffects = new List<Func<Func<Task>, Task>>();

        protected SideEffectsBuilderAsync()
        {
        }

        public static SideEffectsBuilderAsync Create()
        {
            return new SideEffectsBuilderAsync();
        }

        public SideEffectsBuilderAsync AddSideEffect(Func<Func<Task>, Task> action)
        {
            _sideEffects.Add(action);
            return this;
        }

        public async Task Execute(Func<Task> action)
        {
            // Same lazy chain as the generic version, without a result value.
            Func<Task> Wrap(int i)
            {
                if (i == _sideEffects.Count - 1) return async () => await _sideEffects[i].Invoke(action);
                return async () => await _sideEffects[i].Invoke(Wrap(i + 1));
            }

            await Wrap(0).Invoke();
        }
    }
}
