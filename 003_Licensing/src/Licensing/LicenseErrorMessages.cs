/*
 * Maps a server error code to a user message by comparing it against string-table entries, top arm
 * first, using ordinal string equality. Several codes share one message. A code that matches no
 * entry gets a generic message with the raw code placed between two table strings.
 */
using BELVEMEX.AI.Enterprise.MarketData.Client;
using static LazyStrings.LazyStringTable;

namespace Licensing;

internal static class LicenseErrorMessages {
    public static string GetErrorMessage(LensServerException exception) {
        string code = exception.Code;
        return code switch {
            _ when code == GetString70() => GetString97(),
            _ when code == GetString71() => GetString98(),
            _ when code == GetString73() => GetString99(),
            _ when code == GetString74() => GetString100(),
            _ when code == GetString77() || code == GetString80() => GetString101(),
            _ when code == GetString72() || code == GetString75() || code == GetString82() => GetString102(),
            _ when code == GetString78() || code == GetString83() => GetString103(),
            _ when code == GetString84() => GetString104(),
            _ when code == GetString85() => GetString105(),
            _ when code == GetString86() => GetString106(),
            _ when code == GetString76() || code == GetString79() || code == GetString81()
                || code == GetString87() || code == GetString88() || code == GetString89()
                || code == GetString90() || code == GetString91() || code == GetString92()
                || code == GetString93() || code == GetString94() || code == GetString95()
                || code == GetString96() => GetString107(),
            _ => GetString108() + exception.Code + GetString109()
        };
    }
}
