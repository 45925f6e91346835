/*
 * Empty internal attribute type that carries no data and only marks targets.
 */
using System;

namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : Attribute
{
}
