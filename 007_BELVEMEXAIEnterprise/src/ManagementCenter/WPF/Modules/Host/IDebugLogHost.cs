namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.Modules.Host;

/// <summary>
/// A window that hosts a module's debug log. Lens names it but calls nothing on it.
/// </summary>
public interface IDebugLogHost
{
}
