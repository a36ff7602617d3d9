using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Pelrira.Reports.Wpf.Designer;

/// <summary>
/// The design surface. UI Automation can invoke it, which the window turns into creating the active
/// tool's object or selecting every object.
/// </summary>
public sealed class DesignerCanvas : Canvas
{
    public event EventHandler? AutomationInvokeRequested;

    protected override AutomationPeer OnCreateAutomationPeer() => new DesignerCanvasAutomationPeer(this);

    private sealed class DesignerCanvasAutomationPeer(DesignerCanvas owner) : FrameworkElementAutomationPeer(owner), IInvokeProvider
    {
        public void Invoke() => owner.AutomationInvokeRequested?.Invoke(owner, EventArgs.Empty);

        public override object? GetPattern(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface);
    }
}
