using System;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace Newtonsoft.Json
{
    /// <summary>
    /// Specifies float format handling options when writing special floating point numbers, e.g. <see cref="double.NaN"/>,
    /// <see cref="double.PositiveInfinity"/> and <see cref="double.NegativeInfinity"/> with <see cref="JsonWriter"/>.
    /// </summary>
    public enum FloatFormatHandling
    {
        /// <summary>
        /// Write special floating point numbers as JSON strings. e.g. <c>"NaN"</c>.
        /// </summary>
        String = 0,
        /// <summary>
        /// Write special floating point numbers as symbols. e.g <c>NaN</c> is written as <c>NaN</c>,
        /// <see cref="double.PositiveInfinity"/> as <c>Infinity</c>, and <see cref="double.NegativeInfinity"/>
        /// as <code>-Infinity</code>.
        /// </summary>
        Symbol = 1,
        /// <summary>
        /// Write special floating point numbers as the property's default value, either <c>null</c> for nullable properties
        /// or zero.
        /// </summary>
        DefaultValue = 2,
    }
}
