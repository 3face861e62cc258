using System.Net;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Infrastructure.Exceptions;

/// <summary>
/// One attempt at Square failed, what it failed by and the HTTP status that
/// refused it if it was refused.
/// </summary>
/// <remarks>
/// <para>
/// <paramref name="code"/> is Square's own error code -- <c>NOT_FOUND</c>,
/// <c>UNAUTHORIZED</c>, <c>BODY_TOO_BIG</c> -- kept apart from the message.
/// A <c>NOT_FOUND</c> answer is an answer, not a failure to retry.
/// </para>
/// </remarks>
internal sealed class SquareApiException : Exception
{
    /// <summary>Square's answer to a payment it does not know -- an answer, not an outage.</summary>
    private const string NotFoundCode = "NOT_FOUND";

    /// <param name="operation">Which call it was, for a human reading the message.</param>
    /// <param name="kind">What failed it.</param>
    /// <param name="status">The HTTP status, when there was one.</param>
    /// <param name="code">Square's error code for it, when Square gave one.</param>
    public SquareApiException(
        string operation,
        SquareFailureKind kind,
        HttpStatusCode? status = null,
        string? code = null)
        : base(BuildMessage(operation, kind, status, code))
    {
        Kind = kind;
        Status = status;
        Code = code;
    }

    /// <summary>What failed this attempt, so a caller branches on a value, not by parsing the message.</summary>
    public SquareFailureKind Kind { get; }

    /// <summary>The HTTP status, when there was one.</summary>
    public HttpStatusCode? Status { get; }

    /// <summary>Square's error code, when Square gave one.</summary>
    public string? Code { get; }

    /// <summary>True when Square said it has no such payment and nothing failed.</summary>
    public bool IsNotFound =>
        Status is HttpStatusCode.NotFound && string.Equals(Code, NotFoundCode, StringComparison.Ordinal);

    /// <summary>
    /// Static because it runs in the base(...) call, before Kind, Status and Code are set.
    /// </summary>
    private static string BuildMessage(
        string operation,
        SquareFailureKind kind,
        HttpStatusCode? status,
        string? code)
    {
        // An unlisted kind throws here, inside the base-constructor call, so the caller gets
        // ArgumentOutOfRangeException instead of this exception. Each new kind needs an arm.
        var cause = kind switch
        {
            SquareFailureKind.Refused
            or SquareFailureKind.RateLimited
            or SquareFailureKind.ServerError => RefusalOutcome(status, code),
            SquareFailureKind.Timeout => "timed out",
            SquareFailureKind.Transport => "could not reach Square",
            SquareFailureKind.Unreadable => "unreadable answer",
            SquareFailureKind.TooLarge => "answer over the size limit",
            SquareFailureKind.ForeignAddress => "the address is not Square's own",
            SquareFailureKind.MissingOrderId => "the answer names no order",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Not a failure kind."),
        };

        // With operation "get payment" and a timeout: "Square get payment failed: timed out."
        return $"Square {operation} failed: {cause}.";
    }

    private static string RefusalOutcome(HttpStatusCode? status, string? code)
    {
        // A refusal without a status still reads, as "no status"; 429 reads "HTTP 429".
        var refusal = status is { } http ? $"HTTP {(int)http}" : "no status";

        // Null and empty codes both drop out, so 404 with NOT_FOUND reads "HTTP 404 NOT_FOUND" and
        // 500 with no code reads "HTTP 500".
        return string.IsNullOrEmpty(code) ? refusal : $"{refusal} {code}";
    }
}
