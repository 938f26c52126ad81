/*
 * States of an option scan: idle, running, and its three possible outcomes.
 */
using BELVEMEX.AI.Enterprise.Library.Models.Options;
using BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.Models;

namespace BELVEMEX.AI.Enterprise.ManagementCenter.WPF.MVVM.ViewModels;

public enum OptionScanState
{
    Idle,
    Running,
    Results,
    NoResults,
    Failed,
}
