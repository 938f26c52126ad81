/*
 * Immutable outcome of a licence activation attempt, with the licence and session.
 */
namespace Licensing;

internal sealed record ActivationResult(bool Succeeded, string Message, License? License, SessionTokenProvider? Session);
