/*
 * Represents a failed call to Square as one exception, keeping its Kind, optional HTTP status and
 * optional error code readable for callers. The constructor builds the message from the same
 * values before the base exception is set up. Rate-limit, server-error and refusal kinds go
 * through RefusalOutcome so that the status and code appear in the text.
 */
using System.Net;
using Renrelia.Hostpanel.Plugins.Square.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Square.Domain.Exceptions;

internal sealed class SquareApiException : Exception
{
    private const string NotFoundCode = "NOT_FOUND";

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

    public SquareFailureKind Kind { get; }

    public HttpStatusCode? Status { get; }

    public string? Code { get; }

    /// <summary>
    /// True only when the status is 404 and the code is exactly NOT_FOUND, compared
    /// case-sensitively; a 404 with any other code, or with none, does not count.
    /// </summary>
    public bool IsNotFound => Status == HttpStatusCode.NotFound &&
        string.Equals(Code, NotFoundCode, StringComparison.Ordinal);

    private static string BuildMessage(
        string operation,
        SquareFailureKind kind,
        HttpStatusCode? status,
        string? code)
    {
        var outcome = kind switch
        {
            SquareFailureKind.Timeout => "timed out",
            SquareFailureKind.RateLimited or SquareFailureKind.ServerError or
                SquareFailureKind.Refused => RefusalOutcome(status, code),
            SquareFailureKind.Transport => "could not reach Square",
            SquareFailureKind.Unreadable => "unreadable answer",
            SquareFailureKind.TooLarge => "answer over the size limit",
            SquareFailureKind.ForeignAddress => "the address is not Square's own",
            SquareFailureKind.MissingOrderId => "the answer names no order",
            _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, "Not a failure kind."),
        };
        return $"Square {operation} failed: {outcome}.";
    }

    private static string RefusalOutcome(HttpStatusCode? status, string? code)
    {
        // Status 404 with code NOT_FOUND gives "HTTP 404 NOT_FOUND", which is then wrapped as
        // "Square {operation} failed: HTTP 404 NOT_FOUND."; with neither status nor code it gives
        // "no status".
        var text = status is { } http ? $"HTTP {(int)http}" : "no status";
        return string.IsNullOrEmpty(code) ? text : $"{text} {code}";
    }
}
