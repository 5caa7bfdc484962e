using System;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// The members mirror TimeSpan.FromMilliseconds through FromDays, with the same documented
    /// exceptions for NaN, infinities and out-of-range values. Callers can swap the implementation
    /// to control durations. If an implementation delegates to TimeSpan, the .NET Framework rounds
    /// the result to the nearest millisecond, so FromSeconds(1.0004) gives exactly one second.
    /// </summary>
    public interface ITimeSpanProvider
    {
        /// <summary>
        /// Converts the number of milliseconds to its equivalent <see cref="T:System.TimeSpan" /> value.
        /// </summary>
        /// <param name="value">A number of milliseconds.</param>
        /// <returns>A time interval that represents value.</returns>
        /// <exception cref="T:System.ArgumentException"><paramref name="value" /> is <see cref="F:System.Double.NaN" />.</exception>
        /// <exception cref="T:System.OverflowException"><paramref name="value" /> is <see cref="F:System.Double.PositiveInfinity" />.  
        /// -or- 
        /// <paramref name="value" /> is <see cref="F:System.Double.NegativeInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is less than <see cref="F:System.TimeSpan.MinValue" />.  
        ///  -or-
        /// <paramref name="value" /> is greater than <see cref="F:System.TimeSpan.MaxValue" />.</exception>
        TimeSpan FromMilliseconds(double value);

        /// <summary>
        /// Converts the number of seconds to its equivalent <see cref="T:System.TimeSpan" /> value.
        /// </summary>
        /// <param name="value">A number of seconds.</param>
        /// <returns>A time interval that represents value.</returns>
        /// <exception cref="T:System.ArgumentException"><paramref name="value" /> is <see cref="F:System.Double.NaN" />.</exception>
        /// <exception cref="T:System.OverflowException"><paramref name="value" /> is <see cref="F:System.Double.PositiveInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is <see cref="F:System.Double.NegativeInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is less than <see cref="F:System.TimeSpan.MinValue" />.  
        ///  -or-
        /// <paramref name="value" /> is greater than <see cref="F:System.TimeSpan.MaxValue" />.</exception>
        TimeSpan FromSeconds(double value);

        /// <summary>
        /// Converts the number of minutes to its equivalent <see cref="T:System.TimeSpan" /> value.
        /// </summary>
        /// <param name="value">A number of minutes.</param>
        /// <returns>A time interval that represents value.</returns>
        /// <exception cref="T:System.ArgumentException"><paramref name="value" /> is <see cref="F:System.Double.NaN" />.</exception>
        /// <exception cref="T:System.OverflowException"><paramref name="value" /> is <see cref="F:System.Double.PositiveInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is <see cref="F:System.Double.NegativeInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is less than <see cref="F:System.TimeSpan.MinValue" />.  
        ///  -or-
        /// <paramref name="value" /> is greater than <see cref="F:System.TimeSpan.MaxValue" />.</exception>
        TimeSpan FromMinutes(double value);

        /// <summary>
        /// Converts the number of hours to its equivalent <see cref="T:System.TimeSpan" /> value.
        /// </summary>
        /// <param name="value">A number of hours.</param>
        /// <returns>A time interval that represents value.</returns>
        /// <exception cref="T:System.ArgumentException"><paramref name="value" /> is <see cref="F:System.Double.NaN" />.</exception>
        /// <exception cref="T:System.OverflowException"><paramref name="value" /> is <see cref="F:System.Double.PositiveInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is <see cref="F:System.Double.NegativeInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is less than <see cref="F:System.TimeSpan.MinValue" />.  
        ///  -or-
        /// <paramref name="value" /> is greater than <see cref="F:System.TimeSpan.MaxValue" />.</exception>
        TimeSpan FromHours(double value);

        /// <summary>
        /// Converts the number of days to its equivalent <see cref="T:System.TimeSpan" /> value.
        /// </summary>
        /// <param name="value">A number of days.</param>
        /// <returns>A time interval that represents value.</returns>
        /// <exception cref="T:System.ArgumentException"><paramref name="value" /> is <see cref="F:System.Double.NaN" />.</exception>
        /// <exception cref="T:System.OverflowException"><paramref name="value" /> is <see cref="F:System.Double.PositiveInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is <see cref="F:System.Double.NegativeInfinity" />.  
        /// -or-
        /// <paramref name="value" /> is less than <see cref="F:System.TimeSpan.MinValue" />.  
        ///  -or-
        /// <paramref name="value" /> is greater than <see cref="F:System.TimeSpan.MaxValue" />.</exception>
        TimeSpan FromDays(double value);
    }
}
