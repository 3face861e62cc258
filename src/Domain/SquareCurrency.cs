/*
 * Holds one currency as its alphabetic and numeric code pair.
 */
using Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;

namespace Renrelia.Hostpanel.Plugins.Square.Domain;

internal sealed record SquareCurrency(string Alpha, string Numeric);
