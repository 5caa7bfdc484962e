using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Dorvanex
{
    /// <summary>
    /// Each method names the condition that is rejected, not the one that is required: IsTrue
    /// throws on true, PositiveValue throws on a value above zero.
    /// </summary>
    public static class Guard
    {
        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value matches the regex pattern.
        /// </summary>
        public static void DoesNotMatchPattern(string value, string pattern, string argumentName)
        {
            // A null value or pattern throws ArgumentNullException before the pattern is run,
            // since Regex.IsMatch would otherwise throw with its own parameter name.
            IsNull(value, argumentName);
            IsNull(pattern, nameof(pattern));
            // Regex.IsMatch finds a match anywhere in the string unless the pattern is anchored,
            // so "abc" matches "b".
            if (Regex.IsMatch(value, pattern))
            {
                throw new ArgumentException($"The string {value} matches the pattern {pattern}", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value does NOT match the regex pattern.
        /// </summary>
        public static void MatchesPattern(string value, string pattern, string argumentName)
        {
            IsNull(value, argumentName);
            IsNull(pattern, nameof(pattern));
            if (!Regex.IsMatch(value, pattern))
            {
                throw new ArgumentException($"The string {value} does not match the pattern {pattern}", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is an empty guid
        /// </summary>
        public static void IsEmpty(Guid value, string argumentName)
        {
            if (value.Equals(Guid.Empty))
            {
                throw new ArgumentException("Value may not be empty", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is an empty collection
        /// </summary>
        public static void IsEmpty(ICollection value, string argumentName)
        {
            // A null collection throws ArgumentNullException here, so the null check in the
            // condition below never fires.
            IsNull(value, argumentName);
            if (value == null || value.Count == 0)
            {
                throw new ArgumentException("Value may not be empty", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given collection is empty or contains a null value.
        /// </summary>
        public static void AnyNullElements(ICollection value, string argumentName)
        {
            // An empty or null collection fails here first, so an empty collection is rejected
            // even though it holds no null elements.
            IsEmpty(value, argumentName);
            if (value.Cast<object>().Any(item => item == null))
            {
                throw new ArgumentException("Value cannot contain any null elements", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is less than the given floor.
        /// </summary>
        /// <param name="floor">The floor, not inclusive</param>
        public static void LessThan(double value, double floor, string argumentName)
        {
            // The floor itself passes: value 5 with floor 5 does not throw. NaN compares false and
            // also passes.
            if (value < floor)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be less than: " + floor);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is greater than the given ceiling.
        /// </summary>
        /// <param name="ceiling">The ceiling, not inclusive</param>
        public static void GreaterThan(double value, double ceiling, string argumentName)
        {
            // The ceiling itself passes: value 10 with ceiling 10 does not throw.
            if (value > ceiling)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be greater than: " + ceiling);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is false.
        /// </summary>
        public static void IsFalse(bool value, string argumentName)
        {
            if (value == false)
            {
                throw new ArgumentException("Value may not be false.", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> if the given value is null.
        /// </summary>
        public static void IsNull(object value, string argumentName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is null or whitespace.
        /// </summary>
        public static void IsNullOrWhiteSpace(string value, string argumentName)
        {
            IsNull(value, argumentName);
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value may not be null or whitespace.", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is true.
        /// </summary>
        public static void IsTrue(bool value, string argumentName)
        {
            if (value)
            {
                throw new ArgumentException("Value may not be true.", argumentName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is zero.
        /// </summary>
        public static void IsZero(int value, string argumentName)
        {
            if (value == 0)
            {
                // This is ArgumentOutOfRangeException, which derives from ArgumentException, and
                // it carries no actual value.
                throw new ArgumentOutOfRangeException(argumentName, "Value may not be zero.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is zero.
        /// </summary>
        public static void IsZero(long value, string argumentName)
        {
            if (value == 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, "Value may not be zero.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is positive.
        /// </summary>
        public static void PositiveValue(int value, string argumentName)
        {
            if (value > 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is positive.
        /// </summary>
        public static void PositiveValue(long value, string argumentName)
        {
            if (value > 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be positive.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is negative.
        /// </summary>
        public static void NegativeValue(int value, string argumentName)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is negative.
        /// </summary>
        public static void NegativeValue(long value, string argumentName)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be negative.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is non-negative.
        /// </summary>
        public static void NonNegativeValue(int value, string argumentName)
        {
            // Only strictly negative values pass; zero throws.
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is non-negative.
        /// </summary>
        public static void NonNegativeValue(long value, string argumentName)
        {
            if (value >= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-negative.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is non-positive.
        /// </summary>
        public static void NonPositiveValue(int value, string argumentName)
        {
            // Only strictly positive values pass; zero throws.
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-positive.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is non-positive.
        /// </summary>
        public static void NonPositiveValue(long value, string argumentName)
        {
            if (value <= 0)
            {
                throw new ArgumentOutOfRangeException(argumentName, value, "Value may not be non-positive.");
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> if the given value is not a defined value for the given enum type.
        /// </summary>
        public static void UndefinedEnum(Type enumType, object value, string argumentName)
        {
            // Enum.IsDefined throws if enumType is not an enum or the value's type does not match
            // its underlying type. A combination of flags that has no single named member counts
            // as undefined.
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentException(string.Format("Undefined enum value {0} for {1}", value, enumType),
                    argumentName);
            }
        }
    }
}
