/*
 * Declares a logging contract with info, warning and error levels.
 */
namespace BELVEMEX.AI.Enterprise.Library.Logging;

public interface IAppLogger
{
    void Info(string message);
    void Warning(string message, string? operation = null);
    void Error(string message, Exception? exception);
}
