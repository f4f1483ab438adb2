/*
 * Optional value that can be read only through Match. Match runs onSome when the object was built
 * with a value, and onNothing when it was built with no arguments.
 */
using System;

namespace Cyronor.Base.Abstractions
{
    public class Maybe<T> where T : class
    {
        private readonly T _value;
        private readonly bool _hasValue;

        /// <summary>
        /// Counts as having a value even when value is null, so Match then calls onSome with null.
        /// </summary>
        public Maybe(T value)
        {
            _value = value;
            _hasValue = true;
        }

        public Maybe()
        {
            _value = null;
            _hasValue = false;
        }

        public TR Match<TR>(Func<T, TR> onSome, Func<TR> onNothing)
        {
            if (_hasValue)
            {
                return onSome(_value);
            }

            return onNothing();
        }
    }
}
